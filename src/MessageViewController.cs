/*
 * Keeps a scroll view of chat entries in step with a list. Each entry becomes an instantiated
 * prefab under content, and RedrawChat reuses, adds or trims those children instead of rebuilding
 * them all. Layout rebuilds can run immediately or be deferred to the next Update through
 * redrawNextFrame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageViewController : MonoBehaviour
{   

    private List<ChatEntry> messages = new List<ChatEntry>();
    public Transform content;
    private GameObject chatEntryPrefab;
    public bool redrawNextFrame;


    private void Start() 
    {
        chatEntryPrefab = Resources.Load("Chat Entry") as GameObject;    
    }
    

    private void Update() 
    {
        if (redrawNextFrame)
        {
            this.ForceRedraw();
            redrawNextFrame = false;
        }
    }


    public void AddChat(ChatEntry c, bool redraw = true)
    {
        messages.Add(c);
        GameObject n_chat = Instantiate(chatEntryPrefab, this.content);
        ChatViewController viewController = n_chat.GetComponent<ChatViewController>();
        viewController.SetChatMessage(c);

        if (redraw)
            this.ForceRedraw();

    }


    public void ForceRedraw()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
    }


    /// <summary>
    /// Clears the chat
    /// </summary>
    public void ClearChat()
    {
        foreach (Transform child in this.content)
        {
            Destroy(child.gameObject);
        }
    }


    /// <summary>
    /// Redraws the chat with the list provided
    /// </summary>
    public void RedrawChat(List<ChatEntry> entries)
    {
        // Naive approach to expand or contract chat size as necessary
        ChatEntry empty = new ChatEntry();
        empty.user = new User();

        int missingChats = entries.Count - content.childCount;
        for (int i = 0; i < missingChats; i++)
        {
            // Placeholders skip the per-add layout pass, and a single rebuild runs after all
            // entries are set. Each placeholder is also appended to messages.
            this.AddChat(empty, false);
        }

        // Destroy only takes effect at the end of the frame, so childCount stays fixed while this
        // loop runs and the surplus is removed from the end. For example, 8 children and 5 entries
        // destroy indices 7, 6 and 5.
        for (int i = 0; i < content.childCount - entries.Count; i++)
        {
            Destroy(content.GetChild(content.childCount - 1 - i).gameObject);
        }

        ChatViewController[] children = content.GetComponentsInChildren<ChatViewController>();
        // Children destroyed above are still returned by this call, so the bound limits updates to
        // the first entries.Count children.
        for (int i = 0; i < Mathf.Min(children.Length, entries.Count); i++)
        {   
            try
            {
                children[i].SetChatMessage(entries[i]);
            }
            catch
            {   
                Debug.LogError($"Error: index out of range. But why? {children.Length} {i} {entries.Count}");
            }
        }
        this.ForceRedraw();

    }

}
