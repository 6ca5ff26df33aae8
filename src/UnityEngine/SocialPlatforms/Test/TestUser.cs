/*
 * Local user for Unity's social platform API whose authentication is delegated to Social.Active
 * and recorded through SetAuthenticated. Its userName comes from the player data id and its id
 * from the DeltaDNA user ID; friends, state and LoadFriends throw NotImplementedException, while
 * underage, isFriend and image return fixed values.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.SocialPlatforms.Test;
using DeltaDNA;

namespace UnityEngine.SocialPlatforms.Test
{
    public class TestUser : ILocalUser
    {
    	private bool m_Authenticated;
		public void Authenticate(Action<bool> callback)
		{
			Social.Active.Authenticate(this, callback);
		}

		public void Authenticate(Action<bool, string> callback)
		{
			Social.Active.Authenticate(this, callback);
		}
		public void LoadFriends(Action<bool> callback)
		{
			throw new NotImplementedException();
		}
		public void SetAuthenticated(bool value)
		{
			m_Authenticated = value;
		}
		public bool authenticated { get { return m_Authenticated; } }
		public IUserProfile[] friends { get { throw new NotImplementedException(); } }
		public bool underage { get { return false; } }
		public string userName { get {
				return GameController.GetPlayerData().id;
			}
		}
		public string id { get { return DDNA.Instance.UserID; } }
		public bool isFriend { get { return false; } }
		public UserState state { get { throw new NotImplementedException(); } }
		public Texture2D image { get { return null; } }
    }
}
