using System;
using System.Collections.Generic;
using PropertyChanged;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class GirosVM : INotifyPropertyChanged
    {
        List<GiroComercial> giros { get; set; } = new List<GiroComercial>();
        public List<GiroComercial> Giros
        {
            get { return giros; }
            set
            {
                if (object.Equals(Giros, value)) return;
                giros = value;
                OnPropertyChange();
            }
        }
        public GirosVM()
        {
            LoadUI();
        }
        private void LoadUI()
        {
            var giros = AppEnvironment.LogInCliente.GirosComerciales; //Cargar giros en Cliente
            // GirosComerciales must not be null; an empty list leaves Giros as its initial empty
            // list.
            if (giros.Count > 0)
            {
                // Only the first match is removed; when none exists Find gives null and
                // Remove(null) removes nothing.
                var giro = giros.Find(x => x.giro.Equals("Menú Digital")); //Quitar giros de menu digital
                giros.Remove(giro);
                // The setter compares by reference, so assigning the same list alone would raise
                // no change; going through null forces two notifications.
                Giros = null; //Para evitar que marque error es necesario poner null, pues hacia cambios sobre el arreglo que no actualizaban la vista
                Giros = giros;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChange([CallerMemberName] string property = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
