/*
 * Shows a code generated from the client identifier and checks the counter code the user types for
 * a chosen end date. A timer builds a new Authenticator every REFRESH_DELAI seconds and pushes a
 * fresh code into the view model. On click, the selected date is turned into a base32 string and
 * appended to the identifier to key a second Authenticator. That Authenticator's counter code for
 * the displayed code must equal the typed text. On a match Authentified becomes true and the
 * window closes, after which the caller can read Authentified and DateLimite.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Media;
using Ixroro.Tools;

namespace Ixroro.WPForme
{
    /// <summary>
    /// Logique d'interaction pour AuthenticatorWindow.xaml
    /// </summary>
    public partial class AuthenticatorWindow : Window
    {

        #region Private variables

        private Authenticator _authenticator;
        private Boolean _authentified = false;
        private string _identifiantClient;
        private Timer _refreshTimer;

        #endregion

        #region Public variables

        /// <summary>
        /// Set from the date picker only once both fields pass validation, even when the code then
        /// fails to match; before that it stays DateTime.MinValue.
        /// </summary>
        public DateTime DateLimite = new DateTime();

        #endregion

        #region Constructor

        public AuthenticatorWindow(string identifiantClient)
        {
            _identifiantClient = identifiantClient;
            _authenticator = new Authenticator(_identifiantClient);
            // Timer takes milliseconds, so REFRESH_DELAI is scaled from seconds.
            _refreshTimer = new Timer(Authenticator.REFRESH_DELAI * 1000);
            _refreshTimer.Elapsed += _refreshTimer_Elapsed;
            _refreshTimer.Start();
            // DataContext is never assigned in this class, so the casts below rely on the loaded
            // markup having set it to an AuthenticatorWindowViewModel; otherwise `as` yields null.
            InitializeComponent();
            
            (this.DataContext as AuthenticatorWindowViewModel).GeneratedCode = _authenticator.GetCode();
            (this.DataContext as AuthenticatorWindowViewModel).IdentifiantClient = _identifiantClient;
        }

        #endregion

        #region Methods events

        private void _refreshTimer_Elapsed(object sender, EventArgs e)
        {
            _authenticator = new Authenticator(_identifiantClient);
            // Elapsed runs on a worker thread, so the bound property is set through the UI
            // dispatcher.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => (this.DataContext as AuthenticatorWindowViewModel).GeneratedCode = _authenticator.GetCode()));
        }
        #endregion

        #region Public methods

        public bool Authentified
        {
            get { return _authentified; }
        }

        #endregion

        private void btCheckCode_Click(object sender, RoutedEventArgs e)
        {
            Boolean erreur = false;

            // Red borders from an earlier attempt are cleared before validating again.
            this.txtCounterCode.ClearValue(Control.BorderBrushProperty);
            this.dtDateFin.ClearValue(Control.BorderBrushProperty);

            if (string.IsNullOrEmpty(this.txtCounterCode.Text))
            {
                this.txtCounterCode.BorderBrush = Brushes.Red;
                erreur = true;
            }
            if (!this.dtDateFin.SelectedDate.HasValue)
            {
                this.dtDateFin.BorderBrush = Brushes.Red;
                erreur = true;
            }

            // Both checks run before returning so that every empty field is marked at once.
            if (erreur)
                return;

            DateLimite = (DateTime)this.dtDateFin.SelectedDate;
            string dateBase32 = Authenticator.DateToBase32String(DateLimite);

            // Keying with identifier plus date ties the expected counter code to that date; on a
            // mismatch nothing happens and the window stays open.
            _authenticator = new Authenticator(_identifiantClient + dateBase32);
            if (_authenticator.GetCounterCode((this.DataContext as AuthenticatorWindowViewModel).GeneratedCode) == this.txtCounterCode.Text)
            {
                _authentified = true;
                Close();
            }

        }
    }
}
