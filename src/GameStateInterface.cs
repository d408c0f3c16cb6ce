using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System.Linq;
using System;
using System.Threading.Tasks;

/// <summary>
/// Server-side container of state appropriate for multiple clients to observe
/// </summary>
public class GameStateInterface : NetworkBehaviour
{   

    /*Variables*/
    public static GameStateInterface instance;
    public string sessionID;
    public int topic;
    public int round;
    [SyncVar] public List<Player> players;
    [SyncVar] public List<int> rooms = new List<int>{0}; // Default to main room
    public readonly SyncDictionary<int, User> userLookup = new SyncDictionary<int, User>();      // Keyed by the NetworkconnectionToClient
    private User systemUser;
    private User chatGPTUser;
    private User globalObserver;
    public List<ChatEntry> chatLogHistory = new List<ChatEntry>();  // Server only
    public List<ChatEntry> chatLog = new List<ChatEntry>();         // Cleint only
    private List<ChatEntry> asyncChats = new List<ChatEntry>();
    private DatabaseAccessor database;


    private void Start() 
    {   
        Debug.Log("GameStateInterface is alive");
        instance = this;

        if (!isServer) {
            return;
        }

        Debug.Log("Start: starting server.");
        // Initialize the server when it has been started
        InitVariables();
        database = GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>();
        SetupSystemUser();
    }


    private void Update() 
    {   

        if (!isServer){
            return;
        }

        ExecuteAsyncChats();
        UpdatePlayerList();
    }


    private void InitVariables()
    {
        this.sessionID = DateTime.Now.ToFileTimeUtc().ToString();
        this.round = 0;
        this.topic = 0;
    }


    private void SetupSystemUser()
    {
        systemUser = new User("System", Color.black, UserType.System);
        chatGPTUser = new User("ChatGPT 3.5", Color.gray, UserType.System);
        globalObserver = new User("Global Observer", Color.gray, UserType.System);
        this.userLookup.Add(-1000, globalObserver);
    }


    public List<User> GetUserList()
    {
        return this.userLookup.Values.ToList();
    }


    private void ExecuteAsyncChats()
    {
        if (this.asyncChats.Count > 0)
        {
            foreach (var chat in this.asyncChats)
            {
                this.AddChatEntry(chat);
            }
            this.asyncChats.Clear();
        }
    }


    public void ConnectUser(NetworkConnection c)
    {
        if (!isServer){
            return;
        }

        this.userLookup.Add(c.connectionId, new User());
        c.identity.GetComponent<Player>().RpcSetID(c.connectionId);

        var chats = GetLastChatEntries(chatLogHistory, 50);
        TargetAddChatList(NetworkServer.connections[c.connectionId], chats);
    }


    public void DisconnectUser(int connectionID)
    {
        this.userLookup.Remove(connectionID);
    }


    private void UpdatePlayerList()
    {
        players = GameObject.FindObjectsOfType<Player>().ToList();
    }


    /// <summary>
    /// Sets the user's profile for future chats and updates clientside.
    /// </summary>
    public void SetUser(int connectionID, User u)
    {
        if (!isServer){
            Debug.Log("Not called from server");
        }
        this.userLookup[connectionID] = u;

        NetworkServer.connections[connectionID].identity.GetComponent<Player>().RpcUpdateView();
    }


    // Queues a chat entry on the server. Clients will recieve updates on next server ecexution frame.
    public void AddChatEntryAsync(ChatEntry c)
    {
        if (!isServer){
            return;
        }

        this.asyncChats.Add(c);
    }


    /// <summary>
    /// Triggers to every connected client that a chat has entered. Use to update the view.
    /// </summary>
    public void AddChatEntry(ChatEntry c)
    {
        if (!isServer){
            return;
        }

        c.topic = this.topic;
        c.round = this.round;
        c.timestamp = Time.time;

        // Update chat log
        this.chatLogHistory.Add(c);
        database.LogNewData();
        RpcAddChatEntry(c);
    }


