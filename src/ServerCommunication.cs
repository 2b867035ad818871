/*
 * Keeps one persistent component that owns the WebSocket client. Each frame it reads the messages
 * the client has queued and sends each one, by its messageType, to the game, action or main menu
 * manager found in the loaded scene. Session data such as sessionID, checksum, isMyTurn and player
 * names live in static fields so any script can read them, and every outgoing message is built
 * from those fields. After each send in a Multiplayer scene, a coroutine replaces checksum with an
 * MD5 hex digest of the board string the game manager generates, and the next message carries it.
 * A lost connection outside the Login scene shows a popup, drops the client and loads Login five
 * seconds later. Separate async methods POST to a REST API whose base URL, like the WebSocket
 * host, comes from a JSON env file in Resources.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Net;
using Newtonsoft.Json;

/// <summary>
/// Only one instance survives scene loads; any other copy destroys itself in Awake, so _instance is
/// the component every caller reaches.
/// </summary>
public class ServerCommunication : MonoBehaviour
{
    /// <summary>
    /// WebSocket host read in LoadFromEnvFile; stays null when the env file is missing, and
    /// ConnectToServer passes it to WsClient unchanged.
    /// </summary>
    private string server;
    /// <summary>
    /// Prefix for every HTTP endpoint below, for example baseApiURL + "/token/login"; null under
    /// the same condition as server.
    /// </summary>
    private string baseApiURL;
    /// <summary>
    /// Null until ConnectToServer and again after DisconnectFromServer; Update skips all polling
    /// and message handling while it is null.
    /// </summary>
    public WsClient client;
    /// <summary>
    /// Envelope of the last received message; each branch of HandleMessage re-parses its data into
    /// a type of its own.
    /// </summary>
    private ServerMessage serverMessage;
    /// <summary>
    /// These scene references are filled lazily by GetReferences: the game, action and centre
    /// references only in the Multiplayer scene, and the main menu reference in any other scene.
    /// </summary>
    private GameManager gameManagerScript;
    private ActionManager actionManagerScript;
    private MainMenuManager mainMenuManagerScript;
    /// <summary>
    /// Its children are the centre stacks, so a build message's stackIndexInCentre is used directly
    /// as a child index.
    /// </summary>
    private Transform centre;
    /// <summary>
    /// Sent as player_id in the body of PostRequestWithHeader.
    /// </summary>
    public static string userID = "";
    public static string opponentID = "";
    public static string playerName = "";
    public static string playerEmail = "";
    public static string opponentName = "";
    /// <summary>
    /// Sent with every outgoing message. It is set by the matchFound, existingGame, resumeGame,
    /// pauseGame and resync messages and cleared by CancelExistingGame.
    /// </summary>
    public static string sessionID = "";
    /// <summary>
    /// Sent with every message. The server supplies it on initialState, startTurn, the undo replies
    /// and resumeGame, and DelayMessageToServer recomputes it locally after a send.
    /// </summary>
    public static string checksum;
    public static bool isStudent;
    public static bool lockMultiplayer;
    /// <summary>
    /// If it contains "cards", the end-game branches show card counts instead of scores; in this
    /// class it is set only from resumeGame.
    /// </summary>
    public static string victoryConditions = "";
    //  For pseudo multiplayer
    public static bool isMyTurn;
    /// <summary>
    /// This class only ever sets it to true, on a resumeGame message.
    /// </summary>
    public static bool resumingDisconnection;
    public static bool isAutoSignIn = true;
    public static string idToken;
    public static string refreshToken;
    /// <summary>
    /// Copied from the connected message together with isStudent and lockMultiplayer.
    /// </summary>
    public static bool hasValidVersion;

    //  Popups for account requests and errors, and for a lost connection to the server
    private GameObject warningPopupPrefab;
    /// <summary>
    /// The most recent account-request or error popup; PostRequestWithHeader and
    /// ShowGeneralErrorPopup both overwrite it.
    /// </summary>
    private GameObject warningPopup;
    /// <summary>
    /// Non-null while a disconnection is being handled, which stops HandleDisconnection from
    /// showing a second popup or disconnecting twice.
    /// </summary>
    private GameObject connectionLostPopup;
    /// <summary>
    /// Last resumeGame payload, which WaitSceneChange also receives as an argument.
    /// </summary>
    private ResumeGameMessage resumeGameMsg;
    /// <summary>
    /// Last existingGame payload, kept public so other scripts can read the pending session.
    /// </summary>
    public ExistingGameMessage existingGameMessage;

    // Initial turn state at game start, as we will receive it back once we have entered a Multiplayer level
    public static InitialState initialState;

    //  Ensures script is not destroyed on Scene Change, and allows access from any script
    private static ServerCommunication _instance;

    /// <summary>
    /// Runs before the first scene loads and makes sure a component exists. If none is found,
    /// AddComponent runs Awake at once while _instance is still null, so Awake registers the new
    /// object and marks it DontDestroyOnLoad before Initialize assigns the same instance.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize() {
        if (_instance == null) {
            _instance = FindObjectOfType<ServerCommunication>();
            if (_instance == null) {
                GameObject obj = new GameObject();
                _instance = obj.AddComponent<ServerCommunication>();
                obj.name = "Server Communication Manager";
            }
        }
    }

    /// <summary>
    /// The first instance keeps itself across scene loads and any later one destroys its own
    /// GameObject; LoadFromEnvFile runs in both branches.
    /// </summary>
    void Awake() {
        if (_instance == null) {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }
        LoadFromEnvFile();
    }

    /// <summary>
    /// Copies the six URLs from Resources/env/env into process environment variables named after
    /// the EnvKeys members, so other code can read them through Environment.GetEnvironmentVariable.
    /// It then reads the host and base API values back into the fields. Without the file only a
    /// warning is logged.
    /// </summary>
    private void LoadFromEnvFile() {
        TextAsset jsonFile = Resources.Load<TextAsset>("env/env");
        if (jsonFile != null) {
            EnvFile env = JsonUtility.FromJson<EnvFile>(jsonFile.text);
            Environment.SetEnvironmentVariable(EnvKeys.hostUrl.ToString(), env.hostUrl);
            Environment.SetEnvironmentVariable(EnvKeys.baseApiUrl.ToString(), env.baseApiUrl);
            Environment.SetEnvironmentVariable(EnvKeys.stripeUrl.ToString(), env.stripeUrl);
            Environment.SetEnvironmentVariable(EnvKeys.androidUpdateUrl.ToString(), env.androidUpdateUrl);
            Environment.SetEnvironmentVariable(EnvKeys.iosUpdateUrl.ToString(), env.iosUpdateUrl);
            Environment.SetEnvironmentVariable(EnvKeys.webUpdateUrl.ToString(), env.webUpdateUrl);
            this.server = Environment.GetEnvironmentVariable(EnvKeys.hostUrl.ToString());
            this.baseApiURL = Environment.GetEnvironmentVariable(EnvKeys.baseApiUrl.ToString());
        } else {
            Debug.LogWarning("Could not find env file in Resources folder");
        }
    }

    /// <summary>
    /// Each frame it first checks the connection and then drains the receive queue on the main
    /// thread, so every handler below may touch scene objects.
    /// </summary>
    void Update() {
        if (client != null) {
            // No internet, or a socket that is Closed or Aborted, each counts as a lost
            // connection.
            if (Application.internetReachability == NetworkReachability.NotReachable ||
            client.GetConnectionState() == System.Net.WebSockets.WebSocketState.Closed ||
            client.GetConnectionState() == System.Net.WebSockets.WebSocketState.Aborted) {
                // On the Login scene a lost connection is ignored and the queue is still drained.
                if (!SceneController.GetLoadedScene().Equals("Login")) {
                    HandleDisconnection();
                    // The connection is gone, and with it the client whose queue is read below.
                    return;
                }
            }

            // Each pass removes one message and handles it, and the loop ends only when the queue
            // reports empty, so a burst of messages is handled within a single frame, in the order
            // they are dequeued.
            var receiveQueue = client.receiveQueue;
            string messageString;
            while (receiveQueue.TryPeek(out messageString)) {
                receiveQueue.TryDequeue(out messageString);
                HandleMessage(messageString);
            }
        }
    }


    /// <summary>
    /// Parses the envelope and then walks an if-else chain on messageType; each branch re-parses
    /// serverMessage.data.ToString() into its own message type. A messageType that matches no
    /// branch is ignored.
    /// </summary>
    void HandleMessage(string msg) {
        Debug.Log("Received :" + msg);
        serverMessage = DataHandler.ReadJsonMessage<ServerMessage>(msg);

        // Also persists isStudent through PlayerPrefsHandler so it outlives the session.
        if (serverMessage.messageType.Equals("connected")) {
            ConnectedMessage connectedMsg = DataHandler.ReadJsonMessage<ConnectedMessage>(serverMessage.data.ToString());
            isStudent = connectedMsg.isStudent;
            lockMultiplayer = connectedMsg.lockMultiplayer;
            hasValidVersion = connectedMsg.hasValidVersion;
            PlayerPrefsHandler.SaveData("isStudent", isStudent);

        } else if (serverMessage.messageType.Equals("matchFound")) {
            // Stores the session and opponent, then starts the camera transition into Multiplayer;
            // a "Camera Transitions" object must exist in the current scene.
            MatchData matchData = DataHandler.ReadJsonMessage<MatchData>(serverMessage.data.ToString());
            sessionID = matchData.sessionID;
            opponentName = matchData.opponentName;

            GameObject.Find("Camera Transitions").GetComponent<CameraTransitionManager>().LoadScene("Multiplayer");

        } else if (serverMessage.messageType.Equals("initialState")) {
            // Sets the starting turn and checksum before the Multiplayer level asks for the stored
            // state.
            initialState = DataHandler.ReadJsonMessage<InitialState>(serverMessage.data.ToString());
            isMyTurn = initialState.isMyTurn;
            checksum = initialState.checksum;

        } else if (serverMessage.messageType.Equals("discard")) {
            // A destroyed Unity object compares equal to null, so after a scene change this check
            // sees the old manager as missing and GetReferences looks up the managers in the new
            // scene.
            if (gameManagerScript == null) {
                GetReferences();
            }
            DiscardMessage discardMessage = DataHandler.ReadJsonMessage<DiscardMessage>(serverMessage.data.ToString());
            Vector3 pos = new Vector3(discardMessage.targetPosX, discardMessage.targetPosY, discardMessage.targetPosZ);
            // The three target coordinates are rebuilt into a Vector3 for the opponent's discard
            // animation.
            gameManagerScript.OpponentDiscard(discardMessage.cardID, discardMessage.cardPositionInHand, pos);

        } else if (serverMessage.messageType.Equals("build")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            BuildMessage buildMessage = DataHandler.ReadJsonMessage<BuildMessage>(serverMessage.data.ToString());
            // centre is set by GetReferences together with gameManagerScript, so the single null
            // check on the game manager also covers it.
            gameManagerScript.OpponentBuild(buildMessage.cardID, buildMessage.cardPositionInHand, centre.GetChild(buildMessage.stackIndexInCentre).gameObject);

        } else if (serverMessage.messageType.Equals("join")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            JoinMessage joinMessage = DataHandler.ReadJsonMessage<JoinMessage>(serverMessage.data.ToString());
            gameManagerScript.OpponentJoin(joinMessage.selectedStackIndexInCentre, joinMessage.otherStackIndexInCentre);

        } else if (serverMessage.messageType.Equals("addCardToTakeArea")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            AddCardToTakeAreaMessage addCardToTakeAreaMessage = DataHandler.ReadJsonMessage<AddCardToTakeAreaMessage>(serverMessage.data.ToString());
            gameManagerScript.OpponentAddCardToTake(addCardToTakeAreaMessage.cardID, addCardToTakeAreaMessage.cardPositionInHand);

        } else if (serverMessage.messageType.Equals("addStackToTakeArea")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            AddStackToTakeAreaMessage addStackToTakeAreaMessage = DataHandler.ReadJsonMessage<AddStackToTakeAreaMessage>(serverMessage.data.ToString());
            gameManagerScript.OpponentAddStackToTake(addStackToTakeAreaMessage.stackIndexInCentre);

        } else if (serverMessage.messageType.Equals("endTurn")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            EndTurnMessage endTurnMessage = DataHandler.ReadJsonMessage<EndTurnMessage>(serverMessage.data.ToString());
            // The action manager ends its turn before the game manager applies the drawn cards,
            // turn flag, score and empty-deck state from the message.
            actionManagerScript.EndTurn();
            gameManagerScript.EndTurn(endTurnMessage.drawnCards, endTurnMessage.isMyTurn, endTurnMessage.score, endTurnMessage.isDeckEmpty);

        } else if (serverMessage.messageType.Equals("startTurn")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            StartTurnMessage startTurnMessage = DataHandler.ReadJsonMessage<StartTurnMessage>(serverMessage.data.ToString());
            // The opponent's take goes into the win stack before the new turn is applied, and the
            // server checksum replaces the local one before StartTurn runs.
            if (startTurnMessage.opponentHasTaken) {
                gameManagerScript.OpponentAddToWinStack();
            }
            checksum = startTurnMessage.checksum;
            gameManagerScript.StartTurn(startTurnMessage.drawnCards, startTurnMessage.isMyTurn, startTurnMessage.score, startTurnMessage.isDeckEmpty);
            // isLastTurn is assigned only after StartTurn has run.
            gameManagerScript.isLastTurn = startTurnMessage.isLastTurn;

        } else if (serverMessage.messageType.Equals("undoDiscard")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            UndoDiscardMessage undoDiscard = DataHandler.ReadJsonMessage<UndoDiscardMessage>(serverMessage.data.ToString());
            // Each undo reply takes the server's checksum, and DelayMessageToServer skips
            // recomputing after undo messages, so this value is the one sent next.
            checksum = undoDiscard.checksum;
            gameManagerScript.UndoDiscard(undoDiscard);

        } else if (serverMessage.messageType.Equals("undoAddToTakeArea")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            UndoAddToTakeAreaMessage undoAddToTakeArea = DataHandler.ReadJsonMessage<UndoAddToTakeAreaMessage>(serverMessage.data.ToString());
            checksum = undoAddToTakeArea.checksum;
            gameManagerScript.UndoAddToTakeArea(undoAddToTakeArea);

        } else if (serverMessage.messageType.Equals("undoJoin")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            UndoJoinMessage undoJoin = DataHandler.ReadJsonMessage<UndoJoinMessage>(serverMessage.data.ToString());
            checksum = undoJoin.checksum;
            gameManagerScript.UndoJoin(undoJoin);

        } else if (serverMessage.messageType.Equals("undoBuild")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            UndoBuildMessage undoBuild = DataHandler.ReadJsonMessage<UndoBuildMessage>(serverMessage.data.ToString());
            checksum = undoBuild.checksum;
            gameManagerScript.UndoBuild(undoBuild);

        } else if (serverMessage.messageType.Equals("winner")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            EndGameMessage winnerMsg = DataHandler.ReadJsonMessage<EndGameMessage>(serverMessage.data.ToString());
            gameManagerScript.DisplayEndGamePanel(winnerMsg, true);
            // The winner's values go to "player"; for example, if victoryConditions is "cards",
            // winnerCards goes to the player and loserCards to the opponent.
            if (victoryConditions.Contains("cards")) {
                gameManagerScript.UpdatePlayerScore("player", winnerMsg.winnerCards);
                gameManagerScript.UpdatePlayerScore("opponent", winnerMsg.loserCards);
            } else {
                gameManagerScript.UpdatePlayerScore("player", winnerMsg.winnerScore);
                gameManagerScript.UpdatePlayerScore("opponent", winnerMsg.loserScore);
            }

        } else if (serverMessage.messageType.Equals("loser")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            EndGameMessage loserMsg = DataHandler.ReadJsonMessage<EndGameMessage>(serverMessage.data.ToString());
            gameManagerScript.DisplayEndGamePanel(loserMsg, false);
            // This mirrors the winner branch: the winner's values go to "opponent" and the loser's
            // values to "player".
            if (victoryConditions.Contains("cards")) {
                gameManagerScript.UpdatePlayerScore("opponent", loserMsg.winnerCards);
                gameManagerScript.UpdatePlayerScore("player", loserMsg.loserCards);
            } else {
                gameManagerScript.UpdatePlayerScore("opponent", loserMsg.winnerScore);
                gameManagerScript.UpdatePlayerScore("player", loserMsg.loserScore);
            }

        } else if (serverMessage.messageType.Equals("tie")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            TieMessage tieMsg = DataHandler.ReadJsonMessage<TieMessage>(serverMessage.data.ToString());
            gameManagerScript.DisplayTieGamePanel(tieMsg);

        } else if (serverMessage.messageType.Equals("existingGame")) {
            existingGameMessage = DataHandler.ReadJsonMessage<ExistingGameMessage>(serverMessage.data.ToString());
            // The session is kept for ResumeGame, and the coroutine waits for the main menu scene
            // before looking up its manager.
            sessionID = existingGameMessage.sessionID;
            StartCoroutine(DelayResumeGameMessage());

        } else if (serverMessage.messageType.Equals("resumeGame")) {
            // Loads Multiplayer if another scene is open; if Multiplayer is already open, it only
            // hides the warning popup there.
            resumingDisconnection = true;

            if (!SceneController.GetLoadedScene().Contains("Multiplayer")) {
                SceneController.LoadSelectedScene("Multiplayer");
            } else {
                if (gameManagerScript == null) {
                    GetReferences();
                }
                gameManagerScript.HidePopupWarningHelper();
            }

            resumeGameMsg = DataHandler.ReadJsonMessage<ResumeGameMessage>(serverMessage.data.ToString());
            sessionID = resumeGameMsg.sessionID;
            isMyTurn = resumeGameMsg.isMyTurn;
            checksum = resumeGameMsg.checksum;
            victoryConditions = resumeGameMsg.victoryConditions;

            // WaitSceneChange waits for the scene named exactly "Multiplayer", so ResyncGame runs
            // only once that scene's game manager can be found.
            StartCoroutine(WaitSceneChange(resumeGameMsg));

        } else if (serverMessage.messageType.Equals("waitingForOpponent")) {
            if (gameManagerScript == null) {
                GetReferences();
            }

        } else if (serverMessage.messageType.Equals("cancelExistingGame")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            if (SceneController.GetLoadedScene().Contains("Multiplayer")) {
                gameManagerScript.ExistingGameCancelled();
            }

        } else if (serverMessage.messageType.Equals("pauseGame")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            PausedGameData data = DataHandler.ReadJsonMessage<PausedGameData>(serverMessage.data.ToString());
            sessionID = data.sessionID;
            gameManagerScript.PauseGameOnDisconnection();

        } else if (serverMessage.messageType.Equals("friendsList")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            DataHandler.ReadJsonMessage<FriendsListMessage>(serverMessage.data.ToString());

        } else if (serverMessage.messageType.Equals("invitationReceived")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            DataHandler.ReadJsonMessage<InvitationReceivedMessage>(serverMessage.data.ToString());

        } else if (serverMessage.messageType.Equals("invitationDeclined")) {
            if (gameManagerScript == null) {
                GetReferences();
            }

        } else if (serverMessage.messageType.Equals("playerUnavailable")) {
            if (gameManagerScript == null) {
                GetReferences();
            }

        } else if (serverMessage.messageType.Equals("resync")) {
            // Stops every coroutine on this component, including a pending checksum recomputation
            // in DelayMessageToServer and an earlier DelayChecksumUpdate, so neither can overwrite
            // the server checksum applied below.
            StopAllCoroutines();
            if (gameManagerScript == null) {
                GetReferences();
            }
            ResumeGameMessage data = DataHandler.ReadJsonMessage<ResumeGameMessage>(serverMessage.data.ToString());
            sessionID = data.sessionID;
            isMyTurn = data.isMyTurn;
            StartCoroutine(DelayChecksumUpdate(data.checksum));
            gameManagerScript.ResyncGame(data, "Invalid move. \nTurn restarted.");

        } else if (serverMessage.messageType.Equals("getLastPlayedLevels")) {
            //Stop animation coroutines to prevent issue with searching clients animation always going after the invitation received animation
            //(overwriting the popup)
            StopAllCoroutines();
            if (gameManagerScript == null) {
                GetReferences();
            }
            // In a non-Multiplayer scene, GetReferences fills mainMenuManagerScript, which this
            // branch uses even though the guard tests the game manager.
            LastSavedLevel lastSavedLevels = DataHandler.ReadJsonMessage<LastSavedLevel>(serverMessage.data.ToString());
            mainMenuManagerScript.LoadLastSavedLevel(lastSavedLevels);

        } else if (serverMessage.messageType.Equals("createGame")) {
            //Stop animation coroutines to prevent issue with searching clients animation always going after the invitation received animation
            //(overwriting the popup)
            StopAllCoroutines();
            if (gameManagerScript == null) {
                GetReferences();
            }
            DataHandler.ReadJsonMessage<GameCode>(serverMessage.data.ToString());

        } else if (serverMessage.messageType.Equals("joinGameFailed")) {
            //Stop animation coroutines to prevent issue with searching clients animation always going after the invitation received animation
            //(overwriting the popup)
            StopAllCoroutines();
            if (gameManagerScript == null) {
                GetReferences();
            }

        } else if (serverMessage.messageType.Equals("error")) {
            // Shows the server's text in a general error popup that hides itself.
            GenericErrorMessage data = DataHandler.ReadJsonMessage<GenericErrorMessage>(serverMessage.data.ToString());
            ShowGeneralErrorPopup(data.message);

        } else if (serverMessage.messageType.Equals("invalidTake")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            // The server's verdicts on invalid takes and bluffs go straight to the action manager.
            actionManagerScript.HandleInvalidTake();

        } else if (serverMessage.messageType.Equals("bluff")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            actionManagerScript.HandleBluff();
        }
    }

    /// <summary>
    /// Applies the resync checksum 0.3 seconds later instead of immediately.
    /// </summary>
    private IEnumerator DelayChecksumUpdate(string newChecksum) {
        yield return new WaitForSeconds(0.3f);
        checksum = newChecksum;
    }

    /// <summary>
    /// Waits until the loaded scene name contains "MainMenu" and then resolves the main menu
    /// reference.
    /// </summary>
    IEnumerator DelayResumeGameMessage() {
        yield return new WaitUntil(() => SceneController.GetLoadedScene().Contains("MainMenu"));
        if (mainMenuManagerScript == null) {
            GetReferences();
        }
    }

    /// <summary>
    /// The data is null; the server gets the session through sessionID, which existingGame set.
    /// </summary>
    public void ResumeGame() {
        SendMessageToServer("reconnectExistingGame", null);
    }

    /// <summary>
    /// Sets the opponent name and resyncs the board only after the Multiplayer scene is loaded,
    /// because the game manager lives in that scene.
    /// </summary>
    public IEnumerator WaitSceneChange(ResumeGameMessage resumeGameMsg) {
        yield return new WaitUntil(() => SceneController.GetLoadedScene() == "Multiplayer");
        if (gameManagerScript == null) {
            GetReferences();
        }

        opponentName = resumeGameMsg.opponentName;
        gameManagerScript.ResyncGame(resumeGameMsg, "Game resumed.");
    }

    /// <summary>
    /// client is assigned before Connect finishes, so Update starts checking its state at once; as
    /// async void, callers cannot await the connection.
    /// </summary>
    public async void ConnectToServer() {
        client = new WsClient(server);
        await client.Connect();
    }

    /// <summary>
    /// Requires a client: with client null the call throws, which is why the quit and destroy
    /// handlers wrap it.
    /// </summary>
    public void DisconnectFromServer() {
        client.Disconnect();
        client = null;
    }

    /// <summary>
    /// Runs as a coroutine so the post-send checksum wait does not block the caller; Unity runs it
    /// up to its first yield at once, so the message is sent during this call.
    /// </summary>
    public void SendMessageToServer(string messageType, object data) {
        StartCoroutine(DelayMessageToServer(messageType, data));
    }

    private IEnumerator DelayMessageToServer(string messageType, object data) {
        // The message carries the checksum as it is now, before this send's recomputation below.
        string message = DataHandler.CreateJsonMessage(sessionID, messageType, data, checksum);
        Debug.Log(message);
        client.Send(message);

        // Update checksum if needed
        if (SceneManager.GetActiveScene().name.Contains("Multiplayer")) {
            if (gameManagerScript == null) {
                GetReferences();
            }
            // Waits until the game manager reports an animation in progress, then another 0.2
            // seconds, before hashing the board string.
            yield return new WaitUntil(() => gameManagerScript.isAnythingAnimating);
            yield return new WaitForSeconds(0.2f);
            // Undo messages leave the checksum alone, and the server's undo reply sets it instead.
            if (!messageType.Contains("undo")) {
                checksum = EncodeChecksum(gameManagerScript.GenerateChecksum());
            }
        }
    }

    /// <summary>
    /// Looks up objects by their exact names; if one is missing, GameObject.Find returns null and
    /// the GetComponent call throws.
    /// </summary>
    void GetReferences() {
        if (SceneController.GetLoadedScene() == "Multiplayer") {
            gameManagerScript = GameObject.Find("Game Manager").GetComponent<GameManager>();
            centre = GameObject.Find("Centre").transform;
            actionManagerScript = GameObject.Find("Action Manager").GetComponent<ActionManager>();
        } else {
            mainMenuManagerScript = GameObject.Find("Main Menu Manager").GetComponent<MainMenuManager>();
        }
    }

    // Ensures the game is properly closed (particularly for Web GL after a hard close on mobile)
    void OnApplicationQuit() {
        // The catch absorbs the exception thrown when client is null or Disconnect fails, so
        // quitting is never interrupted.
        try {
            client.Disconnect();
        } catch (Exception) {
            return;
        }
    }

    /// <summary>
    /// A duplicate destroyed in Awake also reaches this handler; any exception from Disconnect is
    /// swallowed here in the same way.
    /// </summary>
    void OnDestroy() {
        try {
            client.Disconnect();
        } catch (Exception) {
            return;
        }
    }

    /// <summary>
    /// Base64-decodes the string and logs it as UTF-8 text; input that is not Base64 makes
    /// Convert.FromBase64String throw a FormatException.
    /// </summary>
    public void DecodeChecksum(string checksum) {
        // Convert the Base64 string back to byte array
        byte[] bytes = Convert.FromBase64String(checksum);
        // Convert the byte array back to the original string
        string decodedString = System.Text.Encoding.UTF8.GetString(bytes);
        Debug.Log(decodedString);
    }
    /// <summary>
    /// MD5 of the UTF-8 bytes, with each of the 16 bytes written as two lowercase hex digits,
    /// giving 32 characters; for example, a byte value of 10 becomes "0a".
    /// </summary>
    private string EncodeChecksum(string checksum) {
        using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
            byte[] md5Bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(checksum));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < md5Bytes.Length; i++) {
                sb.Append(md5Bytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
    /// <summary>
    /// Pauses the game, shows the popup, drops the client so Update stops polling, and schedules
    /// the return to Login; the popup guard makes repeat calls do nothing.
    /// </summary>
    void HandleDisconnection() {
        if (connectionLostPopup == null) {
            if (gameManagerScript != null) {
                gameManagerScript.isPaused = true;
            }
            warningPopupPrefab = Resources.Load<GameObject>("Popups/ConnectionLostPopup");
            connectionLostPopup = Instantiate(warningPopupPrefab);
            DisconnectFromServer();
            StartCoroutine(ReturnToMainMenu());
        }
    }

    /// <summary>
    /// After five seconds it removes the popup, loads Login and clears the guard so a later
    /// disconnection can show the popup again; unpausing applies only if the game manager has not
    /// been destroyed.
    /// </summary>
    IEnumerator ReturnToMainMenu() {
        yield return new WaitForSeconds(5f);
        Destroy(connectionLostPopup);
        SceneController.LoadSelectedScene("Login");
        connectionLostPopup = null;
        if (gameManagerScript != null) {
            gameManagerScript.isPaused = false;
        }
    }

    //  Create the HTTP request to our public server using the message type we want as a header
    //  This is a generic method that can be used for all public requests (i.e. ones which aren't recorded in our database)
    public async void PostRequestWithHeader(string endPoint, string successMessage, bool isDeleteAccount) {
        string url = baseApiURL + endPoint;
        string message = "";
        try {
            // A new HttpClient is created for each call and disposed when the using block ends.
            using (HttpClient httpClient = new HttpClient()) {

                //  Create the loading popup until a reply has been receive
                if (isDeleteAccount) {
                    warningPopupPrefab = Resources.Load<GameObject>("Popups/DeleteAccountPopup");
                } else {
                    warningPopupPrefab = Resources.Load<GameObject>("Popups/CancelSubscriptionPopup");
                }
                warningPopup = Instantiate(warningPopupPrefab);

                //  Add required headers to our request
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                // The bearer token is idToken as it is at call time; if idToken is null the header
                // value is just "Bearer ".
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + idToken);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-App-Version", Application.version);
                string eventMessage = JsonUtility.ToJson(new CancelSubscriptionRequestData { player_id = userID });
                HttpResponseMessage response = await httpClient.PostAsync(url, new StringContent(eventMessage, Encoding.UTF8, "application/json"));
                string responseBody = await response.Content.ReadAsStringAsync();
                Debug.Log(responseBody);
                if (response.IsSuccessStatusCode) {
                    message = successMessage;
                } else {
                    // A failed status is expected to return a body with an Error array; the first
                    // entry is shown to the user.
                    message = JsonUtility.FromJson<PublicApiRequestResponse>(responseBody).Error[0];
                }

                //  Check for any error messages to display
                warningPopup.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = message;

                //  Remove spinner and show button to dismiss the popup
                foreach (var item in warningPopup.transform.GetComponentsInChildren<Transform>(true)) {
                    if (item.name.Contains("Spinner")) {
                        item.gameObject.SetActive(false);
                    }
                    if (item.name.Contains("Button")) {
                        item.gameObject.SetActive(true);
                    }
                }
            }
        } catch (Exception e) {
            Debug.LogError("Error: " + e.Message);
            // A network, parse or indexing failure ends here, and the popup still gets a readable
            // message and a dismiss button.
            warningPopup.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Something went wrong. Please contact Numero support.";
            foreach (var item in warningPopup.transform.GetComponentsInChildren<Transform>(true)) {
                if (item.name.Contains("Spinner")) {
                    item.gameObject.SetActive(false);
                }
                if (item.name.Contains("Button")) {
                    item.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// POSTs an empty body with the bearer token and parses the body whatever the status code. An
    /// exception becomes a response whose Error holds one entry, the exception message, so callers
    /// check Error instead of catching.
    /// </summary>
    public async Task<SignInWithBackendResponse> SignInWithBackend() {
        string url = baseApiURL + "/token/login";
        try {
            using (HttpClient httpClient = new HttpClient()) {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + idToken);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-App-Version", Application.version);
                HttpResponseMessage response = await httpClient.PostAsync(url, new StringContent(""));
                return JsonUtility.FromJson<SignInWithBackendResponse>(await response.Content.ReadAsStringAsync());
            }
        } catch (Exception e) {
            SignInWithBackendResponse errorResponse = new SignInWithBackendResponse();
            errorResponse.Error = new string[1];
            errorResponse.Error[0] = e.Message;
            return errorResponse;
        }
    }

    /// <summary>
    /// Uses the same pattern as SignInWithBackend, but the body carries the email stored in
    /// PlayerPrefs and the exception is also logged.
    /// </summary>
    public async Task<PublicApiRequestResponse> SetGameVersionOnFirestore() {
        string url = baseApiURL + "/account/game-version";
        try {
            using (HttpClient httpClient = new HttpClient()) {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + idToken);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-App-Version", Application.version);
                string eventMessage = JsonUtility.ToJson(new SetGameVersionRequestData { email = PlayerPrefsHandler.GetStringValue(PlayerPrefsHandler.EMAIL) });
                HttpResponseMessage response = await httpClient.PostAsync(url, new StringContent(eventMessage, Encoding.UTF8, "application/json"));
                return JsonUtility.FromJson<PublicApiRequestResponse>(await response.Content.ReadAsStringAsync());
            }
        } catch (Exception e) {
            PublicApiRequestResponse errorResponse = new PublicApiRequestResponse();
            errorResponse.Error = new string[1];
            errorResponse.Error[0] = e.Message;
            Debug.LogError(e);
            return errorResponse;
        }
    }

    public string GetBaseURL() {
        return baseApiURL;
    }

    /// <summary>
    /// The cancel message is built synchronously inside SendMessageToServer, so it still carries
    /// the old sessionID before the field is cleared.
    /// </summary>
    public void CancelExistingGame() {
        SendMessageToServer("cancelExistingGame", null);
        sessionID = "";
    }

    /// <summary>
    /// HidePopup runs as a coroutine of this persistent component, not of the popup, so a later
    /// StopAllCoroutines here also stops it.
    /// </summary>
    private void ShowGeneralErrorPopup(string message) {
        warningPopupPrefab = Resources.Load<GameObject>("Popups/GeneralErrorPopup");
        warningPopup = Instantiate(warningPopupPrefab);
        warningPopup.GetComponentInChildren<GeneralErrorAnimation>().SetMessageText(message);
        StartCoroutine(warningPopup.GetComponentInChildren<GeneralErrorAnimation>().HidePopup());
    }
}
