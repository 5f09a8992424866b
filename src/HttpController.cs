/*
 * Sends HTTP GET and POST requests through Unity's WWW class, each run as a coroutine on this
 * component. Results reach callers through a callback or, with GetAsync, through the coroutine's
 * last yielded value. Every URL first passes through __TranslateUrl, which puts the
 * ResourceManager server node URL in front of relative paths, and POST bodies go out as UTF-8
 * JSON.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Collections.Generic;

[AddComponentMenu("Engine/HttpController")]
public class HttpController : XSmartBehaviour
{
    private void Update()
    {
    }

    /// <summary>
    /// When a headers dictionary is given, it is changed in place because __Post sets its
    /// Content-Type entry.
    /// </summary>
    public void Post(string url, string body, Action<string,string, string, string> handler, Dictionary<string, string> headers = null)
	{
		StartCoroutine (__Post (url, body, handler, headers));
	}

	public void Get(string url, Action<string, string, string> handler)
	{
		StartCoroutine (__Get (url, handler));
	}

	public IEnumerator GetAsync (string url)
	{
		url = __TranslateUrl (url);

		Dictionary<string, string> headers = new Dictionary<string, string> ();
		WWW www = new WWW (url, null, headers);
		yield return www;

		string error = "ok";
		if (!string.IsNullOrEmpty (www.error)) {
			error = www.error;
		}

		// Callers driving this enumerator read the result from this second yield; error is "ok"
		// when the request succeeded.
		yield return new GetResult (error, www.text);
	}

	private IEnumerator __Post(string req_url, string body, Action<string, string, string, string> handler, Dictionary<string, string> headers = null)
	{
		var postdata = Encoding.UTF8.GetBytes (body);
		if (headers == null) {
			headers = new Dictionary<string, string> ();
		}
		headers ["Content-Type"] = "application/json";

        string fullUrl = __TranslateUrl(req_url);

		WWW msg_req = new WWW (fullUrl, postdata, headers);
		yield return msg_req;

		if (handler != null) {
			string error = msg_req.error;
			if (string.IsNullOrEmpty (error)) {
                handler(req_url, body, msg_req.error, msg_req.text);
			} else {
                handler(req_url, body, msg_req.error, null);
			}
		}
	}

	private IEnumerator __Get(string url, Action<string, string, string> handler)
	{
		url = __TranslateUrl (url);

		Dictionary<string, string> headers = new Dictionary<string, string> ();
		WWW www = new WWW (url, null, headers);
		yield return www;

		if (handler != null) {
			string error = "ok";
			if (!string.IsNullOrEmpty (www.error)) {
				error = www.error;
			}

			// The handler receives the translated URL, whereas the Post handler gets the URL
			// exactly as the caller passed it.
			handler (url, error, www.text);
		}
	}

	private string __TranslateUrl(string url)
	{
		var result = url;
		if (!url.StartsWith ("http") && !url.StartsWith ("https")) {
			string serverUrl = ResourceManager.GetServerNodeUrl ();
			if (serverUrl == string.Empty) {
				Debug.LogError ("serverUrl not config");
				return result;
			}

			// Exactly one slash joins the parts: server "S" and path "/a/b" give "S/a/b".
			serverUrl = !serverUrl.EndsWith ("/") ? serverUrl + "/" : serverUrl;
			url = !url.StartsWith ("/") ? url : url.Substring (1);

			result = serverUrl + url;
		}

		return result;
	}
}
