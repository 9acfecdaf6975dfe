// Stands in for Unity's image codec: a small PNG writer/reader (8-bit RGBA/RGB, non-interlaced) for Texture2D.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	static class Png
	{
		static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] crcTable;

		static uint crc(byte[] type, byte[] data)
		{
			if (crcTable == null)
			{
				crcTable = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					crcTable[n] = c;
				}
			}
			uint r = 0xFFFFFFFFu;
			foreach (byte b in type) r = crcTable[(r ^ b) & 0xFF] ^ (r >> 8);
			foreach (byte b in data) r = crcTable[(r ^ b) & 0xFF] ^ (r >> 8);
			return r ^ 0xFFFFFFFFu;
		}

		static void writeBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
		static uint readBE(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);

		static void chunk(Stream s, string type, byte[] data)
		{
			byte[] t = Encoding.ASCII.GetBytes(type);
			writeBE(s, (uint)data.Length); s.Write(t, 0, 4); s.Write(data, 0, data.Length); writeBE(s, crc(t, data));
		}

		// pixels: row 0 is the bottom row (Unity's order); the PNG stores the top row first
		public static byte[] encode(int w, int h, Color32[] pixels)
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + w * 4];
				for (int y = h - 1; y >= 0; y--)
				{
					for (int x = 0; x < w; x++)
					{
						Color32 c = pixels[y * w + x];
						int i = 1 + x * 4; row[i] = c.r; row[i + 1] = c.g; row[i + 2] = c.b; row[i + 3] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			var hdr = new MemoryStream();
			writeBE(hdr, (uint)w); writeBE(hdr, (uint)h);
			hdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			var png = new MemoryStream();
			png.Write(signature, 0, 8);
			chunk(png, "IHDR", hdr.ToArray());
			chunk(png, "IDAT", raw.ToArray());
			chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// null when the data is not a PNG this reader handles
		public static Color32[] decode(byte[] png, out int w, out int h)
		{
			w = h = 0;
			if (png == null || png.Length < 33) return null;
			for (int i = 0; i < 8; i++) if (png[i] != signature[i]) return null;
			int colorType = -1, pos = 8;
			var idat = new MemoryStream();
			while (pos + 8 <= png.Length)
			{
				int len = (int)readBE(png, pos);
				string type = Encoding.ASCII.GetString(png, pos + 4, 4);
				if (len < 0 || pos + 12 + len > png.Length) return null;
				if (type == "IHDR")
				{
					w = (int)readBE(png, pos + 8); h = (int)readBE(png, pos + 12);
					colorType = png[pos + 17];
					// Palette and greyscale PNGs, and 16-bit ones, make decode give null, so
					// LoadImage fails on images that Unity's own loader reads.
					if (png[pos + 16] != 8 || (colorType != 6 && colorType != 2) || png[pos + 20] != 0) return null;
				}
				else if (type == "IDAT") idat.Write(png, pos + 8, len);
				else if (type == "IEND") break;
				pos += 12 + len;
			}
			if (colorType < 0 || w <= 0 || h <= 0) return null;
			int bpp = colorType == 6 ? 4 : 3, stride = w * bpp;
			byte[] data = new byte[(stride + 1) * h];
			try
			{
				idat.Position = 0;
				using (var z = new ZLibStream(idat, CompressionMode.Decompress))
				{
					int n = 0, r;
					while (n < data.Length && (r = z.Read(data, n, data.Length - n)) > 0) n += r;
					if (n < data.Length) return null;
				}
			}
			catch (InvalidDataException) { return null; }
			var pixels = new Color32[w * h];
			byte[] prev = new byte[stride], cur = new byte[stride];
			for (int row = 0; row < h; row++)
			{
				int f = data[row * (stride + 1)];
				Array.Copy(data, row * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
					switch (f)
					{
						case 0: break;
						case 1: cur[i] += (byte)a; break;
						case 2: cur[i] += (byte)b; break;
						case 3: cur[i] += (byte)((a + b) / 2); break;
						case 4:
							int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
							cur[i] += (byte)(pa <= pb && pa <= pc ? a : pb <= pc ? b : c); break;
						default: return null;
					}
				}
				int y = h - 1 - row;
				for (int x = 0; x < w; x++)
				{
					int i = x * bpp;
					pixels[y * w + x] = new Color32(cur[i], cur[i + 1], cur[i + 2], bpp == 4 ? cur[i + 3] : (byte)255);
				}
				byte[] t = prev; prev = cur; cur = t;
			}
			return pixels;
		}
	}
}
