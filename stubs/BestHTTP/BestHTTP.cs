// Replacement for BestHTTP (HTTPRequest, HTTPResponse, HTTPMethods, HTTPRequestStates) on System.Net.Http.HttpClient; file:// URLs are read from disk, so a local folder can stand for the CDN.
// Host hook: HTTPRequest.LocalAnswer(method, uri, form body) may answer a request in the network's place (status, body text; null = send it).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	/// <summary>
	/// Only Get and Post exist here; BestHTTP's enum also has Head, Put, Delete, Patch and other
	/// verbs, and Fetch builds the HTTP method by upper-casing the enum name.
	/// </summary>
	public enum HTTPMethods
	{
		Get,
		Post,
	}

	/// <summary>In-flight states come before Finished; the ones after it are failures.</summary>
	public enum HTTPRequestStates
	{
		Initial,
		Queued,
		Processing,
		Finished,
		/// <summary>
		/// BestHTTP also has an Aborted state, which HTTPRequest.Abort leads to; this stub has no
		/// Abort, so a request ends only in Finished or one of these failures.
		/// </summary>
		Error,
		ConnectionTimedOut,
		TimedOut,
	}

	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

	public sealed class HTTPRequest : IDisposable
	{
		private const int StreamFragmentSize = 64 * 1024;

		private static readonly CookieContainer Cookies = new CookieContainer();
		private static readonly Dictionary<TimeSpan, HttpClient> Clients = new Dictionary<TimeSpan, HttpClient>();

		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private WWWForm fields;
		private volatile HTTPRequestStates state = HTTPRequestStates.Initial;

		/// <summary>Host hook: answers a request on this machine (status and body text), or null to send it. Called off the main thread.</summary>
		public static Func<HTTPMethods, Uri, byte[], Tuple<int, string>> LocalAnswer;

		public HTTPRequest(Uri uri)
			: this(uri, HTTPMethods.Get)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType)
		{
			Uri = uri;
			MethodType = methodType;
			ConnectTimeout = TimeSpan.FromSeconds(20);
			Timeout = TimeSpan.FromSeconds(60);
		}

		private readonly Uri Uri;
		private readonly HTTPMethods MethodType;
		/// <summary>
		/// Stored but never read, so nothing is cached and every request goes to the network or
		/// disk, whereas BestHTTP uses this flag to skip its response cache.
		/// </summary>
		public bool DisableCache { get; set; }
		/// <summary>
		/// BestHTTP hands streamed fragments to the caller while the download runs; here they are
		/// gathered into the response and can be taken only once the request reaches Finished.
		/// </summary>
		public bool UseStreaming { get; set; }
		public TimeSpan ConnectTimeout { get; set; }
		public TimeSpan Timeout { get; set; }

		/// <summary>Called on the main loop with the bytes received so far and the expected length.</summary>
		public OnDownloadProgressDelegate OnProgress;

		public HTTPRequestStates State
		{
			get { return state; }
		}

		public HTTPResponse Response { get; private set; }

		public void AddHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public void SetHeader(string name, string value)
		{
			headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public void SetFields(WWWForm wwwForm)
		{
			fields = wwwForm;
		}

		/// <summary>Starts the request on a worker; State, Response and OnProgress are updated from the engine's main loop.</summary>
		public HTTPRequest Send()
		{
			HTTPUpdateDelegator.CheckInstance();
			state = HTTPRequestStates.Queued;
			Task.Run(() => Run());
			return this;
		}

		/// <summary>Lets go of the response.</summary>
		public void Dispose()
		{
			Response = null;
		}

		private async Task Run()
		{
			HTTPRequestStates endState = HTTPRequestStates.Error;
			HTTPResponse response = null;
			Exception error = null;
			HTTPUpdateDelegator.Post(() => { if (state == HTTPRequestStates.Queued) state = HTTPRequestStates.Processing; });
			try
			{
				Func<HTTPMethods, Uri, byte[], Tuple<int, string>> local = LocalAnswer;
				Tuple<int, string> answer = local == null || Uri.IsFile ? null : local(MethodType, Uri, fields != null ? fields.data : null);
				if (answer != null)
					response = new HTTPResponse(answer.Item1, answer.Item1 == 200 ? "OK" : "Error", Encoding.UTF8.GetBytes(answer.Item2), null);
				else if (Uri.IsFile)
					response = await ReadFile();
				else
					response = await Fetch();
				endState = HTTPRequestStates.Finished;
			}
			catch (ConnectTimeoutException e)
			{
				error = e;
				endState = HTTPRequestStates.ConnectionTimedOut;
			}
			catch (TimeoutException e)
			{
				error = e;
				endState = HTTPRequestStates.TimedOut;
			}
			catch (Exception e)
			{
				error = e;
				endState = HTTPRequestStates.Error;
			}
			HTTPUpdateDelegator.Post(() =>
			{
				Response = response;
				if (error != null)
					Debug.Log(string.Format("[BestHTTP] {0} {1}: {2}", MethodType, Uri, error.Message));
				state = endState;
			});
		}

		private async Task<HTTPResponse> ReadFile()
		{
			string path = Uri.LocalPath;
			if (!File.Exists(path))
				return new HTTPResponse(404, "Not Found", new byte[0], null);
			byte[] data = await File.ReadAllBytesAsync(path);
			ReportProgress(data.LongLength, data.LongLength);
			return UseStreaming ? new HTTPResponse(200, "OK", null, Split(data)) : new HTTPResponse(200, "OK", data, null);
		}

		private static List<byte[]> Split(byte[] data)
		{
			List<byte[]> fragments = new List<byte[]>();
			for (int offset = 0; offset < data.Length; offset += StreamFragmentSize)
			{
				byte[] part = new byte[Math.Min(StreamFragmentSize, data.Length - offset)];
				Buffer.BlockCopy(data, offset, part, 0, part.Length);
				fragments.Add(part);
			}
			return fragments;
		}

		private static HttpClient ClientFor(TimeSpan connectTimeout)
		{
			lock (Clients)
			{
				HttpClient client;
				if (!Clients.TryGetValue(connectTimeout, out client))
				{
					SocketsHttpHandler handler = new SocketsHttpHandler();
					handler.ConnectTimeout = connectTimeout;
					handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
					handler.CookieContainer = Cookies;
					handler.UseCookies = true;
					client = new HttpClient(handler);
					client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
					Clients[connectTimeout] = client;
				}
				return client;
			}
		}

		private async Task<HTTPResponse> Fetch()
		{
			using (CancellationTokenSource timeout = new CancellationTokenSource())
			{
				timeout.CancelAfter(Timeout);
				HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
				if (fields != null)
				{
					ByteArrayContent content = new ByteArrayContent(fields.data);
					foreach (KeyValuePair<string, string> h in fields.headers)
						content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					message.Content = content;
				}
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
					{
						message.Content.Headers.Remove(h.Key);
						message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				try
				{
					using (HttpResponseMessage reply = await ClientFor(ConnectTimeout).SendAsync(message, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
					{
						long length = reply.Content.Headers.ContentLength ?? -1;
						List<byte[]> fragments = new List<byte[]>();
						MemoryStream whole = UseStreaming ? null : new MemoryStream();
						using (Stream body = await reply.Content.ReadAsStreamAsync(timeout.Token))
						{
							long received = 0;
							byte[] buffer = new byte[StreamFragmentSize];
							int read;
							while ((read = await body.ReadAsync(buffer, 0, buffer.Length, timeout.Token)) > 0)
							{
								if (UseStreaming)
								{
									byte[] part = new byte[read];
									Buffer.BlockCopy(buffer, 0, part, 0, read);
									fragments.Add(part);
								}
								else whole.Write(buffer, 0, read);
								received += read;
								ReportProgress(received, length >= 0 ? length : received);
							}
						}
						return new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase ?? string.Empty, whole != null ? whole.ToArray() : null, UseStreaming ? fragments : null);
					}
				}
				catch (OperationCanceledException e)
				{
					if (timeout.IsCancellationRequested)
						throw new TimeoutException("The request timed out after " + Timeout);
					throw new ConnectTimeoutException("Connecting timed out after " + ConnectTimeout, e);
				}
			}
		}

		private sealed class ConnectTimeoutException : Exception
		{
			public ConnectTimeoutException(string message, Exception inner) : base(message, inner) { }
		}

		private void ReportProgress(long downloaded, long length)
		{
			OnDownloadProgressDelegate progress = OnProgress;
			if (progress != null)
				HTTPUpdateDelegator.Post(() => progress(this, downloaded, length));
		}
	}

	public class HTTPResponse
	{
		private readonly byte[] data;
		private List<byte[]> streamedFragments;
		private string dataAsText;
		private Texture2D texture;

		internal HTTPResponse(int statusCode, string message, byte[] data, List<byte[]> streamedFragments)
		{
			StatusCode = statusCode;
			Message = message;
			this.data = data;
			this.streamedFragments = streamedFragments;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }

		/// <summary>2xx, or 304 Not Modified.</summary>
		public bool IsSuccess
		{
			get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
		}

		/// <summary>The whole body; null for a streamed request.</summary>
		public byte[] Data
		{
			get { return data; }
		}

		public string DataAsText
		{
			get
			{
				if (data == null) return string.Empty;
				if (dataAsText == null) dataAsText = Encoding.UTF8.GetString(data);
				return dataAsText;
			}
		}

		public Texture2D DataAsTexture2D
		{
			get
			{
				if (data == null) return null;
				if (texture == null)
				{
					texture = new Texture2D(0, 0);
					texture.LoadImage(data);
				}
				return texture;
			}
		}

		/// <summary>The body fragments of a streamed request not yet taken; taking them empties the list.</summary>
		public List<byte[]> GetStreamedFragments()
		{
			List<byte[]> fragments = streamedFragments;
			streamedFragments = null;
			return fragments;
		}
	}

	/// <summary>Runs what the workers post (progress, completion) in the engine's Update loop, as BestHTTP does.</summary>
	internal class HTTPUpdateDelegator : MonoBehaviour
	{
		private static HTTPUpdateDelegator instance;
		private static readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

		internal static void CheckInstance()
		{
			if (instance == null)
			{
				GameObject go = new GameObject("HTTP Update Delegator");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<HTTPUpdateDelegator>();
			}
		}

		internal static void Post(Action action)
		{
			pending.Enqueue(action);
		}

		private void Update()
		{
			Action action;
			while (pending.TryDequeue(out action))
				action();
		}
	}
}
