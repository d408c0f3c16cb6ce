/*
 * Timer that records a UTC timestamp at construction or Reset and reports, through ShouldCheckIn,
 * whether strictly more than secondsToCheckIn seconds have passed since then.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

public class FixedTimeCheckIn
{
    public System.DateTime lastCheckIn;
    public float secondsToCheckIn = 1.0f;

    public FixedTimeCheckIn(int secondsToCheckIn = 1)
    {
        lastCheckIn = System.DateTime.UtcNow;
        this.secondsToCheckIn = secondsToCheckIn;
    }

    public bool ShouldCheckIn()
    {
        var seconds = (System.DateTime.UtcNow - lastCheckIn).TotalSeconds;
        return seconds > secondsToCheckIn;
    }

    public void Reset()
    {
        lastCheckIn = System.DateTime.UtcNow;
    }
}
