/*
 * Covers the features that reach outside the chat. These are ChatGPT summaries, propagation
 * between breakout rooms, saving the session log under the folder SceneTest gives the database, a
 * timed backup, direct network calls and a load tester. Summary prompts are found by the Asked
 * prefix, and their replies are posted as entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class ServiceTests : SceneTest
{
    const string Asked = "Asked ChatGPT:\n";

    [Fact]
    public void SummarizeAsksChatGPTAboutTheRoomAndPostsTheReply()
    {
        Type("[LeftShift M O D]", "mod", "@bob cats are best", "/summarize 0");
        // Bob's line is entry 0, the mod-only prompt is entry 1 and the reply is entry 2.
        ChatEntry query = Game.chatLogHistory[1], reply = Game.chatLogHistory[2];
        Assert.True(query.modOnly);
        Assert.StartsWith(Asked, query.message);
        Assert.EndsWith("\nbob: cats are best\n", query.message);
        Assert.Equal("ChatGPT 3.5", reply.user.username);
        // The test asks again with the prompt text after the prefix and expects the same reply
        // that was posted.
        Assert.Equal(ChatGPTInterface.GetCompletion(query.message.Substring(Asked.Length)).Result, reply.message);
        Assert.Contains("<b>ChatGPT 3.5:</b> " + reply.message, scene.Screen());
    }

    [Fact]
    public void AnUnsuccessfulCompletionGivesNotCompleted()
    {
        Assert.Equal("Not completed", ChatGPTInterface.GetCompletion("").Result);
    }

    [Fact]
    public void SummariesTakeOnlyPeoplesEntriesOfTheCurrentRoundAndTopic()
    {
        // The second summary is the one checked, so its prompt must leave out the first summary's
        // prompt and reply.
        Type("[LeftShift M O D]", "mod", "@bob old round", "/newround", "@bob old topic", "/newtopic", "what now?", "@bob new", "/summarize 0", "/summarize 0");
        ChatEntry lastQuery = Game.chatLogHistory.Last(c => c.message.StartsWith(Asked));
        // Bob's lines from the old round and old topic are left out, and the moderator's line
        // carries "(mod)".
        Assert.EndsWith(": \nmod (mod): what now?\nbob: new\n", lastQuery.message);
    }

    [Fact]
    public void PropagateHasEachObserverTellTheNextRoom()
    {
        Type("[LeftShift M O D]", "mod", "@bob hi", "@cat hi", "/breakout 2", "@bob tea is best", "@cat coffee is best", "/propagate");
        int bobsRoom = Game.userLookup[1].room, catsRoom = Game.userLookup[2].room;
        // Each room's observer posts its room's lines into the other room, so bob's line reaches
        // cat's room and cat's line reaches bob's.
        Assert.Contains("bob: tea is best", Entries(catsRoom).Single(c => c.user.username == $"Room Observer {bobsRoom}").message);
        Assert.Contains("cat: coffee is best", Entries(bobsRoom).Single(c => c.user.username == $"Room Observer {catsRoom}").message);
        Assert.Equal(4, Entries(0).Count(c => c.modOnly && c.message.StartsWith("Received from ChatGPT:\n")));
    }

    [Fact]
    public void NewSessionUploadsTheLogAndStartsAfresh()
    {
        Type("[LeftShift M O D]", "mod", "@bob hi", "/breakout 1", "hello", "/newround");
        string oldSession = Game.sessionID;
        // Sent through a player that isn't the moderator's, the command leaves the session and its
        // four entries alone.
        GameObject.Find("Player [connId=1]").GetComponent<Player>().HandleModCommand("/newsession");
        Assert.Equal(oldSession, Game.sessionID);
        Assert.Equal(4, Game.chatLogHistory.Count);
        Type("/newsession");
        var saved = JsonConvert.DeserializeObject<List<ChatEntry>>(File.ReadAllText(Path.Combine(databaseFolder, "HyperChat", oldSession, "ChatLog.json")));
        // Only the first line of each entry is compared, because the rooms list runs over several
        // lines.
        Assert.Equal(new[] { "hi", "Welcome to Chat Room 1", "ROOMS LIST:", "hello" }, saved.Select(c => c.message.Split('\n')[0]));
        // After the upload, the log, the view and the rooms start over, bob returns to room 0, and
        // a new session identifier starts at round 0.
        Assert.Empty(Game.chatLogHistory);
        Assert.Empty(Game.chatLog);
        Assert.Equal(new[] { 0 }, Game.rooms);
        Assert.Equal(0, Game.userLookup[1].room);
        Assert.NotEqual(oldSession, Game.sessionID);
        Assert.Equal(0, Game.round);
    }

    [Fact]
    public void BackupUploadsNewEntriesOnceTheCheckInTimeHasPassed()
    {
        Type("[LeftShift M O D]", "mod", "hello");
        var database = UnityEngine.Object.FindObjectsOfType<DatabaseAccessor>().Single();
        string file = Path.Combine(databaseFolder, "HyperChat", Game.sessionID, "ChatLog.json");
        Assert.False(File.Exists(file));

        Type("again");
        // Moving the last check-in back 16 seconds lets the next frame's upload check pass.
        database.timeToUpload.lastCheckIn = DateTime.UtcNow.AddSeconds(-16);
        scene.Frames(1);
        var saved = JsonConvert.DeserializeObject<List<ChatEntry>>(File.ReadAllText(file));
        Assert.Equal(new[] { "hello", "again" }, saved.Select(c => c.message));

        File.Delete(file);
        // No entries were added since the last upload, so passing the check-in time again writes
        // no file.
        database.timeToUpload.lastCheckIn = DateTime.UtcNow.AddSeconds(-16);
        scene.Frames(1);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void NetworkMessagesReachTheServersHandlers()
    {
        var player = GameObject.Find("Player [connId=0]").GetComponent<Player>();
        var user = new User("ann", Color.yellow, UserType.Standard);
        player.LoginUser(user);
        // The server stores the very User instance passed to LoginUser, not a copy.
        Assert.Same(user, Game.userLookup[0]);

        var entry = new ChatEntry("sent as a message", user);
        player.GetComponent<Messager>().SendUserLogin(user, entry);
        Assert.Same(entry, Game.chatLogHistory.Single());
    }

    [Fact]
    public void LoadTesterFloodsRandomRoomsFromTheLocalPlayer()
    {
        Type("[LeftShift M O D]", "mod");
        var tester = new GameObject("Load Tester").AddComponent<LoadTester>();
        tester.rooms = 2;
        scene.Frames(30);
        Assert.NotEmpty(Game.chatLogHistory);
        // Every entry in the history came from the tester, one for each message it counted.
        Assert.Equal(tester.numMessagesSubmitted, Game.chatLogHistory.Count);
        Assert.All(Game.chatLogHistory, c =>
        {
            Assert.StartsWith("This is a test: ", c.message);
            Assert.Equal("Load Tester + ", c.user.username);
            // Setting rooms to 2 keeps each random room at 0 or 1.
            Assert.InRange(c.room, 0, 1);
        });
    }
}
