/*
 * An enum whose single member, Accept, has value zero.
 */
namespace Velnobex.Views.Popups
{
    public enum CalificacionConfirm
    {
        Accept
    }
}
