/*
 * On click, calls GGPay Open(0) unless GGPay is still loading.
 */
using UnityEngine;

namespace DraviDex {
	public class GGPayDoBack : MonoBehaviour {
		public GGPayDoBack() {
		}

		void OnMouseDown() {
			if (!GGPay.instance.is_loading) {
				GGPay.instance.Open(0);
			}
		}
	}
}
