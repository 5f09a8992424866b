/*
 * Parses a URL-like string into scheme, path and unescaped query arguments; without "://" it logs
 * an error and leaves them unset.
 */
using UnityEngine;
using System.Collections.Generic;

public struct UniWebViewMessage {
	public UniWebViewMessage(string rawMessage) : this() {
		this.rawMessage = rawMessage;
		string[] totalParts = rawMessage.Split(new string[]{"://"}, System.StringSplitOptions.None);
		if (totalParts.Length >= 2) {
			scheme = totalParts[0];
			string realPath = string.Empty;
			for (int i = 1; i < totalParts.Length; i++) {
				realPath += totalParts[i];
			}
			// Only text between the first and second '?' is read as arguments.
			string[] paramsParts = realPath.Split(new char[]{'?'});
			path = paramsParts[0];
			args = new Dictionary<string, string>();
			if (paramsParts.Length > 1) {
				string[] funcAndValues = paramsParts[1].Split(new char[]{'&'});
				foreach (string funcAndValue in funcAndValues) {
					string[] parts = funcAndValue.Split(new char[]{'='});
					// Pairs without '=' are dropped, a repeated key keeps its last value, and text
					// after a second '=' is ignored.
					if (parts.Length > 1) {
						args[parts[0]] = WWW.UnEscapeURL(parts[1]);
					}
				}
			}
		} else {
			Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
		}
	}

	public string rawMessage { get; private set; }
	public string scheme { get; private set; }
	public string path { get; private set; }
	public Dictionary<string, string> args { get; private set; }
}
