/*
 * Keeps one list of Charge components per bullet id and hands out a reusable one, instantiating
 * Bullets/<id>/prefab only when none is free.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniLinq = System.Linq.Enumerable;
using Enumerator = System.Linq.Enumerable;

public class BulletPool : MonoBehaviour 
{
    Dictionary<int, List<Charge>> pool;
    public static BulletPool Instance {get; private set;}

    void  Awake()
    {
        Instance = this;
        
        pool = new Dictionary<int, List<Charge>>();
    }


    /// <summary>
    /// A charge is free once Visible is false, which happens only after its Disable wait ends. The
    /// caller must call Set, which sets Visible again, or the same instance is returned on the next
    /// call.
    /// </summary>
    public T GetFreeBullet<T>(int bulletId) where T : Charge
    {
        if (!pool.ContainsKey(bulletId))
        {
            pool.Add(bulletId, new List<Charge>());
        }
        
        List<Charge> poolBullets = pool[bulletId];
        
        
        IEnumerable<Charge> notVisible = Enumerator.Where(poolBullets, (b) => {return !b.Visible;});
        
        if (Enumerator.Count(notVisible) == 0)
        {
            GameObject go = Instantiate(Resources.Load(string.Format("Bullets/{0}/prefab", bulletId)) as GameObject) as GameObject;
            go.transform.parent = this.transform;

            T bullet = go.AddComponent<T>();

            poolBullets.Add(bullet);
            
            return bullet;
        }        
        
        return (T)Enumerable.First(notVisible);
    
    }
}
