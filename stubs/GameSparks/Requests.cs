// Stand-in for the GameSparks SDK requests: each Send hands the request to the in-process server (Server.cs) and calls back at once with its answer.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse
    {
        readonly GSRequestData _request = new GSRequestData();
        readonly Func<GSData, TResponse> _makeResponse;

        protected GSTypedRequest(string requestClass, Func<GSData, TResponse> makeResponse)
        {
            _request.BaseData["@class"] = requestClass;
            _makeResponse = makeResponse;
        }

        /// <summary>The request's fields, a Dictionary&lt;string, object&gt;.</summary>
        public IDictionary<string, object> JSONData => _request.BaseData;

        protected TRequest Set(string key, object value)
        {
            _request.BaseData[key] = value;
            return (TRequest)this;
        }

        /// <summary>The callback runs before Send returns; server messages follow it.</summary>
        public void Send(Action<TResponse> callback)
        {
            var messages = new List<Action>();
            // GSServer.Handle answers in this process, so the callback runs inside Send. The
            // GameSparks SDK instead sends the request over its connection and runs the callback
            // later, once the response arrives.
            var response = _makeResponse(GSServer.Handle(_request, messages));
            callback?.Invoke(response);
            foreach (var raise in messages) raise();
        }
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base(".LogEventRequest", d => new LogEventResponse(d)) { }

        public LogEventRequest SetEventKey(string eventKey) => Set("eventKey", eventKey);
        public LogEventRequest SetEventAttribute(string key, string value) => Set(key, value);
        public LogEventRequest SetEventAttribute(string key, long value) => Set(key, value);
        public LogEventRequest SetEventAttribute(string key, GSData value) => Set(key, value);
        public LogEventRequest SetEventAttribute(string key, List<GSData> value) => Set(key, value);
        public LogEventRequest SetEventAttribute(string key, List<string> value) => Set(key, value);
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest", d => new AuthenticationResponse(d)) { }
    }

    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest() : base(".RegistrationRequest", d => new RegistrationResponse(d)) { }

        public RegistrationRequest SetUserName(string userName) => Set("userName", userName);
        public RegistrationRequest SetPassword(string password) => Set("password", password);
        public RegistrationRequest SetDisplayName(string displayName) => Set("displayName", displayName);
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest() : base(".AuthenticationRequest", d => new AuthenticationResponse(d)) { }

        public AuthenticationRequest SetUserName(string userName) => Set("userName", userName);
        public AuthenticationRequest SetPassword(string password) => Set("password", password);
    }

    public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
    {
        public PushRegistrationRequest() : base(".PushRegistrationRequest", d => new PushRegistrationResponse(d)) { }

        public PushRegistrationRequest SetPushId(string pushId) => Set("pushId", pushId);
        public PushRegistrationRequest SetDeviceOS(string deviceOS) => Set("deviceOS", deviceOS);
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base(".LeaderboardDataRequest", d => new LeaderboardDataResponse(d)) { }

        public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode) => Set("leaderboardShortCode", shortCode);
        public LeaderboardDataRequest SetEntryCount(long entryCount) => Set("entryCount", entryCount);
        public LeaderboardDataRequest SetOffset(long offset) => Set("offset", offset);
    }

    public class SocialLeaderboardDataRequest : GSTypedRequest<SocialLeaderboardDataRequest, LeaderboardDataResponse>
    {
        public SocialLeaderboardDataRequest() : base(".SocialLeaderboardDataRequest", d => new LeaderboardDataResponse(d)) { }

        public SocialLeaderboardDataRequest SetLeaderboardShortCode(string shortCode) => Set("leaderboardShortCode", shortCode);
        public SocialLeaderboardDataRequest SetEntryCount(long entryCount) => Set("entryCount", entryCount);
        public SocialLeaderboardDataRequest SetOffset(long offset) => Set("offset", offset);
        public SocialLeaderboardDataRequest SetDontErrorOnNotSocial(bool value) => Set("dontErrorOnNotSocial", value);
    }

    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest() : base(".AroundMeLeaderboardRequest", d => new AroundMeLeaderboardResponse(d)) { }

        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string shortCode) => Set("leaderboardShortCode", shortCode);
        public AroundMeLeaderboardRequest SetEntryCount(long entryCount) => Set("entryCount", entryCount);
        public AroundMeLeaderboardRequest SetIncludeLast(long includeLast) => Set("includeLast", includeLast);
    }

    public class MatchmakingRequest : GSTypedRequest<MatchmakingRequest, MatchmakingResponse>
    {
        public MatchmakingRequest() : base(".MatchmakingRequest", d => new MatchmakingResponse(d)) { }

        public MatchmakingRequest SetMatchShortCode(string matchShortCode) => Set("matchShortCode", matchShortCode);
        public MatchmakingRequest SetMatchData(GSRequestData matchData) => Set("matchData", matchData);
        public MatchmakingRequest SetSkill(long skill) => Set("skill", skill);
    }
}
