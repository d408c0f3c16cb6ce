using Mirror;
using TMPro;
using UnityEngine;


// players will send messages via the henceforth defined struct over the 
// NetworkMessageHandler

// also all these methods are client sided

public class Messager : MonoBehaviour
{
    public struct UserLoginMessage : NetworkMessage
    {
        public User user;
    }
    public struct ChatEntryMessage: NetworkMessage
    {
        public User user;
        public ChatEntry chatEntry;
    }
    public void SendUserLogin(User u)
    {
        UserLoginMessage message = new UserLoginMessage
        {
            user = u
        };
        NetworkClient.Send(message);
        Debug.Log($"UserLogin sent: {message}");
    }

    public void SendUserLogin(User u, ChatEntry c)
    {
        ChatEntryMessage message = new ChatEntryMessage
        {
            user = u,
            chatEntry = c
        };
        NetworkClient.Send(message);
        Debug.Log($"Chat Message sent: {message}");
    }
}
