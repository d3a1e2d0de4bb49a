/*
 * Joins a read delegate and a write callback into one property. Reading calls isBlink; writing
 * only passes the value to the optional callback and stores nothing.
 */
using System;

public class BlinkNode {
    public delegate bool GetBool();
    GetBool isBlink;
    Action<bool> enabled;

    public BlinkNode(GetBool isBlink, Action<bool> action = null) {
        this.isBlink = isBlink;
        enabled = action;
    }

    public bool IsBlink
    {
        get { return isBlink(); }
        set {
            if (enabled != null)
                enabled(value);
        }
    }
}
