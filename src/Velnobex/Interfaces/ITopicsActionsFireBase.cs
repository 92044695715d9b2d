/*
 * Contract to update a user's topic, given the new and old topic names.
 */
namespace Velnobex.Interfaces
{
    public interface ITopicsActionsFireBase
    {
        void UpdateTopic(int idUsuario, string topic, string oldTopic);
    }
}
