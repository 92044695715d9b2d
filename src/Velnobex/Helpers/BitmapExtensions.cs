/*
 * Decodes SkiaSharp bitmaps either from an embedded resource in a given type's assembly or from a
 * byte array.
 */
using System;
using System.IO;
using System.Reflection;
using SkiaSharp;

namespace Velnobex.Helpers
{
    public static class BitmapExtensions
    {
        public static SKBitmap LoadBitmapResource(Type type, string resourceID)
        {
            Assembly assembly = type.GetTypeInfo().Assembly;

            // The stream is disposed after decoding, and an unknown resource name gives a null
            // stream.
            using (Stream stream = assembly.GetManifestResourceStream(resourceID))
            {
                return SKBitmap.Decode(stream);
            }
        }

        public static SKBitmap LoadBitmapResourceByBytes(Type type, byte[] data)
        {
            return SKBitmap.Decode(data);
        }
    }
}
