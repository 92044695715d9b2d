/*
 * Declares FacebookProfile as a class with no members.
 */
namespace Velnobex.Models
{
    public class FacebookProfile
    {
    }
}
