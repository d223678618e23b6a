using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BepInEx.Configuration;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Utilities
{
    /// <summary>The chatter roles a role setting can allow; Everyone stands for viewers with no badge.</summary>
    public enum ChatRole { Broadcaster, Moderator, Vip, Subscriber, Everyone }

    /// <summary>One message from the viewer's chat.</summary>
    public readonly struct ChatLine
    {
        public readonly string Login;
        public readonly string DisplayName;
        public readonly string Text;
        public readonly bool IsBroadcaster;
        public readonly bool IsModerator;
        public readonly bool IsVip;
        public readonly bool IsSubscriber;

        public ChatLine(string login, string displayName, string text,
                        bool broadcaster, bool moderator, bool vip, bool subscriber)
        {
            Login = login;
            DisplayName = displayName;
            Text = text;
            IsBroadcaster = broadcaster;
            IsModerator = moderator;
            IsVip = vip;
            IsSubscriber = subscriber;
        }

        /// <summary>Does this message come from someone holding the given role?</summary>
        public bool Has(ChatRole role)
        {
            // Everyone, and any other value, matches every line.
            return role switch
            {
                ChatRole.Broadcaster => IsBroadcaster,
                ChatRole.Moderator => IsModerator,
                ChatRole.Vip => IsVip,
                ChatRole.Subscriber => IsSubscriber,
                _ => true,                          // Everyone
            };
        }
    }

    /// <summary>
    /// Read-only connection to the viewer's own Twitch chat, used to put their
    /// messages on screen when a battle is "from the chat".
    ///
    /// Twitch IRC with an anonymous login: no OAuth token is needed to watch
    /// a plain chat channel, and we never send a message.
    /// </summary>
    public static class TwitchChat
    {
        private const string SERVER = "irc.chat.twitch.tv";
        private const int PORT = 6667;
        /// <summary>
        /// Anonymous read-only login: no PASS line is sent and nothing is ever written to the
        /// channel.
        /// </summary>
        private const string ANONYMOUS_NICK = "justinfan1337";

        /// <summary>Longest chat message shown on screen.</summary>
        public const int MAX_MESSAGE_LENGTH = 60;

        private const float RECONNECT_DELAY = 30f;
        private const string SECTION = "Twitch Chat";

        private static ConfigEntry<bool> m_enabled;              // relay at all
        private static ConfigEntry<string> m_channelSetting;     // optional: override the channel the app reports
        private static ConfigEntry<int> m_crowdMessages;         // messages shared per crowd battle (0 = silent)
        private static ConfigEntry<string> m_server;             // chat server host
        private static ConfigEntry<int> m_port;                  // chat server port
        /// <summary>
        /// Starts as "" so the Length checks below never see null.
        /// </summary>
        private static string m_channel = "";                    // channel in focus (from the app, else config)
        private static bool m_channelFromConfig;                 // user named the channel in BepInEx config
        private static Thread m_thread;
        private static TcpClient m_client;
        private static volatile bool m_stopping;
        private static float m_nextConnectAttempt;
        private static readonly ConcurrentQueue<ChatLine> m_lines = new ConcurrentQueue<ChatLine>();

        /// <summary>Whether Twitch chat is relayed through the viewer's enemies at all.</summary>
        public static bool Enabled
        {
            // Before Initialize binds the entry, this reads true and the setter does nothing.
            get => m_enabled?.Value ?? true;
            set { if (m_enabled != null) m_enabled.Value = value; }
        }

        /// <summary>Messages the whole chat may share during a battle bought by the crowd.</summary>
        public static int CrowdMessages
        {
            // Negative config values are clamped to 0, which keeps crowd battles silent.
            get => Math.Max(0, m_crowdMessages?.Value ?? 0);
            set { if (m_crowdMessages != null) m_crowdMessages.Value = Math.Max(0, value); }
        }

        /// <summary>Channel being followed right now (without the leading '#').</summary>
        public static string Channel => m_channel;

        /// <summary>Optional override so you can force chat even when effects come from another channel.</summary>
        public static string ConfiguredChannel
        {
            get => m_channelSetting?.Value ?? "";
            set
            {
                if (m_channelSetting == null)
                    return;

                // The value is normalised before comparing, so "#Foo " equal to the stored "Foo"
                // changes nothing and keeps the override flag.
                value = (value ?? "").Trim().TrimStart('#');
                if (value == m_channelSetting.Value)
                    return;

                m_channelSetting.Value = value;
                // The flag must be cleared before SetChannel, which ignores calls while it is set.
                // An empty value only lifts the override and leaves the current channel followed
                // until the app reports another.
                m_channelFromConfig = false;
                if (value.Length > 0)
                {
                    SetChannel(value, "settings panel");
                    m_channelFromConfig = true;
                }
            }
        }

        /// <summary>Is the listener currently connected to Twitch?</summary>
        public static bool Connected => m_thread != null && m_thread.IsAlive && !m_stopping;

        public static void Initialize(ConfigFile config)
        {
            try
            {
                m_enabled = config.Bind(SECTION, "EnemyChat", true,
                    "Relay Twitch chat on screen as the enemies talking during 'Become the Boss' battles. Turn off to keep chat out of the game entirely.");

                m_channelSetting = config.Bind(SECTION, "TwitchChannel", "",
                    "Twitch channel name (without #) to read chat from. Leave empty to use the channel the PriroTia app reports with each effect.");

                m_server = config.Bind(SECTION, "ChatServer", SERVER, "Host name of the Twitch chat (IRC) server.");
                m_port = config.Bind(SECTION, "ChatPort", PORT, "Port of the Twitch chat (IRC) server.");

                m_crowdMessages = config.Bind(SECTION, "CrowdMessages", 5,
                    "When 'the crowd' buys a battle, anyone in chat with an allowed role may talk, sharing this many messages between them for the whole battle. 0 keeps crowd battles silent.");

                foreach (RoleSetting setting in Roles)
                {
                    // Only viewers with no badge are off by default. Default allowances are
                    // Everyone 1, Subscriber 2, every other role 5.
                    bool defaultAllowed = setting.Role != ChatRole.Everyone;
                    int defaultMessages = setting.Role switch
                    {
                        ChatRole.Everyone => 1,
                        ChatRole.Subscriber => 2,
                        _ => 5,
                    };

                    string who = setting.Role == ChatRole.Everyone ? "viewers with no badge" : setting.Label.ToLowerInvariant();

                    // Keys come from the enum member names (for example "AllowModerator" and
                    // "ModeratorMessages"), so renaming a ChatRole member orphans users' saved
                    // settings.
                    setting.AllowedEntry = config.Bind(SECTION, $"Allow{setting.Role}", defaultAllowed,
                        $"Let {who} talk through the enemies when they summoned the battle (or during a crowd battle).");

                    setting.MessagesEntry = config.Bind(SECTION, $"{setting.Role}Messages", defaultMessages,
                        $"How many chat messages one of the {who} may show during a battle they summoned.");
                }

                string configured = m_channelSetting.Value;
                if (!string.IsNullOrWhiteSpace(configured))
                {
                    SetChannel(configured, "config");
                    // The flag is set only after SetChannel, which would otherwise ignore the
                    // configured channel.
                    m_channelFromConfig = true;
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"twitch config error: {ex}");
            }
        }

        /// <summary>The role that lets a chat message through the enemies, if the rules allow one.</summary>
        /// <param name="role">The first allowed role the line holds, in the order of <see cref="Roles"/>.</param>
        /// <param name="messages">Messages that viewer may show this battle.</param>
        public static bool TryGetAllowance(ChatLine line, out ChatRole role, out int messages)
        {
            // The first allowed role in Roles order decides. A moderator who also subscribes gets
            // the moderator allowance. If that role's allowance is 0, the result is false and
            // later roles are not tried.
            foreach (RoleSetting setting in Roles)
            {
                if (!setting.Allowed || !line.Has(setting.Role))
                    continue;

                role = setting.Role;
                messages = setting.Messages;
                return messages > 0;
            }

            role = ChatRole.Everyone;
            messages = 0;
            return false;
        }

        /// <summary>
        /// Follow this Twitch channel. A change makes the listener reconnect,
        /// unless a channel was given explicitly in the BepInEx config (which wins).
        /// </summary>
        public static void SetChannel(string channel, string source)
        {
            // Twitch logins are compared lowercased without the '#'. Any name holding a character
            // other than a letter, digit or '_' is silently ignored.
            channel = (channel ?? "").Trim().TrimStart('#').ToLowerInvariant();
            if (channel.Length == 0 || channel == m_channel)
                return;

            foreach (char c in channel)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return;
            }

            // While the config names the channel, channels reported by the app are ignored.
            if (m_channelFromConfig)
                return;

            // This means a channel was set before, not that a socket is open.
            bool wasConnected = m_channel.Length > 0;
            m_channel = channel;
            PriroTiaMod.LogDebug($"twitch channel set to '{channel}' (from {source})");

            if (wasConnected)
            {
                Disconnect();
                // Resetting the timer lets the next Tick reconnect to the new channel immediately
                // instead of waiting out RECONNECT_DELAY.
                m_nextConnectAttempt = 0f;
            }
        }

        /// <summary>Pull a Twitch channel out of an effect request, if the app supplied one.</summary>
        public static void ApplyChannelFromRequest(EffectRequest request)
        {
            if (m_channelFromConfig || request?.targets == null)
                return;

            try
            {
                foreach (var target in request.targets)
                {
                    if (target == null)
                        continue;

                    // The first key present supplies the platform. Any value containing "twitch",
                    // in any case, qualifies.
                    string platform = (target["profile"] ?? target["service"] ?? target["type"] ?? target["platform"])?.ToString() ?? "";
                    if (!platform.ToLowerInvariant().Contains("twitch"))
                        continue;

                    string name = (target["name"] ?? target["login"] ?? target["channel"] ?? target["displayName"])?.ToString();
                    SetChannel(name, "effect request");
                    // Only the first Twitch target is used, even if its name is rejected by
                    // SetChannel.
                    return;
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug("twitch channel lookup error: " + ex.Message);
            }
        }

        /// <summary>
        /// Deliver new chat messages. Call from the main thread.
        /// Opens the connection the first time there is a channel to listen to.
        /// </summary>
        public static void Tick(Action<ChatLine> onLine)
        {
            if (!Enabled || m_channel.Length == 0)
            {
                if (Connected)
                    Disconnect();
                return;
            }

            // Connection attempts happen at most once per RECONNECT_DELAY seconds of game time
            // (Time.time), whether or not the previous attempt succeeded.
            if (!Connected && Time.time >= m_nextConnectAttempt)
            {
                m_nextConnectAttempt = Time.time + RECONNECT_DELAY;
                Connect();
            }

            // The whole queue is drained each tick. A throwing handler is logged per line so the
            // remaining lines are still delivered.
            while (m_lines.TryDequeue(out ChatLine line))
            {
                try
                {
                    onLine(line);
                }
                catch (Exception ex)
                {
                    PriroTiaMod.LogDebug($"chat line handler error: {ex}");
                }
            }
        }

        private static void Connect()
        {
            // Cleared before the thread starts, otherwise the listener loop would exit at once
            // after a previous Disconnect.
            m_stopping = false;
            m_thread = new Thread(Listen) { IsBackground = true, Name = "PriroTia-TwitchChat" };
            m_thread.Start();
        }

        /// <summary>Drop the current connection so the listener exits.</summary>
        public static void Disconnect()
        {
            // The flag is set before closing. Closing unblocks the listener's ReadLine with an
            // exception, which the flag keeps from being logged as a lost connection.
            m_stopping = true;
            try { m_client?.Close(); } catch { /* already gone */ }
            m_client = null;
        }

        private static void Listen()
        {
            // Captured once: a channel change goes through Disconnect and a new listener rather
            // than altering this one.
            string channel = m_channel;
            try
            {
                using TcpClient client = new TcpClient(m_server.Value, m_port.Value);
                // Published so Disconnect on another thread can close the socket.
                m_client = client;
                using NetworkStream stream = client.GetStream();

                using StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                using StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };

                // 'tags' gives us display names and badges in every message.
                writer.WriteLine("CAP REQ :twitch.tv/tags");
                writer.WriteLine("NICK " + ANONYMOUS_NICK);
                writer.WriteLine("JOIN #" + channel);
                PriroTiaMod.LogDebug("twitch chat connected to #" + channel);

                while (!m_stopping)
                {
                    string raw = reader.ReadLine();
                    if (raw == null)
                        break;                                   // connection closed

                    // Twitch drops clients that do not answer its PING.
                    if (raw.StartsWith("PING", StringComparison.Ordinal))
                    {
                        writer.WriteLine("PONG :tmi.twitch.tv");
                        continue;
                    }

                    if (TryParsePrivmsg(raw, out ChatLine line))
                        m_lines.Enqueue(line);
                }

                if (!m_stopping)
                {
                    try { writer.WriteLine("PART #" + channel); } catch { /* ignore */ }
                }
            }
            catch (Exception ex) when (ex is ObjectDisposedException or System.IO.IOException or SocketException)
            {
                if (!m_stopping)
                    PriroTiaMod.LogDebug("twitch chat connection lost: " + ex.Message);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"twitch chat listener error: {ex}");
            }
            finally
            {
                m_client = null;
                PriroTiaMod.LogDebug("twitch chat listener stopped");
            }
        }

        /// <summary>Picks apart one IRC line; only regular channel messages qualify.</summary>
        private static bool TryParsePrivmsg(string raw, out ChatLine line)
        {
            line = default;
            if (string.IsNullOrEmpty(raw))
                return false;

            string tags = "";
            string rest = raw;

            // "@badges=...;color=... :user!user@user.tmi.twitch.tv PRIVMSG #channel :text"
            if (rest.StartsWith("@", StringComparison.Ordinal))
            {
                // The tag block runs from '@' to the first space.
                int sep = rest.IndexOf(' ');
                if (sep < 0)
                    return false;
                tags = rest.Substring(1, sep - 1);
                rest = rest.Substring(sep + 1);
            }

            if (!rest.StartsWith(":", StringComparison.Ordinal))
                return false;

            int bang = rest.IndexOf('!');
            int command = rest.IndexOf(" PRIVMSG ", StringComparison.Ordinal);
            // The '!' must come before " PRIVMSG " so one inside the message text is not taken as
            // the end of the login.
            if (bang < 0 || command < 0 || bang > command)
                return false;

            string login = rest.Substring(1, bang - 1).ToLowerInvariant();

            // The text starts at the first " :" after the command, so colons inside the message
            // survive.
            int textStart = rest.IndexOf(" :", command, StringComparison.Ordinal);
            if (textStart < 0)
                return false;

            string text = rest.Substring(textStart + 2);

            // "/me" messages arrive as CTCP ACTION.
            if (text.StartsWith("\u0001ACTION ", StringComparison.Ordinal))
                text = text.Substring(8).TrimEnd('\u0001');

            // An empty display-name tag falls back to the login.
            string displayName = TagValue(tags, "display-name");
            if (string.IsNullOrEmpty(displayName))
                displayName = login;

            HashSet<string> badges = new HashSet<string>(StringComparer.Ordinal);
            string badgeTag = TagValue(tags, "badges");
            if (!string.IsNullOrEmpty(badgeTag))
            {
                foreach (string badge in badgeTag.Split(','))
                {
                    // "moderator/1" is stored as "moderator"; the badge version is dropped.
                    int slash = badge.IndexOf('/');
                    badges.Add(slash >= 0 ? badge.Substring(0, slash) : badge);
                }
            }

            bool broadcaster = badges.Contains("broadcaster");
            bool moderator = badges.Contains("moderator") || TagValue(tags, "mod") == "1";
            bool vip = badges.Contains("vip") || TagValue(tags, "vip") == "1";
            // Founders count as subscribers. The legacy "mod", "vip" and "subscriber" tags are
            // accepted as well as badges.
            bool subscriber = badges.Contains("subscriber") || badges.Contains("founder") || TagValue(tags, "subscriber") == "1";

            line = new ChatLine(login, displayName, text, broadcaster, moderator, vip, subscriber);
            return true;
        }

        private static string TagValue(string tags, string key)
        {
            // With no tag block, every key reads as null.
            if (tags.Length == 0)
                return null;

            foreach (string pair in tags.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                    continue;

                if (!string.Equals(pair.Substring(0, eq), key, StringComparison.Ordinal))
                    continue;

                // Tag values escape the characters IRC framing needs.
                return pair.Substring(eq + 1)
                           .Replace("\\s", " ")
                           .Replace("\\:", ";")
                           .Replace("\\\\", "\\");
            }

            return null;
        }

        /// <summary>
        /// Makes a chat message safe to render: control characters go, markup
        /// characters (which the game's text renderer interprets) are dropped,
        /// and the length is capped at <see cref="MAX_MESSAGE_LENGTH"/>.
        /// </summary>
        public static string SanitizeMessage(string text)
        {
            // Null, empty and all-whitespace input all give "".
            if (string.IsNullOrWhiteSpace(text))
                return "";

            StringBuilder sb = new StringBuilder(Math.Min(text.Length, MAX_MESSAGE_LENGTH));
            // Starting true also drops leading whitespace.
            bool lastWasSpace = true;           // collapse runs of whitespace into one space

            foreach (char c in text)
            {
                // Surrogate halves are dropped, so characters outside the Basic Multilingual Plane
                // (most emoji) vanish entirely.
                if (char.IsControl(c) || char.IsSurrogate(c))
                    continue;

                // Looks like emote markup / TextMeshPro tags - drop it.
                if ("{}[]<>".IndexOf(c) >= 0)
                    continue;

                if (char.IsWhiteSpace(c))
                {
                    if (lastWasSpace)
                        continue;

                    sb.Append(' ');
                    lastWasSpace = true;
                }
                else
                {
                    sb.Append(c);
                    lastWasSpace = false;
                }

                // At most MAX_MESSAGE_LENGTH characters are kept. The final TrimEnd can shorten
                // that, for example 59 when the 60th is a space.
                if (sb.Length >= MAX_MESSAGE_LENGTH)
                    break;
            }

            return sb.ToString().TrimEnd();
        }

        /// <summary>The chatter roles, in the order they are listed in the BepInEx config.</summary>
        public static readonly RoleSetting[] Roles =
        {
            new RoleSetting(ChatRole.Broadcaster, "Broadcaster"),
            new RoleSetting(ChatRole.Moderator, "Moderators"),
            new RoleSetting(ChatRole.Vip, "VIPs"),
            new RoleSetting(ChatRole.Subscriber, "Subscribers"),
            new RoleSetting(ChatRole.Everyone, "Everyone else"),
        };

        /// <summary>One row of the "who can talk" list, bound to the BepInEx config.</summary>
        public sealed class RoleSetting
        {
            public readonly ChatRole Role;
            public readonly string Label;

            internal ConfigEntry<bool> AllowedEntry;
            internal ConfigEntry<int> MessagesEntry;

            internal RoleSetting(ChatRole role, string label)
            {
                Role = role;
                Label = label;
            }

            public bool Allowed
            {
                // Before Initialize binds the entries, Allowed reads false and Messages reads 0,
                // and both setters do nothing.
                get => AllowedEntry?.Value ?? false;
                set { if (AllowedEntry != null) AllowedEntry.Value = value; }
            }

            public int Messages
            {
                get => Math.Max(0, MessagesEntry?.Value ?? 0);
                set { if (MessagesEntry != null) MessagesEntry.Value = Math.Max(0, value); }
            }
        }
    }
}
