/*
 * Contract exposing an availability flag and an async sign-in that returns an AppleAccount.
 */
using System.Threading.Tasks;
using Velnobex.Models;

namespace Velnobex.Interfaces
{
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }
        Task<AppleAccount> SignInAsync();
    }
}
