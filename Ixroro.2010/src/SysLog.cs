using System;

namespace Ixroro
{
	/// <summary>
	/// Description résumée de SysLog.
	/// </summary>
	public class SysLog
	{
		#region Public Enumerator
		
		/// <summary>
		/// Add uses the member name as the CSS class of each HTML line, so these names must stay
		/// equal to the selectors built by CSS.
		/// </summary>
		public enum Level{Info=0,
						   Normal=1,
						   Avertissement=2,
						   Erreur=3};
		
		public enum Format{HTML=0,
							TXT=1};
		
		public enum Infos{Date=0,
							DateTime=1};
		#endregion

		#region Private Variables
		
		private string LogPath;
		private string LogName;
		private string LogApplication;
		private SysLog.Format LogFormat;
		private SysLog.Infos LogInformations;
		private System.Collections.Generic.List<string> Buffer;
		private System.IO.StreamWriter sw;
		public string SysLogCSS;
		
		#endregion

		#region Public Classe

	    /// <summary>Classe CSS</summary>
	    /// <remarks>
	    /// Nouvelle classe CSS
	    /// </remarks>
		public class CSS
	    {
		   internal string Normal;
		   internal string Info;
		   internal string Avertissement;
		   internal string Erreur;

           /// <summary>Consructeur CSS</summary>
           /// <remarks>
           /// Constructeur par défaut
           /// </remarks>
		   public CSS() 
		   {
          		Normal = "div .Normal { color:#000000; }";
				Info = "div .Info { color:green; }";
				Avertissement = "div .Avertissement { color:#FACC2E; }";
				Erreur = "div .Erreur { color:#FF4000; }";
		   }

