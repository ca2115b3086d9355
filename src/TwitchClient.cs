/*
 * Connects the game to a Twitch chat channel, turns chat commands into game calls and shows
 * failures on screen. Start loads credentials, subscribes to the game's error event and the
 * client's events, and only then connects. Commands are sent to the matching Game method. Game
 * errors and login failures both go through AddErrorMessage, which keeps at most MAX_ERRORS red
 * lines on screen and in the queue.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using TwitchLib.Unity;
using UnityEngine;

public class TwitchClient : MonoBehaviour
{
    public Game Game;

    public Client client;

    public static readonly int MAX_ERRORS = 10;

    public Queue<string> ErrorMessages;

    public GameObject errorTextPrefab;

    public Transform errorTextParent;

    // Start is called before the first frame update
    void Start()
    {
        try
        {
            // When the file exists, its first line overrides the username and its second the
            // token; a file with fewer lines makes Trim throw on null, which ends in the Invalid
            // Login message.
            if (File.Exists("secret.txt"))
            {
                using (var sr = new StreamReader("secret.txt"))
                {
                    Login.Username = sr.ReadLine().Trim();
                    Login.Token = sr.ReadLine().Trim();
                }
            }

            ErrorMessages = new Queue<string>(MAX_ERRORS);

            var credentials = new TwitchLib.Client.Models.ConnectionCredentials(Login.Username, Login.Token);
            client = new Client();
            client.Initialize(credentials, Login.Username);

            Game.OnError += Game_OnError;

            client.OnChatCommandReceived += Client_OnChatCommandReceived;
            client.OnUserLeft += Client_OnUserLeft;
            client.OnConnected += Client_OnConnected;
            client.OnIncorrectLogin += Client_OnIncorrectLogin;
            client.Connect();
        }
        catch
        {
            // Any exception during setup lands here, so the remaining event subscriptions and
            // Connect are skipped.
            AddErrorMessage("Invalid Login");
        }
    }

    private void Client_OnIncorrectLogin(object sender, TwitchLib.Client.Events.OnIncorrectLoginArgs e)
    {
        AddErrorMessage("Invalid Login.");
    }

    private void Game_OnError(Game game, string username, Game.Error error, string msg)
    {
        // With username bob, error InvalidCommand and a null msg this gives "bob: InvalidCommand";
        // a non-empty msg appends ", " and the msg.
        AddErrorMessage($"{username}: {error}{(string.IsNullOrEmpty(msg) ? "" : ", " + msg)}");
        // Logs the whole queue each time, oldest first, so earlier messages are repeated in the
        // console.
        LogErrorMessages();
    }

    private void AddErrorMessage(string message)
    {
        // Start can throw before the queue is created, so it is created here on demand.
        if (ErrorMessages == null)
        {
            ErrorMessages = new Queue<string>(MAX_ERRORS);
        }
        if (ErrorMessages.Count == MAX_ERRORS)
        {
            ErrorMessages.Dequeue();
            // Drops the child at index 1 together with the oldest queued message and leaves the
            // first child of errorTextParent in place; new text is added as the last child.
            Destroy(errorTextParent.GetChild(1).gameObject);
        }
        var errorText = Instantiate(errorTextPrefab, Vector3.zero, Quaternion.identity, errorTextParent).GetComponent<TextMeshProUGUI>();
        errorText.fontSize = 16;
        errorText.text = $"<color=#FF2222>{message}</color>";
        ErrorMessages.Enqueue(message);
    }

    private void Client_OnConnected(object sender, TwitchLib.Client.Events.OnConnectedArgs e)
    {
        Debug.Log("Client Connected.");
        // Initialize was given Login.Username as the channel, so the start message goes to that
        // user's own channel.
        client.SendMessage(client.GetJoinedChannel(Login.Username), "Starting Game...");
    }

    private void Client_OnUserLeft(object sender, TwitchLib.Client.Events.OnUserLeftArgs e)
    {
        string username = e.Username;
        Debug.Log($"{username} left.");
        // Leaving only marks the player inactive rather than removing them.
        Game.SetPlayerActive(username, false);
    }

    private void Client_OnChatCommandReceived(object sender, TwitchLib.Client.Events.OnChatCommandReceivedArgs e)
    {
        // Lowercasing lets JOIN or Join match the lowercase names in Commands.
        string cmd = e.Command.CommandText.ToLower();
        var arguments = e.Command.ArgumentsAsList;
        string username = e.Command.ChatMessage.Username;
        Debug.Log($"Cmd Received: {cmd}");

        switch (cmd)
        {
            case Commands.Join:
            {
                Debug.Log($"{username} joined.");
                // Each Game call returns false when it rejects the command, and returning early
                // skips the success log.
                if (!Game.AddPlayer(username)) return;

                Debug.Log("Active Players:");
                foreach (var activePlayer in Game.ActivePlayers)
                {
                    Debug.Log(activePlayer.Username);
                }
                break;
            }
            case Commands.Leave:
            {
                if (!Game.SetPlayerActive(username, false)) return;
                Debug.Log($"{username} left.");
                break;
            }
            case Commands.Build:
            {
                if (!Game.Build(username, arguments)) return;
                Debug.Log($"{username} built at {arguments[0]}.");
                break;
            }
            case Commands.Upgrade:
            {
                if (!Game.Upgrade(username, arguments)) return;
                Debug.Log($"{username} upgraded at {arguments[0]}.");
                break;
            }
            case Commands.Gamble:
            {
                if (!Game.Gamble(username, arguments)) return;
                Debug.Log($"{username} gambled.");
                break;
            }
            case Commands.Gift:
            {
                if (!Game.Gift(username, arguments)) return;
                Debug.Log($"{username} gifted.");
                break;
            }
            default: 
            {
                // Unknown commands are reported through Game.OnError, which Start wired to
                // Game_OnError, so they show up in the on-screen list.
                Game.OnError?.Invoke(Game, username, Game.Error.InvalidCommand, null);
                break;
            }
        }
    }

    private void LogErrorMessages()
    {
        foreach (var error in ErrorMessages)
            Debug.LogError(error);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
