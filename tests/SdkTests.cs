using System.Linq;
using UnityEngine;
using Xunit;

// Issue 6: the program's wrappers around the billing and sign-in stand-ins.
public class SdkTests
{
	[Fact]
	public void ACashShopPurchaseEndsUnpaidWithNothingGranted()
	{
		CharacterData data = Session.NewPlayer();
		int hard = data.Currency[CurrencyEnum.Hard];
		IapInfo pack = StuffManager.Instance.Iaps.First(i => i is IapCurrency);
		bool granted = false;

		IAPManager.Instance.PurchaseItem(pack, true, () => granted = true);
		TestWorld.Frames(5);
		Assert.False(IAPManager.Instance.isWaitResult);

		// Even a receipt the store called paid grants nothing unless the game server verifies it.
		IAP.PayNextPurchaseForTest("receipt", "signature");
		IAPManager.Instance.PurchaseItem(pack, true, () => granted = true);
		TestWorld.RunUntil(() => false, 1f); // the server's refusal (its error box needs the char scene's GUIManager)

		Assert.False(granted);
		Assert.True(Session.RequestData());
		Assert.Equal(hard, WebClient.Instance.CharacterData.Currency[CurrencyEnum.Hard]);
	}

	[Fact]
	public void TheLoginsWaitForGooglePlayEndsSignedInWithAnEmptyCloud()
	{
		TestWorld.Reset();
		PluginManager.Init();
		TestWorld.Frames(1);

		Assert.True(PluginManager.Instance.IsNeedConnect());
		PlayGameServices.authenticate(); // as LoginGui.Start does
		TestWorld.Frames(3);

		Assert.True(PluginManager.Instance.GpgReady);
		Assert.Empty(PluginManager.Instance.CloudData);
		Assert.NotEqual(string.Empty, PluginManager.Instance.GetPlayerId());
	}
}
