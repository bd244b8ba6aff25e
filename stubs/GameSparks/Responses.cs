// Stand-in for the GameSparks SDK responses: typed views over the server's answer ({"error":{...}} or {"scriptData":{...}, ...}).
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class GSTypedResponse
    {
        protected readonly GSData response;

        public GSTypedResponse(GSData data)
        {
            response = data;
        }

        public GSData BaseData => response;

        public bool HasErrors => response.GetGSData("error") != null;

        /// <summary>Null when there are no errors.</summary>
        public GSData Errors => response.GetGSData("error");

        /// <summary>Never null.</summary>
        public GSData ScriptData => response.GetGSData("scriptData") ?? new GSData();
    }

    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data) { }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData data) : base(data) { }

        public string UserId => response.GetString("userId");
        public string DisplayName => response.GetString("displayName");
        public bool? NewPlayer => response.GetBoolean("newPlayer");
    }

    public class RegistrationResponse : GSTypedResponse
    {
        public RegistrationResponse(GSData data) : base(data) { }

        public string UserId => response.GetString("userId");
    }

    public class PushRegistrationResponse : GSTypedResponse
    {
        public PushRegistrationResponse(GSData data) : base(data) { }
    }

    public class MatchmakingResponse : GSTypedResponse
    {
        public MatchmakingResponse(GSData data) : base(data) { }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(GSData data) : base(data) { }

        /// <summary>Empty (never null) when the request failed.</summary>
        public IEnumerable<_LeaderboardData> Data => Rows("data");

        protected IEnumerable<_LeaderboardData> Rows(string key) =>
            response.GetGSDataList(key).Select(row => new _LeaderboardData(row)).ToList();

        /// <summary>One row: userId, userName, rank, when and the submitted attributes.</summary>
        public class _LeaderboardData
        {
            readonly GSData _row;

            public _LeaderboardData(GSData row)
            {
                _row = row;
            }

            public IDictionary<string, object> JSONData => _row.BaseData;
            public string UserId => _row.GetString("userId");
            public string UserName => _row.GetString("userName");
            public long? Rank => GetNumberValue("rank");

            public long? GetNumberValue(string key)
            {
                var d = _row.GetDouble(key);
                return d == null ? null : (long?)(long)d.Value;
            }

            public string GetStringValue(string key) => _row.GetString(key);
        }
    }

    public class AroundMeLeaderboardResponse : LeaderboardDataResponse
    {
        public AroundMeLeaderboardResponse(GSData data) : base(data) { }

        /// <summary>The board's last rows, as many as SetIncludeLast asked for.</summary>
        public IEnumerable<_LeaderboardData> Last => Rows("last");
    }
}
