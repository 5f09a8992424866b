/*
 * On click, closes GGPay, then calls DoGoogle, unless GGPay is loading.
 */
using UnityEngine;

namespace DraviDex {
	public class GGPayDoGoogle : MonoBehaviour {
		public GGPayDoGoogle() {
		}

		void OnMouseDown() {
			if (!GGPay.instance.is_loading) {
				GGPay.instance.Close();
				GGPay.instance.DoGoogle();
			}
		}
	}
}
