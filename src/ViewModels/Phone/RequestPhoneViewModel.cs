/*
 * Downloads the list of phone country prefixes when the view model is constructed and exposes the
 * chosen prefix, its flag image URL and its ID for binding. The constructor starts
 * DownloadAndSetPref without awaiting it, so the object is usable at once with an empty list and
 * the prefix values arrive later through change notifications. The download shows a loading popup,
 * checks the outer result and then the inner service result, and on success makes the first prefix
 * the default. Each failure path removes the loader and shows an error popup instead of throwing
 * to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Services;
using Velnobex.Views;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Phone
{
    public class RequestPhoneViewModel : INotifyPropertyChanged
    {

        #region PROPIEDADESME
        /// <summary>
        /// Starts empty so bindings see a list before the download finishes.
        /// </summary>
        private List<PrefijosTelefonicos> _prefijos = new List<PrefijosTelefonicos>();
        /// <summary>
        /// One selectable prefix entry; url holds a path relative to APIService.URL, and IsVisible
        /// lets the list hide an entry.
        /// </summary>
        public class PrefijosTelefonicos : INotifyPropertyChanged
        {
            private int id;

            public int ID
            {
                get { return this.id; }
                set
                {
                    if (this.id == value)
                        return;

                    this.id = value;
                    OnPropertyChanged(nameof(ID));
                }
            }

            private string _prefijo;

            public string prefijo
            {
                get { return this._prefijo; }
                set
                {
                    if (String.Equals(this._prefijo, value, StringComparison.Ordinal))
                        return;

                    this._prefijo = value;
                    OnPropertyChanged(nameof(prefijo));
                }
            }

            private string _pais;

            public string pais
            {
                get { return this._pais; }
                set
                {
                    if (String.Equals(this._pais, value, StringComparison.Ordinal))
                        return;

                    this._pais = value;
                    OnPropertyChanged(nameof(pais));
                }
            }



            private string _url;

            public string url
            {
                get { return this._url; }
                set
                {
                    if (String.Equals(this._url, value, StringComparison.Ordinal))
                        return;

                    this._url = value;
                    // urlShow is computed from url, so changing url also announces urlShow to
                    // refresh a bound image.
                    OnPropertyChanged(nameof(urlShow));
                    OnPropertyChanged(nameof(url));
                }
            }

            private int _secuencia;

            public int secuencia
            {
                get { return this._secuencia; }
                set
                {
                    if (this._secuencia == value)
                        return;

                    this._secuencia = value;
                    OnPropertyChanged(nameof(secuencia));
                }
            }

            private int? _minimo;

            public int? minimo
            {
                get { return this._minimo; }
                set
                {
                    // Lifted comparison on int?: null against null counts as equal and raises
                    // nothing, while null to 0 or 0 to null raises a notification.
                    if (this._minimo == value)
                        return;

                    this._minimo = value;
                    OnPropertyChanged(nameof(minimo));
                }
            }

            private int? _maximo;

            public int? maximo
            {
                get { return this._maximo; }
                set
                {
                    if (this._maximo == value)
                        return;

                    this._maximo = value;
                    OnPropertyChanged(nameof(maximo));
                }
            }

            public string urlShow { 
                get {
                    // A null url gives the base followed by "/", and "a.png" gives APIService.URL
                    // + "/a.png".
                    return APIService.URL + "/" + url;
                }
            }

            /// <summary>
            /// Entries start visible; only the first entry is set hidden, by DownloadAndSetPref.
            /// </summary>
            private bool _isVisible = true;

            private bool isVisible
            {
                get { return this._isVisible; }
                set
                {
                    if (this._isVisible == value)
                        return;

                    this._isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                    OnPropertyChanged(nameof(isVisible));
                }
            }

            public bool IsVisible {
                get{ return this.isVisible; }
                set {
                    if (this.IsVisible == value)
                        return;

                    this.isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }

            }
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns before the download completes; Prefijo and FlagSeleceted are still null and
        /// IdPrefijoSelected 0 right after construction.
        /// </summary>
        public RequestPhoneViewModel(){
            DownloadAndSetPref();
        }

        /// <summary>
        /// async void, so the constructor cannot await it or see its errors; exceptions are caught
        /// inside and shown as a popup.
        /// </summary>
        private async void DownloadAndSetPref()
        {
            var loader = Clases.Methods.Loader();
            try
            {

                List<PrefijosTelefonicos> valuesTemp = new List<PrefijosTelefonicos>();
                // The loader is pushed before the request so every exit path below can remove it.
                await PopupNavigation.Instance.PushAsync(loader);
                var transPref = await InformacionController.GetInfoPrefijos();
                // Two levels of status: the outer result of the call, then the inner Result, whose
                // Log text is shown to the user as given.
                if (!transPref.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ocurrió un error al descargar la información, reintenta más tarde", Views.Popups.Type.Error, false));
                    return;
                }
                if (!transPref.Result.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(transPref.Result.Log, Views.Popups.Type.Error, false));
                    return;
                }
                valuesTemp = transPref.Result.Result;

                

                // Prefijos is assigned before the default is picked, so a null or empty result
                // still replaces the list; First() then throws and the catch shows the generic
                // error.
                Prefijos = valuesTemp;
                string url = Prefijos.First().urlShow;
                FlagSeleceted = url;
                Prefijo = Prefijos.First().prefijo;
                IdPrefijoSelected = Prefijos.First().ID;
                // The entry picked as default is marked hidden, and nothing here makes it visible
                // again.
                Prefijos.First().IsVisible = false;
				await PopupNavigation.Instance.RemovePageAsync(loader);
            }
			catch (Exception){
                // The failure may come before the loader was pushed or after it was removed, so it
                // is removed only if still on the stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ocurrió un error al descargar la información, reintenta más tarde", Views.Popups.Type.Error, false));
            }
        }

        #endregion
        #region DEFINICION DE VARIABLES
        private string _flagSeleceted;
        /// <summary>
        /// Same mirror pattern: a public assignment raises FlagSeleceted twice and flagSeleceted
        /// once.
        /// </summary>
        private string flagSeleceted
        {
            get { return this._flagSeleceted; }
            set
            {
                // String == compares contents ordinally, so assigning an identical URL string
                // raises nothing.
                if (this._flagSeleceted == value)
                    return;

                this._flagSeleceted = value;
                OnPropertyChanged(nameof(FlagSeleceted));
                OnPropertyChanged(nameof(flagSeleceted));
            }
        }
        public string FlagSeleceted
        {
            get { return this.flagSeleceted; }
            set
            {
                if (this.FlagSeleceted == value)
                    return;

                this.flagSeleceted = value;
                OnPropertyChanged(nameof(FlagSeleceted));
            }
        }

        private int _idPrefijoSelected;
        private int idPrefijoSelected
        {
            get { return this._idPrefijoSelected; }
            set
            {
                if (this._idPrefijoSelected == value)
                    return;

                this._idPrefijoSelected = value;
                OnPropertyChanged(nameof(IdPrefijoSelected));
                OnPropertyChanged(nameof(idPrefijoSelected));
            }
        }
        public int IdPrefijoSelected
        {
            get { return this.idPrefijoSelected; }
            set
            {
                if (this.IdPrefijoSelected == value)
                    return;

                this.idPrefijoSelected = value;
                OnPropertyChanged(nameof(IdPrefijoSelected));
            }
        }

        private string _prefijo;
        /// <summary>
        /// Assigning Prefijos raises Prefijos twice; changes made inside the same List instance
        /// raise nothing, since a List does not report item changes.
        /// </summary>
        private List<PrefijosTelefonicos> prefijos
        {
            get { return this._prefijos; }
            set
            {
                if (Equals(this.prefijos, value))
                    return;

                this._prefijos = value;
                OnPropertyChanged(nameof(Prefijos));
                OnPropertyChanged(nameof(prefijos));
            }
        }
        public List<PrefijosTelefonicos> Prefijos
        {
            get { return this.prefijos; }
            set
            {
                if (Equals(this.Prefijos, value))
                    return;

                this.prefijos = value;
                OnPropertyChanged(nameof(Prefijos));
            }
        }
        private string prefijo
        {
            get { return this._prefijo; }
            set
            {
                if (this._prefijo == value)
                    return;

                this._prefijo = value;
                OnPropertyChanged(nameof(Prefijo));
                OnPropertyChanged(nameof(prefijo));
            }
        }
        public string Prefijo
        {
            get { return this.prefijo; }
            set
            {
                if (this.Prefijo == value)
                    return;

                this.prefijo = value;
                OnPropertyChanged(nameof(Prefijo));
            }
        }

        /// <summary>
        /// Has no private mirror and relies on whatever Equals PhoneInfo defines; nothing in this
        /// class sets it, so it stays null until assigned from outside.
        /// </summary>
        public PhoneInfo PhoneData
        {
            get { return this.phoneData; }
            set
            {
                if (Equals(this.phoneData, value))
                    return;

                this.phoneData = value;
                OnPropertyChanged(nameof(PhoneData));
            }
        }

        #endregion

        #region NEWPROPERTYCHANGE
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region COMPLEMENTO

        /// <summary>
        /// Backing field for PhoneData, declared apart from its property.
        /// </summary>
        private PhoneInfo phoneData;
        #endregion
    }
}
