/*
 * Wraps another slider item for display, passing name, description, price, currency image, id and
 * key through to Item while adding its own amount and an optional icon override.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelItem : ISliderItem
{
	public WheelItem()
	{
		
	}

	/// <summary>
	/// CustomIcon wins when set; otherwise the wrapped item's icon is used.
	/// </summary>
	public Texture2D Icon
	{
		get
		{
			if (CustomIcon != null)
			{
				return CustomIcon;
			}
			return this.Item.Icon;
		}
	}

    public string Name
    {
        get
        {
            return this.Item.Name;
        }
    }

    public string Description
    {
        get
        {
            return this.Item.Description;
        }
    }

    public Texture2D CurrencyImage
    {
        get
        {
            return this.Item.CurrencyImage;
        }
    }

    public string DisplayPrice
    {
        get
        {
            return this.Item.DisplayPrice;
        }
    }

    public int Id
    {
        get
        {
            return this.Item.Id;
        }
    }

    public string Key
    {
        get
        {
            return this.Item.Key;
        }
        set
        {
            this.Item.Key = value;
        }
    }
	/// <summary>
	/// Must be set before the pass-through members are read or Key is assigned, since they all read
	/// through it.
	/// </summary>
	public ISliderItem Item {
		get;
		set;
	}

	public int Amount {
		get;
		set;
	}
	
	public Texture2D CustomIcon {
		get;
		set;
	}
}
