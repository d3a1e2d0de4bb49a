using System;
using UnityEngine;

/// <summary>
/// A box (centre relative to its owner, full size) that damages whoever stands in it.
/// </summary>
[Serializable]
public struct Voidzone
{
    public Vector3 center;
    public Vector3 size;
}
