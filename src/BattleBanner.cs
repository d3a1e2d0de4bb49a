/*
 * Data record for one banner: its behaviour instance, clip, image, text, size, start time and
 * streak flag.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class BattleBanner
{
	public BattleBanner ()
	{
	}
	public BattleBannerBehaviour inst;
	public AudioClip clip;
	public float initTime;
	public Texture2D image;
	public float size;
	public string text;

	public bool isStreak;
}
