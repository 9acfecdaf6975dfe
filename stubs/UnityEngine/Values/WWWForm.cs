// Stands in for Unity: UnityEngine.WWWForm - form fields sent by UnityWebRequest.Post (url-encoded, or multipart when it has binary data).
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
	/// <summary>
	/// Collects text fields and binary files, then encodes them as url-encoded content when no file
	/// was added, or as multipart form data otherwise.
	/// </summary>
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<(string name, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public byte[] data => toContent().ReadAsByteArrayAsync().Result;

		internal HttpContent toContent()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			var mp = new MultipartFormDataContent();
			foreach (var f in fields) mp.Add(new StringContent(f.Value), f.Key);
			foreach (var f in files)
			{
				var c = new ByteArrayContent(f.data);
				c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mimeType);
				mp.Add(c, f.name, f.fileName);
			}
			return mp;
		}
	}
}
