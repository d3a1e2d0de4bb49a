/*
 * Reuses copies of materials, keyed by the source material they were copied from.
 * GetMaterialInstance hands out a queued copy or makes a new one, and ReturnMaterialInstance
 * queues a copy for later reuse. The most recently awakened pool is exposed as Instance. On
 * destruction only the queued copies are destroyed; copies still handed out are left alone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using SolarGamesCrypt;

public class MaterialPool : MonoBehaviour {

    private Dictionary<Material, Queue<Material>> instancesBySource = new Dictionary<Material, Queue<Material>>();

    public static MaterialPool Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

	void Update () {
	    
	}

    void OnDestroy()
    {
        foreach (var pair in instancesBySource)
            foreach (var item in pair.Value)
                Destroy(item);
    }

    public Material GetMaterialInstance(Material source)
    {
        if (!instancesBySource.ContainsKey(source))
            instancesBySource.Add(source, new Queue<Material>());

        if (instancesBySource[source].Count > 0)
            return instancesBySource[source].Dequeue();

        // Makes a fresh copy of the source; it enters the queue only when it is returned.
        var result = new Material(source);
        return result;
    }

    public void ReturnMaterialInstance(Material source, Material inst)
    {
        if (!instancesBySource.ContainsKey(source))
            instancesBySource.Add(source, new Queue<Material>());

        // The copy is queued exactly as returned, keeping any colour or texture changes the caller
        // made.
        instancesBySource[source].Enqueue(inst);
    }
}
