/*
 * Declares GiroComercialUI as a class with no members.
 */
namespace Velnobex.Models
{
    public class GiroComercialUI
    {
    }
}
