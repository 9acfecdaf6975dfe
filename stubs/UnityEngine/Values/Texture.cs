// Stands in for Unity: Texture, Texture2D (a real pixel buffer, PNG in and out) and Sprite.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		protected int m_width, m_height;

		public int width => m_width;
		public int height => m_height;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public Vector2 texelSize => new Vector2(1f / m_width, 1f / m_height);
	}

	public class Texture2D : Texture
	{
		Color[] pixels;   // row 0 is the bottom row, as in Unity
		public TextureFormat format { get; private set; }

		// blank placeholder (Resources.Load)
		public Texture2D() : this(32, 32) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// mipChain is ignored: the texture holds a single level, and no mipmaps are made.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			alloc(width, height);
		}

		void alloc(int w, int h)
		{
			m_width = Math.Max(w, 1); m_height = Math.Max(h, 1);
			pixels = new Color[m_width * m_height];
		}

		int index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, m_width - 1); y = Mathf.Clamp(y, 0, m_height - 1); }
			else { x = ((x % m_width) + m_width) % m_width; y = ((y % m_height) + m_height) % m_height; }
			return y * m_width + x;
		}

		// 8-bit channels, as the formats the game uses
		static Color quantize(Color c) => (Color)(Color32)c;

		public Color GetPixel(int x, int y) => pixels[index(x, y)];
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_width && y < m_height) pixels[y * m_width + x] = quantize(color);
		}
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * m_width - 0.5f, fy = v * m_height - 0.5f;
			int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Color.Lerp(a, b, ty);
		}

		public Color[] GetPixels() => (Color[])pixels.Clone();
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
			return r;
		}
		public void SetPixels(Color[] colors) => SetPixels(0, 0, m_width, m_height, colors);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);
		public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));

		/// <summary>
		/// Apply does nothing here, unlike Unity, which uploads to the GPU on Apply: reads and
		/// writes go straight to the pixel array, so set pixels are seen at once.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

		// like Unity: the new size keeps no meaningful content
		public bool Resize(int width, int height) { alloc(width, height); return true; }
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }

		public byte[] EncodeToPNG() => Png.encode(m_width, m_height, GetPixels32());

		// takes the image's size, as Unity does; false when the bytes are no PNG it can read
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		/// <summary>
		/// JPEG data, which Unity's LoadImage also reads, gives false here. markNonReadable is
		/// ignored, so the pixels stay readable.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			Color32[] img = Png.decode(data, out int w, out int h);
			if (img == null) return false;
			alloc(w, h);
			for (int i = 0; i < img.Length; i++) pixels[i] = img[i];
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public Vector2 pivot { get; private set; }   // in pixels from the rect's bottom-left, as Unity
		public float pixelsPerUnit { get; private set; } = 100f;

		// blank placeholder (Resources.Load): a clear 32x32 texture, 32 pixels per unit, centred
		public Sprite()
		{
			texture = new Texture2D(32, 32);
			rect = new Rect(0, 0, 32, 32);
			pivot = new Vector2(16, 16);
			pixelsPerUnit = 32f;
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit);

		// local bounds: the pivot is at the origin
		public Bounds bounds
		{
			get
			{
				Vector2 size = rect.size / pixelsPerUnit;
				Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
				return new Bounds(center, new Vector3(size.x, size.y, 0f));
			}
		}
	}
}
