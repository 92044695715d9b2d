/*
 * Contract to read a device ID string and to pass a token together with a user ID.
 */
namespace Velnobex.Interfaces
{
    public interface IGetDeviceId
    {
        string GetID();
        void SetIdFirebase(string token, int idUsuario);
    }
}
