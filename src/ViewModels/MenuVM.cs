/*
 * Builds the side-menu entries for the current user once, in the constructor. The inputs are the
 * stored app configuration for AppEnvironment.IdSocio, the guest flag, the Conekta public key and
 * the client's payment methods. Some entries are always added, while favors, trips, payment
 * methods and rewards are added only when their conditions hold. Entries appear in the order they
 * are added. LstMenu exposes the list and raises PropertyChanged when the whole list is replaced,
 * not when items are added to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class MenuVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Created up front so the constructor can call Add on LstMenu directly; those Add calls
        /// raise no change notification.
        /// </summary>
        private List<MenuApp> lstMenuTemp = new List<MenuApp>();
        private List<MenuApp> lstMenu
        {
            get { return lstMenuTemp; }
            set
            {
                if (lstMenuTemp == value)
                    return;
                lstMenuTemp = value;
                OnPropertyChanged("LstMenu");
                OnPropertyChanged("lstMenu");
            }
        }
        public List<MenuApp> LstMenu  
		{
			get { return lstMenu; }
			set
			{
				if (lstMenu == value)
					return;
				lstMenu = value;
				OnPropertyChanged("LstMenu");
			}
		}
		public MenuVM()
		{
			#region menu
			// FindOne yields null when no configuration is stored for this partner id. Every later
			// service check tests for null first, so in that case only the unconditional entries
			// are built.
			var ConfiguracionesApp = ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == AppEnvironment.IdSocio);
			ServicioServicios servicioRibbon = null;
			if (ConfiguracionesApp != null && ConfiguracionesApp.listaServicios != null)
			{
				// Kept for the rewards entry below, which needs the service's activo flag and not
				// just its presence.
				servicioRibbon = ConfiguracionesApp.listaServicios.Find(x => x.idTipoServicio == (int)Enums.TIPO_SERVICIO.PROGRAMA_PUNTOS);
			}
			LstMenu.Add(new MenuApp
			{
				Item = "Mi perfil",
				Descripcion = "Datos personales"
			});
			LstMenu.Add(new MenuApp
			{
				Item = "Mis pedidos",
				Descripcion = "Tienes n pedidos"
			});

			LstMenu.Add(new MenuApp
			{
				Item = "Direcciones de envío",
				Descripcion = "Administra tus direcciones"
			});
			LstMenu.Add(new MenuApp
			{
				Item = "Ver menú del negocio",
				Descripcion = "Escanea el código QR del negocio"
			});
			if (ConfiguracionesApp != null && ConfiguracionesApp.listaServicios != null && ConfiguracionesApp.listaServicios.Find(x => x.idTipoServicio == (int)Enums.TIPO_SERVICIO.MERCADO) != null)
			{
                LstMenu.Add(new MenuApp
                {
                    Item = "Mis favores",
                    Descripcion = "Tienes n pedidos"
                });
            }

			// Same presence test as the favors entry, keyed on the literal service type 2.
			if (ConfiguracionesApp != null && ConfiguracionesApp.listaServicios != null && ConfiguracionesApp.listaServicios.Find(x => x.idTipoServicio == 2) != null)
			{
				LstMenu.Add(new MenuApp
				{
					Item = "Mis viajes",
					Descripcion = "Tus viajes en taxi"
				});
			}

            // Guests never get the payment-methods entry, and LogInCliente is read only after the
            // guest check. The entry also needs a non-blank Conekta public key and a card among
            // the client's payment methods.
            if (!AppEnvironment.UserInvitado && !String.IsNullOrWhiteSpace(ConektaSDK.Conekta.PublicKey))
			{
				if (AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == (int)Enums.METODOS_PAGO.Tarjeta))
				{
					LstMenu.Add(new MenuApp
					{
						Item = "Mis métodos de pago",
						Descripcion = "Administra tus métodos de pago"
					});
				}
			}
			if (servicioRibbon != null)
			{
				if (servicioRibbon.activo)
				{
					LstMenu.Add(new MenuApp
					{
						Item = "Mis recompensas",
						Descripcion = "Ve tus puntos acumulados"
					});
				}
			}
			LstMenu.Add(new MenuApp
			{
				Item = "Favoritos",
				Descripcion = "Tienes n favoritos"
			});
			LstMenu.Add(new MenuApp
			{
				Item = "Promociones",
				Descripcion = "Activa tu código promocional"
			});
			LstMenu.Add(new MenuApp
			{
				Item = "Legales",
				Descripcion = "Conoce nuestra política de privacidad"
			});
			LstMenu.Add(new MenuApp
			{
				Item = "Contacto",
				Descripcion = "Conoce nuestras formas de contacto"
			});
			LstMenu.Add(new MenuApp
			{
				Item = "Ayuda",
				Descripcion = "Aprende a usar la aplicación"
			});
			LstMenu.Add(new MenuApp
			{
				Item = "Cerrar sesión",
				Descripcion = "Salir de tu cuenta"
			});
			#endregion
		}
		#region Implementations
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
