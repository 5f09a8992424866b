/*
 * On click, closes GGPay unless it is still loading.
 */
using UnityEngine;

namespace DraviDex {
	public class GGPayDoClose : MonoBehaviour {
		public GGPayDoClose() {
		}

		void OnMouseDown() {
			if (!GGPay.instance.is_loading) {
				GGPay.instance.Close();
			}
		}
	}
}
