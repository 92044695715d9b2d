// Stand-in for the Velnobex backend (not the real server): chats of orders, favors, taxi trips and the administrator, their members and messages.
using Velnobex.Backend.Models;
namespace Velnobex.Backend
{
    public partial class Store
    {
        void CargarChat(SeedData seed)
        {
        }
    }
}
