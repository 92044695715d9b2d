// Stand-in for Openpay.Xamarin (not the real package): CrossOpenpay answers a device session id (no anti-fraud service is called).
using System;
using System.Threading.Tasks;
using Openpay.Xamarin.Abstractions;

namespace Openpay.Xamarin.Abstractions
{
    public interface IOpenpay
    {
        Task<string> CreateDeviceSessionId();
    }
}

namespace Openpay.Xamarin
{
    public static class CrossOpenpay
    {
        static readonly Lazy<IOpenpay> implementation = new Lazy<IOpenpay>(() => new OpenpayImplementation());

        public static bool IsSupported => true;
        public static IOpenpay Current => implementation.Value;
    }

    sealed class OpenpayImplementation : IOpenpay
    {
        public Task<string> CreateDeviceSessionId() => Task.FromResult(Guid.NewGuid().ToString("N"));
    }
}
