// Stand-in for Plugin.FacebookClient 2.x (not the real package): sign-in answered with the account a test puts in StandIn.Account.Next (null = the user cancels).
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Plugin.FacebookClient
{
    public enum FacebookActionStatus { Canceled, Unauthorized, Completed, Error }

    public enum FacebookPermissionType { Read, Publish }

    public class FacebookResponse<T>
    {
        public FacebookResponse(FacebookActionStatus status, T data, string message = "")
        {
            Status = status;
            Data = data;
            Message = message;
        }

        public FacebookActionStatus Status { get; set; }
        public T Data { get; set; }
        public string Message { get; set; }
    }

    public class FBEventArgs<T> : EventArgs
    {
        public FBEventArgs(T data, FacebookActionStatus status, string msg = "")
        {
            Data = data;
            Status = status;
            Message = msg;
        }

        public T Data { get; set; }
        public FacebookActionStatus Status { get; set; }
        public string Message { get; set; }
    }

    public interface IFacebookClient
    {
        event EventHandler<FBEventArgs<string>> OnUserData;

        bool IsLoggedIn { get; }

        Task<FacebookResponse<bool>> LoginAsync(string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);
        Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);
        void Logout();
    }

    public static class CrossFacebookClient
    {
        static readonly Lazy<IFacebookClient> implementation = new Lazy<IFacebookClient>(() => new FacebookClientImplementation());

        public static bool IsSupported => true;
        public static IFacebookClient Current => implementation.Value;
    }

    sealed class FacebookClientImplementation : IFacebookClient
    {
        public event EventHandler<FBEventArgs<string>> OnUserData;

        JObject user;

        public bool IsLoggedIn => user != null;

        // The account the phone's Facebook app hands over, or null when the user cancels.
        bool SignIn()
        {
            var json = StandIn.Account.Next;
            if (string.IsNullOrWhiteSpace(json)) return false;
            var profile = JObject.Parse(json);
            if (profile["name"] == null && (profile["first_name"] != null || profile["last_name"] != null))
                profile["name"] = string.Join(" ", new[] { profile["first_name"]?.ToString(), profile["last_name"]?.ToString() }.Where(s => !string.IsNullOrEmpty(s)));
            if (profile["picture"] is JValue url && url.Type == JTokenType.String)
                profile["picture"] = new JObject { ["data"] = new JObject { ["url"] = url.ToString() } };
            user = profile;
            return true;
        }

        /// <summary>
        /// Permissions and permissionType are ignored in this stub, while the real client asks
        /// Facebook for them at login.
        /// </summary>
        public Task<FacebookResponse<bool>> LoginAsync(string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
        {
            return Task.FromResult(IsLoggedIn || SignIn()
                ? new FacebookResponse<bool>(FacebookActionStatus.Completed, true)
                : new FacebookResponse<bool>(FacebookActionStatus.Canceled, false, "User cancelled facebook login"));
        }

        public Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
        {
            FacebookResponse<string> response;
            if (!IsLoggedIn && !SignIn())
                response = new FacebookResponse<string>(FacebookActionStatus.Canceled, null, "User cancelled facebook login");
            else
            {
                var data = new JObject();
                var wanted = (fields ?? new string[0]).Concat(new[] { "id" }).Distinct();
                foreach (var f in wanted)
                    if (user[f] != null) data[f] = user[f].DeepClone();
                response = new FacebookResponse<string>(FacebookActionStatus.Completed, data.ToString(Newtonsoft.Json.Formatting.None));
            }
            OnUserData?.Invoke(this, new FBEventArgs<string>(response.Data, response.Status, response.Message));
            return Task.FromResult(response);
        }

        public void Logout() => user = null;
    }
}

namespace Plugin.FacebookClient.StandIn
{
    // Stand-in only: the profile (JSON: id, email, name/first_name/last_name, picture) the phone's Facebook app returns; null = the user cancels.
    public static class Account
    {
        public static string Next { get; set; }
    }
}
