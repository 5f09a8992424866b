/*
 * On click, copies this object's return_value into the linked popup's return_value.
 */
using UnityEngine;

namespace DraviDex {
	public class GGPayPopEvent : MonoBehaviour {
		public GGPayPopup popup;
		public int return_value = 0;

		public GGPayPopEvent() {
		}

		void OnMouseDown() {
			popup.return_value = return_value;
		}
	}
}