    /// <summary>
    /// Triggers to every connecteds client in specified room that a chat has entered
    /// </summary>
    public void AddChatEntry(ChatEntry c, int room)
    {
        if (!isServer){
            return;
        }

        ChatEntry newChat = new ChatEntry(c.message, c.user, room);

        this.AddChatEntry(newChat);
        Debug.Log($"Added chat: {newChat}, {newChat.room}, {room}");
    }


    public void AddChatEntry(string s, int connectionID)
    {   
        if (!isServer){
            return;
        }

        ChatEntry c = new ChatEntry(s, this.userLookup[connectionID], this.userLookup[connectionID].room);
        this.AddChatEntry(c);
    }

    /// <summary>
    /// Updates client's room.
    /// </summary>
    public void UpdateUserRoom(int id, int room)
    {
        User u = this.userLookup[id];
        u.room = room;
        this.userLookup[id] = u;
    }

    /*CLIENT<->SERVER COMPONENT*/

    // Get when the server rpc's
    [ClientRpc]
    public void RpcAddChatEntry(ChatEntry c)
    {
        this.chatLog.Add(c);

        // Erase old chats
        if (this.chatLog.Count > 1000)
        {
            this.chatLog = this.chatLog.Skip(100).ToList();
        }
    }


    [ClientRpc]
    public void RpcClearChatLog()
    {
        this.chatLog.Clear();
    }


    [TargetRpc]
    public void TargetAddChatList(NetworkConnection target, List<ChatEntry> c_list)
    {
        Debug.Log($"Adding {c_list.Count} messages to this client's gamestateinterface");
        
        // Add all new messages
        foreach (var chat in c_list)
        {   
            if (!this.chatLog.Contains(chat))
            {
                this.chatLog.Add(chat);
            }
        }
        Debug.Log("Successfully added messages.");
    }


    [Command]
    public void CmdAddRooms(int numRooms)
    {   
        for (int i = 0; i < numRooms; i++)
        {
            this.rooms.Add(this.rooms.Max() + 1);
        }
    }


    public void ListRooms()
    {   
        string list = "ROOMS LIST:";
        for (int r = 0; r < rooms.Count; r++)
        {
            int numUsers = userLookup.Values.Where(o => o.room == rooms[r]).Count();
            int numMessages = chatLogHistory.Where(o => o.room == rooms[r]).Count();
            int recentMessages = chatLogHistory.Where(o => o.room == rooms[r] && o.timestamp > Time.time - 60).Count();

            list += $"\n -> Room {rooms[r]} | {numUsers} users | {numMessages} messages | {recentMessages} recent messages";
        }

        ChatEntry c = new ChatEntry(list, systemUser, 0, true);
        AddChatEntry(c);
    }


    
    public void Breakout(int numRooms)
    {   
        if (numRooms < 1){
            Debug.LogError("Num Rooms allocated is less than 1");
            return;
        }

        List<int> availableRooms = new List<int>();
        this.rooms = new List<int>();
        this.rooms.Add(0);

        // Create new room objects
        for (int r = 1; r < numRooms + 1; r++)
        {   
            availableRooms.Add(r);
            this.rooms.Add(r);

            // Send welcome message
            AddChatEntry(new ChatEntry($"Welcome to Chat Room {r}", systemUser, r));

            // Create a new observer object for the room
            User roomObserver = new User($"Room Observer {r}", Color.yellow, UserType.System);
            roomObserver.room = r;
            this.userLookup[-1000 - r] = roomObserver;
        }
        Debug.Log($"New rooms: {rooms}");

        // Separate user ids into lists of participants and observers
        var connections = userLookup.Where(o => o.Value.userType == UserType.Standard).Select((o) => {return o.Key;}).ToList();
        Debug.Log($"Partitioning connections: {connections}");

        // Clone available rooms
        List<int> remainingRooms = new List<int>();
        remainingRooms.AddRange(availableRooms);

        // Place each player in a random room. Reset remainingRooms if it becomes empty.
        foreach (int c in connections)
        {   
            int room = remainingRooms[UnityEngine.Random.Range(0, remainingRooms.Count)];
            this.UpdateUserRoom(c, room);
            NetworkServer.connections[c].identity.GetComponent<Player>().RpcUpdateView();
            remainingRooms.Remove(room);

            // Refill room availabilities list
            if (remainingRooms.Count == 0)
            {
                remainingRooms.AddRange(availableRooms);
            }
        }
        Debug.Log("Finished Partitioning");
    }
    

