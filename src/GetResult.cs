/*
 * Holds an error string and a text string, both set through the constructor.
 */
using UnityEngine;


public class GetResult
{
	public string error;
	public string text;
	public GetResult(string error, string text)
	{
		this.error = error;
		this.text = text;
	}
}
