using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

//base chat client which displays all chat entries based on gameStateInterface
//allow users to communicate with themselves and other users
//
//by default, the gameState does not exist until connected with client, so make sure gameState passes the ready flag to client here before running anything
//display default view at start
public class HyperChatController : MonoBehaviour
{
    [Header("Variables")]
    public bool ready;

    [Header("References")]
    public TMP_InputField inputField;
    public TMP_Text roomName;

    public Player localPlayer;
    MessageViewController messageViewController;
    UserListController userListController;

    public User userBackup;

    User localUser;

    //when player connects, tell server which user exists and see which user exists as well

    private void Start()
    {
        userListController = GetComponentInChildren<UserListController>();
        messageViewController = GetComponentInChildren<MessageViewController>();
    }
    void Update()
    {
        if (ready)
        {
            HandleInput();
            MaybeUpdateDisplay();
        }
    }

    public void Init(User u)
    {
        Debug.Log($"{localPlayer}, {u}");
        localPlayer.CmdSetUser(u);
        Debug.Log($"Connection set: {u.username}");
        ready = true;
        userBackup = u;
    }

    //if nonempty, send chat entry to local player, reset input field, scroll down in chat
    //send client message to the server that chat was sent
    void SubmitChat()
    {
        localUser = GameStateInterface.instance.userLookup[localPlayer.connectionID];
        if ((inputField.text).StartsWith("/") & localUser.userType == UserType.Moderator)
        {
            localPlayer.HandleModCommand(inputField.text);
        }
        else
        {
            ChatEntry newEntry = new ChatEntry(inputField.text, localUser, localUser.room, false);
            localPlayer.CmdSendChatEntry(newEntry);
        }
        ResetChatBox();
    }

    void ResetChatBox()
    {
        inputField.text = "";
        inputField.Select();
        inputField.ActivateInputField();
    }
    //handle when chat is sent
    void HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Return) && inputField.text.Length > 0)
        {
            SubmitChat();
        }
    }

    void MaybeUpdateDisplay()
    {
        if (GameStateInterface.instance != null && localPlayer != null)
        {
            RedrawChat();
        }
        else
        {
            Debug.Log("GameStateInterface not found");
        }
    }

    List<ChatEntry> lastDrawnEntries = new List<ChatEntry>();
    public void RedrawChat()
    {
        localUser = GameStateInterface.instance.userLookup[localPlayer.connectionID];

        var chatLogEntries = GameStateInterface.instance.chatLog.Where(o => o.room == localUser.room && (!o.modOnly || localUser.userType == UserType.Moderator)).ToList();
        chatLogEntries = GameStateInterface.GetLastChatEntries(chatLogEntries, 250);
        if (!chatLogEntries.SequenceEqual(lastDrawnEntries) || messageViewController.content.childCount != chatLogEntries.Count)
        {
            messageViewController.RedrawChat(chatLogEntries);
            messageViewController.redrawNextFrame = true;
            lastDrawnEntries = chatLogEntries;
        }

        List<string> userList = GameStateInterface.instance.GetUserList().Where(o => o.room == localUser.room).Select(o => o.username).ToList();
        userListController.SetUsernames(userList);

        roomName.text = localUser.room == 0 ? "Global Room" : $"Room {localUser.room}";
    }
}
