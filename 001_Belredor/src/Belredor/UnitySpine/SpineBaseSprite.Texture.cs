using UnityEngine;

namespace Belredor.UnitySpine
{
    public partial class SpineBaseSprite
    {
        // The part goes into rawData and rawData into the material's texture; the caller applies it.
        protected void OverrideTextureRGBA16(Material material, byte[] rawData, Texture2D partsTex, Rect rect)
        {
            if (WriteTextureRGBA16(material, rawData, partsTex, rect))
            {
                ((Texture2D)material.mainTexture).LoadRawTextureData(rawData);
            }
        }

        // Copies partsTex into rawData, the 16-bit (RGBA4444 or ARGB4444) bytes of the material's
        // texture, at an atlas rect: pixels, x from the left and y down from the top as in the
        // .atlas file, while texture rows run up from the bottom. False when nothing is written.
        public static bool WriteTextureRGBA16(Material material, byte[] rawData, Texture2D partsTex, Rect rect)
        {
            Texture2D tex = material != null ? material.mainTexture as Texture2D : null;
            bool argb = tex != null && tex.format == TextureFormat.ARGB4444;
            if (tex == null || rawData == null || partsTex == null || (!argb && tex.format != TextureFormat.RGBA4444) || rawData.Length < tex.width * tex.height * 2)
            {
                return false;
            }
            Color[] pixels = partsTex.GetPixels();
            int x0 = (int)rect.x, y0 = (int)rect.y;
            int w = Mathf.Min(Mathf.Min((int)rect.width, partsTex.width), tex.width - x0);
            int h = Mathf.Min(Mathf.Min((int)rect.height, partsTex.height), tex.height - y0);
            // Top-left aligned: the part's row counted from the top is its GetPixels row from the bottom.
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    Color c = pixels[(partsTex.height - 1 - row) * partsTex.width + col];
                    int r = Nibble(c.r), g = Nibble(c.g), b = Nibble(c.b), a = Nibble(c.a);
                    int v = argb ? a << 12 | r << 8 | g << 4 | b : r << 12 | g << 8 | b << 4 | a;
                    int p = ((tex.height - 1 - y0 - row) * tex.width + x0 + col) * 2;
                    rawData[p] = (byte)v;
                    rawData[p + 1] = (byte)(v >> 8);
                }
            }
            return true;
        }

        private static int Nibble(float v) => (int)(Mathf.Clamp01(v) * 15f + 0.5f);
    }
}
