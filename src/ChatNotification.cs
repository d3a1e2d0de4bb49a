/*
 * Chat record that stamps its creation time and keeps a message key with options. Message passes
 * them to L._ on every read, so no text is cached.
 */
using UnityEngine;

public class ChatNotification : IChatRecord {
    string mess;
    string[] opt;

    public ChatNotification(string messageKey, params string[] opts) {
        Timestamp = System.DateTime.Now;
        mess = messageKey;
        opt = opts;
    }

    public bool IsShowed {
        get;
        set;
    }

    public System.DateTime Timestamp {
        get;
        set;
    }

    public string Message {
        get {
            return L._(mess, opt);
        }
    }
}
