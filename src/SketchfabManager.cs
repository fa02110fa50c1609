/*
 * Talks to the Sketchfab web service. Login posts a form to /oauth2/token/ and keeps the returned
 * access token. Upload posts a multipart body that holds the file. Both go through send, which
 * adds the token as a bearer header once one exists, and each reports success as a bool with the
 * HTTP status as an out value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using LitJson;

/// <summary>
/// The Sketchfab account: sign in with a user name and password for an access token, sign out,
/// and upload a model file. The service's address is a setting (STUDIO_SKETCHFAB_URL, else the
/// online service's).
/// </summary>
public class SketchfabManager
{
	/// <summary>
	/// Trailing slashes are trimmed so that the paths send appends, which all begin with '/', join
	/// the address with exactly one slash.
	/// </summary>
	public static string ServiceURL = (Environment.GetEnvironmentVariable("STUDIO_SKETCHFAB_URL") ?? PriviNexAPIClient.ServiceURL).TrimEnd('/');

	static SketchfabManager instance;

	public static SketchfabManager Instance
	{
		get
		{
			if (instance == null)
				instance = new SketchfabManager();
			return instance;
		}
	}

	/// <summary>
	/// Held in memory only: a successful Login sets it, Logout clears it, and null means signed
	/// out.
	/// </summary>
	string accessToken;

	public bool IsLoggedIn
	{
		get { return accessToken != null; }
	}

	public bool Login(string userName, string password, bool keepLoggedIn, out HttpStatusCode status)
	{
		// EscapeDataString percent-encodes '&', '=' and the other reserved characters, so a
		// password containing them stays one form value.
		string form = "grant_type=password&username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password);
		string answer = send("POST", "/oauth2/token/", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form), out status);
		// send returns null on any WebException. In that case status holds the server's code, or
		// ServiceUnavailable when no answer came.
		if (answer == null)
			return false;

		accessToken = JsonMapper.ToObject(answer)["access_token"].ToString();
		Preferences.Instance.SketchfabPref.UserId = userName;
		Preferences.Instance.SketchfabPref.IsKeepLoggedIn = keepLoggedIn;
		return true;
	}

	public void Logout()
	{
		accessToken = null;
		// When keep-logged-in was chosen, the user name stays stored for the next sign-in;
		// otherwise it is blanked.
		if (!Preferences.Instance.SketchfabPref.IsKeepLoggedIn)
			Preferences.Instance.SketchfabPref.UserId = string.Empty;
	}

	/// <summary>
	/// Uploads a model file (a zip of the exported scene) as a new model; the answer names it.
	/// </summary>
	public bool Upload(string filePath, string name, string description, string tags, bool isDraft, out HttpStatusCode status)
	{
		// The boundary must not appear inside the body. A hex tick count after a fixed prefix
		// gives each upload a different boundary.
		string boundary = "----studio" + DateTime.Now.Ticks.ToString("x");
		MemoryStream body = new MemoryStream();
		Dictionary<string, string> fields = new Dictionary<string, string>();
		fields["name"] = name;
		fields["description"] = description ?? string.Empty;
		fields["tags"] = tags ?? string.Empty;
		fields["isPublished"] = isDraft ? "false" : "true";
		foreach (KeyValuePair<string, string> field in fields)
			write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
		write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"modelFile\"; filename=\"" + Path.GetFileName(filePath) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
		byte[] file = File.ReadAllBytes(filePath);
		body.Write(file, 0, file.Length);
		// The leading CRLF ends the file's bytes, and the closing boundary ends with "--".
		write(body, "\r\n--" + boundary + "--\r\n");

		return send("POST", "/v3/models", "multipart/form-data; boundary=" + boundary, body.ToArray(), out status) != null;
	}

	static void write(Stream stream, string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		stream.Write(bytes, 0, bytes.Length);
	}

	string send(string method, string path, string contentType, byte[] body, out HttpStatusCode status)
	{
		try
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServiceURL + path);
			request.Method = method;
			request.ContentType = contentType;
			// GetResponse throws WebException for any status that is not a success, so only
			// successful answers reach the reader below.
			request.ContentLength = body.Length;
			if (accessToken != null)
				request.Headers.Add("Authorization", "Bearer " + accessToken);
			using (Stream stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				status = response.StatusCode;
				return reader.ReadToEnd();
			}
		}
		catch (WebException e)
		{
			HttpWebResponse response = e.Response as HttpWebResponse;
			status = response != null ? response.StatusCode : HttpStatusCode.ServiceUnavailable;
			return null;
		}
	}
}