    public void EndBreakout()
    {   
        // Clean room lists
        this.rooms = new List<int>();
        this.rooms.Add(0);

        // Place all participants into general room
        var connections = userLookup.Where(o => o.Value.userType != UserType.System).Select((o) => {return o.Key;}).ToList();
        foreach (int c in connections)
        {   
            this.UpdateUserRoom(c, 0);
            NetworkServer.connections[c].identity.GetComponent<Player>().RpcUpdateView();
        }

        // Remove all observers in breakout rooms
        var users = userLookup.Where(o => o.Value.userType == UserType.System && o.Value.room != 0).ToList();
        for (int i = 0; i < users.Count; i++)
        {
            this.userLookup.Remove(users[i].Key);
        }
        Debug.Log("Finished End Breakout");

    }
    
    /// <summary>
    /// Creates a copy of the entry for each room.
    /// </summary>
    public void SendToAllRooms(ChatEntry c)
    {
        foreach (int r in this.rooms)
        {
            this.AddChatEntry(c, r);
        }
        Debug.Log("Finished Send all");
    }


    /*TOOLS*/

    public async void SummarizeTest()
    {   
        Debug.Log("Summarizing with test");
        string q = "The Los Angeles Dodgers won the World Series in 2020. Where was it played?";

        // Query set up
        ChatEntry queryChat = new ChatEntry(q, systemUser);
        this.AddChatEntry(queryChat);

        ChatEntry result = new ChatEntry(await ChatGPTInterface.GetCompletion(q), chatGPTUser);
        this.AddChatEntry(result);
        Debug.Log("Finished Summarize");
    }


    public string GetChatRoomHistory(int room, int limit = 50)
    {
        List<ChatEntry> relevantChats = GetLastChatEntries(this.chatLogHistory.Where(o => o.room == room && o.user.userType != UserType.System && o.round == this.round && o.topic == this.topic).ToList(), limit);

        string transcript = "";
        foreach (ChatEntry c in relevantChats)
        {
            string mod = c.user.userType == UserType.Moderator ? " (mod)" : "";
            transcript +=  c.user.username + mod + ": " + c.message + "\n";
        }

        return transcript;
    }

    // Returns the last entries of a chat history
    public static List<ChatEntry> GetLastChatEntries(List<ChatEntry> chatEntries, int limit)
    {
        return chatEntries.Skip(Mathf.Max(0, chatEntries.Count() - limit)).ToList();
    }
    

    /// <summary>
    /// Posts a ChatGPT summary of the recent chats in the chat room
    /// </summary>
    public async void SummarizeRoom(int room)
    {
        Debug.Log($"Summarizing room: {room}");
        
        string transcript = GetChatRoomHistory(room);

        // Query Setup
        string q = "This is a block of chat dialog in which a moderator labeled (mod) asks a question to a group of participants. Please summarize the main points raised in the dialog. " +
        "Also, please identify the response that had the greatest level of support among chat participants. " +
        "And finally, identify which participants supported that point and which participants expressed conflicting views: \n";
        q += transcript;

        ChatEntry queryChat = new ChatEntry("Asked ChatGPT:\n" + q, systemUser, 0, true);
        AddChatEntry(queryChat);

        string result = await ChatGPTInterface.GetCompletion(q);

        ChatEntry responseChat = new ChatEntry(result, chatGPTUser);
        AddChatEntry(responseChat);
        
        Debug.Log("Finished Summarize");
    }


