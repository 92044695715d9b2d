/*
 * Declares an empty class that carries no data or behavior.
 */
using Velnobex.Models;

namespace Velnobex.Touch
{
    public class TouchActionEventArgs
    {
    }
}
