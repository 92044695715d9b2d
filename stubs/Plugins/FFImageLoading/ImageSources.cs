// Stand-in for Xamarin.FFImageLoading.Forms 2.4 / .Svg.Forms (not the real packages): ImageSourceConverter, EmbeddedResourceImageSource, SvgCachedImage and StreamExtensions.
using System;
using System.Collections.Generic;
using System.IO;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class EmbeddedResourceImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(EmbeddedResourceImageSource), null);

        public EmbeddedResourceImageSource(Uri uri) => Uri = uri;

        public Uri Uri
        {
            get => (Uri)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public override string ToString() => Uri?.OriginalString ?? string.Empty;
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            var text = value.Trim();
            if (text.StartsWith("resource://", StringComparison.OrdinalIgnoreCase))
                return new EmbeddedResourceImageSource(new Uri(text));
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return ImageSource.FromUri(uri);
            return ImageSource.FromFile(text);
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
        public static readonly BindableProperty ReplaceStringMapProperty =
            BindableProperty.Create(nameof(ReplaceStringMap), typeof(Dictionary<string, string>), typeof(SvgCachedImage), null);

        public Dictionary<string, string> ReplaceStringMap
        {
            get => (Dictionary<string, string>)GetValue(ReplaceStringMapProperty);
            set => SetValue(ReplaceStringMapProperty, value);
        }
    }
}

namespace FFImageLoading
{
    public static class StreamExtensions
    {
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (stream is MemoryStream memory) return memory.ToArray();
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
