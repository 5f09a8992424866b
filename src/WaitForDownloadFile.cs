using System.Collections;
using UnityEngine;

public class WaitForDownloadFile : IWaitForLoad {
	string m_text;

	string m_resourceUrl;

	WWW m_www;

	public WaitForDownloadFile(string url) {
		m_resourceUrl = url;

		m_state = STATE.UNLOADED;
	}

	public override IEnumerator StartLoad() {
		m_www = new WWW(m_resourceUrl);

		m_state = STATE.LOADING;
		yield return m_www;

		if (string.IsNullOrEmpty(m_www.error)) {
			m_text		= m_www.text;
			m_state		= STATE.LOADED;
		}
		else {
			m_state = STATE.ERROR;
			m_error = m_www.error;
		}

		m_www.Dispose();
		m_www = null;
	}
	
	string resourceDownUrl {
		get {
			return m_resourceUrl;
		}
	}
	
	public override float progress {
		get {
			switch (m_state) {
			case STATE.LOADING:
				// m_www is read only in LOADING, and it is set for that whole state.
				return m_www.progress;
				
			case STATE.LOADED:
				return 1f;
				
			default:
				return 0f;
			}
		}
	}

	public override string loading_desc {
		get {
			return base.loading_desc;
		}
	}

	public string text {
		get {
			return m_text;
		}
	}
}
