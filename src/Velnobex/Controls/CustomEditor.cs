/*
 * Subclass of the Xamarin.Forms Editor that adds no members of its own.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
        }
    }
}
