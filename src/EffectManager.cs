/*
 * Static helpers spawn hit effects and play sounds, and EffectPool recycles effect objects instead
 * of destroying them. Each spawn helper takes an instance from EffectPool.GetFreeInstance, which
 * already activates it, and then places it. Sound helpers add an AudioSource on first use and do
 * nothing while Options.Sound is off. EffectPool.Init must run before any spawn, because the
 * helpers go through EffectPool.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniLinq = System.Linq.Enumerable;

public class EffectManager {
    /// <summary>
    /// Clip arrays per resource path for PlayRandom, created on first use.
    /// </summary>
    static Dictionary<string, UnityEngine.Object[]> resources;
    
    static Material invulnerableMaterial;
    
    public static Material GetInvulnerableMaterial()
    {
        if (invulnerableMaterial == null)
        {
             invulnerableMaterial = Resources.Load("Effects/invulnerable/effect") as Material;
        }
        
        return invulnerableMaterial;
    }
    
    /// <summary>
    /// Positions arrive as Vector2, so a Vector3 argument loses its z and the effect is placed at z
    /// 1. With blood disabled, the no-blood prefab replaces any prefab passed in.
    /// </summary>
    public static void SpawnFleshHit(Vector2 position, Vector2 normal, GameObject prefab = null)
    {
        if (Options.IsBloodEnabled) 
        {
            if (prefab == null)
                prefab = Resources.Load("Effects/_default_hit/meat") as GameObject;
        } 
        else 
        {
            prefab = Resources.Load("Effects/_default_hit/no_blood") as GameObject;
        }
        
        GameObject effectInstance = EffectPool.Instance.GetFreeInstance(prefab);
        
        effectInstance.transform.position = new Vector3(position.x, position.y, 1f);
        effectInstance.transform.rotation = Quaternion.LookRotation(normal);
        effectInstance.SetActive(true);
    }

    public static void SpawnWallHit(Vector2 position, Vector3 normal, GameObject prefab = null)
    {
        if (prefab == null)
            prefab = Resources.Load("Effects/_default_hit/level") as GameObject;
        
        GameObject effectInstance = EffectPool.Instance.GetFreeInstance(prefab);
        
        effectInstance.transform.position = new Vector3(position.x, position.y, 1f);
        effectInstance.transform.rotation = Quaternion.LookRotation(normal);
    }

    public static void SpawnRicochet(Vector3 position, GameObject prefab = null)
    {
        if (prefab == null)
            prefab = Resources.Load("Effects/_default_hit/ricochet") as GameObject;
        
        GameObject effectInstance = EffectPool.Instance.GetFreeInstance(prefab);
        
        effectInstance.transform.position = position;
        effectInstance.transform.rotation =  Quaternion.identity;
    }
    
    public static void PlaySound(GameObject obj, AudioClip clip)
    {
        // Passes pitch 1, which the four-argument overload turns into 1.3 rather than a neutral
        // pitch.
        PlaySound (obj, clip, 1, 1);
    }
    
    public static void PlaySound(GameObject obj, AudioClip clip, float pitch)
    {
        PlaySound(obj, clip, pitch, 1f);
    }
    
    public static void PlaySoundNormal(GameObject obj, AudioClip clip, float volume = 1f)
    {
        if (!Options.Sound)
            return;
        
        AudioSource audio = obj.audio;
        if (audio == null)
        {
            audio = obj.AddComponent<AudioSource>();
            
            audio.rolloffMode = AudioRolloffMode.Custom;
            audio.minDistance = 5f;
            audio.maxDistance = 20f;
        }
        
        audio.pitch = 1;
        
        audio.volume = volume;
        
        audio.PlayOneShot(clip);
    }
    
    public static void PlayRandom(GameObject obj, string path)
    {
        try
        {
            if (resources == null)
            {
                resources = new Dictionary<string, UnityEngine.Object[]>();
            }
            
            if (!resources.ContainsKey(path))
            {
                // Clips for a path are loaded once and reused; any exception in this block is
                // logged with the path and rethrown.
                resources[path] = Enumerable.ToArray(Resources.LoadAll(path, typeof(AudioClip)));
            }
            
            var sound = Helper.GetRandomValue(resources[path]) as AudioClip;
            
            PlaySoundNormal(obj, sound);
        }
        catch
        {
            Debug.LogError("EffectManager.PlayRandom cant find clips in: "+path);
            throw;
        }
    }
    
    public static void PlaySound(GameObject obj, AudioClip clip, float pitch, float volume)
    {
        if (!Options.Sound)
            return;
        
        AudioSource audio = obj.audio;
        if (audio == null)
        {
            // A new AudioSource gets custom rolloff between 5 and 20 units; an existing one keeps
            // its own settings.
            audio = obj.AddComponent<AudioSource>();
            
            audio.rolloffMode = AudioRolloffMode.Custom;
            audio.minDistance = 5f;
            audio.maxDistance = 20f;
        }
        
        // Pitch 0 means a random pitch from 1 to 1.2; any other value maps to 1 + pitch * 0.3,
        // e.g. 0.5 gives 1.15.
        if (pitch == 0)
        {
            audio.pitch = 1f + UnityEngine.Random.value * 0.2f;
        }
        else
        {
            audio.pitch = 1 + pitch*0.3f;
        }
        
        audio.volume = volume;
        
        audio.PlayOneShot(clip);
    }
    
    public static void PlaySound(GameObject obj, string name, float pitch = 0)
    {
        if (!Options.Sound)
            return;
        
        AudioClip clip = Resources.Load("Sounds/"+name) as AudioClip;
        
        if (clip != null)
        {
            PlaySound(obj, clip, pitch);
        }
    }
}

public class EffectPool : MonoBehaviour
{
    Dictionary<int, List<EffectInstance>> effectInstancesList;
    
    Dictionary<string, GameObject> loadedPrefabs;
    
    UnityEngine.Object[] bloodOnWallPrefabs;
    
    public static EffectPool Instance{
        get;
        
        private set;
    }
    
    
    /// <summary>
    /// Pairs a pooled effect object with the time it was instantiated.
    /// </summary>
    class EffectInstance
    {
        public GameObject instance;
        
        public float time;
        
        public EffectInstance(GameObject inst, float t)
        {
            instance = inst;
            time = t;
        }
    }
    
    
    /// <summary>
    /// AddComponent runs Awake immediately, so the pool's dictionaries exist before Instance is
    /// assigned.
    /// </summary>
    public static void Init()
    {
        GameObject go = new GameObject("EffectPool");
        
        Instance = go.AddComponent<EffectPool>();
        
    }

	void Awake () 
    {
        
        effectInstancesList = new Dictionary<int, List<EffectInstance>>();
        
        
        bloodOnWallPrefabs = Resources.LoadAll("Effects/projectors/blood_on_wall", typeof(GameObject));
        
        loadedPrefabs = new Dictionary<string, GameObject>();
	}
    
    /// <summary>
    /// Deactivates every pooled effect, which also makes all of them free for reuse.
    /// </summary>
    public void DisableAll()
    {
        foreach (var pair in effectInstancesList)
        {
            foreach (var effect in pair.Value)
            {
                effect.instance.SetActive(false);
            }
        }
    }

	void Update () 
    {
       
    }

    public void SpawnBloodOnWall(Vector3 position)
    {
        
        GameObject prefab = Helper.GetRandomValue(bloodOnWallPrefabs) as GameObject;
        
        EffectPool.Instance.SpawnProjectorNoSpam(prefab, position);
    }

    public void SpawnProjectorNoSpam(GameObject prefab, Vector3 position)
    {
        // Skips the spawn when an active instance of the same prefab lies within half a unit and
        // was created less than half a second ago, so repeated hits on one spot do not stack.
        int instId = prefab.GetInstanceID();
        
        if( effectInstancesList.ContainsKey(instId) )
        {
            if (Enumerable.Any(effectInstancesList[instId], (o) => 
                {
                    return o.instance.activeSelf && Vector3.Distance(o.instance.transform.position, position)<0.5f && Time.time - o.time < 0.5f;
                }))
                return;
        }
        
        GameObject effectInstance = GetFreeInstance(prefab);
        
        effectInstance.transform.position = position;
    }

    public GameObject GetFreeInstance(GameObject prefab)
    {
        int instId = prefab.GetInstanceID();
        
        // Instances are grouped by the prefab's instance id, and an inactive instance counts as
        // free.
        if( !effectInstancesList.ContainsKey(instId))
        {
            effectInstancesList[instId] = new List<EffectInstance>();
        }
        
        EffectInstance freeInst = Enumerable.FirstOrDefault(effectInstancesList[instId], (o) => { return o.instance.activeSelf == false;});
        
        if (freeInst == null)
        {
            
            freeInst = new EffectInstance(Instantiate(prefab) as GameObject, Time.time);
            freeInst.instance.transform.parent = transform;
            
            // AutoDestruct is swapped for AutoDisable with the same delay, so the effect
            // deactivates and returns to the pool instead of being destroyed.
            var des = freeInst.instance.GetComponent<AutoDestruct>();
            
            if (des!=null)
            {
                var dis = freeInst.instance.AddComponent<AutoDisable>();
                dis.destructIn = des.destructIn;
                
                GameObject.Destroy(des);
            }
            
            effectInstancesList[instId].Add(freeInst);
        }
        
        freeInst.instance.SetActive(true);
        
        return freeInst.instance;
    }
    
    
    public GameObject LoadPrefab(string prefabName)
    {
        // Caches each prefab by name, including a null result for a missing path.
        if (!loadedPrefabs.ContainsKey(prefabName))
        {
            loadedPrefabs[prefabName] = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        }
        
        return loadedPrefabs[prefabName];
    }
}
