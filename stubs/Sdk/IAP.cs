// Stands in for the in-app billing plugin (IAP, IAPProduct): no products, every purchase answers unpaid.
using System;
using System.Collections.Generic;

public static class IAP
{
    public static string developerPayload;

    private static bool nextPaid;
    private static string paidData;
    private static string paidSignature;

    // Test-only: the next purchase answers paid with this receipt (the game server still checks it).
    public static void PayNextPurchaseForTest(string purchaseData, string signature)
    {
        nextPaid = true;
        paidData = purchaseData;
        paidSignature = signature;
    }

    public static void init(string androidPublicKey) { }

    public static void requestProductData(string[] iosProductIds, string[] androidSkus, Action<List<IAPProduct>> completion)
    {
        if (completion != null) completion(new List<IAPProduct>());
    }

    public static void purchaseConsumableProduct(string productId, Action<bool, string, string> completion)
    {
        Purchase(completion);
    }

    public static void purchaseNonconsumableProduct(string productId, Action<bool, string, string> completion)
    {
        Purchase(completion);
    }

    private static void Purchase(Action<bool, string, string> completion)
    {
        bool paid = nextPaid;
        nextPaid = false;
        if (completion == null) return;
        if (paid)
            completion(true, paidData, paidSignature);
        else
            completion(false, "billing unavailable", null);
    }
}

public class IAPProduct
{
    public string productId;
    public string priceAmountMicros;
    public string currencyCode;
}
