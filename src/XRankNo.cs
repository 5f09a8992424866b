/*
 * Shows a rank number. Values above 2 appear as text and others as a sprite. For example, 3 shows
 * "No.3" and 2 shows sprite "Rank_No2".
 */
using UnityEngine;

public class XRankNo : XUIBehaviour
{
	public XRankNo ()
	{
	}

	public void SetNo (int no)
	{
		var noLbl = GameObjectEx.FindSubObjectRecursive (gameObject, "rankLbl");
		var noIcon = GameObjectEx.FindSubObjectRecursive (gameObject, "rankIcon");

		if (no > 2) {
			noIcon.SetActive (false);
			noLbl.SetActive (true);
			noLbl.GetComponent<UILabel> ().text = "No." + no;
		} else {
			noLbl.SetActive (false);
			noIcon.SetActive (true);
			noIcon.GetComponent<UISprite> ().SetSpriteName ("Rank_No" + no);
		}
	}
}
