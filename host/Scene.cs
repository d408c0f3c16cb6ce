/*
 * Builds the chat's objects in code, runs engine frames and turns typed lines into engine actions.
 * The constructor resets the static engine and registers prefab recipes by name. It then creates
 * the network manager, the chat app tree and the title panel, and fills the fields that link them.
 * Type sends each line one way: a fixed key chord, an "@name text" line for a remote participant,
 * the username while the title panel is active, or else the chat input plus a Return press.
 * Pressed keys reach Input only in the next frame, so a Frames call has to follow any Type that
 * presses keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code what the engine's scene and prefab files would hold, runs its frames and takes the
/// lines that the start's users type (README, "Start").
/// </summary>
public class Scene
{
    public NewNetworkManager manager;
    public TitleController title;
    public HyperChatController hyperChat;
    readonly Dictionary<string, NetworkConnection> participants = new Dictionary<string, NetworkConnection>();

    public Scene()
    {
        // Engine state is static, so without this reset a second Scene would keep the first one's
        // objects, prefabs, pressed keys and clock.
        Engine.Reset();
        // Prefabs stay outside the scene roots, so they get no frames; each Instantiate runs the
        // recipe on a fresh clone.
        Engine.Prefab("GameStateInterface", o => { o.AddComponent<NetworkIdentity>(); o.AddComponent<GameStateInterface>(); });
        Engine.Prefab("DatabaseAccessor", o => { o.AddComponent<NetworkIdentity>(); o.AddComponent<DatabaseAccessor>(); });
        Engine.Prefab("Chat Entry", o =>
        {
            var view = o.AddComponent<ChatViewController>();
            view.userImage = o.AddComponent<Image>();
            view.text = Child(o, "Text").AddComponent<TMP_Text>();
        });
        Engine.Prefab("Username Entry", o => o.AddComponent<TMP_Text>());
        var playerPrefab = Engine.Prefab("Player", o => { o.AddComponent<NetworkIdentity>(); o.AddComponent<Player>(); o.AddComponent<Messager>(); });

        var network = new GameObject("NetworkManager");
        network.AddComponent<NetworkSettings>();
        manager = network.AddComponent<NewNetworkManager>();
        manager.playerPrefab = playerPrefab;

        var panel = new GameObject("Title");
        var app = new GameObject("App");
        // AddComponent runs Awake at once, before the fields below are set; Start waits for the
        // first frame, after all the wiring is done.
        hyperChat = app.AddComponent<HyperChatController>();
        hyperChat.roomName = Text(app, "Room Name", "");
        hyperChat.inputField = Child(app, "Chat Input").AddComponent<TMP_InputField>();
        var messages = Child(app, "Message View").AddComponent<MessageViewController>();
        messages.content = Child(messages.gameObject, "Content").transform;
        var users = Child(app, "User List").AddComponent<UserListController>();
        users.userCounter = Text(users.gameObject, "Counter", "");
        users.usernameListContainer = Child(users.gameObject, "Container").transform;
        users.usernameList = new List<TMP_Text>();
        users.usernames = new List<string>();
        var bar = Child(app, "Connecting Bar");
        bar.AddComponent<Animator>();
        bar.AddComponent<ConnectingBarController>().secondsBetweenConnectionAttempts = 5;
        Text(bar, "Status", "");

        title = panel.AddComponent<TitleController>();
        title.usernameQuestion = Text(panel, "Username Question", "What's your username?");
        title.usernameInput = Child(panel, "Username Input").AddComponent<TMP_InputField>();
        title.submitButton = Child(panel, "Submit").AddComponent<Button>();
        title.moderatorCallout = Text(panel, "Moderator Callout", "Moderator mode (Shift+M+O+D to leave)");
        title.network = manager;
        title.hyperChat = hyperChat;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    static TMP_Text Text(GameObject parent, string name, string text)
    {
        var label = Child(parent, name).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Runs frames at about the engine's pace.
    /// </summary>
    public void Frames(int count)
    {
        // The 10 ms sleep lets the stopwatch behind Time.time advance between frames, so each
        // frame sees roughly real elapsed time.
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Every active, visible text of the scene, in order.
    /// </summary>
    public string Screen()
    {
        // Only active objects are walked, depth first in root order, and hidden (alpha 0) or empty
        // texts are dropped; for example, with the title panel inactive, its question and callout
        // are left out.
        return string.Join("\n", Object.FindObjectsOfType<TMP_Text>().Where(t => t.alpha > 0 && t.text.Length > 0).Select(t => t.text));
    }

    /// <summary>
    /// One typed line: keys, a participant's chat, the username on the title screen, else a chat line.
    /// </summary>
    public void Type(string line)
    {
        if (line == "[LeftShift M O D]")
        {
            Engine.Press(KeyCode.LeftShift, KeyCode.M, KeyCode.O, KeyCode.D);
        }
        else if (line.StartsWith("@"))
        {
            // With a limit of 2, "@ann hi there" gives ann and "hi there". "@ann" gives only ann,
            // so the text is empty and ann leaves.
            string[] parts = line.Substring(1).Split(' ', 2);
            Participant(parts[0], parts.Length > 1 ? parts[1] : "");
        }
        else if (title.gameObject.activeSelf)
        {
            // Setting the text and then calling the change handler stands in for typing; submit
            // happens only if the handler left the button interactable.
            title.usernameInput.text = line;
            title.OnUpdateUsername(line);
            if (title.submitButton.interactable)
            {
                title.OnSubmitUsername();
            }
        }
        else
        {
            // The line waits in the input field until the Return press reaches Input in the next
            // frame.
            hyperChat.inputField.text = line;
            Engine.Press(KeyCode.Return);
        }
    }

    /// <summary>
    /// Participant name says text, connected on first use as a standard user; with no text it leaves.
    /// </summary>
    public void Participant(string name, string text)
    {
        if (text.Length == 0)
        {
            if (participants.Remove(name, out var leaving))
            {
                manager.DisconnectRemote(leaving);
            }
            return;
        }
        if (!participants.TryGetValue(name, out var conn))
        {
            // Remote connection ids start at 1; the host's own connection is 0.
            conn = participants[name] = manager.ConnectRemote();
            var user = new User();
            user.AssignUniqueID();
            user.username = name;
            conn.identity.GetComponent<Player>().CmdSetUser(user);
        }
        // Built as HyperChatController.SubmitChat builds a chat.
        User u = GameStateInterface.instance.userLookup[conn.connectionId];
        // The sender's user is read back from the server's lookup by connection id, not taken from
        // the User built above.
        conn.identity.GetComponent<Player>().CmdSendChatEntry(new ChatEntry(text, u, u.room, false));
    }
}