    public async void Propagate()
    {   
        Debug.Log("Propagating summaries from each room to the next:");

        // Create tasks for each room
        List<Task> tasks = new List<Task>();

        foreach (int room in rooms)
        {
            if (room == 0) continue; // Skip default room, which has no prior discussion

            int receiverRoom = (room % rooms.Max()) + 1;

            tasks.Add(PropagateRoomSummary(room, receiverRoom));
        }


        // Wait for all the tasks to finish
        await Task.WhenAll(tasks);
        
        Debug.Log("All Propagations completed");
    }
    

    private async Task PropagateRoomSummary(int room, int receiverRoom)
    {
        string transcript = GetChatRoomHistory(room);



        // Query Setup
        string q = "You are a chat summarizer. You will be provided a block of chat dialog in which a moderator labeled (mod) asks a question to a group of participants. Please summarize the main points raised in the dialog. " +
        "Also, please identify the response that had the greatest level of support among chat participants. " +
        "And finally, identify which participants supported that point and which participants expressed conflicting views: \n";
        q += transcript;

        // Begin the chat
        ChatEntry queryChat = new ChatEntry("Asked ChatGPT:\n" + q, systemUser, 0, true);
        AddChatEntryAsync(queryChat);

        // Process part 1
        string result1 = await ChatGPTInterface.GetCompletion(q);

        // Update server with result
        ChatEntry responseChat1 = new ChatEntry("Received from ChatGPT:\n" + result1, systemUser, 0, true);
        AddChatEntryAsync(responseChat1);

        // Query setup part 2
        string q2 = $"Please summarize the following text in the fewest words possible and express it in the first person as if you observed this group. Avoid discussing individual participants by name. Please start your response with 'I observed group {room} discussing ...'\n";
        q2 += result1;

        // Start a chat
        ChatEntry queryChat2 = new ChatEntry("Asking ChatGPT:\n" + q2, systemUser, 0, true);
        AddChatEntryAsync(queryChat2);

        // Process part 2
        string result = await ChatGPTInterface.GetCompletion(q2);

        // Get the speaking user
        User speakingUser = userLookup.Where(o => o.Key == -1000 - room).First().Value;
        
        // Update server 
        ChatEntry newChat = new ChatEntry(result, speakingUser, receiverRoom);
        AddChatEntryAsync(newChat);

        // Update server with result
        ChatEntry responseChat = new ChatEntry("Received from ChatGPT:\n" + result, chatGPTUser, 0, true);
        AddChatEntryAsync(responseChat);
        
        Debug.Log("Finished Summarize");
    }

    /// <summary>
    /// Increments the debate topic. A different debate topic would be labeled by the system with a new number.
    /// </summary>
    public void IncrementTopic()
    {
        Debug.Log("Incrementing Topic");
        this.topic++;
    }


    /// <summary>
    /// Increments the debate round. A different debate round would be labeled by the system with a new number.
    /// </summary>
    public void IncrementRound()
    {
        Debug.Log("Incrementing Round");
        this.round++;
    }


    /// <summary>
    /// Workaround for persisting systems while resetting the server.
    /// Resets the server. Erases and replaces all variables with defaults.
    /// Denotes the start of a session.
    /// </summary>
    public void ResetServer()
    {   
        Debug.Log("Resetting Server");
        database.UploadGameState(chatLogHistory.ToList(), sessionID);
        ClearServerHistory();
        ClearClientHistory();
        EndBreakout();
        InitVariables(); 
    }

    public void ClearServerHistory()
    {
        this.chatLogHistory.Clear();
    }

    public void ClearClientHistory()
    {
        this.RpcClearChatLog();
    }
}
