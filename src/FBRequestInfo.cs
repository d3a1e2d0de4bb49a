/*
 * Property bag for a Facebook request's message, sender and id.
 */
using UnityEngine;
using Facebook;
using Facebook.MiniJSON;

public class FBRequestInfo
{
	public string Message {get; set;}
    public FBPlayerInfo from {get; set;}
    public string Id {get; set;}
}
