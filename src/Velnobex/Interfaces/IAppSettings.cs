/*
 * Contract with one void, argument-less member, OpenAppSettings, for a platform to implement.
 */
namespace Velnobex.Interfaces
{
    public interface IAppSettings
    {
        void OpenAppSettings();
    }
}
