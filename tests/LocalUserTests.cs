/*
 * Drives the host scene as its local user and checks the static game state and the screen text.
 * Each line passes through SceneTest.Type, which waits three frames after it. The tests cover the
 * startup spawn, the username title, the moderator key chord, sending chat, the members panel
 * following the room, and the disconnect countdown and re-login.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalUserTests : SceneTest
{
    [Fact]
    public void StartSpawnsServerObjectsAndTheLocalPlayer()
    {
        // The base constructor has already started the host and run three frames, so these spawned
        // clones exist before any test body runs.
        Assert.NotNull(GameObject.Find("GameStateInterface(Clone)"));
        Assert.NotNull(GameObject.Find("DatabaseAccessor(Clone)"));
        Assert.True(GameObject.Find("Player [connId=0]").GetComponent<Player>().isLocalPlayer);
        // Key -1000 holds the global observer, which later tests see beside the local user at key
        // 0.
        Assert.Equal("Global Observer", Game.userLookup[-1000].username);
        Assert.Contains("Reconnected Successsfully!", scene.Screen());
    }

    [Fact]
    public void TitleSubmitsOnlyANonEmptyUsername()
    {
        // An empty line leaves the submit button disabled and the question on screen.
        Type("");
        Assert.False(scene.title.submitButton.interactable);
        Assert.Contains("What's your username?", scene.Screen());

        Type("ann");
        Assert.Equal("Welcome, ann.", scene.title.usernameQuestion.text);
        Assert.False(scene.title.gameObject.activeSelf);
        Assert.Equal("ann", Game.userLookup[0].username);
        // The count of two is ann plus the global observer.
        Assert.Contains("Global Room\nMEMBERS (2)\nann\nGlobal Observer", scene.Screen());
    }

    [Fact]
    public void ShiftMODTogglesModeratorAndCallout()
    {
        Assert.Equal(UserType.Standard, scene.title.user.userType);
        Assert.DoesNotContain("Moderator mode", scene.Screen());
        // The bracketed line is typed as a key chord with left shift held, and typing it again
        // switches back to standard.
        Type("[LeftShift M O D]");
        Assert.Equal(UserType.Moderator, scene.title.user.userType);
        Assert.Contains("Moderator mode", scene.Screen());
        Type("[LeftShift M O D]");
        Assert.Equal(UserType.Standard, scene.title.user.userType);
        Assert.DoesNotContain("Moderator mode", scene.Screen());
    }

    [Fact]
    public void ReturnSendsTheLineInTheUsersColour()
    {
        // The trailing empty line adds no entry, so hello is the only entry in the history.
        Type("ann", "hello", "");
        Assert.Single(Game.chatLogHistory);
        Assert.Contains("<b>ann:</b> hello", scene.Screen());
        var entry = Object.FindObjectsOfType<ChatViewController>().Single();
        Assert.Equal(scene.title.user.GetColor(), entry.GetComponent<Image>().color);
    }

    [Fact]
    public void AStandardUsersSlashLineIsPlainChat()
    {
        Type("ann", "/rooms");
        Assert.Equal("/rooms", Game.chatLogHistory.Single().message);
        Assert.Contains("<b>ann:</b> /rooms", scene.Screen());
    }

    [Fact]
    public void MembersAndRoomNameFollowTheRoom()
    {
        // A line starting with @bob posts as a second participant named bob, who then appears in
        // the member list.
        Type("[LeftShift M O D]", "mod", "@bob hi");
        Assert.Contains("MEMBERS (3)\nmod\nGlobal Observer\nbob", scene.Screen());

        Type("/join 1");
        // No breakout has run, so the moderator is the only member of room 1 and bob stays behind.
        Assert.Contains("Room 1\nMEMBERS (1)\nmod\n", scene.Screen());
        Assert.Single(Object.FindObjectsOfType<UserListController>().Single().usernameList);
        Assert.DoesNotContain("bob", scene.Screen());
    }

    [Fact]
    public void TheBarCountsDownWhenDroppedAndSetsTheUserAgainWhenBack()
    {
        Type("ann");
        string log = Logged(() =>
        {
            // Only the client stops while the server keeps running, and the log below shows it
            // refusing to reconnect.
            scene.manager.StopClient();
            scene.Frames(1);
            Assert.Contains("You've been disconnected!\nTrying to reconnect in 1 seconds...", scene.Screen());
            scene.Frames(40);
            Assert.Contains("Trying to reconnect in 5 seconds...", scene.Screen());
        });
        Assert.Contains("Is server; NOT RECONNECTING", log);
        Assert.False(Object.FindObjectsOfType<Animator>().Single().GetBool("Connected"));
        // The local user's entry at key 0 is dropped while disconnected.
        Assert.False(Game.userLookup.ContainsKey(0));

        scene.manager.StartClient();
        scene.Frames(3);
        Assert.Contains("Reconnected Successsfully!", scene.Screen());
        Assert.True(Object.FindObjectsOfType<Animator>().Single().GetBool("Connected"));
        // After the client restarts, ann is set again at key 0 without the name being retyped.
        Assert.Equal("ann", Game.userLookup[0].username);
    }
}
