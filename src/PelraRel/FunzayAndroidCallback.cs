/*
 * Receives Funzay events from Java through AndroidJavaProxy and relays them to every registered
 * IFzObserver on the Unity main thread. Each callback hands a private method to
 * Funzay.RunOnMainThread. Rewards and JS commands carry data, so they are first pushed onto
 * lock-guarded static queues that the main-thread handler drains completely. User data, the news
 * count and the player info live in static fields shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelraRel.MiniJSON;

namespace PelraRel
{
	class FunzayAndroidCallback : AndroidJavaProxy
	{
		private static int newsCurrentCount;
		private static Queue<string> AccrualQueue = new Queue<string>();
		
		private static Queue<string> CommandsQueue = new Queue<string>();

		public static string UserData = string.Empty;
		
		public static string userName = string.Empty;
		
		public static long userId = 0;
		
		public static long userScores = 0;

		/// <summary>
		/// Binds this proxy to the Java observer interface named in the base call.
		/// </summary>
		public FunzayAndroidCallback() : base("com.gameinsight.fzmobile.fzview.observer.FzObserver")
		{
			
		}

		public void onEventsCountChange(int eventsCount)
        {
        }

		public void onHide()
		{
			Funzay.RunOnMainThread(mainHide);
		}

		public void onOfferHide()
		{
			Funzay.RunOnMainThread(offerHide);
		}

        public void onOfferShow()
		{
			Funzay.RunOnMainThread(offerShow);
		}

        public void onShow()
		{
			Funzay.RunOnMainThread(mainShow);
		}

        public void onUserData(string data) 
		{
			// Stored for later reads; no observer is notified.
			UserData = data;
		}

        public void onUserReward(string currency, int amount)
		{
			lock (AccrualQueue)
			{
				// Encoded as amount#currency, e.g. 50 and "gold" become "50#gold", which
				// userRewarded splits back apart.
				AccrualQueue.Enqueue(amount + "#" + currency);
			}
			Funzay.RunOnMainThread(userRewarded);
		}
		
		public AndroidJavaObject getPlayerInfo()
		{
			// Built from the static userId, userName and userScores, so Java receives whatever
			// values they hold at the moment it calls.
			return new AndroidJavaObject("com.gameinsight.fzmobile.common.PlayerInfo", userId, userName, userScores);
		}

        /// <summary>
        /// Screen-plugins protocol.
        /// </summary>
        /// <param name="method">Method</param>
        /// <param name="arguments">Arguments</param>
        private void didReceiveUnknownJSMessage(string method, string arguments)
		{
			lock (CommandsQueue)
			{
				// Arguments are inserted raw and must form a JSON array for the List<object> cast
				// in executeCommand; e.g. method "open" with "[1]" gives
				// {"command":"open","params":[1]}.
				CommandsQueue.Enqueue("{\"command\":\"" +  method + "\",\"params\":" + arguments + "}");
			}
			Funzay.RunOnMainThread(executeCommand);
		}
		
		private void onNewsUpdate(int newsCount) 
		{
			newsCurrentCount = newsCount;
			Funzay.RunOnMainThread(newsCountChange);
		}
		
		private void mainHide()
        {
            foreach (IFzObserver observer in Funzay.ObserverList)
            {
                observer.onHide();
            }
        }

        private void mainShow()
        {
            foreach (IFzObserver observer in Funzay.ObserverList)
            {
                observer.onShow();
            }
        }
		
		private void offerHide()
		{
			foreach (IFzObserver observer in Funzay.ObserverList)
            {
                observer.onOfferHide();
            }
		}
		
		private void offerShow()
		{
			foreach (IFzObserver observer in Funzay.ObserverList)
            {
                observer.onOfferShow();
            }
		}
		
		private void newsCountChange() 
		{
			foreach (IFzObserver observer in Funzay.ObserverList)
            {
                observer.newsCountChange(newsCurrentCount);
            }
		}
		
		private void userRewarded()
		{
			// Drains the whole queue on each call, so one scheduled run can handle rewards queued
			// by several callbacks; the lock is held for the dequeue only, not while observers
			// run.
			while (true)
			{
				string accrual;
				lock (AccrualQueue)
				{
					if (AccrualQueue.Count == 0) break;
					accrual = AccrualQueue.Dequeue();
				}
				string[] rewards = accrual.Split('#');
				// Entries without a '#' are dropped.
				if (rewards.Length > 1) 
				{
					foreach (IFzObserver observer in Funzay.ObserverList) 
					{
						observer.onUserReward(rewards[1], Convert.ToInt32(rewards[0]));
					}
				}
			}
		}

        /// <summary>
        /// Screen-plugins protocol.
        /// </summary>
        private void executeCommand() 
		{
			while (true)
			{
				string json;
				lock (CommandsQueue)
				{
					if (CommandsQueue.Count == 0) break;
					json = CommandsQueue.Dequeue();
				}
				var data = (Dictionary<string, object>)Json.Deserialize(json);
				foreach (IFzObserver observer in Funzay.ObserverList)
            	{
                	observer.executeCommand((string)data["command"], (List<object>)data["params"]);
            	}
			}
		}
	}
}
