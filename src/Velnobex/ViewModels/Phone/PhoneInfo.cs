/*
 * Pairs a phone number with a prefix entry; PrefijoStr is null when no prefix is set.
 */
namespace Velnobex.ViewModels.Phone
{
    public class PhoneInfo
    {
        public string PhoneNumber { get; set; }
        public RequestPhoneViewModel.PrefijosTelefonicos Prefijo { get; set; }
        public string PrefijoStr => Prefijo?.prefijo;
    }
}
