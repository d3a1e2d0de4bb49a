using System.Collections.Generic;
using UnityEngine;

namespace PelraRel
{
	/// <summary>
	/// Observer example.
	/// Listing all methods define callbacks for Funzay events.
	/// </summary>
	public class ObserverExample : MonoBehaviour, IFzObserver, IFzProvider
	{
		/// <summary>
		/// Guards OnMouseDown so that clicking the scene does not open Funzay again while it is
		/// already open.
		/// </summary>
		private bool isFunzayShown;
		
		
		/// <summary>
		/// Return a player's level
		/// </summary>
		public int getPlayerLevel()
		{
			return 1;
		}
		
		/// <summary>
        /// Return an application version
		/// </summary>
		public string getVersion()
		{
			return "1.0";
		}
		
		/// <summary>
        /// Return a support id
		/// </summary>
		public string getSupportId()
		{
			return "unitytestid";
		}
		
		/// <summary>
        /// Return a support extra information
		/// </summary>
		public string getSupportExtra()
		{
			return null;
		}
		
        /// <summary>
        /// Notification about successfull loading Funzay service.
        /// </summary>
        public void onFunzayLoaded()
		{
			// Registers for overlay events only after the service reports that it has loaded.
			Funzay.SetNotificationsAllowed(true);
			Funzay.SetPushesAllowed(true);
			Funzay.AddObserver(this);
            Funzay.SetPlayerInfo(3, "TestUser", 100500);
		}

		/// <summary>
		/// Notification about hide of the Funzay main window
		/// </summary>
		public void onHide()
		{
			Debug.Log("Funzay main window was hidden");

			Time.timeScale = 1f;
			isFunzayShown = false;
		}
		
		/// <summary>
		/// Notification about hide of the Funzay offer window
		/// </summary>
		public void onOfferHide()
		{
			Debug.Log("Funzay offer was hidden");

			Time.timeScale = 1f;
			isFunzayShown = false;
		}
		
		/// <summary>
		/// Notification about show of the Funzay offer window
		/// </summary>
		public void onOfferShow()
		{
			Debug.Log("Funzay offer was shown");

			// Pauses the game while the offer is open by setting timeScale to 0; both hide
			// handlers set it back to 1.
			Time.timeScale = 0f;
			isFunzayShown = true;
		}

        /// <summary>
        /// Notification about show of the Funzay main window
        /// </summary>
        public void onShow()
        {
            Debug.Log("Funzay main window was shown");

			// Same pause as for offers. A single shared flag means that hiding either window
			// unpauses the game, even if the other window is still open.
			Time.timeScale = 0f;
			isFunzayShown = true;
        }

        /// <summary>
        /// Notification about real money acquisition
        /// </summary>
        /// <param name="currency">Purchased currency</param>
        /// <param name="amount">Amount of currency</param>
        public void onUserReward(string currency, int amount)
        {
            Debug.Log("Funzay user was rewarded " + amount + " " + currency);
		}
		
		public void newsCountChange(int newsCount)
		{
			Debug.Log("Funzay news count changes " + newsCount);
		}
		
		public void executeCommand(string command, List<object> arguments)
		{
			Debug.Log("Funzay executing in-game command " + command + " with args " + arguments);
		}
		
		
        /// <summary>
        /// User info notification 
        /// </summary>
        /// <param name="data">Raw json data.</param>
		public void userDataDidReceive(string data)
		{
			Debug.Log("UserDataDidReceive " + data);
		}

        /// <summary>
        /// Mouse down on the Unity main scene.
        /// </summary>
        private void OnMouseDown()
        {
			if (!isFunzayShown)
			{
            	Funzay.ShowFunzay();
			}
        }
	}
}
