using UnityEngine;
using DraviDex;

public class GoodGameExample2 : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		// Opens the payment screen first, then loads scene 0 straight away.
		GGPay.instance.Open (0);
		Application.LoadLevel (0);
	}
}
