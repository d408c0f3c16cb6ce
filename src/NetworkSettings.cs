/*
 * Sets the server IP from the NetworkContext chosen in the inspector when the component wakes, and
 * exposes the last instance to wake as a static singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//designed around networkManager
public class NetworkSettings : MonoBehaviour
{
    [Header("Settings")]
    public NetworkContext context;
    public string ip;
    public static NetworkSettings instance { get; private set; }

    public void Awake()
    {
        instance = this;
        if (context == NetworkContext.Dev) { ip = "203.0.113.10"; }
        else if (context == NetworkContext.Prod) { ip = "203.0.113.10"; }
        else if (context == NetworkContext.Demo) { ip = "203.0.113.20"; }
    }
}
