/*
 * Serializable chat message with its author, room, round, topic and timestamp.
 */
using System;

[System.Serializable]
public class ChatEntry {
    public User user;
    public int room;
    public int round;
    public int topic;
    public float timestamp;
    public string message = "";
    /// <summary>
    /// Stays true when built with the empty constructor, while the message constructor defaults it
    /// to false.
    /// </summary>
    public bool modOnly = true;

    public ChatEntry() {}

    public ChatEntry(string message, User user, int room = 0, bool modOnly = false) {
        this.message = message;
        this.user = user;
        this.room = room;
        this.modOnly = modOnly;
    }
}
