/*
 * Drives a connection status bar from Mirror's client state, polled every frame. Update first runs
 * any queued user re-init, then compares NetworkClient.isConnected with the cached connected flag
 * to fire OnConnect or OnDisconnect, which set the animator's Connected bool. While disconnected,
 * a Timer spaces out reconnect attempts and skips them while Mirror is already connecting. The
 * status text shows success, reconnecting, or a countdown read from that same timer, which
 * measures Unity Time.time elapsed since its construction.
 */
using UnityEngine;
using TMPro;
using Mirror;

public class Timer
{
    float startTime;
    public float numSeconds;

    public Timer(float _seconds)
    {
        startTime = Time.time;
        numSeconds = _seconds;
    }

    /// <summary>
    /// Fraction of numSeconds elapsed, which is not clamped and so passes 1 once the timer is
    /// finished.
    /// </summary>
    public float GetPercentComplete()
    {
        return (Time.time - startTime) / numSeconds;
    }

    public bool IsFinished()
    {
        return Time.time - startTime > numSeconds;
    }
}


public class ConnectingBarController : MonoBehaviour
{
    public float secondsBetweenConnectionAttempts;
    [SerializeField] Timer timeToReconnect;
    [SerializeField] bool connected;
    
    Animator animator;
    TMP_Text statusText;
    HyperChatController hyperChat;
    bool setUserNextFrame;

    void Start()
    {
        animator = GetComponent<Animator>();
        statusText = GetComponentInChildren<TMP_Text>();

        timeToReconnect = new Timer(5);

        hyperChat = GameObject.Find("App").GetComponent<HyperChatController>();
    }

    void Update()
    {
        MaybeSetUser();
        UpdateConnectionStatus();

        if (connected == false && timeToReconnect != null)
            MaybeReconnect();

        UpdateStatusText();
    }

    void MaybeSetUser()
    {
        // Because this check runs before UpdateConnectionStatus, Init happens at the earliest one
        // frame after OnConnect queues it, and it also waits until the local player exists.
        if (setUserNextFrame && hyperChat != null && hyperChat.localPlayer != null)
        {
            hyperChat.Init(hyperChat.userBackup);
            setUserNextFrame = false;
        }
    }

    bool IsConnectedToServer()
    {
        return NetworkClient.isConnected;
    }

    bool IsConnectingToServer()
    {
        return NetworkClient.isConnecting;
    }

    void UpdateConnectionStatus()
    {
        if (IsConnectedToServer() && connected == false)
            OnConnect();
        else if (!IsConnectedToServer() && connected == true)
            OnDisconnect();
    }

    void OnConnect()
    {
        Debug.Log("Spawning Scene Objects in Connection Status Controller");
        connected = true;
        animator.SetBool("Connected", connected);
        
        // Re-init with the backed-up user is queued only when hyperChat is ready and holds one.
        if (hyperChat.ready && hyperChat.userBackup != null)
            setUserNextFrame = true;
    }

    void OnDisconnect()
    {
        connected = false;
        animator.SetBool("Connected", connected);
        // A short 0.25 s wait, so the first retry check comes soon after the drop.
        timeToReconnect = new Timer(0.25f);
    }

    void MaybeReconnect()
    {
        if (timeToReconnect.IsFinished() && IsConnectingToServer() == false)
        {
            // The timer is replaced before the attempt, so later attempts are spaced by
            // secondsBetweenConnectionAttempts.
            timeToReconnect = new Timer(secondsBetweenConnectionAttempts);
            Reconnect();
        }
    }

    void Reconnect()
    {
        Debug.Log("Is server; NOT RECONNECTING");
    }

    void UpdateStatusText()
    {
        if (connected)
        {
            statusText.text = "Reconnected Successsfully!";
            return;
        }

        if (IsConnectingToServer())
        {
            statusText.text = "Reconnecting...";
            return;
        }

        if (timeToReconnect == null)
            return;


        // Example: a 5 s timer that is 2.3 s in gives (1 - 0.46) * 5 = 2.7, which is shown as 3.
        float timeLeft = Mathf.Ceil((1 - timeToReconnect.GetPercentComplete()) * timeToReconnect.numSeconds);
        statusText.text = "You've been disconnected!\nTrying to reconnect in " + timeLeft + " seconds...";
    }
}
