// Part of the stand-in for UnityEngine.SocialPlatforms (the engine is not available here): the local user of a platform that cannot sign in.
using System;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// A local user who never gets signed in; every sign-in attempt answers false.
    /// </summary>
    internal sealed class OfflineUser : ILocalUser
    {
        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void Authenticate(Action<bool, string> callback)
        {
            if (callback != null)
            {
                callback(false, "No social platform is available");
            }
        }

        public void LoadFriends(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public bool authenticated { get { return false; } }
        public bool underage { get { return false; } }
        public string userName { get { return string.Empty; } }
        public string id { get { return string.Empty; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Offline; } }
        public Texture2D image { get { return null; } }
    }
}
