// Stand-in for the Facebook SDK: it initialises, but never signs in; a login ends cancelled and a
// graph call ends with an error, each through the callback the code passes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public class AccessToken
    {
        // Nobody is signed in, so there is no token.
        public static AccessToken CurrentAccessToken { get { return null; } }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return false; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            Debug.Log("[Facebook] initialised");
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook] app activated");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            // Cancelled: a result with no error and nobody logged in.
            Debug.Log("[Facebook] login asked for " + string.Join(", ", permissions ?? new string[0]) + ": cancelled, no sign-in here");
            if (callback != null) callback(new Result());
        }

        public static void LogOut()
        {
            Debug.Log("[Facebook] log out");
        }

        public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
        {
            Debug.Log("[Facebook] graph " + method + " " + query + ": not signed in");
            if (callback != null) callback(new Result { Error = "Not signed in to Facebook" });
        }
    }
}
