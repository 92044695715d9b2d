/*
 * ANDROID and Android are two names for the value 1; IOS is 2.
 */
namespace Velnobex.Models
{
    public enum MobileOperatingSystemType
    {
        ANDROID = 1,
        IOS = 2,
        Android = ANDROID
    }
}
