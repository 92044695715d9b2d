/*
 * Declares an enum with no members, so its only value is zero.
 */
namespace Velnobex.Models
{
    public enum UserType
    {
    }
}
