using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;

namespace Ixroro.WPForme
{
	/// <summary>
	/// Logique d'interaction pour SupportZendesk.xaml
	/// </summary>
	public partial class SupportZendesk : Window
	{
		//URL d'accès au support client (formulaire de contact)
		private const string BASE_URL = "https://support.example/OL_WEB_ZEND";
		//URL d'authentification préalable pour le support
		private const string BASE_URL_AUTH = "https://support.example/ws_auth";
		//Clé privée pour auth support
		private const string ZENDESK_PKEY = "YOUR_ZENDESK_AUTH_KEY";

		/// <summary>
		/// Fills the view model that the XAML created as DataContext, so it exists once
		/// InitializeComponent has run. The view model has already loaded nom, prenom and
		/// customMail from the saved config at this point.
		/// </summary>
		public SupportZendesk(int idKNote, string userATCollectivite, string mailCollectivite)
		{
			InitializeComponent();
			var vm = DataContext as SupportZendeskViewModel;
			vm.IdClientGALVAVAN = idKNote;
			vm.Mail = mailCollectivite;
			// An empty saved CustomMail falls back to the authority address. When the saved one
			// differs, the box starts ticked so that the alternate address stays in use.
			if (string.IsNullOrEmpty(vm.CustomMail))
				vm.CustomMail = mailCollectivite;
			if (vm.Mail != vm.CustomMail)
				chkUseCustomMail.IsChecked = true;
			//Si une adresse de la forme "???@abc" est présente, on récupère "abc" pour l'utiliser comme nom de la collectivité contact
			if (!string.IsNullOrEmpty(userATCollectivite) && userATCollectivite.Contains('@'))
				vm.NomClient = userATCollectivite.Split('@')[1];
		}

		/// <summary>
		/// Saves the fields first, so they are kept even when the ID check or the sign-in below
		/// fails.
		/// </summary>
		private void btToZendesk_Click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as SupportZendeskViewModel;
			vm.SaveConfig();

			//On vérifie qu'on ait bien l'ID client
			if (vm.IdClientGALVAVAN < 1)
			{
				MessageBox.Show("Votre identifiant client n'a pas été renseigné.\n\nVeuillez contacter nos services.", "Identifiant Client non renseigné", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			//Variables force init
			string token = null;

			//Auth préalable au formulaire
			try
			{
				// The body of the auth response is read whole and passed on unchanged as the
				// "token" query parameter. On any failure the browser is never opened.
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(BASE_URL_AUTH));
				request.Headers.Add("Authorization", "Basic " + ZENDESK_PKEY);
				using (var response = (HttpWebResponse)request.GetResponse())
				using (var sr = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8))
					token = sr.ReadToEnd();
			}
			catch (Exception)
			{
				MessageBox.Show("Une erreur s'est produite lors de la connexion au support.\nVérifiez le fonctionnement de votre connexion internet puis réessayez.",
					"Erreur Authentification support Zendesk", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			//Ouverture du navigateur sur formulaire Zendesk
			string Name = vm.Prenom + " " + vm.Nom;
			string Mail = vm.Mail;
			// The custom address is sent only while the box is ticked. Otherwise the read-only
			// authority address is used.
			if (chkUseCustomMail.IsChecked == true)
				Mail = vm.CustomMail;
			string idKfc = "MOD";
			string Nom = vm.NomClient;
			NameValueCollection values = new NameValueCollection();
			values.Add("Name", Name);
			values.Add("eMail", Mail);
			values.Add("IdKnote", Convert.ToString(vm.IdClientGALVAVAN));
			values.Add("IdKfc", idKfc);
			values.Add("Name_Client", Nom);
			values.Add("token", token);
			Process.Start(new ProcessStartInfo(BASE_URL + ToQueryString(values)));
		}

		/// <summary>
		/// Unticking resets CustomMail to Mail, so the next save does not keep a stale alternate
		/// address. After a reopen, CustomMail then equals Mail and the box starts unticked.
		/// </summary>
		private void chkUseCustomMail_Click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as SupportZendeskViewModel;
			if (chkUseCustomMail.IsChecked == false)
				vm.CustomMail = vm.Mail;
		}

		/// <summary>
		/// Convertie un format <see cref="NameValueCollection"/> en <see cref="string"/>. Utilisé pour la construction des requêtes web (paramètres d'URL).
		/// </summary>
		/// <param name="nvc"></param>
		/// <returns></returns>
		private string ToQueryString(NameValueCollection nvc)
		{
			// Builds "?k1=v1&k2=v2". Every value of a key with several values becomes its own
			// pair, and an empty collection gives just "?".
			var sb = new StringBuilder("?");
			bool f = true;
			foreach (string key in nvc.AllKeys)
			{
				foreach (string val in nvc.GetValues(key))
				{
					if (!f)
						sb.Append("&");
					// EscapeDataString leaves '-' as it is, so it is encoded by hand. For example,
					// "a-b" becomes "a%2Db".
					sb.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(val).Replace("-", "%2D"));
					f = false;
				}
			}
			return sb.ToString();
		}
	}
}
