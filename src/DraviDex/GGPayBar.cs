/*
 * Shows the static coin balance and the player's name and customer number in three text meshes.
 * UpdateCoin, which GGPay calls on every bar in the scene, refreshes all three from
 * GGPay.coin_balance and GG.instance.user_profile.
 */
using UnityEngine;

using System.Collections;

namespace DraviDex {
public class GGPayBar : MonoBehaviour {

	public TextMesh coin;
	public TextMesh id;
	public TextMesh cus_no;

	public void UpdateCoin () {
		coin.text = string.Empty + GGPay.coin_balance;
		UpdateData();
	}

	public void UpdateData () {
		id.text = GG.instance.user_profile["Data"]["Username"].Value;
		// Removes every CusNo from CodeName before showing it.
		cus_no.text = GG.instance.user_profile["Data"]["CodeName"].Value.Replace("CusNo",string.Empty);
	}

	/// <summary>
	/// Fetches the public profile by UID and writes the two text meshes straight from the reply,
	/// without storing the reply in user_profile.
	/// </summary>
	public IEnumerator UpdateUserProfile () {
		string url  = GGPay.Host("http://api.coinshop.example/WCF_Platform_V2_PublicProfile/WCF_Platform_V2_PublicProfile.svc/get_PublicProfile_by_UID?");
		url += "UID="+GG.instance.uid;
		WWW get = new WWW(url);
		yield return get;
		
		JSONNode N = JSONNode.Parse(get.text);
		Debug.Log("re_json" + N.ToString());
		Debug.Log("re_json" + N["response"]["result"].ToString());

		id.text 	= N["Data"]["Username"].Value;
		cus_no.text = N["Data"]["CodeName"].Value.Replace("CusNo",string.Empty);
	}
}
}
