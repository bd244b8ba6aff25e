// Stand-in for the engine's social platform (Game Center): the local user never signs in; the
// attempt ends failed through the callback the code passes.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
    }

    class SignedOutLocalUser : ILocalUser
    {
        public string id { get { return string.Empty; } }
        public bool authenticated { get { return false; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }

        /// <summary>
        /// Sign-in always fails here. Unity's own local platform signs the user in.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("[Social] sign-in failed: no game service here");
            if (callback != null) callback(false);
        }

        public void LoadFriends(Action<bool> callback)
        {
            Debug.Log("[Social] friends not loaded: not signed in");
            if (callback != null) callback(false);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly ILocalUser _localUser = new SignedOutLocalUser();

        public static ILocalUser localUser { get { return _localUser; } }
    }
}
