// Stands in for the Funzay overlay SDK's core (PelraRel.Funzay, IFzObserver, IFzProvider, PelraRel.MiniJSON):
// the overlay is a text support screen with the provider's support id, closed by Close or Escape; offers never
// show and user data comes back empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace PelraRel
{
    public interface IFzObserver
    {
        void onHide();
        void onShow();
        void onOfferHide();
        void onOfferShow();
        void onUserReward(string currency, int amount);
        void newsCountChange(int newsCount);
        void executeCommand(string command, List<object> args);
    }

    public interface IFzProvider
    {
        int getPlayerLevel();
        string getVersion();
        string getSupportId();
        string getSupportExtra();
    }

    public static class Funzay
    {
        public static List<IFzObserver> ObserverList = new List<IFzObserver>();

        public static void AddObserver(IFzObserver observer)
        {
            if (!ObserverList.Contains(observer)) ObserverList.Add(observer);
        }

        // There is no overlay thread here: the caller is already on the main thread.
        public static void RunOnMainThread(Action action) { action(); }

        public static void SetNotificationsAllowed(bool allowed) { }
        public static void SetPushesAllowed(bool allowed) { }
        public static void SetPlayerInfo(int level, string name, int score) { }
        public static void ShowFunzay()
        {
            IFzProvider provider = ObserverList.OfType<IFzProvider>().FirstOrDefault();
            var go = new GameObject("Funzay");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<FunzayScreen>().supportId = provider != null ? provider.getSupportId() : string.Empty;
            foreach (IFzObserver observer in ObserverList.ToArray()) observer.onShow();
        }
        public static void RequestUserData() { }
        public static string GetUserData() { return string.Empty; }
        public static void SavePayment(string productId, string currencyCode, double price, string itemType, double amount) { }
    }

    // The overlay's support screen, drawn over the game: it takes the screen until Close or Escape.
    public class FunzayScreen : MonoBehaviour
    {
        internal string supportId;

        private void OnGUI()
        {
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), "Support");
            GUI.Label(new Rect(Screen.width * 0.3f, Screen.height * 0.4f, Screen.width * 0.4f, Screen.height * 0.1f), "Your support id: " + supportId, GUI.skin.label);
            if (GUI.Button(new Rect(Screen.width * 0.4f, Screen.height * 0.6f, Screen.width * 0.2f, Screen.height * 0.1f), "Close")) Close();
        }

        // After the game's Update, so the same Escape does not also go back in the game's menus.
        private void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Escape)) Close();
        }

        private void Close()
        {
            Destroy(gameObject);
            foreach (IFzObserver observer in Funzay.ObserverList.ToArray()) observer.onHide();
        }
    }
}

namespace PelraRel.MiniJSON
{
    // A small JSON reader: objects become Dictionary<string, object>, arrays List<object>,
    // numbers long or double, plus string, bool and null.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            int i = 0;
            return Read(json, ref i);
        }

        private static void Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static object Read(string s, ref int i)
        {
            Skip(s, ref i);
            if (i >= s.Length) return null;
            char c = s[i];
            if (c == '{')
            {
                var dict = new Dictionary<string, object>();
                i++;
                Skip(s, ref i);
                if (i < s.Length && s[i] == '}') { i++; return dict; }
                while (i < s.Length)
                {
                    Skip(s, ref i);
                    string key = ReadString(s, ref i);
                    Skip(s, ref i);
                    i++; // ':'
                    dict[key] = Read(s, ref i);
                    Skip(s, ref i);
                    if (i < s.Length && s[i++] == '}') break;
                }
                return dict;
            }
            if (c == '[')
            {
                var list = new List<object>();
                i++;
                Skip(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return list; }
                while (i < s.Length)
                {
                    list.Add(Read(s, ref i));
                    Skip(s, ref i);
                    if (i < s.Length && s[i++] == ']') break;
                }
                return list;
            }
            if (c == '"') return ReadString(s, ref i);
            int start = i;
            while (i < s.Length && ",:]} \t\r\n".IndexOf(s[i]) < 0) i++;
            string word = s.Substring(start, i - start);
            if (word == "true") return true;
            if (word == "false") return false;
            if (word == "null") return null;
            long l;
            if (long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            // A bare word that is not true, false, null or a number makes double.Parse throw a
            // FormatException in this stub, where MiniJSON returns null for an unknown token.
            return double.Parse(word, CultureInfo.InvariantCulture);
        }

        private static string ReadString(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++; // opening quote
            while (i < s.Length && s[i] != '"')
            {
                char c = s[i++];
                if (c == '\\' && i < s.Length)
                {
                    c = s[i++];
                    switch (c)
                    {
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'u': c = (char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber); i += 4; break;
                    }
                }
                sb.Append(c);
            }
            i++; // closing quote
            return sb.ToString();
        }
    }
}
