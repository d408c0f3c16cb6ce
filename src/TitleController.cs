/*
 * Title screen that builds the local User. Start gives it a random ID and color and disables
 * submission, typing a non-empty name enables the submit button, and a key chord toggles moderator
 * status. Submitting stores the name and hands the user to HyperChatController.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class TitleController : MonoBehaviour
{
    public User user;
    
    [Header("References")] 
    public TMP_InputField usernameInput;
    public TMP_Text moderatorCallout;
    public Button submitButton;
    public NetworkManager network;
    public HyperChatController hyperChat;
    public TMP_Text usernameQuestion;
    
    void Start()
    {
        submitButton.interactable = false;
        user = new User();
        user.AssignUniqueID();
        moderatorCallout.alpha = 0.0f;
    }

    void Update()
    {
        // Shift+M+O+D for mod. 
        if (Input.GetKeyDown(KeyCode.LeftShift) & Input.GetKey(KeyCode.M) & Input.GetKey(KeyCode.O) & Input.GetKey(KeyCode.D))
        {
            TriggerMod();
        }
    }

    private void TriggerMod()
    {
        if (user.userType == UserType.Standard)
        {
            user.userType = UserType.Moderator;
            moderatorCallout.alpha = 1.0f;
        }
        else
        {
            user.userType = UserType.Standard;
            moderatorCallout.alpha = 0.0f;
        }
    }

    public void OnUpdateUsername(string username)
    {
        if (username.Length > 0)
        {
            submitButton.interactable = true;
        }
        else
        {
            submitButton.interactable = false;
        }
    }

    public void OnSubmitUsername()
    {
        usernameQuestion.text = "Welcome, " + usernameInput.text + ".";
        user.username = usernameInput.text;
        
        // Activated before Init is called on it, then the title screen hides itself.
        hyperChat.gameObject.SetActive(true);
        hyperChat.Init(user);
        
        this.gameObject.SetActive(false);
    }
}
