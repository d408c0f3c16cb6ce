/*
 * Shows a member count and one text entry per non-empty username, pooling entries spawned from the
 * Username Entry resource.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UserListController : MonoBehaviour
{
    [Header("Readouts")]
    public List<string> usernames;
    
    [Header("Resources")]
    public TMP_Text userCounter;
    public Transform usernameListContainer;
    public List<TMP_Text> usernameList;
    public GameObject usernamePrefab;

    void Start()
    {
        usernamePrefab = (GameObject) Resources.Load("Username Entry");
    }

    void Update()
    {
        
    }

    public void SetUsernames(List<string> usernameList)
    {
        // The caller's list is kept by reference, so removing blank names also changes it.
        usernames = usernameList;
        usernames.RemoveAll(delegate(string o) { return o == ""; });
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        userCounter.text = $"MEMBERS ({usernames.Count})";
        // Entries are added, or destroyed from the front, until counts match: 3 entries and 5
        // names spawns 2. Texts are then set by index.
        while (usernameList.Count < usernames.Count)
        {
            var newUsernameButton = Instantiate(usernamePrefab, usernameListContainer);
            usernameList.Add(newUsernameButton.GetComponent<TMP_Text>());
        }        
        while (usernameList.Count > usernames.Count)
        {
            Destroy(usernameList[0].gameObject);
            usernameList.Remove(usernameList[0]);
        }        
        for (int i = 0; i < usernames.Count; i++)
        {
            usernameList[i].text = usernames[i];
        }
    }
}
