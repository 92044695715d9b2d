/*
 * Builds the status timeline shown for a shipment or favor service. GetInfoEstatus sets the title
 * and hands the service id to the matching loader. The loader fetches the full status catalogue,
 * turns each status except id 2 into a gray timeline entry and publishes that list through
 * Estatus. It then fetches the statuses this service has reached and paints each matching entry
 * green with its local time. A failed request shows a warning popup and stops, and exceptions are
 * sent to the error log.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.ViewModels.Favors
{
	public class TimeLineFavorsViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Values run NA = 0 up to VELNOBEX_TAXI = 4, and GetInfoEstatus handles only
		/// VELNOBEX_ENVIO (2) and VELNOBEX_FAVOR (3); any other number leaves Title and Estatus
		/// untouched.
		/// </summary>
		public enum SERVICE_TYPE { NA = 0, VELNOBEX_PEDIDO, VELNOBEX_ENVIO, VELNOBEX_FAVOR, VELNOBEX_TAXI }

		ObservableCollection<EstatusTimeLine> estatus = new ObservableCollection<EstatusTimeLine>();
		/// <summary>
		/// Equals on a collection compares references, so only assigning a different instance
		/// notifies the view; the loaders always build a new one.
		/// </summary>
		public ObservableCollection<EstatusTimeLine> Estatus { get => estatus; set { if (Equals(Estatus, value)) return; estatus = value; OnPropertyChanged(); } }

		string title = "Favor";
		public string Title { get => title; set { if (string.Equals(Title, value, StringComparison.Ordinal)) return; title = value; OnPropertyChanged(); } }

		public TimeLineFavorsViewModel()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// The loaders are async void and not awaited, so this try only catches what they throw
		/// before their first await; each loader has its own catch. Example: tipoServicio 3 and
		/// idServicio 15 give the title "Favor 15".
		/// </summary>
		internal async void GetInfoEstatus(int idServicio, int tipoServicio)
		{
			try
			{
				switch (tipoServicio)
				{
					case (int)SERVICE_TYPE.VELNOBEX_ENVIO:
						Title = $"Envío {idServicio}";
						LoadViewEnvio(idServicio);
						break;

					case (int)SERVICE_TYPE.VELNOBEX_FAVOR:
						Title = $"Favor {idServicio}";
						LoadViewFavor(idServicio);
						break;
				}
			}
			catch (Exception w)
			{
				CoreController.SendLogError(Methods.GetInfoDevice(w.Message, "TimeLineFavorsViewModel", "GetInfoEstatus"));
			}
		}

		async void LoadViewEnvio(int idServicio)
		{
			try
			{
				// Filling a local collection and assigning it once raises a single Estatus change
				// instead of one per added status.
				var estatus = new ObservableCollection<EstatusTimeLine>();
				var estatusEnvio = await InformacionController.GetEstatusEnvio();

				if (estatusEnvio.IsSuccess() && estatusEnvio.Result.IsSuccess())
				{
					estatusEnvio.Result.Result.ForEach(e =>
					{
						// Status id 2 never gets an entry, so any history record with that id
						// finds no match later and is ignored.
						if (e.id_estatus != 2)
							estatus.Add(new EstatusTimeLine { Activo = false, Hora = "", id = e.id_estatus, nombreEstatus = e.descripcion });
					});

					// This must happen before the history request, because the second step looks
					// up entries in Estatus by id.
					Estatus = estatus;
				}
				else
				{
					await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar el TimeLine", Type.Warning), true);
					return;
				}

				// Each history record whose id_estatus matches an entry turns it green and sets
				// Hora; entries update through their own notifications, so the collection is not
				// reassigned.
				var lstEstatus = await InformacionController.GetListEstatusEnvio(idServicio);
				if (lstEstatus.IsSuccess() && lstEstatus.Result.IsSuccess())
				{
					lstEstatus.Result.Result.ForEach(h =>
					{
						var estatusTMP = Estatus.ToList().Find(e => e.id == h.id_estatus);
						if (estatusTMP != null)
						{
							estatusTMP.ColorFill = (Color)Application.Current.Resources["GreenVelnobex"];
							// fechaRegistro is parsed, shifted to device local time and shown in
							// 24-hour form, e.g. "14:05"; a parse failure jumps to the catch,
							// keeping entries already updated.
							estatusTMP.Hora = Convert.ToDateTime(h.fechaRegistro).ToLocalTime().ToString("HH:mm");
						}
					});
				}
				else
				{
					await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar el TimeLine", Type.Warning), true);
					return;
				}
			}
			catch (Exception w)
			{
				CoreController.SendLogError(Methods.GetInfoDevice(w.Message, "TimeLineFavorsViewModel", "LoadViewEnvio"));
			}
		}

		/// <summary>
		/// Same two-step flow as LoadViewEnvio, using the favor catalogue and the favor history for
		/// idServicio.
		/// </summary>
		async void LoadViewFavor(int idServicio)
		{
			try
			{
				var estatus = new ObservableCollection<EstatusTimeLine>();
				var estatusFavor = await InformacionController.GetEstatusFavor();

				if (estatusFavor.IsSuccess() && estatusFavor.Result.IsSuccess())
				{
					estatusFavor.Result.Result.ForEach(e =>
					{
						if (e.id_estatus != 2)
							estatus.Add(new EstatusTimeLine { Activo = false, Hora = string.Empty, id = e.id_estatus, nombreEstatus = e.descripcion });
					});

					Estatus = estatus;
				}
				else
				{
					await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar el TimeLine", Type.Warning), true);
					return;
				}

				var lstEstatus = await InformacionController.GetListEstatusFavor(idServicio);
				if (lstEstatus.IsSuccess() && lstEstatus.Result.IsSuccess())
				{
					lstEstatus.Result.Result.ForEach(h =>
					{
						var estatusTMP = Estatus.ToList().Find(e => e.id == h.id_estatus);
						if (estatusTMP != null)
						{
							estatusTMP.ColorFill = (Color)Application.Current.Resources["GreenVelnobex"];
							estatusTMP.Hora = Convert.ToDateTime(h.fechaRegistro).ToLocalTime().ToString("HH:mm");
						}
					});
				}
				else
				{
					await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar el TimeLine", Type.Warning), true);
					return;
				}
			}
			catch (Exception w)
			{
				CoreController.SendLogError(Methods.GetInfoDevice(w.Message, "TimeLineFavorsViewModel", "LoadViewFavor"));
			}
		}

		/// <summary>
		/// Marks the entry whose id equals h.id_estatus green with its local HH:mm time; does
		/// nothing when no entry matches.
		/// </summary>
		void SetInfoViewEnvio(VServicioEstatus h)
		{
			var estatusTMP = Estatus.ToList().Find(e => e.id == h.id_estatus);
			if (estatusTMP != null)
			{
				estatusTMP.ColorFill = (Color)Application.Current.Resources["GreenVelnobex"];
				estatusTMP.Hora = Convert.ToDateTime(h.fechaRegistro).ToLocalTime().ToString("HH:mm");
			}
		}

		/// <summary>
		/// Identical to SetInfoViewEnvio, for a favor status record.
		/// </summary>
		void SetInfoViewFavor(VServicioEstatus h)
		{
			var estatusTMP = Estatus.ToList().Find(e => e.id == h.id_estatus);
			if (estatusTMP != null)
			{
				estatusTMP.ColorFill = (Color)Application.Current.Resources["GreenVelnobex"];
				estatusTMP.Hora = Convert.ToDateTime(h.fechaRegistro).ToLocalTime().ToString("HH:mm");
			}
		}

		#region public class EstatusTimeLine
		/// <summary>
		/// One point on the timeline; each setter raises PropertyChanged only when the value really
		/// changes.
		/// </summary>
		public class EstatusTimeLine : INotifyPropertyChanged
		{
			string hora;
			public string Hora { get => hora; set { if (string.Equals(Hora, value, StringComparison.Ordinal)) return; hora = value; OnPropertyChanged(); } }

			string _nombreEstatus;
			public string nombreEstatus { get => _nombreEstatus; set { if (string.Equals(_nombreEstatus, value, StringComparison.Ordinal)) return; _nombreEstatus = value; OnPropertyChanged(); } }

			int _id;
			public int id { get => _id; set { if (_id == value) return; _id = value; OnPropertyChanged(); } }

			bool activo;
			public bool Activo { get => activo; set { if (Activo == value) return; activo = value; OnPropertyChanged(); } }

			/// <summary>
			/// Gray marks a status not yet reached; the loaders replace it with the GreenVelnobex
			/// resource colour.
			/// </summary>
			Color colorFill = Color.Gray;
			public Color ColorFill { get => colorFill; set { if (colorFill == value) return; colorFill = value; OnPropertyChanged(); } }

			bool visiblePoint;
			public bool VisiblePoint { get => visiblePoint; set { if (visiblePoint == value) return; visiblePoint = value; OnPropertyChanged(); } }

			public event PropertyChangedEventHandler PropertyChanged;
			protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
