// Stand-in for UnityEngine.SocialPlatforms.IUserProfile, ILocalUser and UserState (the engine is not available here).
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
        OnlineAndAway,
        OnlineAndBusy,
        Offline,
        Playing,
    }

    /// <summary>
    /// A user of the social service.
    /// </summary>
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    /// <summary>
    /// The user signed in on this device.
    /// </summary>
    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);

        void Authenticate(Action<bool, string> callback);

        void LoadFriends(Action<bool> callback);

        IUserProfile[] friends { get; }
        bool authenticated { get; }
        bool underage { get; }
    }
}
