/*
 * Contract for a bundle entry shown in a slider: a name, a description and an icon texture.
 */
using UnityEngine;


public interface IBundleContent : ISliderItem
{
    string Name { get; }
    string Description { get; }
    Texture2D Icon { get; }
}
