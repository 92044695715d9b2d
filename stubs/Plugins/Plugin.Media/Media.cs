// Stand-in for Xam.Plugin.Media 4.x (not the real package): CrossMedia takes and picks photos from the stand-in phone's queue (Xamarin.Essentials.StandIn.Phone.PickedFiles).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear, Front }

    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class StoreMediaOptions
    {
        protected StoreMediaOptions() { }

        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveToAlbum { get; set; }
        public bool? AllowCropping { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool RotateImage { get; set; } = true;
        public bool SaveMetaData { get; set; } = true;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool RotateImage { get; set; } = true;
        public bool SaveMetaData { get; set; } = true;
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;
        readonly string path;
        readonly string albumPath;
        bool isDisposed;

        public MediaFile(string path, Func<Stream> streamGetter, Func<Stream> streamGetterForExternalStorage = null, string albumPath = null)
        {
            this.path = path;
            this.streamGetter = streamGetter;
            this.albumPath = albumPath;
        }

        public string Path
        {
            get { if (isDisposed) throw new ObjectDisposedException(null); return path; }
        }

        public string AlbumPath
        {
            get { if (isDisposed) throw new ObjectDisposedException(null); return albumPath; }
        }

        public Stream GetStream()
        {
            if (isDisposed) throw new ObjectDisposedException(null);
            return streamGetter();
        }

        /// <summary>
        /// No rotation is done in this stub: this gives the same stream as GetStream.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            if (isDisposed) throw new ObjectDisposedException(null);
            return streamGetter();
        }

        public void Dispose() => isDisposed = true;
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> implementation = new Lazy<IMedia>(() => new MediaImplementation());

        public static bool IsSupported => true;
        public static IMedia Current => implementation.Value;
    }

    sealed class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        // The next file the user chose (or shot) on the stand-in phone; none queued = the user cancelled.
        static MediaFile Next()
        {
            var queue = Xamarin.Essentials.StandIn.Phone.PickedFiles;
            if (queue.Count == 0) return null;
            var path = queue.Dequeue();
            return new MediaFile(path, () => File.OpenRead(path));
        }

        /// <summary>
        /// The options are ignored here, as in TakePhotoAsync.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            return Task.FromResult(Next());
        }

        /// <summary>
        /// This stub applies none of the size, compression, rotation, cropping or save-to-album
        /// options. The file comes off the phone queue unchanged, and an empty queue gives null, as
        /// when the user cancels.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            token.ThrowIfCancellationRequested();
            return Task.FromResult(Next());
        }
    }
}
