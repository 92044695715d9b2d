/*
 * Pairs an app version string with a type string.
 */
namespace Velnobex.Models
{
    public class VersionApp
    {
        public string version { get; set; }
        public string tipo { get; set; }
    }
}
