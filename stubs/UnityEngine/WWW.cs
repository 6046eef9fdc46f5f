// Stand-in for UnityEngine.WWW and WWWForm: file:// reads the file, http(s):// goes through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		internal readonly List<Tuple<string, byte[], string, string>> m_Files = new List<Tuple<string, byte[], string, string>>();
		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		/// <summary>
		/// The Encoding argument is ignored here, and the value is stored as with the two-argument
		/// overload. Unity encodes the value with it.
		/// </summary>
		public void AddField(string fieldName, string value, Encoding e) { AddField(fieldName, value); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { m_Files.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName, mimeType)); }
		public Dictionary<string, string> headers
		{
			// This stub gives a bare "multipart/form-data" with no boundary parameter, while
			// Unity's multipart header carries the boundary.
			get { return new Dictionary<string, string> { { "Content-Type", m_Files.Count > 0 ? "multipart/form-data" : "application/x-www-form-urlencoded" } }; }
		}
		/// <summary>
		/// Only the text fields are URL-encoded here, and added binary data never appears in these
		/// bytes. Unity builds a multipart body when files were added.
		/// </summary>
		public byte[] data
		{
			get
			{
				StringBuilder b = new StringBuilder();
				foreach (KeyValuePair<string, string> kv in m_Fields)
				{
					if (b.Length > 0) b.Append('&');
					b.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value));
				}
				return Encoding.UTF8.GetBytes(b.ToString());
			}
		}
		internal HttpContent ToContent()
		{
			if (m_Files.Count == 0) return new FormUrlEncodedContent(m_Fields);
			MultipartFormDataContent c = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> kv in m_Fields) c.Add(new StringContent(kv.Value), kv.Key);
			foreach (Tuple<string, byte[], string, string> f in m_Files)
			{
				ByteArrayContent bc = new ByteArrayContent(f.Item2);
				bc.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.Item4);
				c.Add(bc, f.Item1, f.Item3);
			}
			return c;
		}
	}

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>The client used for http(s) requests (the host may replace it, e.g. to add a handler).</summary>
		public static HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		readonly string m_Url;
		volatile bool m_Done;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		Texture2D m_Texture;
		AssetBundle m_Bundle;

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			m_Url = url;
			HttpContent content = form == null ? null : form.ToContent();
			Start(content);
		}
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			HttpContent content = null;
			if (postData != null)
			{
				content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			Start(content, headers);
		}

		void Start(HttpContent content, Dictionary<string, string> headers = null)
		{
			if (string.IsNullOrEmpty(m_Url)) { m_Error = "empty URL"; m_Done = true; return; }
			if (m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || (!m_Url.Contains("://") && File.Exists(m_Url)))
			{
				string path = m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(m_Url.Substring(7)) : m_Url;
				try { m_Bytes = File.ReadAllBytes(path); }
				catch (Exception e) { m_Error = "Couldn't open file " + path + ": " + e.Message; }
				m_Done = true;
				return;
			}
			Task.Run(async () =>
			{
				try
				{
					HttpRequestMessage req = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, m_Url);
					req.Content = content;
					if (headers != null)
						foreach (KeyValuePair<string, string> h in headers)
							if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (HttpResponseMessage resp = await Client.SendAsync(req).ConfigureAwait(false))
					{
						m_Bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						Dictionary<string, string> hd = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (var h in resp.Headers) hd[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
						foreach (var h in resp.Content.Headers) hd[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
						hd["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
						m_Headers = hd;
						if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
				catch (Exception e) { m_Error = e.InnerException != null ? e.InnerException.Message : e.Message; }
				finally { m_Done = true; }
			});
		}

		public override bool keepWaiting => !m_Done;
		public string url => m_Url;
		public bool isDone => m_Done;
		/// <summary>
		/// Progress only jumps from 0 to 1 on completion here, whereas Unity reports intermediate
		/// download progress.
		/// </summary>
		public float progress => m_Done ? 1f : 0f;
		public string error => m_Done ? m_Error : null;
		public byte[] bytes => m_Done ? m_Bytes : new byte[0];
		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null) { m_Texture = new Texture2D(4, 4) { name = Resources.Short(m_Url ?? "") }; if (m_Done) m_Texture.LoadImage(m_Bytes); }
				return m_Texture;
			}
		}
		public AudioClip audioClip => new AudioClip { name = Resources.Short(m_Url ?? "") };
		public AssetBundle assetBundle
		{
			get
			{
				if (m_Bundle == null && m_Done && m_Error == null) m_Bundle = AssetBundle.CreateFromMemoryImmediate(m_Bytes);
				return m_Bundle;
			}
		}
		/// <summary>
		/// Dispose does nothing in this stub, so a request in flight keeps running. Unity aborts
		/// the request and frees it.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			StringBuilder b = new StringBuilder();
			foreach (byte c in e.GetBytes(s))
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') b.Append((char)c);
				else if (c == ' ') b.Append('+');
				else b.Append('%').Append(c.ToString("x2"));
			}
			return b.ToString();
		}
	}
}
