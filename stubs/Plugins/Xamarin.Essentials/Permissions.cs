// Stand-in for Xamarin.Essentials 1.6 (not the real package): runtime permissions answered with StandIn.Phone.PermissionStatus.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.StandIn;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
        public FeatureNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }
        public FeatureNotEnabledException(string message) : base(message) { }
        public FeatureNotEnabledException(string message, Exception innerException) : base(message, innerException) { }
    }

    public static partial class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
            public abstract void EnsureDeclared();
            public abstract bool ShouldShowRationale();
        }

        public abstract class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Phone.PermissionStatus);
            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(Phone.PermissionStatus);
            /// <summary>
            /// Empty here, whereas Essentials throws PermissionException when the permission is not
            /// declared in the app manifest.
            /// </summary>
            public override void EnsureDeclared() { }
            public override bool ShouldShowRationale() => Phone.PermissionStatus == PermissionStatus.Denied;
        }

        public partial class Camera : BasePlatformPermission { }
        public partial class Photos : BasePlatformPermission { }
        public partial class LocationWhenInUse : BasePlatformPermission { }
    }
}
