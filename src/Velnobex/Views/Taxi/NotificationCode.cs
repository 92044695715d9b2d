/*
 * One integer constant, 404; being const, its value is compiled into each place that uses it.
 */
namespace Velnobex.Views.Taxi
{
    public static class NotificationCode
    {
        public const int NoExistBranchInRoute = 404;
    }
}
