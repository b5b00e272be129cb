// Stand-in for UnityEngine's rendering objects: renderers, materials, shaders, sprites and textures keep their state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		// No shader data is here: every name the game asks for stands for a shader of the build.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			lock (found) {
				if (!found.TryGetValue(name, out Shader s) || s == null) found[name] = s = new Shader { name = name };
				return s;
			}
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; name = ""; }
		/// <summary>
		/// Copies only the shader, main texture and name. Unity's copy constructor also copies
		/// every other material property, and this stub's Material has none of those.
		/// </summary>
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; name = source.name; }
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value != null ? (Material[])value.Clone() : new Material[0]; instanced = false; } }
		// As in Unity, the first use of materials gives this renderer its own copies.
		public Material[] materials {
			get {
				if (!instanced) {
					shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
					instanced = true;
				}
				return (Material[])shared.Clone();
			}
			set { sharedMaterials = value; instanced = true; }
		}
		public Material material { get { Material[] m = materials; return m.Length > 0 ? m[0] : null; } set { materials = new[] { value }; } }
	}

	public class MeshRenderer : Renderer { }

	/// <summary>
	/// Holds only a name here. Unity's Sprite also carries a texture, rect, pivot and bounds, which
	/// this stub lacks.
	/// </summary>
	public class Sprite : Object { }

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBA4444 = 13 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		int w, h;
		byte[] data;
		bool readable = true;
		public TextureFormat format { get; private set; }
		internal byte[] imageBytes { get; private set; }	// the PNG/JPEG bytes LoadImage was given

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The mipmap flag is ignored and only level 0 is stored, so GetRawTextureData gives
		/// width*height*bytes-per-pixel (16 bytes for 2x2 RGBA32). Unity also returns the mip
		/// levels of a mipmapped texture.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Reset(width, height, format); name = ""; }
		void Reset(int width, int height, TextureFormat f) { readable = true; w = width; h = height; format = f; data = new byte[w * h * Bpp(f)]; }

		public override int width { get { return w; } set { throw new NotSupportedException("Texture2D width is read-only"); } }
		public override int height { get { return h; } set { throw new NotSupportedException("Texture2D height is read-only"); } }

		static int Bpp(TextureFormat f) => f switch {
			TextureFormat.Alpha8 => 1, TextureFormat.RGB24 => 3, TextureFormat.RGBA32 or TextureFormat.ARGB32 => 4, _ => 2 };

		// makeNoLongerReadable frees the script copy: pixel access fails from then on, as in Unity.
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) readable = false; }
		void Readable() { if (!readable) throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts."); }
		public byte[] GetRawTextureData() { Readable(); return (byte[])data.Clone(); }
		public void LoadRawTextureData(byte[] raw)
		{
			Readable();
			if (raw == null || raw.Length < data.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			Buffer.BlockCopy(raw, 0, data, 0, data.Length);
		}

		public Color[] GetPixels()
		{
			Readable();
			var c = new Color[w * h];
			for (int i = 0; i < c.Length; i++) c[i] = Read(i);
			return c;
		}
		public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			Readable();
			if (x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > h || colors == null || colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("Texture2D.SetPixels: block is outside the texture or too few colors");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) Write((y + j) * w + x + i, colors[j * blockWidth + i]);
		}

		static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);
		static int N(float v, int max) => (int)Math.Round(Mathf.Clamp01(v) * max);
		Color Read(int i)
		{
			int p = i * Bpp(format);
			switch (format) {
			case TextureFormat.Alpha8: return new Color(1, 1, 1, data[p] / 255f);
			case TextureFormat.RGB24: return new Color(data[p] / 255f, data[p + 1] / 255f, data[p + 2] / 255f, 1);
			case TextureFormat.RGBA32: return new Color(data[p] / 255f, data[p + 1] / 255f, data[p + 2] / 255f, data[p + 3] / 255f);
			case TextureFormat.ARGB32: return new Color(data[p + 1] / 255f, data[p + 2] / 255f, data[p + 3] / 255f, data[p] / 255f);
			}
			int v = data[p] | data[p + 1] << 8;
			switch (format) {
			case TextureFormat.ARGB4444: return new Color((v >> 8 & 15) / 15f, (v >> 4 & 15) / 15f, (v & 15) / 15f, (v >> 12 & 15) / 15f);
			case TextureFormat.RGBA4444: return new Color((v >> 12 & 15) / 15f, (v >> 8 & 15) / 15f, (v >> 4 & 15) / 15f, (v & 15) / 15f);
			default: return new Color((v >> 11 & 31) / 31f, (v >> 5 & 63) / 63f, (v & 31) / 31f, 1);	// RGB565
			}
		}
		void Write(int i, Color c)
		{
			int p = i * Bpp(format), v;
			switch (format) {
			case TextureFormat.Alpha8: data[p] = B(c.a); return;
			case TextureFormat.RGB24: data[p] = B(c.r); data[p + 1] = B(c.g); data[p + 2] = B(c.b); return;
			case TextureFormat.RGBA32: data[p] = B(c.r); data[p + 1] = B(c.g); data[p + 2] = B(c.b); data[p + 3] = B(c.a); return;
			case TextureFormat.ARGB32: data[p] = B(c.a); data[p + 1] = B(c.r); data[p + 2] = B(c.g); data[p + 3] = B(c.b); return;
			case TextureFormat.ARGB4444: v = N(c.a, 15) << 12 | N(c.r, 15) << 8 | N(c.g, 15) << 4 | N(c.b, 15); break;
			case TextureFormat.RGBA4444: v = N(c.r, 15) << 12 | N(c.g, 15) << 8 | N(c.b, 15) << 4 | N(c.a, 15); break;
			default: v = N(c.r, 31) << 11 | N(c.g, 63) << 5 | N(c.b, 31); break;
			}
			data[p] = (byte)v; data[p + 1] = (byte)(v >> 8);
		}

		// Reads the size from the PNG/JPEG header and keeps the bytes (PNG -> ARGB32, JPEG -> RGB24 as Unity 5); the pixels are not decoded (blank).
		public bool LoadImage(byte[] bytes)
		{
			if (bytes == null) return false;
			if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G') {
				Reset(BE(bytes, 16, 4), BE(bytes, 20, 4), TextureFormat.ARGB32);
				imageBytes = bytes;
				return true;
			}
			if (bytes.Length >= 4 && bytes[0] == 0xFF && bytes[1] == 0xD8) {
				for (int p = 2; p + 9 < bytes.Length;) {
					if (bytes[p] != 0xFF) return false;
					byte m = bytes[p + 1];
					if (m == 0xFF) { p++; continue; }
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
						Reset(BE(bytes, p + 7, 2), BE(bytes, p + 5, 2), TextureFormat.RGB24);
						imageBytes = bytes;
						return true;
					}
					p += 2 + (m >= 0xD0 && m <= 0xD9 ? 0 : BE(bytes, p + 2, 2));
				}
			}
			return false;
		}
		static int BE(byte[] b, int p, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | b[p + i]; return v; }
	}
}
