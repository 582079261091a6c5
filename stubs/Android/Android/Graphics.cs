// Stand-in for Android.Graphics: nothing is drawn; a Bitmap keeps its size and its PNG form.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Png, Jpeg, Webp }
        public sealed class Config { public static readonly Config Argb8888 = new Config(); }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };

        public void Recycle() => IsRecycled = true;

        /// <summary>Writes a blank PNG of this size, whatever the format asked.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < Height; y++) z.Write(new byte[1 + 4 * Width]);
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(stream, "IHDR", BigEndian(Width).Concat(BigEndian(Height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(stream, "IDAT", raw.ToArray());
            Chunk(stream, "IEND", Array.Empty<byte>());
            return true;
        }

        /// <summary>Reads the size from a PNG header; other data gives null.</summary>
        internal static Bitmap FromPng(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return null;
            return new Bitmap { Width = FromBigEndian(data, 16), Height = FromBigEndian(data, 20) };
        }

        private static void Chunk(Stream stream, string type, byte[] body)
        {
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            stream.Write(BigEndian(body.Length));
            stream.Write(typed);
            stream.Write(BigEndian((int)Crc(typed)));
        }

        private static uint Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        private static int FromBigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Bitmap.FromPng(data.Skip(offset).Take(length).ToArray());
        public static Bitmap DecodeStream(Stream stream) { var memory = new MemoryStream(); stream.CopyTo(memory); return Bitmap.FromPng(memory.ToArray()); }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}
