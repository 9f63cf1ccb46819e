// Stands in for the Unity engine (part: UnityEngine.Networking and WWW: local files only; any other address
// answers with a network error, as a closed network would; no socket is ever opened).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] bytes;

		public byte[] data => bytes;
		public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
		public bool isDone { get; internal set; }

		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(request.Perform) { webRequest = request; }

		public UnityWebRequest webRequest { get; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

		private UnityWebRequest(string url)
		{
			this.url = url;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

		/// <summary>
		/// The form fields are dropped and no method is kept, so this reads the addressed file just
		/// as Get does; Unity sends a POST carrying the fields.
		/// </summary>
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) => new UnityWebRequest(uri);

		public string url { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		/// <summary>
		/// Both default to false and are ignored, as Dispose does nothing; in Unity they default to
		/// true and make disposing the request dispose its handlers too.
		/// </summary>
		public bool disposeDownloadHandlerOnDispose { get; set; }
		public bool disposeUploadHandlerOnDispose { get; set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
		public Result result { get; private set; } = Result.InProgress;
		public bool isNetworkError => result == Result.ConnectionError;
		public bool isHttpError => result == Result.ProtocolError;

		public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(this);

		internal bool Perform()
		{
			string path = LocalFiles.PathOf(url);
			if (path == null)
			{
				error = "Cannot resolve destination host";
				result = Result.ConnectionError;
			}
			else if (!File.Exists(path))
			{
				error = "Cannot connect to destination host";
				result = Result.ConnectionError;
			}
			else
			{
				if (downloadHandler != null)
				{
					downloadHandler.bytes = File.ReadAllBytes(path);
					downloadHandler.isDone = true;
				}
				result = Result.Success;
			}
			isDone = true;
			return true;
		}

		public void Dispose() { }
	}

	internal static class LocalFiles
	{
		// The file a file:// address or a local path names; null for any network address.
		internal static string PathOf(string url)
		{
			if (string.IsNullOrEmpty(url)) return null;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.LocalPath : url.Substring(7);
			if (url.Contains("://")) return null;
			return Path.IsPathRooted(url) ? url : null;
		}
	}
}

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value) => fields[fieldName] = value;
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		private readonly AsyncOperation operation;
		private byte[] data;

		public WWW(string url)
		{
			this.url = url;
			operation = new AsyncOperation(Perform);
		}

		/// <summary>
		/// The form is dropped; Unity would POST its fields.
		/// </summary>
		public WWW(string url, WWWForm form) : this(url) { }

		public string url { get; }
		public string error { get; private set; }
		public bool isDone => operation.isDone;
		public byte[] bytes => data ?? new byte[0];
		public string text => data == null ? string.Empty : Encoding.UTF8.GetString(data);
		public int bytesDownloaded => data?.Length ?? 0;

		public override bool keepWaiting => !operation.isDone;

		private bool Perform()
		{
			string path = Networking.LocalFiles.PathOf(url);
			if (path == null) error = "Cannot resolve destination host";
			else if (!File.Exists(path)) error = "Cannot connect to destination host";
			else data = File.ReadAllBytes(path);
			return true;
		}

		// Images are not decoded here: the texture keeps its size.
		public void LoadImageIntoTexture(Texture2D texture) { }

		public void Dispose() { }
	}
}
