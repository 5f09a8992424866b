/*
 * On click, calls GGPay Open(1) unless GGPay is still loading.
 */
using UnityEngine;

namespace DraviDex {
	public class GGPayDoCoin : MonoBehaviour {
		public GGPayDoCoin() {
		}

		void OnMouseDown() {
			if (!GGPay.instance.is_loading) {
				GGPay.instance.Open(1);
			}
		}
	}
}
