/*
 * Builds one GGPayItem row per price-plan entry under this object, laid out by screen orientation;
 * GGPay.GetPricePlan calls Generate with the reply's data array.
 */
using UnityEngine;


namespace DraviDex {
public class GGPayCoinItemList : MonoBehaviour {
	public GameObject pref;
	float item_height = 0.8f;
	
	public void Generate(JSONArray list) {
		
		// Portrait layout is a single column with rows 0.8 apart, and the background is hidden on
		// every odd row.
		if(ViewController.isPortrait()){
			for (int i=0; i<list.Count; i++){
				GameObject each 		= Instantiate(pref) as GameObject;
				each.transform.parent 	= transform;
				each.transform.localPosition = Vector3.down * i * item_height;
				GG.SetLayerRecursively(each,GG.layer);
				
				if(i%2==1) each.GetComponent<GGPayItem>().bg.SetActive(false);
				
				// Amounts are read as doubles and truncated by the int cast, so 99.9 shows as 99.
				each.GetComponent<GGPayItem>().Init(string.Empty+(int)list[i]["amount"].AsDouble,
				                                    list[i]["currency"],
				                                    string.Empty+(int)list[i]["game_money_amount"].AsDouble,
				                                    list[i]["game_currency"]);
			}
		}else{
			// Landscape layout uses two columns at ±2 units, 0.75 scale and rows 0.6 apart. Entry
			// i goes to row i/2, and to the right column when i is odd. For example, entry 3 sits
			// in row 1, right column, without a background.
			item_height = 0.6f;
			float ofsz = 2f;
			for (int i=0; i<list.Count; i++){
				GameObject each 		= Instantiate(pref) as GameObject;
				each.transform.parent 	= transform;
				each.transform.localScale = Vector3.one * 0.75f;
				each.transform.localPosition = Vector3.down * (i/2) * item_height;
				GG.SetLayerRecursively(each,GG.layer);
				
				if((i/2)%2 == 1) each.GetComponent<GGPayItem>().bg.SetActive(false);
				if(i%2 == 1){
					each.transform.localPosition += Vector3.right * ofsz;
				}else{
					each.transform.localPosition -= Vector3.right * ofsz;
				}
				each.GetComponent<GGPayItem>().Init(string.Empty+(int)list[i]["amount"].AsDouble,
				                                    list[i]["currency"],
				                                    string.Empty+(int)list[i]["game_money_amount"].AsDouble,
				                                    list[i]["game_currency"]);
			}
		}
	}
}
}
