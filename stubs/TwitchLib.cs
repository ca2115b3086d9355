// A small working replacement for TwitchLib, as Twitch chat can't be reached here. Receive, which
// is not TwitchLib's, hands on a line of chat as the server would.
using System;
using System.Collections.Generic;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace TwitchLib.Client.Models
{
    public record ConnectionCredentials(string TwitchUsername, string TwitchOAuth);

    public record JoinedChannel(string Channel);

    public record ChatMessage(string Username);

    public record ChatCommand(ChatMessage ChatMessage, string CommandText, List<string> ArgumentsAsList);
}

namespace TwitchLib.Client.Events
{
    public record OnConnectedArgs();

    public record OnIncorrectLoginArgs();

    public record OnUserLeftArgs(string Username);

    public record OnChatCommandReceivedArgs(ChatCommand Command);
}

namespace TwitchLib.Unity
{
    public class Client
    {
        private ConnectionCredentials credentials;

        private bool connected;

        public event EventHandler<OnChatCommandReceivedArgs> OnChatCommandReceived;

        public event EventHandler<OnUserLeftArgs> OnUserLeft;

        public event EventHandler<OnConnectedArgs> OnConnected;

        public event EventHandler<OnIncorrectLoginArgs> OnIncorrectLogin;

        /// <summary>
        /// The channel argument is dropped here, whereas TwitchLib's Initialize has the client join
        /// that channel on connecting.
        /// </summary>
        public void Initialize(ConnectionCredentials credentials, string channel) => this.credentials = credentials;

        // Refuses a login whose username or token is empty; checks nothing else.
        public void Connect()
        {
            connected = !string.IsNullOrEmpty(credentials.TwitchUsername) && !string.IsNullOrEmpty(credentials.TwitchOAuth);
            if (connected) OnConnected?.Invoke(this, new OnConnectedArgs());
            else OnIncorrectLogin?.Invoke(this, new OnIncorrectLoginArgs());
        }

        public JoinedChannel GetJoinedChannel(string channel) => new JoinedChannel(channel);

        public void SendMessage(JoinedChannel channel, string message) => Console.WriteLine($"#{channel.Channel} {credentials.TwitchUsername}: {message}");

        // Only a connected client hears a line.
        public void Receive(string line)
        {
            if (!connected) return;
            var words = line.Split(' ');
            if (words.Length == 2 && words[1] == "left") OnUserLeft?.Invoke(this, new OnUserLeftArgs(words[0]));
            else if (words.Length > 1 && words[0].EndsWith(":") && words[1].StartsWith("!"))
            {
                var command = new ChatCommand(new ChatMessage(words[0].TrimEnd(':')), words[1].Substring(1), new List<string>(words[2..]));
                OnChatCommandReceived?.Invoke(this, new OnChatCommandReceivedArgs(command));
            }
        }
    }
}
