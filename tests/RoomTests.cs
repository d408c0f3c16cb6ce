/*
 * Exercises the moderator's room commands. Each test first types the mod chord and logs in as mod,
 * then adds participants with @name lines and issues slash commands. It then checks the rooms
 * list, each user's room, the entries of each room and the screen.
 */
using System.Linq;
using Xunit;

public class RoomTests : SceneTest
{
    [Fact]
    public void ParticipantsJoinWithTheRecentEntriesChatAndLeave()
    {
        Type("[LeftShift M O D]", "mod", "welcome");
        // Bob's first line brings him in with the room's recent entries, here only the welcome
        // line.
        string log = Logged(() => Type("@bob hi"));
        Assert.Contains("Adding 1 messages to this client's gamestateinterface", log);
        Assert.Equal("bob", Game.userLookup[1].username);
        Assert.Contains("<b>bob:</b> hi", scene.Screen());

        // A bare @bob with no text removes bob from the user table and the member list.
        Type("@bob");
        Assert.False(Game.userLookup.ContainsKey(1));
        Assert.DoesNotContain("\nbob\n", scene.Screen());
    }

    [Fact]
    public void RoomsListIsSeenByModeratorsOnly()
    {
        Type("[LeftShift M O D]", "mod", "/rooms");
        Assert.True(Game.chatLogHistory.Single().modOnly);
        // The two users in room 0 are mod and the global observer.
        Assert.Contains("ROOMS LIST:\n -> Room 0 | 2 users | 0 messages | 0 recent messages", scene.Screen());

        Type("@bob hi");
        // Demoting the moderator directly and waiting two frames hides the mod-only rooms list,
        // while plain chat stays visible.
        Game.userLookup[0].userType = UserType.Standard;
        scene.Frames(2);
        Assert.DoesNotContain("ROOMS LIST", scene.Screen());
        Assert.Contains("<b>bob:</b> hi", scene.Screen());
    }

    [Fact]
    public void BreakoutSpreadsStandardUsersOverNewRoomsWithObservers()
    {
        Type("[LeftShift M O D]", "mod", "@bob hi", "@cat hi", "@dan hi", "/breakout 2");
        // The two breakout rooms are numbered 1 and 2 after room 0, and each gets a welcome entry
        // and an observer keyed -1000 minus its number. The moderator stays in room 0.
        Assert.Equal(new[] { 0, 1, 2 }, Game.rooms);
        Assert.Equal("Welcome to Chat Room 2", Entries(2).Single().message);
        Assert.Equal("Room Observer 1", Game.userLookup[-1001].username);
        Assert.Equal(2, Game.userLookup[-1002].room);
        Assert.Equal(0, Game.userLookup[0].room);
        // The query is lazy, so the assertion after the second breakout reads the users' new
        // rooms.
        var rooms = new[] { 1, 2, 3 }.Select(id => Game.userLookup[id].room);
        Assert.Equal(new[] { 1, 2 }, rooms.Distinct().OrderBy(r => r));

        Type("/breakout 3");
        Assert.Equal(new[] { 0, 1, 2, 3 }, Game.rooms);
        Assert.Equal("Room Observer 3", Game.userLookup[-1003].username);
        // With three rooms and three standard users, each user lands in a different room.
        Assert.Equal(new[] { 1, 2, 3 }, rooms.OrderBy(r => r));
    }

    [Fact]
    public void BreakoutWithABadCountChangesNothing()
    {
        Type("[LeftShift M O D]", "mod", "@bob hi");
        // A count that isn't an integer is only logged, and the rooms and bob's room stay as they
        // were.
        string log = Logged(() => Type("/breakout x"));
        Assert.Contains("Second argument not convertible to int: /breakout x", log);
        Assert.Equal(new[] { 0 }, Game.rooms);
        Assert.Equal(0, Game.userLookup[1].room);
    }

    [Fact]
    public void EndBreakoutBringsEveryoneBackAndRemovesObservers()
    {
        Type("[LeftShift M O D]", "mod", "@bob hi", "/breakout 2", "/join 2", "/endbreakout");
        Assert.Equal(new[] { 0 }, Game.rooms);
        Assert.All(Game.userLookup.Values, u => Assert.Equal(0, u.room));
        // Only the global observer, mod and bob remain, because the room observers -1001 and -1002
        // are removed.
        Assert.Equal(new[] { -1000, 0, 1 }, Game.userLookup.Keys.OrderBy(k => k));
        Assert.Contains("Global Room", scene.Screen());
    }

    [Fact]
    public void JoinMovesTheModeratorToTheRoom()
    {
        Type("[LeftShift M O D]", "mod", "@bob hi", "/breakout 1", "/join 1");
        Assert.Equal(1, Game.userLookup[0].room);
        // The panel shows room 1's welcome entry and its members: the moderator who joined, bob
        // and that room's observer.
        Assert.Contains("Room 1\n<b>System:</b> Welcome to Chat Room 1\nMEMBERS (3)\nmod\nbob\nRoom Observer 1", scene.Screen());
    }

    [Fact]
    public void ChatAllPostsTheTextInEveryRoom()
    {
        Type("[LeftShift M O D]", "mod", "/breakout 2", "/chatall hello rooms");
        Assert.All(new[] { 0, 1, 2 }, r => Assert.Equal("hello rooms", Entries(r).Last().message));
    }

    [Fact]
    public void NewRoundAndNewTopicNumberLaterEntries()
    {
        Type("[LeftShift M O D]", "mod", "first", "/newround", "second", "/newtopic", "third");
        // The slash commands add no entries. First is tagged (0, 0), /newround raises the round
        // for second, and /newtopic raises the topic for third.
        Assert.Equal(new[] { (0, 0), (1, 0), (1, 1) }, Game.chatLogHistory.Select(c => (c.round, c.topic)));
    }

    [Fact]
    public void ClearChatEmptiesTheViewAndKeepsTheServerLog()
    {
        Type("[LeftShift M O D]", "mod", "one", "two", "/clearchat");
        // chatLog is the cleared view, while chatLogHistory still holds both lines.
        Assert.Empty(Game.chatLog);
        Assert.Equal(2, Game.chatLogHistory.Count);
        Assert.DoesNotContain("<b>mod:</b>", scene.Screen());
    }
}
