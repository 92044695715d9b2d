/*
 * Two members: RefreshListHome is 0 and UpdateIconChat is 1.
 */
namespace Velnobex.Views.Redesign
{
    public enum MessagingCenterEnum
    {
        RefreshListHome,
        UpdateIconChat
    }
}
