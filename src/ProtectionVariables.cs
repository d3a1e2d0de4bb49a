/*
 * Stores an integer XORed with Constants.secretKey; the Value getter XORs again, so reads return
 * exactly what was written.
 */
using UnityEngine;

public class ProtectionVariables
{
	private int value;
	
	public ProtectionVariables(int value = 0)
	{
		this.Value = value;
	}
	
	public int Value
	{
		get{ return value ^ Constants.secretKey; }
		set{ this.value = value ^ Constants.secretKey; }	
	}
	
	public override string ToString ()
	{
		return this.Value.ToString();	
	}
}
