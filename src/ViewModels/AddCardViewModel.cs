/*
 * Bindable view model holding card entry fields (number, expiration, CVC, client name) and a
 * scanner visibility flag. Each setter skips unchanged values and otherwise raises a
 * property-change notification so bound views refresh.
 */
using System;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class AddCardViewModel : BindableObject
    {

        /// <summary>
        /// Single backing field shared by both the scannerVisible and ScannerVisible properties.
        /// </summary>
        bool _scannerVisible;
        public bool scannerVisible
        {
            get { return _scannerVisible; }
            set
            {
                if (_scannerVisible == value)
                    return;
                _scannerVisible = value;
                // Raises both capitalisations, so bindings to either property name refresh when
                // the flag changes.
                OnPropertyChanged("ScannerVisible");
                OnPropertyChanged("scannerVisible");
            }
        }
        private string _cardNumber;
        public string CardNumber
        {
            get { return _cardNumber; }
            set
            {
                // Ordinal comparison treats null and null as equal, so no event is raised; null
                // and an empty string differ, so a notification is raised.
                if (string.Equals(_cardNumber, value, StringComparison.Ordinal))
                    return;
                _cardNumber = value;
                OnPropertyChanged(nameof(CardNumber));
            }
        }
        private string _expiration;
        public string Expiration
        {
            get { return _expiration; }
            set
            {
                if (string.Equals(_expiration, value, StringComparison.Ordinal))
                    return;
                _expiration = value;
                OnPropertyChanged(nameof(Expiration));
            }
        }
        private string _cvc;
        public string Cvc
        {
            get { return _cvc; }
            set
            {
                if (string.Equals(_cvc, value, StringComparison.Ordinal))
                    return;
                _cvc = value;
                OnPropertyChanged(nameof(Cvc));
            }
        }
        private string _nameClient;
        public string NameClient
        {
            get { return _nameClient; }
            set
            {
                if (string.Equals(_nameClient, value, StringComparison.Ordinal))
                    return;
                _nameClient = value;
                OnPropertyChanged(nameof(NameClient));
            }
        }
        public bool ScannerVisible
        {
            get { return scannerVisible; }
            set
            {
                if (scannerVisible == value)
                    return;
                // Writing through scannerVisible updates the shared field and raises both names
                // there. The extra notification on the next line then fires ScannerVisible a
                // second time.
                scannerVisible = value;
                OnPropertyChanged(nameof(ScannerVisible));
            }
        }
    }
}
