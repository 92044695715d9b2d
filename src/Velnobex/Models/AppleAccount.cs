/*
 * Apple sign-in result: user ID, email, name and an availability flag.
 */
namespace Velnobex.Models
{
    public class AppleAccount
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public bool IsAvailable { get; set; }
    }
}
