/*
 * On click, calls GGPay DoMore unless GGPay is still loading.
 */
using UnityEngine;


namespace DraviDex {
	public class GGPayDoMore : MonoBehaviour {
		public GGPayDoMore() {
		}

		void OnMouseDown() {
			if (!GGPay.instance.is_loading) {
				GGPay.instance.DoMore();
			}
		}
	}
}
