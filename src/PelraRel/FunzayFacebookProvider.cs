/*
 * Supplies Facebook login to the Funzay Java side. Java calls authorize, the permissions are
 * joined, and a main-thread step initialises the Facebook SDK, logs in and reports success or
 * error back to the Java callback. The resulting token is kept for getAccessToken.
 */
using UnityEngine;
using Facebook;

namespace PelraRel
{
	/// <summary>
	/// Funzay facebook provider.
	/// </summary>
	public class FunzayFacebookProvider : AndroidJavaProxy
	{
		private AndroidJavaObject mCallback;
		
		private string mPermissions = string.Empty;
		
		private string mAccessToken = string.Empty;
		
		public FunzayFacebookProvider() : base("com.gameinsight.fzmobile.facebook.FacebookProvider") 
		{
		}
		
		public static void ConnectToFacebook(AndroidJavaObject fzController)
		{
			fzController.Call("setFacebookProvider", new FunzayFacebookProvider());
		}
		
        public void authorize(AndroidJavaObject activity, AndroidJavaObject permissions, AndroidJavaObject callback)
		{
			mCallback = callback;
			int permissionCount = permissions.Call<int>("size");
			mPermissions = string.Empty;
			if (permissionCount > 0)
			{
				for (var i = 0; i < permissionCount; ++i)
				{
					// Each permission is prefixed with a comma and the leading comma is then
					// stripped; e.g. email and public_profile give "email,public_profile", and
					// zero permissions leave an empty string.
					mPermissions = mPermissions  + "," + permissions.Call<string>("get", i);
				}
				mPermissions = mPermissions.Substring(1);
			}
			Funzay.RunOnMainThread(this.OnAuthorize);
		}
		
		public void onActivityResult(AndroidJavaObject activity, int requestCode, int resultCode, AndroidJavaObject data)
		{
			
		}
		
		public string getAccessToken()
		{
			return mAccessToken;
		}
		
		#region Facebook side
		private void AuthCallback(FBResult result)
		{
			if (FB.IsLoggedIn)
			{
				mAccessToken = FB.AccessToken;
				Debug.Log("Funzay was logged in");
				if  (mCallback != null)
				{
					mCallback.Call("onSuccess");
				}
			} 
			else 
			{
				Debug.Log("User cancelled funzay facebook authorisation");
				mAccessToken = string.Empty;
				if (mCallback != null)
				{
					mCallback.Call("onError");
				}
			}
			// The Java callback is used for one result and then released.
			if (mCallback != null)
			{
				mCallback.Dispose();
				mCallback = null;
			}
            // Logs out of the Unity SDK session right away, while mAccessToken keeps the token
            // copied above.
            FB.Logout();
		}
		
		private void FBInitCallback()
		{
			FB.Login(mPermissions, AuthCallback);
		}
		
		private void OnAuthorize()
		{
            AndroidJavaClass constants = new AndroidJavaClass("com.gameinsight.fzmobile.Constants");
            FB.Init(FBInitCallback, constants.GetStatic<string>("FACEBOOK_APP_ID"));
		}
		#endregion
	}
}
