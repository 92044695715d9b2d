// Stand-in for Xamarin.MediaGallery (not the real package): MediaGallery.PickAsync returns the next file of the stand-in phone (Xamarin.Essentials.StandIn.Phone.PickedFiles).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NativeMedia
{
    public enum MediaFileType { Image, Video }

    public interface IMediaFile : IDisposable
    {
        string NameWithoutExtension { get; }
        string Extension { get; }
        string ContentType { get; }
        MediaFileType? Type { get; }
        Task<Stream> OpenReadAsync();
    }

    public class MediaPickResult
    {
        internal MediaPickResult(IEnumerable<IMediaFile> files) => Files = files;
        public IEnumerable<IMediaFile> Files { get; }
    }

    public static class MediaGallery
    {
        sealed class PickedFile : IMediaFile
        {
            readonly string path;

            public PickedFile(string path) => this.path = path;

            public string NameWithoutExtension => Path.GetFileNameWithoutExtension(path);
            public string Extension => Path.GetExtension(path).TrimStart('.');

            public string ContentType => Extension.ToLowerInvariant() switch
            {
                "jpg" or "jpeg" => "image/jpeg",
                "png" => "image/png",
                "gif" => "image/gif",
                "mp4" => "video/mp4",
                "mov" => "video/quicktime",
                _ => "application/octet-stream",
            };

            public MediaFileType? Type => ContentType.StartsWith("image/") ? MediaFileType.Image : ContentType.StartsWith("video/") ? MediaFileType.Video : (MediaFileType?)null;

            public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(path));

            public void Dispose() { }
        }

        public static bool IsSupported => true;

        /// <summary>
        /// The types argument is ignored here, so queued files of any kind are returned, unlike the
        /// package, whose picker offers only the requested media types.
        /// </summary>
        public static Task<MediaPickResult> PickAsync(int selectionLimit = 1, params MediaFileType[] types)
        {
            if (selectionLimit < 1) throw new ArgumentOutOfRangeException(nameof(selectionLimit));
            var queue = Xamarin.Essentials.StandIn.Phone.PickedFiles;
            var files = new List<IMediaFile>();
            while (files.Count < selectionLimit && queue.Count > 0) files.Add(new PickedFile(queue.Dequeue()));
            return Task.FromResult(new MediaPickResult(files.Count == 0 ? null : files.ToArray()));
        }
    }
}
