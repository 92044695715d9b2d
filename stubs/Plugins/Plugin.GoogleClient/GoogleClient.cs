// Stand-in for Plugin.GoogleClient 2.x (not the real package): sign-in answered with the account a test puts in StandIn.Account.Next (null = the user cancels).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public class GoogleUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Email { get; set; }
        public Uri Picture { get; set; }
    }
}

namespace Plugin.GoogleClient
{
    public enum GoogleActionStatus { Canceled, Unauthorized, Completed, Error }

    public class GoogleResponse<T>
    {
        public GoogleResponse(T user, GoogleActionStatus status, string message = "")
        {
            Data = user;
            Status = status;
            Message = message;
        }

        public GoogleActionStatus Status { get; set; }
        public T Data { get; set; }
        public string Message { get; set; }
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data, GoogleActionStatus status, string msg = "")
        {
            Data = data;
            Status = status;
            Message = msg;
        }

        public T Data { get; set; }
        public GoogleActionStatus Status { get; set; }
        public string Message { get; set; }
    }

    public interface IGoogleClientManager
    {
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

        bool IsLoggedIn { get; }
        string AccessToken { get; }

        Task<GoogleResponse<GoogleUser>> LoginAsync();
        Task<GoogleResponse<GoogleUser>> SilentLoginAsync();
        void Logout();
    }

    public static class CrossGoogleClient
    {
        static readonly Lazy<IGoogleClientManager> implementation = new Lazy<IGoogleClientManager>(() => new GoogleClientManager());

        public static bool IsSupported => true;
        public static IGoogleClientManager Current => implementation.Value;
    }

    sealed class GoogleClientManager : IGoogleClientManager
    {
        public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

        GoogleUser CurrentUser;
        public bool IsLoggedIn => CurrentUser != null;
        public string AccessToken { get; private set; }

        GoogleResponse<GoogleUser> Finish(GoogleResponse<GoogleUser> response)
        {
            OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(response.Data, response.Status, response.Message));
            return response;
        }

        public Task<GoogleResponse<GoogleUser>> LoginAsync()
        {
            var user = StandIn.Account.Next;
            if (user == null)
                return Task.FromResult(Finish(new GoogleResponse<GoogleUser>(null, GoogleActionStatus.Canceled, "Login has been canceled")));
            CurrentUser = user;
            using var sha = SHA256.Create();
            // Unlike the real plug-in, whose token is issued by Google, this token is the first 32
            // hex digits of a SHA-256 over Id, '|' and Email (nulls as empty), so one account
            // always gets the same token.
            var hash = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes((user.Id ?? "") + "|" + (user.Email ?? ""))).Select(b => b.ToString("x2")));
            AccessToken = "ya29." + hash.Substring(0, 32);
            return Task.FromResult(Finish(new GoogleResponse<GoogleUser>(user, GoogleActionStatus.Completed)));
        }

        public Task<GoogleResponse<GoogleUser>> SilentLoginAsync()
        {
            // Only a user signed in through LoginAsync in this process counts here, whereas the
            // real plug-in asks the platform's Google sign-in, which can restore an earlier
            // session.
            if (CurrentUser == null)
                return Task.FromResult(Finish(new GoogleResponse<GoogleUser>(null, GoogleActionStatus.Unauthorized, "No previous sign-in")));
            return Task.FromResult(Finish(new GoogleResponse<GoogleUser>(CurrentUser, GoogleActionStatus.Completed)));
        }

        public void Logout()
        {
            CurrentUser = null;
            AccessToken = null;
        }
    }
}

namespace Plugin.GoogleClient.StandIn
{
    // Stand-in only: the account the phone's Google sign-in returns; null = the user cancels.
    public static class Account
    {
        public static GoogleUser Next { get; set; }
    }
}
