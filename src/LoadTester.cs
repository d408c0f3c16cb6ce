/*
 * Simulates chat load from a client. Each frame it first waits until the game state object and the
 * local Player both exist, then sends bursts of chat messages through that player's command. Until
 * both are found, Update does one lookup per frame and returns, so sending starts a few frames
 * after spawning.
 */
using UnityEngine;

public class LoadTester : MonoBehaviour
{   

    public int numMessagesSubmitted;
    private GameStateInterface gameState;
    private Player player;

    public User user;
    [Range(0.05f, 1.0f)]
    public float likelihoodToEnd = 0.5f;
    [Range(1, 5)]
    public int rooms = 1;


    private void Start()
    {   
        user = new User();
        user.AssignUniqueID();
        user.username = "Load Tester + ";
    }

    private void FindGameState()
    {   
        Debug.Log("Searching For GameState");
        GameObject result = GameObject.Find("GameStateInterface(Clone)");

        if (result != null)
        {
            this.gameState = result.GetComponent<GameStateInterface>();
            Debug.Log("Found GameState");
        }
    }


    private void FindPlayer()
    {
        Debug.Log("Searching For Player");
        Player[] players = GameObject.FindObjectsOfType<Player>();
        foreach (Player p in players)
        {
            if (p.isLocalPlayer)
            {
                this.player = p;
                player.user = user;
                player.inactive = true;
                Debug.Log("Found Player");
            }
        }
    }


    private bool GetEnd()
    {
        // Ends the burst with probability likelihoodToEnd. With 0.5, a frame sends no message half
        // the time and one message on average; with 0.05, it sends about nineteen on average.
        return UnityEngine.Random.Range(0f, 1f) < likelihoodToEnd;
    }


    private void SetNewUsername()
    {
        this.user.username = "Load Tester + " + this.numMessagesSubmitted;
    }


    private void SubmitData()
    {
        bool endFlag = GetEnd();
        while (!endFlag)
        {   
            // The int overload of Random.Range excludes its upper bound, so rooms = 1 always
            // targets room 0 and rooms = 3 picks from rooms 0 to 2.
            ChatEntry c = new ChatEntry(
                $"This is a test: {numMessagesSubmitted} {UnityEngine.Random.Range(0f, 1f)}",
                user,
                UnityEngine.Random.Range(0, this.rooms)
            );
            Debug.Log("Submitting Data");
            player.CmdSendChatEntry(c);
            endFlag = GetEnd();
            numMessagesSubmitted++;
        }
    }


    private void Update()
    {
        if (gameState == null)
        {
            FindGameState();
            return;
        }

        if (player == null)
        {
            FindPlayer();
            return;
        }
        SubmitData();
    }



}
