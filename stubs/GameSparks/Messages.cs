// Stand-in for the GameSparks SDK push messages: the in-process server raises them through each type's static Listener.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public abstract class GSMessage
    {
        protected readonly GSData message;

        protected GSMessage(GSData data)
        {
            message = data ?? new GSData();
        }
    }

    /// <summary>A message sent by the server's own logic, told apart by ExtCode.</summary>
    public class ScriptMessage : GSMessage
    {
        public static event Action<ScriptMessage> Listener;

        internal ScriptMessage(GSData data) : base(data) { }

        public string ExtCode => message.GetString("extCode");
        public GSData Data => message.GetGSData("data");

        /// <summary>
        /// Raise is reached only from a Send, after that request's callback. The GameSparks SDK
        /// raises Listener whenever a push message arrives, with no request of the player's needed.
        /// </summary>
        internal static void Raise(GSData data) => Listener?.Invoke(new ScriptMessage(data));
        internal static void ClearListeners() => Listener = null;
    }

    /// <summary>The session ended because the same player signed in elsewhere.</summary>
    public class SessionTerminatedMessage : GSMessage
    {
        public static event Action<SessionTerminatedMessage> Listener;

        internal SessionTerminatedMessage(GSData data) : base(data) { }

        internal static void Raise() => Listener?.Invoke(new SessionTerminatedMessage(null));
        internal static void ClearListeners() => Listener = null;
    }

    public class NewHighScoreMessage : GSMessage
    {
        public static event Action<NewHighScoreMessage> Listener;

        internal NewHighScoreMessage(GSData data) : base(data) { }

        public string LeaderboardShortCode => message.GetString("leaderboardShortCode");
        public string LeaderboardName => message.GetString("leaderboardName");
        public string Summary => message.GetString("summary");
        public _RankDetails RankDetails => new _RankDetails(message.GetGSData("rankDetails") ?? new GSData());

        internal static void Raise(GSData data) => Listener?.Invoke(new NewHighScoreMessage(data));
        internal static void ClearListeners() => Listener = null;

        public class _RankDetails
        {
            readonly GSData _data;

            internal _RankDetails(GSData data)
            {
                _data = data;
            }

            public long? GlobalCount => Long("globalCount");
            public long? GlobalTo => Long("globalTo");
            public long? SocialCount => Long("socialCount");
            public long? SocialTo => Long("socialTo");

            long? Long(string key)
            {
                var d = _data.GetDouble(key);
                return d == null ? null : (long?)(long)d.Value;
            }
        }
    }

    public class GlobalRankChangedMessage : GSMessage
    {
        public static event Action<GlobalRankChangedMessage> Listener;

        internal GlobalRankChangedMessage(GSData data) : base(data) { }

        public string LeaderboardShortCode => message.GetString("leaderboardShortCode");
        public string LeaderboardName => message.GetString("leaderboardName");
        public string Summary => message.GetString("summary");

        internal static void Raise(GSData data) => Listener?.Invoke(new GlobalRankChangedMessage(data));
        internal static void ClearListeners() => Listener = null;
    }
}
