// Stands in for the Unity engine (part: TextAsset, a file under Resources read as text and bytes).
using System;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset() : this(string.Empty) { }

		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? string.Empty); }

		public TextAsset(ReadOnlySpan<byte> bytes) { data = bytes.ToArray(); }

		internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }

		public byte[] bytes => (byte[])data.Clone();

		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}

		public override string ToString() => text;
	}
}
