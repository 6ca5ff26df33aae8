/*
 * Sends JSON REST requests through UnityWebRequest, one coroutine per call. Each verb method
 * builds the endpoint from baseUrl, version and the relative url, adds the stored auth token and
 * bundle identifier headers, waits, then passes the callback an ApiError (null on success), the
 * body text and its extra args. Object payloads go through JsonUtility first; static helpers make
 * hex MD5 digests and read a trailing numeric id from a URI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using SimpleJSON;

[System.Serializable]
public class ApiError {
	public long code;
	public string status;
	public string message;
	public string docs;
	public string url;

	/// <summary>
	/// Codes -1009, -1001 and 0 are dropped without logging, 401 logs a warning, and anything else
	/// logs an error.
	/// </summary>
	public void ReportError() {
		if(this.code == -1009 || this.code == -1001 || this.code == 0) {
			
		}
		else if(this.code == 401) {
			
			Debug.LogWarning("Code: " + this.code + " " + this.message + " url: " + url);
		} else {
			Debug.LogError("Code: " + this.code + " " + this.message + " url: " + url);
		}
		
	}
}


public class Api : MonoBehaviour {

	protected string baseUrl = string.Empty;
	protected string version = "v1";

	/// <summary>
	/// Kept in PlayerPrefs under "token", so it outlives the session and is read again on every
	/// request.
	/// </summary>
	protected void SetToken(string str) {
		PlayerPrefs.SetString("token", str);
	}

	protected string GetToken() {
		return PlayerPrefs.GetString("token");
	}

	public void Get(string url, ApiResponse callback, params object[] args) {
		StartCoroutine(Request(url, "GET", null, callback, args));
	}

	public void Post(string url, object data, ApiResponse callback, params object[] args) {
		StartCoroutine(RequestFromObject(url, "POST", data, callback, args));
	}

	public void Post(string url, string data, ApiResponse callback, params object[] args) {
		StartCoroutine(Request(url, "POST", data, callback, args));
	}

	public void Put(string url, object data, ApiResponse callback, params object[] args) {
		StartCoroutine(RequestFromObject(url, "PUT", data, callback, args));
	}

	public void Put(string url, string data, ApiResponse callback, params object[] args) {
		StartCoroutine(Request(url, "PUT", data, callback, args));
	}

	public void Delete(string url, ApiResponse callback, params object[] args) {
		StartCoroutine(RequestFromObject(url, "DELETE", null, callback, args));
	}

	/// <summary>
	/// A null payload, as Delete passes, becomes an empty string.
	/// </summary>
	IEnumerator RequestFromObject(string url, string verb, object data, ApiResponse callback, params object[] args) {
		string json = (data != null) ? JsonUtility.ToJson(data) : string.Empty;
		yield return Request(url, verb, json, callback, args);
	}

	IEnumerator Request(string url, string verb, string text, ApiResponse callback, params object[] args) {
		UnityWebRequest request = null;
		// url must begin with a slash: version "v1" and url "/users/5" give baseUrl followed by
		// "/v1/users/5".
		string endpoint = baseUrl + "/" + version  + url;
		Debug.Log(endpoint);
		switch(verb) {
		case "GET":
			request = UnityWebRequest.Get(endpoint);
			break;
		case "POST":
			request = new UnityWebRequest(endpoint);
			request.method = "POST";
			request.SetRequestHeader("Content-type", "application/json");
			request.downloadHandler = new DownloadHandlerBuffer();
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(text));
			break;
		case "PUT":
			request = new UnityWebRequest(endpoint);
			request.method = "PUT";
			request.SetRequestHeader("Content-type", "application/json");
			request.downloadHandler = new DownloadHandlerBuffer();
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(text));
			break;
		case "DELETE":
			request = UnityWebRequest.Delete(endpoint);
			break;
		}

		string token = GetToken();
		// An unset token reads back as an empty string, so no XAUTHTOKEN header is sent.
		if(!string.IsNullOrEmpty(token)) {
			request.SetRequestHeader("XAUTHTOKEN", token);
		}

		request.SetRequestHeader("Platform-Bundle-Id", Application.identifier);

		yield return request.Send();

		string response = GetResponse(request);
		ApiError err = null;

		// Transport errors and HTTP 400 or above both count as failure; a non-empty body is parsed
		// as ApiError and its code replaced by the HTTP status.
		if (request.isError || request.responseCode >= 400) {
			try {
				if (!string.IsNullOrEmpty (response)) {
					err = JsonUtility.FromJson<ApiError> (response);
					err.code = request.responseCode;
				}
			} catch (System.Exception e) {
				Debug.Log ("Api.Request err:" + e.Message);
			}

			// Empty or unparseable bodies fall back to the status and the request's error text, so
			// a failed request always passes a non-null err to the callback.
			if (err == null) {
				err = new ApiError ();
				err.code = request.responseCode;
				err.message = !string.IsNullOrEmpty (request.error) ? request.error : string.Empty;
			}

			// Holds the relative url passed in, not the full endpoint.
			err.url = url;
		}


		if(callback != null) {
			callback.Invoke(err, response, args);
		}
	}

	string GetResponse(UnityWebRequest request) {
		if(request.downloadHandler != null && request.downloadHandler.data != null && request.downloadHandler.data.Length > 0) {
			return request.downloadHandler.text;
		} else {
			return string.Empty;
		}
	}

	private static string salt = "HASH_SALT_PLACEHOLDER";
	/// <summary>
	/// The salt is appended before hashing; each of the 16 digest bytes becomes two lowercase hex
	/// digits, 32 characters in all.
	/// </summary>
	public static string GetHash(string str) {
		MD5 md5 = new MD5CryptoServiceProvider();
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str + salt);
		byte[] hash = md5.ComputeHash(bytes);
		StringBuilder sb = new StringBuilder();
		for(int i = 0; i < hash.Length; i++) {
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Same hex formatting, but the bytes are hashed as given with no salt.
	/// </summary>
	public static string GetHash(byte[] bytes) {
		MD5 md5 = new MD5CryptoServiceProvider();
		byte[] hash = md5.ComputeHash(bytes);
		StringBuilder sb = new StringBuilder();
		for(int i = 0; i < hash.Length; i++) {
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Takes the last '/' segment, e.g. "/items/42" gives 42; a trailing slash leaves an empty
	/// segment and int.Parse throws.
	/// </summary>
	public static int GetIDFromURI(string uri) {
		string[] parts = uri.Split ('/');
		return int.Parse(parts[parts.Length-1]);
	}
}
