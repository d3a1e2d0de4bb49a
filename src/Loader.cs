/*
 * Caches textures and audio clips loaded from Resources by name; every result, null included, is
 * stored, so each name is loaded at most once.
 */
using System.Collections.Generic;
using UnityEngine;

public class Loader
{
    public static Texture2D GetTexture(string name)
    {
        Texture2D texture = null;
        if (!allTextures.TryGetValue(name, out texture))
        {
            texture = Resources.Load("Textures/" + name, typeof(Texture2D)) as Texture2D; 
            // A missing texture with a non-empty name falls back to Textures/default; an empty
            // name gets no fallback.
            if(texture == null && name != string.Empty)
            {
                texture = Resources.Load("Textures/default", typeof(Texture2D)) as Texture2D;
            }
            allTextures[name] = texture;
        }
        return texture;
    }

    public static AudioClip GetSound(string name)
    {
        AudioClip sound = null;
        if (!allSounds.TryGetValue(name, out sound))
        {
            sound = Resources.Load("Sounds/" + name, typeof(AudioClip)) as AudioClip;
            // Sounds have no fallback; a missing clip is cached as null and returned as null on
            // later calls.
            allSounds[name] = sound;
        }
        return sound;
    }
    private static Dictionary<string, Texture2D> allTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, AudioClip> allSounds = new Dictionary<string, AudioClip>();
}
