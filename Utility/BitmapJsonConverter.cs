using System;
using System.IO;
using Android.Graphics;
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Stores a Bitmap as a Base64 PNG string, so icons are saved and loaded with the rest of an
    /// entry; null stays null.
    /// </summary>
    public class BitmapJsonConverter : JsonConverter<Bitmap>
    {
        public override void WriteJson(JsonWriter writer, Bitmap value, JsonSerializer serializer)
        {
            if (value == null || value.IsRecycled)
            {
                writer.WriteNull();
                return;
            }
            using var stream = new MemoryStream();
            value.Compress(Bitmap.CompressFormat.Png, 100, stream);
            writer.WriteValue(Convert.ToBase64String(stream.ToArray()));
        }

        public override Bitmap ReadJson(JsonReader reader, Type objectType, Bitmap existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value is not string base64 || base64.Length == 0)
            {
                return null;
            }
            byte[] bytes = Convert.FromBase64String(base64);
            return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
        }
    }
}
