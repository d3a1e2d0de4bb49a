/*
 * Inspector data for gear effects. Each Effect pairs a material with head, body and legs objects
 * and carries an enum kind hidden from the inspector; the array starts with three entries,
 * alongside Head, Body and Legs transforms.
 */
using UnityEngine;

public class EffectHolder : MonoBehaviour
{
    public enum EffectEnum
    {
        None,
        Berserk,
        Regen,
        RegenAndBerserk
    }

    [System.Serializable]
    public struct Effect
    {
        [HideInInspector]
        public EffectEnum effect;

        public Material material;

        public GameObject Head;
        public GameObject Body;
        public GameObject Legs;
    }

    public Effect[] effects = new Effect[3];
    
    public Transform Head;
    public Transform Body;
    public Transform Legs;
}
