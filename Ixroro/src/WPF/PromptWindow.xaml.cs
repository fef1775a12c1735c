/*
 * Window that asks for one answer, in either a text box or a password box chosen at construction.
 * On rejection, the submit handler gives the box a red border and stays open; otherwise it stores
 * the answer in Response and closes. Response stays null if the window closes any other way.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Ixroro.WPF
{
    /// <summary>
    /// Logique d'interaction pour PromptWindow.xaml
    /// </summary>
    public partial class PromptWindow : Window
    {
        private readonly bool _allowEmptyAnswer;
        private readonly bool _isPassword;
        private readonly Regex _validationRegex;

        public PromptWindow(string title, string message, string submit, bool allowEmptyAnswer = false, bool isPassword = false, Regex validationRegex = null)
        {
            InitializeComponent();
            Title = title;
            txtMessage.Text = message;
            btSubmit.Content = submit;
            _allowEmptyAnswer = allowEmptyAnswer;
            _isPassword = isPassword;
            _validationRegex = validationRegex;
            // Only the chosen box is enabled, shown and focused here.
            if (isPassword)
            {
                txtReponsePass.IsEnabled = true;
                txtReponsePass.Visibility = Visibility.Visible;
                txtReponsePass.Focus();
            }
            else
            {
                txtReponse.IsEnabled = true;
                txtReponse.Visibility = Visibility.Visible;
                txtReponse.Focus();
            }
        }

        public string Response { get; private set; }

        private void BtSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (_isPassword)
            {
                // Password mode always rejects an empty answer, whatever allowEmptyAnswer says.
                if (string.IsNullOrEmpty(txtReponsePass.Password))
                {
                    txtReponsePass.BorderBrush = Brushes.IndianRed;
                    return;
                }
                if (_validationRegex != null)
                {
                    if (!_validationRegex.IsMatch(txtReponsePass.Password))
                    {
                        txtReponsePass.BorderBrush = Brushes.IndianRed;
                        return;
                    }
                }
                Response = txtReponsePass.Password;
            }
            else
            {
                // Text mode checks the regex first and emptiness second, so an empty answer passes
                // only with allowEmptyAnswer and a regex, if one is given, that matches "".
                // IsMatch also accepts partial matches: an unanchored \d accepts "a1".
                if (_validationRegex != null)
                {
                    if (!_validationRegex.IsMatch(txtReponse.Text))
                    {
                        txtReponse.BorderBrush = Brushes.IndianRed;
                        return;
                    }
                }
                if (!_allowEmptyAnswer)
                {
                    if (string.IsNullOrEmpty(txtReponse.Text))
                    {
                        txtReponse.BorderBrush = Brushes.IndianRed;
                        return;
                    }
                }
                Response = txtReponse.Text;
            }
            Close();
        }
    }
}
