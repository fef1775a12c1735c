using System;
using System.Data.OleDb;

namespace Ixroro.Insee
{
	/// <summary>
	/// Description résumée de Commune.
	/// </summary>
	public class Commune
	{
		#region Variables membres
			private OleDbCommand dbCmd;
			private OleDbConnection dbconn = new OleDbConnection(DBconn_string);
			private OleDbDataReader dbDataR;
			private OleDbConnection dbconn2;
			private const string DBconn_string = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\\app-euro\\bases\\insee.mdb";
		#endregion
		
		#region Proprietes
		
			public string Nom{ get; set;}
			public string NomArticle{ get; set;}
			public string CP{ get; set;}
			public string Insee{ get; set;}
			public string Arrond{ get; set;}
			public string Canton{ get; set;}
			public string Dept{ get; set;}
			public string DeptNum{ get; set;}
		#endregion
		
		#region Constructeur
		/// <summary>
		/// Defaults stay in place when no row matches or any step fails; a failure is logged, and
		/// Insee stays empty unless a row was read. Canton is never assigned and stays null.
		/// </summary>
		public Commune(string insee)
		{
			cInsee cin = new cInsee();
			this.Nom="";
			this.NomArticle="";
			this.CP="00000";
			this.Insee="";
			this.Arrond="";
			this.Dept="";
			this.DeptNum="";
						
			try
			{
				//on initialise la connexion à la base de données
				this.dbconn.Open();
				//on crée la requête SQL
				this.dbCmd = new OleDbCommand("SELECT * FROM Insee WHERE DEP=? AND COM=?",this.dbconn);
				// The code is split as two characters then three, so "12345" gives "12" and "345";
				// fewer than five characters makes Substring throw and leaves the defaults.
				this.dbCmd.Parameters.AddWithValue("@dep", insee.Substring(0,2));
				// OleDb binds parameters by position, not by name, so the order of these calls
				// must match the order of the question marks.
				this.dbCmd.Parameters.AddWithValue("@com", insee.Substring(2,3));
				//on exécute cette requête dans un reader afin de récupérer la commune
				dbDataR = this.dbCmd.ExecuteReader();
				//Lire les données retournées par le reader
				if(dbDataR.Read())
					{
						this.Nom = dbDataR["NCC"].ToString();
						this.NomArticle = dbDataR["ARTMAJ"].ToString();
						this.CP = dbDataR["CP"].ToString();
						this.Insee = insee;
						this.Arrond = getArrondFromInsee(this.Insee,dbDataR["AR"].ToString());
						// Dept is derived from the postcode while DeptNum comes from the first two
						// characters of the code.
						this.Dept = cin.GetDept(this.CP);
						this.DeptNum = insee.Substring(0,2);
					}
				this.dbDataR.Close();
				this.dbDataR.Dispose();
				}
			catch(Exception eX)
				{
					Logger.Error("Commune()", eX);
				}
			finally
			{
				//occupons nous de fermer la connexion
				this.dbconn.Close();
				// The connection is disposed here, so one instance can run this lookup only once.
				this.dbconn.Dispose();
			}
		}
		
		#endregion Constructeur
		private string getArrondFromInsee(string insee,string arrond)
		{
			string result = "";
			
			
			this.dbconn2 = new OleDbConnection(DBconn_string);
			OleDbCommand dbCmd;
			OleDbDataReader dbDataR = null;
			
			try
			{
				//on initialise la connexion à la base de données
				this.dbconn2.Open();
				//on crée la requête SQL
				dbCmd = new OleDbCommand("SELECT NCC,ARTMAJ FROM Insee WHERE DEP=? AND AR=? AND CHEFLIEU>1",this.dbconn2);
				dbCmd.Parameters.AddWithValue("@dep", insee.Substring(0,2));
				// A value of AR that is not numeric throws here; the catch then returns an empty
				// string.
				dbCmd.Parameters.AddWithValue("@ar", int.Parse(arrond));
				//on exécute cette requête dans un reader afin de récupérer le chef-lieu
				dbDataR = dbCmd.ExecuteReader();
				
				//Lire les données retournées par le reader
				if(dbDataR.Read())
					{
						if (dbDataR["ARTMAJ"]!=DBNull.Value)
						{
							// The name comes first, then the article, separated by one space.
							result = dbDataR["NCC"].ToString()+" "+dbDataR["ARTMAJ"].ToString();
						}
						else
						{
							result = dbDataR["NCC"].ToString();
						}
					}
				}
			catch(Exception)
				{
				}
			finally
			{
				if (dbDataR != null)
				{
					dbDataR.Close();
					dbDataR.Dispose();
				}
				//occupons nous de fermer la connexion
				this.dbconn2.Close();
			}
		return result;
		}
		
		private string getCantonFromInsee(string insee,string arrond,string canton)
		{
			string result = "";
			OleDbCommand dbCmd;
			OleDbDataReader dbDataR = null;
			this.dbconn2 = new OleDbConnection(DBconn_string);
			try
			{
				//on initialise la connexion à la base de données
				this.dbconn2.Open();
				//on crée la requête SQL
				dbCmd = new OleDbCommand("SELECT NCC,ARTMAJ FROM Insee WHERE DEP=? AND CHEFLIEU>0 AND AR=?",this.dbconn2);
				dbCmd.Parameters.AddWithValue("@dep", insee.Substring(0,2));
				// The placeholders are DEP then AR, with CHEFLIEU as a literal, so only two
				// parameters are bound, in this order.
				dbCmd.Parameters.AddWithValue("@ar", int.Parse(arrond));
				//on exécute cette requête dans un reader afin de récupérer le chef-lieu
				dbDataR = dbCmd.ExecuteReader();
				
				//Lire les données retournées par le reader
				if(dbDataR.Read())
					{
						if (dbDataR["ARTMAJ"]!=DBNull.Value)
						{
							result = dbDataR["NCC"].ToString()+" "+dbDataR["ARTMAJ"].ToString();
						}
						else
						{
							result = dbDataR["NCC"].ToString();
						}
					}
				}
			catch(Exception)
				{
				}
			finally
			{
				if (dbDataR != null)
				{
					dbDataR.Close();
					dbDataR.Dispose();
				}
				//occupons nous de fermer la connexion
				this.dbconn2.Close();
				this.dbconn2.Dispose();
			}
		return result;
		}
	}
}
