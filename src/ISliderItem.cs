using UnityEngine;

/// <summary>
/// An item a slider, the shop or the prize wheel can show: key, name, icon and price.
/// </summary>
public interface ISliderItem
{
    int Id { get; }
    string Key { get; set; }
    string Name { get; }
    string Description { get; }
    Texture2D Icon { get; }
    Texture2D CurrencyImage { get; }
    string DisplayPrice { get; }
}
