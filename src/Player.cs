/*
 * Network player that carries a client's chat actions to server-side state in
 * GameStateInterface.instance through Mirror. Until it is found, the scene's HyperChatController
 * is looked up each frame, and on the owning client this player registers itself there as
 * localPlayer. Commands send user registration, room changes, chat entries and moderator actions
 * to the server, while client RPCs return the connection id and redraw requests. RpcSetID must
 * arrive before RpcUpdateView, which reads the user keyed by connectionID.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mirror;

public class Player : NetworkBehaviour
{
    /// <summary>
    /// Update retries FindHyperChat each frame while this is null.
    /// </summary>
    public HyperChatController hyperChat;
    public User user;
    public int connectionID;
    private Messager messager;
    public bool inactive = false;
    
    void Start()
    {
        // Only the owning client sends its login, so only it needs the Messager now.
        if (!isLocalPlayer)
        {
            return;
        }
        SetupMessager();
    }

    void Update()
    {
        if (hyperChat == null)
        {
            FindHyperChat();
        }
    }

    private void FindHyperChat()
    {
        try
        {
             // With no object named App, Find returns null and the call throws; the empty catch
             // lets the next frame try again.
             hyperChat = GameObject.Find("App").GetComponent<HyperChatController>();
             // Only connect if it's local.
             if (isLocalPlayer)
             {
                 hyperChat.localPlayer = this;
             }
        }
        catch
        {
        }
    }

    private void SetupMessager()
    {
        messager = GetComponent<Messager>();
    }

    public void LoginUser(User user)
    {
        // Start sets this only for the local player and may not have run yet.
        if (messager == null)
        {
            SetupMessager();
        }
        messager.SendUserLogin(user);
    }

    #region MAIN PLAYER METHODS

    [Command] //this annotation means client calls, server executes
    public void CmdSetUser(User u)
    {
        Debug.Log("Before 1 ");
        // Stored under the server-side connection id of the sender, not an id supplied by the
        // client.
        GameStateInterface.instance.SetUser(connectionToClient.connectionId, u);
        Debug.Log("After 2");
    }
    
    [Command(requiresAuthority = false)] //this annotation means client calls, server executes
    public void CmdSetUserRoom(int room)
    {
        user.room = room;
    }
    
    [Command]
    public void CmdSendChatEntry(ChatEntry c)
    {
        GameStateInterface.instance.AddChatEntry(c);
    }

    [ClientRpc]
    public void RpcUpdateView()
    {
        // Every client's copy receives the RPC; only the owner reloads its user and redraws.
        if (!isLocalPlayer)
        {
            Debug.Log("Not local");
            return;
        }
        // Needs connectionID already set by RpcSetID.
        user = GameStateInterface.instance.userLookup[connectionID];
        
        hyperChat.RedrawChat();
    }

    [ClientRpc]
    public void RpcSetID(int id)
    {
        if (!isLocalPlayer)
        {
            Debug.Log("Not local");
            return;
        }
        connectionID = id;
    }

    public void ChangeRoom(int room)
    {
        Debug.Log($"Changing room:  {room}");
        // Local change only; the server's record is updated by CmdSetUserRoom.
        user.room = room;
        hyperChat.RedrawChat();
    }
    #endregion

    #region MODERATOR COMMANDS
    
    /// <summary>
    /// If the incoming string is a correct method, trigger that. 
    /// </summary>
    public void HandleModCommand(string s)
    {
        // Case-insensitive prefix match, so "/roomsx" also reaches CmdRooms, and unmatched text is
        // ignored. Commands with an argument get the full string and parse it themselves.
        if (s.ToLower().StartsWith("/rooms"))
        {
            CmdRooms();
        }
        else if (s.ToLower().StartsWith("/breakout"))
        {
            CmdBreakout(s);
        }
        else if (s.ToLower().StartsWith("/endbreakout"))
        {
            CmdEndBreakout();
        }
        else if (s.ToLower().StartsWith("/join"))
        {
            CmdJoin(s);
        }
        else if (s.ToLower().StartsWith("/chatall"))
        {
            CmdChatAll(s);
        }
        else if (s.ToLower().StartsWith("/summarize"))
        {
            CmdSummarize(s);
        }
        else if (s.ToLower().StartsWith("/propagate"))
        {
            CmdPropagate();
        }
        else if (s.ToLower().StartsWith("/newround"))
        {
            CmdNewRound();
        }
        else if (s.ToLower().StartsWith("/newtopic"))
        {
            CmdNewTopic();
        }
        else if (s.ToLower().StartsWith("/newsession"))
        {
            CmdNewSession();
        }
        else if (s.ToLower().StartsWith("/clearchat"))
        {
            CmdClearChat();
        }
    }

    // Commands run on the server, so the sender's role is checked there.
    private bool IsModerator()
    {
        // connectionToClient is set only on the server, so the role is read from the server's
        // lookup rather than from client input.
        return GameStateInterface.instance.userLookup[connectionToClient.connectionId].userType == UserType.Moderator;
    }

    [Command]
    private void CmdRooms()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.ListRooms();
    }
    [Command]
    private void CmdBreakout(string s)
    {
        if (!IsModerator()) return;
        try
        {
            // Second space-separated token: "/breakout 3" gives room 3. A missing token or
            // non-number throws and is logged by the catch.
            var roomString = s.Split(' ')[1];
            int room = int.Parse(roomString);
            Debug.Log($"Converted: {room}");
            GameStateInterface.instance.Breakout(room);
            GameStateInterface.instance.ListRooms();
            Debug.Log($"Converted: {room}, Added rooms");
        }
        catch
        {
            Debug.Log("Second argument not convertible to int: " + s);
        }
    }

    [Command]
    private void CmdEndBreakout()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.EndBreakout();
        GameStateInterface.instance.ListRooms();
    }

    [Command]
    private void CmdJoin(string s)
    {
        if (!IsModerator()) return;
        try
        {
            var roomString = s.Split(' ')[1];
            int room = int.Parse(roomString);
            Debug.Log($"Attempting to join: {room}");
            // A missing room is only logged; the move still happens.
            if (!GameStateInterface.instance.rooms.Contains(room))
            {
                Debug.Log("Room doesn't yet exist");
            }
            GameStateInterface.instance.UpdateUserRoom(connectionToClient.connectionId, room);
        }
        catch
        {
            Debug.Log("Not able to join room, or argument not convertible to int: " + s);
        }
    }

    [Command]
    private void CmdChatAll(string s)
    {
        if (!IsModerator()) return;
        try
        {
            // Drops "/chatall" and the space after it, nine characters: "/chatall hi" sends "hi".
            // A bare "/chatall" is eight long, so Remove throws into the catch.
            var message = s.Remove(0, 9);
            Debug.Log("Attempting to send to all: " + message);
            
            ChatEntry c = new ChatEntry(message, GameStateInterface.instance.userLookup[connectionToClient.connectionId], 0, false);
            
            GameStateInterface.instance.SendToAllRooms(c);
        }
        catch
        {
            Debug.Log("Not able to join room, or argument not convertible to int: " + s);
        }
    }

    [Command]
    private void CmdSummarizeTest()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.SummarizeTest();
    }
    
    [Command]
    private void CmdSummarize(string s)
    {
        if (!IsModerator()) return;
        try
        {
            // Parsed like CmdBreakout: "/summarize 2" targets room 2.
            var roomString = s.Split(' ')[1];
            int room = int.Parse(roomString);
            Debug.Log($"Attempting to summarize: {room}");
            GameStateInterface.instance.SummarizeRoom(room);
        }
        catch
        {
            Debug.Log("Not able to summarize room, or argument not convertible to int: " + s);
        }
    }
    
    [Command]
    private void CmdPropagate()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.Propagate();
    }
    
    [Command]
    private void CmdNewRound()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.IncrementRound();
    }
    
    [Command]
    private void CmdNewTopic()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.IncrementTopic();
    }
    
    [Command]
    private void CmdNewSession()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.ResetServer();
    }

    [Command]
    private void CmdClearChat()
    {
        if (!IsModerator()) return;
        GameStateInterface.instance.ClearClientHistory();
    }
    
    #endregion
}
