/*
 * Backs the coupon detail popup with bindable text and flags. The constructor starts
 * getInfoCuponAsync without awaiting it, so every property begins empty or false and fills in when
 * the server reply arrives. Each setter raises PropertyChanged only when its value actually
 * changes. The loader takes the first coupon of the reply and formats the discount sentence from
 * its type and value. It reads benefits, validity and branches from positions 0, 1 and 2 of the
 * coupon's notification info list, and switches flags on but never back off.
 */
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lottie.Forms;

namespace Velnobex.ViewModels
{
    public class PopUpDescCuponViewModel : INotifyPropertyChanged
    {
        private string name;
        public string Name
        {
            get => name;
            set
            {
                // The static string.Equals is null-safe and ordinal, so null to null is no change,
                // while null to empty is one.
                if (string.Equals(name, value))
                    return;

                name = value;
                OnPropertyChanged();
            }
        }

        private string code;
        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value))
                    return;

                code = value;
                OnPropertyChanged();
            }
        }

        private string type;
        public string Type
        {
            get => type;
            set
            {
                if (string.Equals(type, value))
                    return;

                type = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the raw coupon value: a fraction for percentage coupons and an amount otherwise.
        /// </summary>
        private double valueTypeDesc;
        public double ValueTypeDesc
        {
            get => valueTypeDesc;
            set
            {
                if (valueTypeDesc == value)
                    return;

                valueTypeDesc = value;
                OnPropertyChanged();
            }
        }

        private string benefits;
        public string Benefits
        {
            get => benefits;
            set
            {
                if (string.Equals(benefits, value))
                    return;

                benefits = value;
                OnPropertyChanged();
            }
        }

        private string validity;
        public string Validity
        {
            get => validity;
            set
            {
                if (string.Equals(validity, value))
                    return;

                validity = value;
                OnPropertyChanged();
            }
        }

        private string sucursales;
        public string Sucursales
        {
            get => sucursales;
            set
            {
                if (string.Equals(sucursales, value))
                    return;

                sucursales = value;
                OnPropertyChanged();
            }
        }

        private bool exclusiveUser;
        public bool ExclusiveUser
        {
            get => exclusiveUser;
            set
            {
                if (exclusiveUser == value)
                    return;

                exclusiveUser = value;
                OnPropertyChanged();
            }
        }

        private bool visibleValidity;
        public bool VisibleValidity
        {
            get => visibleValidity;
            set
            {
                if (visibleValidity == value)
                    return;

                visibleValidity = value;
                OnPropertyChanged();
            }
        }

        private string exists;
        public string Exists
        {
            get => exists;
            set
            {
                if (string.Equals(exists, value))
                    return;

                exists = value;
                OnPropertyChanged();
            }
        }

        private string existsUser;
        public string ExistsUser
        {
            get => existsUser;
            set
            {
                if (string.Equals(existsUser, value))
                    return;

                existsUser = value;
                OnPropertyChanged();
            }
        }

        private bool sucursalesExists;
        public bool SucursalesExists
        {
            get => sucursalesExists;
            set
            {
                if (sucursalesExists == value)
                    return;

                sucursalesExists = value;
                OnPropertyChanged();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The task is not awaited, so construction returns before any data is loaded.
        /// </summary>
        public PopUpDescCuponViewModel(string idCupon)
        {
            getInfoCuponAsync(idCup: idCupon);
        }

        private async Task getInfoCuponAsync(string idCup)
        {
            // A non-numeric ID leaves idCupon at 0, and the request is still sent with 0.
            int.TryParse(idCup, out int idCupon);
            var result = await InformacionController.GetInfoCuponNot(idCupon);

            if (result.IsSuccess())
            {
                // The reply is nested: both the controller call and the inner reply carry a
                // result, and only the first entry is used.
                var listRes = result.Result.Result;
                Name = listRes[0].nombreCupon;
                Code = listRes[0].codigo;
                Type = listRes[0].nombreTipoCupon;

                // Validity shows only for user-exclusive coupons whose second info entry has text.
                if (listRes[0].exclusivoUsuario && !string.IsNullOrEmpty(listRes[0].infoNotificacionCupon[1].descripcion))
                    VisibleValidity = true;

                Exists = listRes[0].existenciasUsuario.ToString() + " cupones en existencia";

                // Type first holds the coupon type name, which picks the format, and is then
                // overwritten with the sentence shown to the user.
                if (Type == "Porcentaje")
                {
                    ValueTypeDesc = listRes[0].valor;
                    // A value of 0.25 becomes "Su descuento es del 25%".
                    Type = "Su descuento es del " + (ValueTypeDesc*100).ToString() + "%";
                }
                else
                {
                    ValueTypeDesc = listRes[0].valor;
                    // A value of 50 becomes "Su descuento es de $50".
                    Type = "Su descuento es de $" + ValueTypeDesc.ToString();
                }

                Benefits = listRes[0].infoNotificacionCupon[0].descripcion;

                Validity = listRes[0].infoNotificacionCupon[1].descripcion;
                // Strips the "Vigencia: " label so only the period text remains.
                Validity = Validity.Replace("Vigencia: ", "");

                Sucursales = listRes[0].infoNotificacionCupon[2].descripcion;

                // The branches block appears only when the third info entry has text.
                if (!string.IsNullOrEmpty(Sucursales))                
                    SucursalesExists = true;                
            }
        }
    }
}
