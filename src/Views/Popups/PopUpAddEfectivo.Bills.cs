/*
 * Shows a popup where the user picks which cash bill (20, 50, 100, 200, 500 or 1000) a customer
 * will pay with, or types an amount instead, and reports the choice to subscribers of
 * efectivoResult. The constructor creates one Command per bill, highlights the bill passed in,
 * then dims the bills smaller than the order amount. Each tap handler toggles its own bill,
 * calling CleanButtons to unhighlight whichever bill billeteSelected names before taking over. The
 * tap handlers write the shared fields (montoIngresado, billeteSelected, the six flags,
 * excecuteEvent), entryMonto_TextChanged clears the selection when the text is edited, and
 * btnAceptar_Clicked reads them to raise the event.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAddEfectivo : Rg.Plugins.Popup.Pages.PopupPage {
        /// <summary>
        /// The commands are assigned after InitializeComponent, so their setters' change
        /// notifications reach any binding already created. SetValueButton runs before
        /// ValidateMonto, so the preselection is applied first and dimming is applied afterwards to
        /// the same frames without touching the selection state.
        /// </summary>
        public PopUpAddEfectivo(int numeroPagaCon, int montoPedido) {
            InitializeComponent();
            VeinteCommand = new Command(VeinteTapped);
            CincuentaCommand = new Command(CincuentaTapped);
            CienCommand = new Command(CienTapped);
            DoscientosCommand = new Command(DoscientosTapped);
            QuinientosCommand = new Command(QuinientosTapped);
            MilCommand = new Command(MilTapped);

            this.SetValueButton(numeroPagaCon);
            this.ValidateMonto(montoPedido);
        }
        /// <summary>
        /// Disables and fades to half opacity each bill frame whose value is strictly less than
        /// montoPedido. The checks are cumulative, so each higher threshold repeats the lower ones.
        /// Example: 150 passes &gt;20, &gt;50 and &gt;100 but not &gt;200, so 20, 50 and 100 are
        /// dimmed while 200, 500 and 1000 stay tappable. An amount of 100 dims only 20 and 50,
        /// leaving a bill equal to the amount enabled. Zero or negative amounts dim nothing.
        /// </summary>
        private void ValidateMonto(int montoPedido) {
            if (montoPedido>20) {
                this.frame20.IsEnabled = false;
                this.frame20.Opacity = .5;
            }
            if (montoPedido > 50) {
                this.frame20.IsEnabled = false;
                this.frame20.Opacity = .5;
                this.frame50.IsEnabled = false;
                this.frame50.Opacity = .5;
            }
            if (montoPedido > 100) {
                this.frame20.IsEnabled = false;
                this.frame20.Opacity = .5;
                this.frame50.IsEnabled = false;
                this.frame50.Opacity = .5;
                this.frame100.IsEnabled = false;
                this.frame100.Opacity = .5;
            }
            if (montoPedido > 200) {
                this.frame20.IsEnabled = false;
                this.frame20.Opacity = .5;
                this.frame50.IsEnabled = false;
                this.frame50.Opacity = .5;
                this.frame100.IsEnabled = false;
                this.frame100.Opacity = .5;
                this.frame200.IsEnabled = false;
                this.frame200.Opacity = .5;
            }
            if (montoPedido > 500) {
                this.frame20.IsEnabled = false;
                this.frame20.Opacity = .5;
                this.frame50.IsEnabled = false;
                this.frame50.Opacity = .5;
                this.frame100.IsEnabled = false;
                this.frame100.Opacity = .5;
                this.frame200.IsEnabled = false;
                this.frame200.Opacity = .5;
                this.frame500.IsEnabled = false;
                this.frame500.Opacity = .5;
            }
            if (montoPedido > 1000) {
                this.frame20.IsEnabled = false;
                this.frame20.Opacity = .5;
                this.frame50.IsEnabled = false;
                this.frame50.Opacity = .5;
                this.frame100.IsEnabled = false;
                this.frame100.Opacity = .5;
                this.frame200.IsEnabled = false;
                this.frame200.Opacity = .5;
                this.frame500.IsEnabled = false;
                this.frame500.Opacity = .5;
                this.frame1000.IsEnabled = false;
                this.frame1000.Opacity = .5;
            }
        }
        /// <summary>
        /// Marks the bill equal to numeroPagaCon as selected, exactly as a first tap on it would.
        /// Any other value, including 0, matches no case, so billeteSelected stays -1 and the entry
        /// is left empty for typing.
        /// </summary>
        private void SetValueButton(int numeroPagaCon) {
            switch (numeroPagaCon) {
                case 20:
                    this.lbl20.TextColor = Color.White;
                    this.frame20.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                    this.veinteSelected = true;
                    this.montoIngresado = "El cliente pagará con un billete de $20";
                    // Cleared before entryMonto.Text is written so the TextChanged raised by this
                    // write is absorbed by entryMonto_TextChanged instead of undoing the selection
                    // just made.
                    this.excecuteEvent = false;
                    this.billeteSelected = 20;
                    this.entryMonto.Text = this.montoIngresado;
                    break;
                case 50:
                    this.lbl50.TextColor = Color.White;
                    this.frame50.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                    this.cincuentaSelected = true;
                    this.montoIngresado = "El cliente pagará con un billete de $50";
                    this.billeteSelected = 50;
                    this.excecuteEvent = false;
                    this.entryMonto.Text = this.montoIngresado;
                    break;
                case 100:
                    this.lbl100.TextColor = Color.White;
                    this.frame100.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                    this.cienSelected = true;
                    this.montoIngresado = "El cliente pagará con un billete de $100";
                    this.excecuteEvent = false;
                    this.billeteSelected = 100;
                    this.entryMonto.Text = this.montoIngresado;
                    break;
                case 200:
                    this.lbl200.TextColor = Color.White;
                    this.frame200.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                    this.doscientosSelected = true;
                    this.montoIngresado = "El cliente pagará con un billete de $200";
                    this.excecuteEvent = false;
                    this.billeteSelected = 200;
                    this.entryMonto.Text = this.montoIngresado;
                    break;
                case 500:
                    this.lbl500.TextColor = Color.White;
                    this.frame500.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                    this.quinientosSelected = true;
                    this.montoIngresado = "El cliente pagará con un billete de $500";
                    this.excecuteEvent = false;
                    this.billeteSelected = 500;
                    this.entryMonto.Text = this.montoIngresado;
                    break;
                case 1000:
                    this.lbl1000.TextColor = Color.White;
                    this.frame1000.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                    this.milSelected = true;
                    this.montoIngresado = "El cliente pagará con un billete de $1000";
                    this.excecuteEvent = false;
                    this.billeteSelected = 1000;
                    this.entryMonto.Text = this.montoIngresado;
                    break;
            }
        }

        /// <summary>
        /// The first argument is the bill sentence or the typed text, or "No especificado". The
        /// second is the bill value, -1 for a typed amount, or 0 for the unspecified case.
        /// </summary>
        public delegate void EfectivoResult(string monto, int billete);
        /// <summary>
        /// Raised by btnAceptar_Clicked and TapGestureRecognizer_Tapped, each of which checks it
        /// for null first, because it is null while nothing is subscribed.
        /// </summary>
        public event EfectivoResult efectivoResult;
        /// <summary>
        /// Backing fields for the six command properties below; each is assigned once in the
        /// constructor.
        /// </summary>
        ICommand _veinteCommand;
        ICommand _cincuentaCommand;
        ICommand _cienCommad;
        ICommand _doscientosCommand;
        ICommand _quinientosCommand;
        ICommand _milCommand;
        /// <summary>
        /// Each command property compares before storing and calls OnPropertyChanged with its own
        /// name only when the reference actually changes, so bindings re-read it just once.
        /// </summary>
        public ICommand VeinteCommand {
            get { return _veinteCommand; }
            set {
                if (_veinteCommand != value) {
                    _veinteCommand = value;
                    this.OnPropertyChanged(nameof(VeinteCommand));
                }
            }
        }
        public ICommand CincuentaCommand {
            get { return _cincuentaCommand; }
            set {
                if (_cincuentaCommand != value) {
                    _cincuentaCommand = value;
                    this.OnPropertyChanged(nameof(CincuentaCommand));
                }
            }
        }
        public ICommand CienCommand {
            get { return _cienCommad; }
            set {
                if (_cienCommad != value) {
                    _cienCommad = value;
                    this.OnPropertyChanged(nameof(CienCommand));
                }
            }
        }
        public ICommand DoscientosCommand {
            get { return _doscientosCommand; }
            set {
                if (_doscientosCommand != value) {
                    _doscientosCommand = value;
                    this.OnPropertyChanged(nameof(DoscientosCommand));
                }
            }
        }
        public ICommand QuinientosCommand {
            get { return _quinientosCommand; }
            set {
                if (_quinientosCommand != value) {
                    _quinientosCommand = value;
                    this.OnPropertyChanged(nameof(QuinientosCommand));
                }
            }
        }
        public ICommand MilCommand {
            get { return _milCommand; }
            set {
                if (_milCommand != value) {
                    _milCommand = value;
                    this.OnPropertyChanged(nameof(MilCommand));
                }
            }
        }

        /// <summary>
        /// Holds the text reported on Aceptar: the fixed sentence for a selected bill, or null, in
        /// which case btnAceptar_Clicked takes the entry's current text instead.
        /// </summary>
        string montoIngresado;
        /// <summary>
        /// Each flag records whether its bill is highlighted, and the tap handlers use it to choose
        /// between selecting and deselecting. Because the handlers clear the previous bill before
        /// setting a new one, at most one flag is true, the one matching billeteSelected.
        /// </summary>
        bool veinteSelected = false;
        bool cincuentaSelected = false;
        bool cienSelected = false;
        bool doscientosSelected = false;
        bool quinientosSelected = false;
        bool milSelected = false;
        /// <summary>
        /// One-shot guard for entryMonto_TextChanged. False means the next text change comes from
        /// code and must be ignored. After that change it turns true, so later edits clear the
        /// selection.
        /// </summary>
        bool excecuteEvent = false;
        /// <summary>
        /// -1 means no bill is selected. It is also the bill value reported when a typed amount is
        /// accepted, and CleanButtons does nothing for it.
        /// </summary>
        int billeteSelected = -1;
        /// <summary>
        /// Tapping the bill when it is already selected deselects it and empties the entry for
        /// typing. Otherwise it replaces any current selection with 50. The other five tap handlers
        /// follow the same two branches with their own frame, flag and value.
        /// </summary>
        private void CincuentaTapped(object obj) {
            if (this.cincuentaSelected) {
                this.lbl50.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                this.frame50.BackgroundColor = Color.White;
                this.cincuentaSelected = false;
                this.montoIngresado = null;
                this.billeteSelected = -1;
                this.entryMonto.IsEnabled = true;
                // By now excecuteEvent is true, so this write runs the clearing branch of
                // entryMonto_TextChanged. Since billeteSelected is already -1, CleanButtons there
                // finds nothing to reset.
                this.entryMonto.Text = "";
            }
            else {
                // Example: with 50 selected, tapping 100 finds billeteSelected at 50, so
                // CleanButtons restores the 50 frame's colors and flag before 100 is highlighted
                // and billeteSelected becomes 100.
                if (!this.billeteSelected.Equals(-1)) {
                    this.CleanButtons();
                }
                this.lbl50.TextColor = Color.White;
                this.frame50.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                this.cincuentaSelected = true;
                // Same guard as in SetValueButton: the entry write below must not be treated as a
                // user edit.
                this.excecuteEvent = false;
                this.montoIngresado = "El cliente pagará con un billete de $50";
                this.billeteSelected = 50;
                this.entryMonto.Text = this.montoIngresado;
            }
        }
        /// <summary>
        /// Same toggle as CincuentaTapped for the 20 bill; in the deselect branch, billeteSelected
        /// is again reset before the entry is emptied.
        /// </summary>
        private void VeinteTapped(object obj) {
            if (this.veinteSelected) {
                this.lbl20.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                this.frame20.BackgroundColor = Color.White;
                this.veinteSelected = false;
                this.montoIngresado = null;
                this.billeteSelected = -1;
                this.entryMonto.Text = "";
                this.entryMonto.IsEnabled = true;
            }
            else {
                if (!this.billeteSelected.Equals(-1)) {
                    this.CleanButtons();
                }
                this.lbl20.TextColor = Color.White;
                this.frame20.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                this.veinteSelected = true;
                this.montoIngresado = "El cliente pagará con un billete de $20";
                this.excecuteEvent = false;
                this.billeteSelected = 20;
                this.entryMonto.Text = this.montoIngresado;
            }
        }
        /// <summary>
        /// Same toggle for the 100 bill.
        /// </summary>
        private void CienTapped(object obj) {
            if (this.cienSelected) {
                this.lbl100.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                this.frame100.BackgroundColor = Color.White;
                this.cienSelected = false;
                this.montoIngresado = null;
                this.billeteSelected = -1;
                this.entryMonto.Text = "";
                this.entryMonto.IsEnabled = true;
            }
            else {
                if (!this.billeteSelected.Equals(-1)) {
                    this.CleanButtons();
                }
                this.lbl100.TextColor = Color.White;
                this.frame100.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                this.cienSelected = true;
                this.excecuteEvent = false;
                this.montoIngresado = "El cliente pagará con un billete de $100";
                this.billeteSelected = 100;
                this.entryMonto.Text = this.montoIngresado;
            }
        }
        /// <summary>
        /// Same toggle for the 200 bill.
        /// </summary>
        private void DoscientosTapped(object obj) {
            if (this.doscientosSelected) {
                this.lbl200.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                this.frame200.BackgroundColor = Color.White;
                this.doscientosSelected = false;
                this.montoIngresado = null;
                this.billeteSelected = -1;
                this.entryMonto.Text = "";
                this.entryMonto.IsEnabled = true;
            }
            else {
                if (!this.billeteSelected.Equals(-1)) {
                    this.CleanButtons();
                }
                this.lbl200.TextColor = Color.White;
                this.frame200.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                this.doscientosSelected = true;
                this.excecuteEvent = false;
                this.montoIngresado = "El cliente pagará con un billete de $200";
                this.billeteSelected = 200;
                this.entryMonto.Text = this.montoIngresado;
            }
        }
        /// <summary>
        /// Same toggle for the 500 bill.
        /// </summary>
        private void QuinientosTapped(object obj) {
            if (this.quinientosSelected) {
                this.lbl500.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                this.frame500.BackgroundColor = Color.White;
                this.quinientosSelected = false;
                this.montoIngresado = null;
                this.billeteSelected = -1;
                this.entryMonto.Text = "";
                this.entryMonto.IsEnabled = true;
            }
            else {
                if (!this.billeteSelected.Equals(-1)) {
                    this.CleanButtons();
                }
                this.lbl500.TextColor = Color.White;
                this.frame500.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                this.quinientosSelected = true;
                this.montoIngresado = "El cliente pagará con un billete de $500";
                this.excecuteEvent = false;
                this.billeteSelected = 500;
                this.entryMonto.Text = this.montoIngresado;
            }
        }
        /// <summary>
        /// Same toggle for the 1000 bill, the highest value offered.
        /// </summary>
        private void MilTapped(object obj) {
            if (this.milSelected) {
                this.lbl1000.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                this.frame1000.BackgroundColor = Color.White;
                this.milSelected = false;
                this.montoIngresado = null;
                this.billeteSelected = -1;
                this.entryMonto.Text = "";
                this.entryMonto.IsEnabled = true;
            }
            else {
                if (!this.billeteSelected.Equals(-1)) {
                    this.CleanButtons();
                }
                this.lbl1000.TextColor = Color.White;
                this.frame1000.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                this.milSelected = true;
                this.montoIngresado = "El cliente pagará con un billete de $1000";
                this.excecuteEvent = false;
                this.billeteSelected = 1000;
                this.entryMonto.Text = this.montoIngresado;
            }
        }
        /// <summary>
        /// Restores the default colors and clears the flag of whichever bill billeteSelected names,
        /// but leaves billeteSelected itself unchanged. Callers must run it before they overwrite
        /// that field, or the wrong frame, or none, is reset.
        /// </summary>
        private void CleanButtons() {
            switch (this.billeteSelected) {
                case 20:
                    this.lbl20.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    this.frame20.BackgroundColor = Color.White;
                    this.veinteSelected = false;
                    break;
                case 50:
                    this.lbl50.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    this.frame50.BackgroundColor = Color.White;
                    this.cincuentaSelected = false;
                    break;
                case 100:
                    this.lbl100.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    this.frame100.BackgroundColor = Color.White;
                    this.cienSelected = false;
                    break;
                case 200:
                    this.lbl200.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    this.frame200.BackgroundColor = Color.White;
                    this.doscientosSelected = false;
                    break;
                case 500:
                    this.lbl500.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    this.frame500.BackgroundColor = Color.White;
                    this.quinientosSelected = false;
                    break;
                case 1000:
                    this.lbl1000.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    this.frame1000.BackgroundColor = Color.White;
                    this.milSelected = false;
                    break;
            }
        }
        /// <summary>
        /// Reports an unspecified amount with bill 0, regardless of any selection or typed text.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
            if (this.efectivoResult != null)
                this.efectivoResult("No especificado", 0);
        }
        /// <summary>
        /// With no bill selected and an empty entry, it pushes an error AlertDialog and raises
        /// nothing. Otherwise it raises efectivoResult once. Example: typing "350" with no bill
        /// reports ("350", -1), and selecting 200 reports the $200 sentence with 200.
        /// </summary>
        private async void btnAceptar_Clicked(object sender, EventArgs e) {
            if (this.billeteSelected.Equals(-1)) {
                if (String.IsNullOrEmpty(this.entryMonto.Text)) {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                       new AlertDialog("Por favor ingresa un monto", Type.Error, false), true);
                } else {
                    // A typed amount leaves montoIngresado null, so the entry text is captured
                    // here. A later edit nulls it again through entryMonto_TextChanged, so the
                    // next press reads the new text.
                    if (this.montoIngresado == null)
                        this.montoIngresado = this.entryMonto.Text;
                    if (this.efectivoResult != null) {
                        this.efectivoResult(this.montoIngresado, this.billeteSelected);
                    }
                }
            }
            else {
                // A selected bill has already stored its sentence, so this fallback to the entry
                // text applies only when the field is null.
                if (this.montoIngresado == null)
                    this.montoIngresado = this.entryMonto.Text;

                if (this.efectivoResult != null) {
                    this.efectivoResult(this.montoIngresado, this.billeteSelected);
                }
            }
        }
        /// <summary>
        /// Treats every text change after the first absorbed one as a typed amount: it drops the
        /// stored text, unhighlights the selected bill and marks no bill selected. CleanButtons
        /// must run before billeteSelected becomes -1, because it looks up which bill to reset from
        /// that field.
        /// </summary>
        private void entryMonto_TextChanged(object sender, TextChangedEventArgs e) {

            // Consumes one change and arms the guard. When the user types first with nothing
            // selected, this swallows only that first change, which is harmless because
            // montoIngresado is already null and no bill is highlighted.
            if (!this.excecuteEvent) {
                this.excecuteEvent = true;
            } else {
                this.montoIngresado = null;
                this.CleanButtons();
                this.billeteSelected = -1;
            }
        }
    }
}
