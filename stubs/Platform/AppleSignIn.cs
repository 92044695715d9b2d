// Stand-in for the phone's IAppleSignInService (Sign in with Apple): hands back the account the user picks, which only a test
// sets (Next; null = the user cancels).
using System.Threading.Tasks;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(AppleSignIn))]
namespace Velnobex.Platform
{
    public class AppleSignIn : IAppleSignInService
    {
        public static AppleAccount Next { get; set; }

        public bool IsAvailable => true;

        public Task<AppleAccount> SignInAsync() => Task.FromResult(Next);
    }
}
