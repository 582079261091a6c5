// Stand-in for Android.Graphics: nothing is drawn; a Bitmap keeps its size (read from PNG or JPEG) and its PNG form;
// Color is a value with its four components.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Android.Graphics
{
    public sealed partial class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Png }
        public sealed partial class Config { public static readonly Config Argb8888 = new Config(); }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };
        /// <summary>
        /// Only the new size is kept and the filter flag is ignored. Android scales the source's
        /// pixels into the new bitmap.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap { Width = dstWidth, Height = dstHeight };

        /// <summary>A part of the bitmap, turned by the matrix's rotation (quarter turns swap the sides).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter) =>
            m != null && Math.Abs(m.Rotation % 180) == 90 ? new Bitmap { Width = height, Height = width } : new Bitmap { Width = width, Height = height };

        /// <summary>
        /// This does nothing here, whereas Android fills every pixel with the colour.
        /// </summary>
        public void EraseColor(int color) { }

        /// <summary>
        /// This only sets the flag. On Android, recycling frees the pixels and most later uses of
        /// the bitmap throw.
        /// </summary>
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

        /// <summary>Reads the size from a PNG header or a JPEG frame header; other data gives null.</summary>
        internal static Bitmap FromImage(byte[] data)
        {
            if (data == null || data.Length < 24) return null;
            if (data[1] == 'P' && data[2] == 'N' && data[3] == 'G') return new Bitmap { Width = FromBigEndian(data, 16), Height = FromBigEndian(data, 20) };
            if (data[0] != 0xFF || data[1] != 0xD8) return null;
            // JPEG: segments of FF, marker, two-byte length; a start-of-frame (C0-CF but C4, C8, CC) holds precision, height, width.
            for (int at = 2; at + 9 < data.Length && data[at] == 0xFF;)
            {
                int marker = data[at + 1];
                if (marker == 0xFF) { at++; continue; }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return new Bitmap { Height = data[at + 5] << 8 | data[at + 6], Width = data[at + 7] << 8 | data[at + 8] };
                at += marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) ? 2 : 2 + (data[at + 2] << 8 | data[at + 3]);
            }
            return null;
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

    public static partial class BitmapFactory
    {
        public partial class Options : Java.Lang.Object { public int InSampleSize { get; set; } = 1; }

        /// <summary>A PNG or JPEG file's size (divided by InSampleSize); other files give null.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts = null)
        {
            // Only PNG and JPEG are recognised. Android's decoder also reads formats such as GIF,
            // WebP and BMP, which give null here.
            var bitmap = File.Exists(pathName) ? Bitmap.FromImage(File.ReadAllBytes(pathName)) : null;
            // The sample divides the size exactly as given, so 3 turns a 300-pixel side into 100.
            // Android rounds the sample down to a power of two and gives 150.
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            return bitmap == null ? null : Bitmap.CreateBitmap(Math.Max(1, bitmap.Width / sample), Math.Max(1, bitmap.Height / sample), Bitmap.Config.Argb8888);
        }

        public static System.Threading.Tasks.Task<Bitmap> DecodeStreamAsync(Stream stream) => System.Threading.Tasks.Task.Run(() => DecodeStream(stream));

        /// <summary>Another app's drawable is its PNG in the device folder; the app's own are placeholders: a 1x1 bitmap.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => res.DrawableFile(id) is string file ? DecodeFile(file) : Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Bitmap.FromImage(data.Skip(offset).Take(length).ToArray());
        public static Bitmap DecodeStream(Stream stream) { var memory = new MemoryStream(); stream.CopyTo(memory); return Bitmap.FromImage(memory.ToArray()); }
    }
}

namespace Android.Graphics
{
    public partial struct Color : IEquatable<Color>
    {
        private readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b, int a = 255) : this(a << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)) { }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        public static Color Transparent => new Color(0);
        public static Color White => new Color(-1);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Gray => new Color(unchecked((int)0xFF888888));

        /// <summary>#RGB, #RRGGBB or #AARRGGBB (or a colour name); anything else throws as Android does.</summary>
        public static Color ParseColor(string colorString)
        {
            string hex = colorString?.Trim().TrimStart('#') ?? throw new ArgumentException("Unknown color");
            // A three-digit #RGB is widened here to #RRGGBB, so #F00 parses. Android's ParseColor
            // rejects that form and throws.
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => $"{c}{c}"));
            // Only these names are known here. Android also accepts others such as cyan, magenta,
            // yellow and grey, which throw in this stub.
            if (!colorString.TrimStart().StartsWith("#")) hex = colorString.Trim().ToLowerInvariant() switch { "white" => "FFFFFF", "black" => "000000", "red" => "FF0000", "green" => "00FF00", "blue" => "0000FF", "gray" => "888888", "transparent" => "00000000", _ => "x" };
            if (hex.Length == 6) hex = "FF" + hex;
            if (hex.Length != 8 || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint value)) throw new ArgumentException("Unknown color");
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color) => color.argb;
        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override string ToString() => $"#{argb:X8}";
    }

    public partial class Point : Java.Lang.Object
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
    }

    public partial class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    /// <summary>Draws nothing.</summary>
    public partial class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { Width = bitmap.Width; Height = bitmap.Height; }
        public int Width { get; }
        public int Height { get; }
        public void DrawColor(Color color) { }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
        public int Save() => 1;
        public void Restore() { }
        public void Translate(float dx, float dy) { }
        public void Scale(float sx, float sy) { }
    }

    public partial class Paint : Java.Lang.Object { }

    public partial class Matrix : Java.Lang.Object
    {
        internal float Rotation;
        public bool PostRotate(float degrees) { Rotation += degrees; return true; }
    }

    public sealed partial class Typeface : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// The base drawable reports 1 by 1 here, and ColorDrawable inherits that. On Android these
        /// report -1, meaning no intrinsic size.
        /// </summary>
        public virtual int IntrinsicWidth => 1;
        public virtual int IntrinsicHeight => 1;
        public void SetBounds(int left, int top, int right, int bottom) { }
        public virtual void Draw(Canvas canvas) { }
        public Drawable Mutate() => this;
        public static Drawable CreateFromStream(Stream stream, string srcName) => BitmapFactory.DecodeStream(stream) is Bitmap b ? new BitmapDrawable(null, b) : null;
        public void SetTint(int tintColor) { }
    }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public partial class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? 0;
        public override int IntrinsicHeight => Bitmap?.Height ?? 0;
    }

    public partial class GradientDrawable : Drawable
    {
        public void SetColor(int argb) { }
        public void SetCornerRadius(float radius) { }
        public void SetStroke(int width, Color color) { }
    }

    public partial class Icon : Java.Lang.Object
    {
        /// <summary>
        /// Every icon loads as a plain gray colour drawable, whereas Android loads the icon's own
        /// image.
        /// </summary>
        public Drawable LoadDrawable(Android.Content.Context context) => new ColorDrawable(Color.Gray);
    }
}
