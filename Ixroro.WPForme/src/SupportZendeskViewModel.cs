using Ixroro.WPF;
using System;
using System.IO;
using System.Xml;

namespace Ixroro.WPForme
{
	/// <summary>
	/// Holds the support form fields. Nom, Prenom and CustomMail are kept between sessions in
	/// %APPDATA%\Ixroro\Zendesk.xml. Mail, NomClient and the client ID are set by the window
	/// each time.
	/// </summary>
	public class SupportZendeskViewModel : BindableBase
	{
		//Configuration, template fichier
		//"%FOLDER_PATH%\Zendesk.xml"
		//<?xml version="1.0" encoding="UTF-8" standalone="yes"?><zendesk>
		//<nom>Nom utilisateur</nom>
		//<prenom>Prenom utilisateur</prenom>
		//<customMail>Adresse mail utilisateur</customMail></zendesk>
		private const string CONFIG_FILE = "Zendesk.xml";

		//Identifiants formulaire support
		private string _customMail;
		private string _mail;
		/// <summary>
		/// -1 marks "not provided". The window refuses to contact support while this is below 1.
		/// </summary>
		private int _idClientGALVAVAN = -1;
		private string _nom;
		private string _nomClient = "";
		private string _prenom;

		//Constructeur
		public SupportZendeskViewModel()
		{
			// Defaults to empty strings, so the bindings and the query string never see null when
			// the config file is missing or unreadable.
			_nom = "";
			_prenom = "";
			_mail = "";
			_customMail = "";
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			if (!Directory.Exists(folder + @"\Ixroro"))
			{
				try
				{
					Directory.CreateDirectory(folder + @"\Ixroro");
				}
				catch { }
				// When the folder had to be created there is no config file to read yet, so
				// loading stops here.
				return;
			}
			if (File.Exists(folder + @"\Ixroro\" + CONFIG_FILE))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					// With no resolver, loading the file does not fetch external DTDs or entities.
					doc.XmlResolver = null;
					doc.Load(folder + @"\Ixroro\" + CONFIG_FILE);
					// A missing element throws, and the catch then leaves the remaining fields at
					// their defaults. Fields read before the failure keep the loaded values.
					_nom = doc.GetElementsByTagName("nom")[0].InnerText;
					_prenom = doc.GetElementsByTagName("prenom")[0].InnerText;
					_customMail = doc.GetElementsByTagName("customMail")[0].InnerText;
				}
				catch { }
			}
		}

		#region Getter / Setter

		public string CustomMail
		{
			get { return _customMail; }
			set { SetProperty(value, ref _customMail, "CustomMail"); }
		}

		public int IdClientGALVAVAN
		{
			get { return _idClientGALVAVAN; }
			set { SetProperty(value, ref _idClientGALVAVAN, "IdClientGALVAVAN"); }
		}

		public string Mail
		{
			get { return _mail; }
			set { SetProperty(value, ref _mail, "Mail"); }
		}

		public string Nom
		{
			get { return _nom; }
			set { SetProperty(value, ref _nom, "Nom"); }
		}

		public string NomClient
		{
			get { return _nomClient; }
			set { SetProperty(value, ref _nomClient, "NomClient"); }
		}

		public string Prenom
		{
			get { return _prenom; }
			set { SetProperty(value, ref _prenom, "Prenom"); }
		}

		#endregion Getter / Setter

		#region Gestion fichier sauvegarde paramètres

		/// <summary>
		/// Sauvegarde les paramètres courants (obtenus par Getter / Setter) dans un fichier de configuration
		/// </summary>
		public void SaveConfig()
		{
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			if (File.Exists(folder + @"\Ixroro\" + CONFIG_FILE))
			{
				try
				{
					// The old file is deleted before writing. If it is locked, nothing is saved at
					// all.
					File.Delete(folder + @"\Ixroro\" + CONFIG_FILE);
				}
				catch
				{
					return;
				}
			}
			try
			{
				using (XmlWriter writer = XmlWriter.Create(folder + @"\Ixroro\" + CONFIG_FILE))
				{
					// Writes standalone="yes", which matches the template above.
					writer.WriteStartDocument(true);
					// Write Start Element "Zendesk"
					writer.WriteStartElement("zendesk");
					writer.WriteElementString("nom", _nom);
					writer.WriteElementString("prenom", _prenom);
					writer.WriteElementString("customMail", _customMail);
					// Write End Element "zendesk"
					writer.WriteEndElement();

					writer.Flush();
				}
			}
			catch { }
		}

		#endregion Gestion fichier sauvegarde paramètres
	}
}
