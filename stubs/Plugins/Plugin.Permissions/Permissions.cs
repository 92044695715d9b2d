// Stand-in for Plugin.Permissions 4.x-6.x (not the real package): CrossPermissions answered with Xamarin.Essentials.StandIn.Phone.PermissionStatus.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage,
        Speech, LocationAlways, LocationWhenInUse, MediaLibrary
    }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        bool OpenAppSettings();
        Task<bool> OpenAppSettingsAsync();
    }
}

namespace Plugin.Permissions
{
    public class BasePermission
    {
        protected BasePermission(Permission permission) => Permission = permission;

        public Permission Permission { get; }

        public virtual Task<PermissionStatus> CheckPermissionStatusAsync() => CrossPermissions.Current.CheckPermissionStatusAsync(Permission);

        public virtual async Task<PermissionStatus> RequestPermissionAsync()
        {
            var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission);
            return result.TryGetValue(Permission, out var status) ? status : PermissionStatus.Unknown;
        }
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base(Permission.Location) { }
    }

    public static class CrossPermissions
    {
        static readonly Lazy<IPermissions> implementation = new Lazy<IPermissions>(() => new PermissionsImplementation());

        public static bool IsSupported => true;
        public static IPermissions Current => implementation.Value;
    }

    sealed class PermissionsImplementation : IPermissions
    {
        /// <summary>
        /// Every check and request in this stub answers with this one phone-wide status, whatever
        /// permission is asked, and a request shows no prompt and changes nothing, unlike the real
        /// plug-in, which asks the platform for each permission.
        /// </summary>
        static PermissionStatus Now() => Xamarin.Essentials.StandIn.Phone.PermissionStatus switch
        {
            Xamarin.Essentials.PermissionStatus.Granted => PermissionStatus.Granted,
            Xamarin.Essentials.PermissionStatus.Denied => PermissionStatus.Denied,
            Xamarin.Essentials.PermissionStatus.Disabled => PermissionStatus.Disabled,
            Xamarin.Essentials.PermissionStatus.Restricted => PermissionStatus.Restricted,
            _ => PermissionStatus.Unknown,
        };

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(Now());
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Now());
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(Now());

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var p in permissions ?? new Permission[0]) result[p] = Now();
            return Task.FromResult(result);
        }

        /// <summary>
        /// The real plug-in asks Android whether a rationale should be shown; here it is simply
        /// whether the shared status is Denied.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(Now() == PermissionStatus.Denied);

        public bool OpenAppSettings()
        {
            Xamarin.Essentials.AppInfo.ShowSettingsUI();
            return true;
        }

        // In no released version of the plug-in, but the app calls it.
        public Task<bool> OpenAppSettingsAsync() => Task.FromResult(OpenAppSettings());
    }
}
