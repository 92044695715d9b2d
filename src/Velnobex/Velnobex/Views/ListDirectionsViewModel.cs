/*
 * Loads the signed-in user's saved addresses and exposes them as a bindable list. The constructor
 * starts a load it does not wait for. That load asks InformacionController for the addresses of
 * AppEnvironment.MiUsuario, refreshes the user's cached Direcciones when the call succeeds, and
 * copies that cache into a new list. Assigning the new list to Direccions raises the change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class ListDirectionsViewModel : INotifyPropertyChanged
    {
        private List<DireccionCliente> direccions { get; set; } = new List<DireccionCliente>();

        public List<DireccionCliente> Direccions
        {
            get => direccions;
            set
            {
                // List<T> compares by reference, so any newly built list passes this check and
                // raises PropertyChanged.
                if (object.Equals(Direccions, value))
                    return;
                this.direccions = value;
                OnPropertyChanged();
            }
        }

        public ListDirectionsViewModel()
        {
            LoadDirecciones();



        }

        /// <summary>
        /// Because this is async void, the constructor cannot await it: any failure is only written
        /// to debug output and Direccions stays empty.
        /// </summary>
        private async void LoadDirecciones()
        {
            try
            {
                Direccions = await GetDirecciones();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        private async Task<List<DireccionCliente>> GetDirecciones()
        {
            List<DireccionCliente> direcciones = new List<DireccionCliente>();

            var adressInfo = await InformacionController.GetAdress(AppEnvironment.MiUsuario.id_usuario);
            // If the call fails, the previously cached addresses are used instead; a null cache
            // makes the foreach throw, which LoadDirecciones catches.
            if (adressInfo.IsSuccess())
                AppEnvironment.MiUsuario.Direcciones = adressInfo.Result;

            foreach (var adress in AppEnvironment.MiUsuario.Direcciones)
            {
                direcciones.Add(adress);
            }

            return direcciones;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string property = null) 
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