           /// <summary>Constructeur CSS</summary>
           /// <remarks>
           /// Nouveau constructeur CSS
           /// </remarks>
		   public CSS(System.Drawing.Color _normal) 
		   {
          		// The mask drops the alpha byte and X6 keeps leading zeros, so an ARGB of
          		// 0xFF0000FF gives "0000FF".
          		Normal = "div .Normal { color:#"+(_normal.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Info = "div .Info { color:green; }";
				Avertissement = "div .Avertissement { color:#FACC2E; }";
				Erreur = "div .Erreur { color:#FF4000; }";
		   }

		   public CSS(System.Drawing.Color _normal,System.Drawing.Color _info) 
		   {
          		Normal = "div .Normal { color:#"+(_normal.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Info = "div .Info { color:#"+(_info.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Avertissement = "div .Avertissement { color:#FACC2E; }";
				Erreur = "div .Erreur { color:#FF4000; }";
		   }

		   public CSS(System.Drawing.Color _normal,System.Drawing.Color _info,System.Drawing.Color _avertissement) 
		   {
          		Normal = "div .Normal { color:#"+(_normal.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Info = "div .Info { color:#"+(_info.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Avertissement = "div .Avertissement { color:#"+(_avertissement.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Erreur = "div .Erreur { color:#FF4000; }";
		   }

		   public CSS(System.Drawing.Color _normal,System.Drawing.Color _info,System.Drawing.Color _avertissement,System.Drawing.Color _erreur) 
		   {
          		Normal = "div .Normal { color:#"+(_normal.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Info = "div .Info { color:#"+(_info.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Avertissement = "div .Avertissement { color:#"+(_avertissement.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
				Erreur = "div .Erreur { color:#"+(_erreur.ToArgb() & 0xFFFFFF).ToString("X6")+"; }";
		   }

           /// <summary>GetStyle</summary>
           /// <remarks>
           /// Retourne la chaine de caractère du style
           /// </remarks>
           /// <returns></returns>
		   public string GetStyle()
		   {
		   		// Starting from null is fine because C# treats a null operand as empty when
		   		// concatenating strings.
		   		string Style = null;
		   		Style += "<style type='text/css'>\n";
				Style += Normal+"\n";
				Style += Info+"\n";
				Style += Avertissement+"\n";
				Style += Erreur+"\n";
				Style += "</style>";
		     return Style;
		   }

	    }
	    #endregion

        #region "Constructeur"
        /// <summary>Constructeur SysLog</summary>
        /// <remarks>
        /// C’est le constructeur de l’objet SysLog
        /// </remarks>
	    /// <param name="FileName">Chemin complet avec nom du log</param>
	    /// <param name="Formatage">Le type du formatage du fichier</param>
	    /// <param name="ApplicationName">Nom de l’application ou est utilisé le log</param>
	    /// <param name="LogInfo">Date ou Date et Heure</param>
		public SysLog(string FileName,SysLog.Format Formatage,string ApplicationName,SysLog.Infos LogInfo)
		{

			//Controle de la longueur du nom de fichier est obligatoire car un fichier log au format html il me faut un .htm ou .html (soit mini 5 caractères)
			if (FileName.Length>4) 
			{
				// DirectoryName and Name come from the full path, so a relative name is resolved
				// against the current directory.
				System.IO.FileInfo myLogFile = new System.IO.FileInfo(FileName);
				this.LogPath = myLogFile.DirectoryName;//Repertoire du fichier
				this.LogName = myLogFile.Name;//Nom du fichier avec extension
				this.LogFormat = Formatage;
				this.LogApplication = ApplicationName;
				this.LogInformations = LogInfo;
				
				//Si le chemin spécifié pour créer le log n'exite pas on le créé.
				if (!System.IO.Directory.Exists(LogPath)) 
				{
					System.IO.Directory.CreateDirectory(LogPath);
				}
				//Création du Buffer
				Buffer = new System.Collections.Generic.List<string>();

				SysLog.CSS Style;

					// In HTML mode the head is left open here; the style and the closing head tag
					// are only written in Close.
					switch (LogFormat) 
					{
						case Format.HTML :
							//La création est seulement a effectuer lors de la 1ere ouverture
							sw =System.IO.File.CreateText(LogPath+"\\"+LogName+(LogName.EndsWith(".htm") || LogName.EndsWith(".html") ? "" : ".html"));
							Style = new SysLog.CSS();
							// The style string is only built in HTML mode; in TXT mode SysLogCSS
							// stays null.
							this.SysLogCSS = Style.GetStyle();//On charge le symbole CSS
							sw.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
							sw.WriteLine("\n<html lang=\"FR\">");
							sw.WriteLine("<head>");
							sw.WriteLine("<title>Fichier journal de "+LogApplication+" du "+System.DateTime.Now.ToLongDateString()+"</title>");
							sw.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />");
							break;
						
						case Format.TXT :
							sw =System.IO.File.CreateText(LogPath+"\\"+LogName+(LogName.EndsWith(".log") ? "" : ".log"));
							// In TXT mode the creation time becomes the first buffered line.
							Buffer.Add("Fichier créé à "+System.DateTime.Now.ToString());
							break;
					}	
				}
		}
		#endregion


		#region Membres d'interface
		
       /// <summary>Add</summary>
       /// <remarks>
       /// Ajoute une ligne de type lvl dans le fichier log.
       /// </remarks>
	    /// <param name="Line">Ligne à inscrire en log</param>
	    /// <param name="lvl">Niveau de gravité</param>
        public void Add(string Line,SysLog.Level lvl)
		{
			// The level name becomes the class of the span, so the colour follows the matching CSS
			// rule.
			string color = lvl.ToString();
			switch (this.LogFormat)
			{
				 // Nothing is written to disk here; every entry stays in Buffer until Close, so
				 // entries added before a crash are lost.
				 case Format.TXT :
									switch (this.LogInformations)
									{
			
										// Date mode stamps only the short date, so entries of one
										// day cannot be told apart by time.
										case Infos.Date :
														this.Buffer.Add(System.DateTime.Now.ToShortDateString()+" - "+Line);
														break;
														
										case Infos.DateTime :
														this.Buffer.Add(System.DateTime.Now.ToString()+" - "+Line);
														break;
									}
									break; //fin TXT
				case Format.HTML :
									switch (this.LogInformations)
									{
										case Infos.Date :
														this.Buffer.Add("<div class='Ligne'><span class='date'>"+System.DateTime.Now.ToShortDateString()+"</span><span class='"+color+"' style='padding-left:10px;'>"+Line+"</span></div>");
														break;
														
										case Infos.DateTime :
														this.Buffer.Add("<div class='Ligne'><span class='date'>"+System.DateTime.Now.ToString()+"</span><span class='"+color+"' style='padding-left:10px;'>"+Line+"</span></div>");
														break;
									}
									break;
			}
		}
		
		/// <summary>AddLine</summary>
       /// <remarks>
       /// Ajoute une ligne de separation dans le fichier log.
       /// </remarks>
        public void AddLine()
		{
			switch (this.LogFormat)
			{
				case Format.TXT :
							this.Buffer.Add("---------------------------------------------------");
							break; //fin TXT
				case Format.HTML :
							this.Buffer.Add("<hr class='separateur'/>");
							break;
			}
		}
	
       /// <summary>Close</summary>
       /// <remarks>
       /// Ferme le fichier log en cours.
       /// </remarks>
		public void Close()
		{
		//Fermeture du fichier Log
			switch (this.LogFormat)
			{
				 // The style must come before the closing head tag, so these two writes follow the
				 // header from the constructor and precede the buffered lines.
				 case Format.HTML :
									this.sw.WriteLine(this.SysLogCSS);
									this.sw.WriteLine("</HEAD>\n<BODY>\n");
									this.Buffer.Add("</div>\n</body>\n</html>");
									break;
				 
				 case Format.TXT :
									this.Buffer.Add("Fermeture du fichier log.");
									break;
			}
			
			// Buffered lines are written in the order they were added.
			int FinLog=this.Buffer.Count-1;
			for (int cpt=0;cpt<=FinLog;cpt++) 
			{
				this.sw.WriteLine(this.Buffer[cpt]);
			}
		// After this the writer is disposed, so Close must run only once; a second call fails
		// writing to a closed stream.
		this.sw.Close();
		this.sw.Dispose();
		}
		#endregion
	}
}
