// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity engine): textures keep their pixels; PNG/JPG encoding goes to StbImageWriteSharp.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
	public enum FilterMode { Bilinear = 1 }
	public enum TextureWrapMode { Clamp = 1 }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		/// <summary>
		/// The depth argument is ignored, whereas Unity gives the texture a depth buffer of that
		/// many bits.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; name = ""; }

		internal static void ResetAll() { active = null; }
	}

	// Pixels are kept row by row from the bottom row up, as Unity addresses them.
	public class Texture2D : Texture
	{
		Color[] pixels;
		readonly TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// The mipmap argument is ignored and no mip levels exist, unlike Unity.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width; this.height = height; this.format = format;
			pixels = new Color[width * height];
			name = "";
		}

		int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Clamp) return v < 0 ? 0 : v >= size ? size - 1 : v;
			v %= size;
			return v < 0 ? v + size : v;
		}

		void CheckBlock(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + blockWidth + ", " + blockHeight + " in " + width + "x" + height + ")");
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (width == 0 || height == 0) return;
			pixels[Wrap(y, height) * width + Wrap(x, width)] = color;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, pixels, (y + j) * width + x, blockWidth);
		}

		/// <summary>
		/// Empty because pixels are read straight from the array; in Unity, Apply uploads
		/// SetPixel(s) changes to the GPU, and rendering sees them only after that.
		/// </summary>
		public void Apply() { }

		// Nothing is rendered: the screen (or the active render texture) always holds a black frame.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int w = (int)source.width, h = (int)source.height;
			for (int j = Math.Max(0, destY); j < Math.Min(height, destY + h); j++)
				for (int i = Math.Max(0, destX); i < Math.Min(width, destX + w); i++)
					pixels[j * width + i] = Color.black;
		}

		byte[] Bytes(int comps)
		{
			byte[] data = new byte[width * height * comps];
			int k = 0;
			for (int row = height - 1; row >= 0; row--)
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[row * width + x];
					data[k++] = To8(c.r); data[k++] = To8(c.g); data[k++] = To8(c.b);
					if (comps == 4) data[k++] = To8(c.a);
				}
			return data;
		}

		static byte To8(float f) { return (byte)Math.Round((f < 0f ? 0f : f > 1f ? 1f : f) * 255f); }

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			using (MemoryStream ms = new MemoryStream())
			{
				new ImageWriter().WritePng(Bytes(alpha ? 4 : 3), width, height, alpha ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue, ms);
				return ms.ToArray();
			}
		}

		public byte[] EncodeToJPG()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new ImageWriter().WriteJpg(Bytes(3), width, height, ColorComponents.RedGreenBlue, ms, 75);
				return ms.ToArray();
			}
		}

		internal override void OnCloned() { pixels = (Color[])pixels.Clone(); }
	}
}
