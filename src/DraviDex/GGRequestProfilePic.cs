/*
 * At start, downloads the image at the avatar URL in GG's user profile and sets it as the
 * renderer's main texture.
 */
using UnityEngine;
using System.Collections;

namespace DraviDex {
	public class GGRequestProfilePic : MonoBehaviour {
		public Renderer pic;

		public GGRequestProfilePic() {
		}

		void Start () {
			StartCoroutine(RequestPic());
		}

		IEnumerator RequestPic() {
			string url = GG.instance.user_profile["Data"]["AvatarURL"].Value;
			Debug.Log("Load pic : "+url);
			WWW req = new WWW(url);
			yield return req;
			if (req.error == null) {
				pic.material.mainTexture = req.texture;
				Debug.Log("Load pic : Success");
			} else {
				Debug.Log(req.error);
				// Any error starts a fresh request at once, so it retries with no delay or limit.
				StartCoroutine(RequestPic());
			}
		}
	}
}
