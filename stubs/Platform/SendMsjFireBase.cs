// Stand-in for the phone's ISendMsjFireBase (Firebase phone auth): "sends" an SMS with a 6-digit code to the phone and checks
// the code typed against it. The SMS the phone received is kept in LastPhone/LastCode. Firebase answers over the network, so
// both calls complete later (after a yield), as on a phone.
using System.Security.Cryptography;
using System.Threading.Tasks;
using Velnobex.Interfaces;
using Velnobex.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(SendMsjFireBase))]
namespace Velnobex.Platform
{
    public class SendMsjFireBase : ISendMsjFireBase
    {
        public static string LastPhone { get; private set; }
        public static string LastCode { get; private set; }

        // (sent, event): event 1 = Firebase could not send it (the app then asks its server for the code).
        public async Task<(bool, int)> SendMsj(string phone)
        {
            await Task.Yield();
            if (string.IsNullOrWhiteSpace(phone) || !phone.StartsWith("+"))
                return (false, 1);
            LastPhone = phone;
            LastCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            return (true, 0);
        }

        public async Task<bool> VerifyCodeAsync(string code)
        {
            await Task.Yield();
            return LastCode != null && code == LastCode;
        }
    }
}
