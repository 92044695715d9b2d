// Stand-in for the Velnobex backend (not the real server): chats of orders, favors, taxi trips and the administrator, their members and messages.
namespace Velnobex.Backend.Routes
{
    public static class ChatRoutes
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
