/*
 * Extends Mirror's NetworkManager so that starting a server spawns a shared GameStateInterface and
 * a DatabaseAccessor and registers the login and chat message handlers. Each added player is
 * reported to the game state through ConnectUser, and each disconnect through DisconnectUser with
 * its connection id. Most other overrides only call the base method or do nothing.
 */
using Mirror;
using UnityEngine;

public class NewNetworkManager : NetworkManager
{
    public GameStateInterface gameState;

    public DatabaseAccessor database;
    public override void OnValidate()
    {
        base.OnValidate();
    }

    public override void Awake()
    {
        base.Awake();
        // Runs after base.Awake and replaces any address set in the inspector, so clients connect
        // to localhost.
        networkAddress = "localhost";
    }
    public override void Start()
    {
        base.Start();
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
        // Logs a heartbeat once every 10000 frames, which is about every 167 seconds at 60 frames
        // per second.
        if (Time.frameCount % 10000 == 0)
        {
            Debug.Log($"NewNetworkManager is working, {(int)Time.fixedTime} seconds in, {Time.frameCount} frames");
        }
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
    public override void ConfigureHeadlessFrameRate()
    {
        base.ConfigureHeadlessFrameRate();
    }
    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
    }
    public override void ServerChangeScene(string newSceneName)
    {
        base.ServerChangeScene(newSceneName);
    }
    /// <summary>
    /// Empty overrides like this one replace the base behaviour with nothing.
    /// </summary>
    public override void OnServerChangeScene(string newSceneName)
    {
    }
    public override void OnServerSceneChanged(string sceneName)
    {
    }
    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
    {
    }
    public override void OnClientSceneChanged()
    {
        base.OnClientSceneChanged();
    }

    /// <summary>
    /// base.OnServerConnect is not called, so only the log runs.
    /// </summary>
    public override void OnServerConnect(NetworkConnection conn)
    {
        Debug.Log($"New connection to server detected: ID={conn.connectionId}");
    }
    public override void OnServerReady(NetworkConnection conn)
    {
        base.OnServerReady(conn);
        Debug.Log($"Client called READY: ID={conn.connectionId}");
    }
    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        // add player at correct spawn position
        Transform startPos = GetStartPosition();
        // With no start position, the prefab keeps its own default transform.
        GameObject player = startPos != null
            ? Instantiate(playerPrefab, startPos.position, startPos.rotation)
            : Instantiate(playerPrefab);

        // instantiating a "Player" prefab gives it the name "Player(clone)"
        // => appending the connectionId is WAY more useful for debugging!
        player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
        NetworkServer.AddPlayerForConnection(conn, player);
        Debug.Log($"New player connected to Server: ID={conn.connectionId}");
        // The game state is told only after AddPlayerForConnection, so the player object already
        // exists for this connection.
        gameState.ConnectUser(conn);

    }
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Debug.Log($"Disconnecting player from Server: ID={conn.connectionId}");
        // The base method handles the connection's player before DisconnectUser is called with the
        // id.
        base.OnServerDisconnect(conn);
        Debug.Log($"Player disconnected from Server: ID={conn.connectionId}");
        gameState.DisconnectUser(conn.connectionId);
    }

    public override void OnServerError(NetworkConnection conn, System.Exception exception)
    {
        Debug.Log($"Transport exception detected: \n Connection details: ID={conn.connectionId} \n\n Exception details: \n message: {exception.Message}, \n source: {exception.Source}, \n data: {exception.Data}, \n trace: {exception.StackTrace}");
    }
    public override void OnClientConnect()
    {
        base.OnClientConnect();
    }
    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();
    }
    public override void OnClientNotReady()
    {
    }
    public override void OnClientError(System.Exception exception)
    {
        Debug.Log(exception);
    }
    public override void OnStartHost()
    {

    }
    public override void OnStartServer()
    {
        // The game state is created first because the handlers registered last write into it.
        CreateGameStateInterface();
        InitializeDatabaseAccessor();
        RegisterHandlers();
    }

    private void InitializeDatabaseAccessor()
    {
        // Loads the prefab named DatabaseAccessor from Resources, spawns it on the network, and
        // only then calls Init.
        GameObject databaseAccessorPrefab = (GameObject)Resources.Load("DatabaseAccessor");
        database = Instantiate(databaseAccessorPrefab).GetComponent<DatabaseAccessor>();
        NetworkServer.Spawn(database.gameObject);
        Debug.Log($"Initializing Database Accessor: {database}");
        database.Init();
    }

    private void CreateGameStateInterface()
    {
        // Reuses an instance found by name, so a restarted server does not spawn a second one; the
        // lookup relies on Unity adding "(Clone)" to instantiated names.
        if (GameObject.Find("GameStateInterface(Clone)") != null)
        {
            Debug.Log("GameStateInterface already created.");
            gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
            return;
        }
        GameObject loadedGSIPrefab = (GameObject)Resources.Load("GameStateInterface");
        gameState = Instantiate(loadedGSIPrefab).GetComponent<GameStateInterface>();
        NetworkServer.Spawn(gameState.gameObject);
        Debug.Log($"Created New Game State Interface: {gameState}");
    }

    private void RegisterHandlers()
    {
        NetworkServer.RegisterHandler<Messager.UserLoginMessage>(OnUserLogin);
        NetworkServer.RegisterHandler<Messager.ChatEntryMessage>(OnChatEntry);
        Debug.Log("Registered Message Handlers on Server");
    }

    /// <summary>
    /// Stores the received user under the sender's connection id, so the client chooses the user
    /// but not the id.
    /// </summary>
    private void OnUserLogin(NetworkConnection conn, Messager.UserLoginMessage message)
    {
        gameState.SetUser(conn.connectionId, message.user);
    }

    /// <summary>
    /// Only the chat entry is passed on; the message's user field is not read.
    /// </summary>
    private void OnChatEntry(NetworkConnection conn, Messager.ChatEntryMessage message)
    {
        gameState.AddChatEntry(message.chatEntry);
    }
    public override void OnStartClient()
    {

    }
    public override void OnStopHost()
    {
    }
    public override void OnStopServer()
    {
    }
    public override void OnStopClient()
    {

    }
}
