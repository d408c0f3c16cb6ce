/*
 * Shows one chat entry, with the user's color on an image and a bold username before the message
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChatViewController : MonoBehaviour
{
    public Image userImage;
    public TMP_Text text;
    private ChatEntry chat;

    public void SetChatMessage(ChatEntry c)
    {
        chat = c;
        userImage.color = chat.user.GetColor();
        text.text = "<b>" + chat.user.username + ":</b> " + chat.message;

        // Rebuilds the layout at once so the row's size fits the new text in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
    }


}
