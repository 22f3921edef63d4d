// Stand-in for Unity's textures: Texture2D holds RGBA pixels (decoded and encoded with StbImageSharp
// and StbImageWriteSharp), Sprite, RenderTexture and Graphics.Blit. No renderer: the screen is blank.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, RGB24 }
    public enum RenderTextureFormat { Default }
    public enum RenderTextureReadWrite { Linear }

    public class Texture : Object
    {
        internal byte[] pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }

        protected Texture(int width, int height)
        {
            this.width = width; this.height = height;
            pixels = new byte[width * height * 4];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        /// <summary>
        /// The format and mipChain are ignored here: every texture keeps 4 bytes a pixel, where
        /// Unity gives an RGB24 texture 3.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }

        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width; height = image.Height; pixels = image.Data;
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public byte[] GetRawTextureData() => pixels;

        // Copies a block of RenderTexture.active, or of the blank screen when none is active.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            int w = Math.Min((int)source.width, width - destX), h = Math.Min((int)source.height, height - destY);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w * 4; x++)
                {
                    int sx = (int)source.x * 4 + x, sy = (int)source.y + y;
                    pixels[((destY + y) * width) * 4 + destX * 4 + x] =
                        from != null && sx < from.width * 4 && sy < from.height ? from.pixels[sy * from.width * 4 + sx] : (byte)0;
                }
        }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        RenderTexture(int width, int height) : base(width, height) { }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies the raw bytes in order, cut to the shorter array, without scaling, unlike Unity,
        /// which draws the source stretched over the whole destination.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => Array.Copy(source.pixels, dest.pixels, Math.Min(source.pixels.Length, dest.pixels.Length));
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}
