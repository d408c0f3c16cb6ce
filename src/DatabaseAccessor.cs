/*
 * Backs up the chat log to the Firebase Realtime Database under HyperChat, then the session ID,
 * then ChatLog. Callers flag changes with LogNewData, and Update then uploads GameStateInterface's
 * full chat history once timeToUpload allows it, resets the timer and clears the flag, so many
 * changes collapse into one write. Init must run first, since it creates timeToUpload and starts
 * the Firebase dependency check.
 */
using UnityEngine;
using Firebase;
using Firebase.Database;
using Mirror;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

public class DatabaseAccessor : NetworkBehaviour
{
    FirebaseApp app;
    public bool ready = false;
    public List<ChatEntry> chatLog;

    [SerializeField] bool isModerator;
    public bool hasNewData = false;

    public int secondsToCheckIn = 15;
    public FixedTimeCheckIn timeToUpload;


    public void Init()
    {
        Debug.Log("Starting Database");
        timeToUpload = new FixedTimeCheckIn(secondsToCheckIn);
        ConnectToFirebase();
        DontDestroyOnLoad(this);
    }

    void Update()
    {
        // hasNewData is tested first, so timeToUpload is only touched after new data has been
        // flagged.
        if (hasNewData && timeToUpload.ShouldCheckIn())
        {
            Debug.Log("Here");
            UploadGameState(GameStateInterface.instance.chatLogHistory.ToList(), GameStateInterface.instance.sessionID);
            timeToUpload.Reset();
            hasNewData = false;
        }
    }

    async void ConnectToFirebase()
    {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            var dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available) {
                app = FirebaseApp.DefaultInstance;
            } else {
            UnityEngine.Debug.LogError(System.String.Format(
                "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });

        Debug.Log("Firebase initialized successfully.");
    }

    public async void UploadGameState(List<ChatEntry> chatLog, string sessionID)
    {
        Debug.Log("Uploading Game State");
        // The whole list is serialized and written with SetRawJsonValueAsync, which replaces what
        // was stored at that path.
        var json = JsonConvert.SerializeObject(chatLog);

        await FirebaseDatabase.DefaultInstance.RootReference.Child("HyperChat").Child(sessionID).Child("ChatLog").SetRawJsonValueAsync(json);

        Debug.Log("Finished Chat Log Backup: " + sessionID);
    }

    public void LogNewData()
    {
        hasNewData = true;
    }
}
