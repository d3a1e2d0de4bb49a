using UnityEngine;

public class ProtectionVariables
{
	private int value;
	
	/// <summary>
	/// The constructor stores its argument unmasked, so Value reads it back XORed with the key.
	/// </summary>
	public ProtectionVariables(int value = 0)
	{
		this.value = value;
	}
	
	public int Value
	{
		// XOR with the same key undoes itself, so get returns what set stored.
		get{ return value ^ Constants.secretKey; }
		set{ this.value = value ^ Constants.secretKey; }	
	}
	
	public override string ToString ()
	{
		return this.Value.ToString();	
	}
}
