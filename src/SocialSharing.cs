using System;
using UnityEngine;
internal class SocialSharing
{
	private static string GameLink = "https://play.google.com/store/apps/details?id=net.dalrivex.doublekill";

	public static string SharingVK(string kills)
	{
		string text = "http://vk.com/share.php?url=";
		text += WWW.EscapeURL(SocialSharing.GameLink);
		text = text + "&title=" + WWW.EscapeURL("Double Kill");
		text = text + "&image=" + WWW.EscapeURL("http://www.game-site.example/dk.jpg");
		return text + "&description=" + WWW.EscapeURL(L._("social_share_text", new object[]
		{
			kills
		}));
	}

	public static string SharingFB(string kills)
	{
		// Placeholder {0} supplies both link and redirect_uri.
		return string.Format("https://m.facebook.com/dialog/feed?app_id=YOUR_FACEBOOK_APP_ID&link={0}&redirect_uri={0}&description={2}&picture={3}", new object[]
		{
			WWW.EscapeURL("http://www.game-site.example/?page_id=489"),
			string.Empty,
			L._("social_share_text", new object[]
			{
				kills
			}),
			WWW.EscapeURL("http://www.game-site.example/dk.jpg")
		});
	}

	public static string SharingTwitter(string kills)
	{
		// The share text comes first, then the store link as the url parameter.
		string text = "https://twitter.com/intent/tweet?text=";
		text += WWW.EscapeURL(L._("social_share_text", new object[]
		{
			kills
		}));
		return text + "&url=" + WWW.EscapeURL(SocialSharing.GameLink);
	}
}
