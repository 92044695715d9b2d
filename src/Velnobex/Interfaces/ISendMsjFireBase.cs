/*
 * Async contract: SendMsj takes a phone and returns a bool and int pair, and VerifyCodeAsync takes
 * a code.
 */
using System.Threading.Tasks;

namespace Velnobex.Interfaces
{
    public interface ISendMsjFireBase
    {
        Task<(bool, int)> SendMsj(string phone);
        Task<bool> VerifyCodeAsync(string code);
    }
}
