/*
 * Manages in-app purchases through the IAP plugin. InitShop loads a table mapping currency codes
 * to cultures, requests store data for every StuffManager IAP and fills in each item's local
 * price, display price and pre-discount price. PurchaseItem re-requests one product, then starts a
 * consumable or non-consumable purchase whose success goes to server verification. isWaitResult is
 * shared state: it is set during a purchase and cleared by the purchase callback or by
 * BuyingProgress. Init must create Instance before use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class IAPManager
{
	public static IAPManager Instance;
	
	public Dictionary<string, string> prices;
	
	public bool isWaitResult;
	
	private Dictionary<string, CultureInfo> cultures;
	
	private static string packetNameAndroid = "com.talritec";
	
	private static string packetNameIos = "com.talritec";
	
	public static void Init()
	{
		// Creates the singleton once; later calls keep the existing instance.
		if (IAPManager.Instance != null)
		{
			return;
		}
		IAPManager.Instance = new IAPManager();
	}
	
	public void InitShop()
	{
		IAP.init(Constants.hash4);
		this.cultures = new Dictionary<string, CultureInfo>();
		TextAsset textAsset = Resources.Load("Text/Currency") as TextAsset;
		// Each line of Text/Currency is tab-separated: a currency code, then a culture name.
		using (StreamReader streamReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(textAsset.text ?? string.Empty))))
		{
			string line;
			while ((line = streamReader.ReadLine()) != null)
			{
				string[] parts = line.Split(new char[]
				{
					'\t'
				}, StringSplitOptions.RemoveEmptyEntries);
				// Lines with fewer than two fields or an unknown culture throw and are skipped.
				// The first culture listed for a code wins.
				try
				{
					CultureInfo cultureInfo = new CultureInfo(parts[1]);
					if (!this.cultures.ContainsKey(parts[0]))
					{
						this.cultures.Add(parts[0], cultureInfo);
					}
				}
				catch (Exception)
				{
				}
			}
		}
		List<IapInfo> iaps = StuffManager.Instance.Iaps;
		string[] androidIds = new string[iaps.Count];
		string[] iosIds = new string[iaps.Count];
		for (int i = 0; i < iaps.Count; i++)
		{
			// Product ids are the package prefix plus each item's Key, at the same index in both
			// arrays.
			androidIds[i] = IAPManager.packetNameAndroid + "." + iaps[i].Key;
			iosIds[i] = IAPManager.packetNameIos + "." + iaps[i].Key;
		}
		IAP.requestProductData(iosIds, androidIds, delegate(List<IAPProduct> products)
		{
			if (products != null)
			{
				foreach (IAPProduct product in products)
				{
					foreach (IapInfo iapInfo in iaps)
					{
						// Matching is by substring, so a key contained in another product's id
						// also matches that product.
						if (product.productId.Contains(iapInfo.Key))
						{
							// The store price comes in micros: 4990000 becomes 4.99, rounded to
							// two places.
							iapInfo.LocalCurrencyPrice = Math.Round(double.Parse(product.priceAmountMicros) / 1000000.0, 2);
							iapInfo.DisplayPrice = this.FormatCurrency(product.currencyCode, iapInfo.LocalCurrencyPrice);
							iapInfo.Product = product;
							// The old price undoes the discount percentage: 4.99 at discount 50
							// gives 4.99 / 0.5 = 9.98.
							double oldPrice = iapInfo.LocalCurrencyPrice / ((100.0 - iapInfo.Discount) / 100.0);
							iapInfo.OldPrice = this.FormatCurrency(product.currencyCode, oldPrice);
						}
					}
				}
			}
		});
		// Cleared right after the request is sent, not when the product data arrives.
		this.isWaitResult = false;
	}

	public void TryToRestore()
	{
	}

	/// <summary>
	/// Uses the mapped culture's currency format, else the plain number followed by the ISO code,
	/// such as 4.99 USD.
	/// </summary>
	private string FormatCurrency(string isoCurrency, double result)
	{
		if (this.cultures.ContainsKey(isoCurrency))
		{
			return result.ToString("c", this.cultures[isoCurrency]);
		}
		return result.ToString() + " " + isoCurrency;
	}

	private void RestoreTransaction(string name)
	{
		this.isWaitResult = false;
	}

	public void PurchaseItem(IapInfo item, bool consum, Action successAction)
	{
		// Uses the Android prefix, and the same id is passed for iOS below.
		string productId = IAPManager.packetNameAndroid + "." + item.Key;
		// Set before the request so that BuyingProgress waits for the purchase.
		this.isWaitResult = true;
		string[] productIds = new string[]
		{
			productId
		};
		// The returned product list is ignored; the purchase starts once the request answers.
		IAP.requestProductData(productIds, productIds, delegate(List<IAPProduct> result)
		{
			this.ApplyItem(productId, item, consum, successAction);
		});
	}
	
	private void ApplyItem(string productId, IapInfo item, bool consum, Action successAction)
	{
		// On success, the purchase data and signature go to WebClient.CheckPurchasing. An "Item
		// Already Owned" error counts as success without that check. Any other failure only clears
		// the wait flag.
		Action<bool, string, string> callback = delegate(bool result, string errorOrPurchaseData, string signature)
		{
			if (result)
			{
				WebClient.CheckPurchasing(errorOrPurchaseData, signature, item, successAction);
			}
			else if (errorOrPurchaseData.IndexOf("Item Already Owned") >= 0)
			{
				successAction();
			}
			this.isWaitResult = false;
		};
		if (consum)
		{
			IAP.purchaseConsumableProduct(productId, callback);
		}
		else
		{
			IAP.purchaseNonconsumableProduct(productId, callback);
		}
	}
	
	/// <summary>
	/// Coroutine that polls every half second while a purchase is pending, for up to about three
	/// seconds of real time, then clears the flag whatever the outcome.
	/// </summary>
	public IEnumerator BuyingProgress()
	{
		float startTime = Time.realtimeSinceStartup;
		while (this.isWaitResult && startTime + 3f > Time.realtimeSinceStartup)
		{
			yield return new WaitForSeconds(0.5f);
		}
		this.isWaitResult = false;
		yield break;
	}
}
