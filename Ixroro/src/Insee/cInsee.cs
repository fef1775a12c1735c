using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Collections;

using Ixroro.Tools.Recherche;

// Classe conçue pour fournir les valeurs des arrondissements, cantons et communes
// à partir de la base insee.mdb


namespace Ixroro.Insee
{
    public class cInsee
    {
        #region Constantes

        /// <summary>
        /// Every method opens its own connection on this file path.
        /// </summary>
        private const string DB_CONNECTION = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\\app-euro\\bases\\insee.mdb";

        #endregion Constantes

        #region Methodes Privees

        /// <summary>
        /// Renvoie le département de la Corse 2A ou 2B
        /// </summary>
        /// <param name="CodePostal">Le code postal de la ville</param>
        /// <returns>Chaine de caractères 2A ou 2B</returns>
        private string GetDeptCorse(string CodePostal)
        {
            string RetourFonction = "";

            if (CodePostal.Length == 5)
            {
                OleDbConnection DBconn = new OleDbConnection(cInsee.DB_CONNECTION);
                OleDbCommand DBcmd = new OleDbCommand("SELECT DEP FROM Insee WHERE CP=@cp", DBconn);
                DBcmd.Parameters.AddWithValue("@cp", CodePostal);
                try
                {
                    DBconn.Open();
                    OleDbDataReader DBread = DBcmd.ExecuteReader();
                    if (DBread.HasRows)
                    {
                        DBread.Read();
                        // Takes the DEP of the first matching row only.
                        RetourFonction = DBread[0].ToString();
                    }
                    DBconn.Close();
                }
                catch (Exception e)
                {
                    Logger.Error("Insee.GetDeptCorse()", e);
                }
            }
            return RetourFonction;
        }

        /// <summary>
        /// Renvoie le nom de la ville sans l'arrondissement éventuel
        /// </summary>
        /// <param name="FullNCC">La ville avec l'arrondissement éventuel</param>
        /// <returns>La ville formatée sans arrondissement</returns>
        private string GetNCC(string FullNCC)
        {
            string Ret = "";

            int Ptr = FullNCC.IndexOf(")");
            if (Ptr != -1)
            {
                Ret = FullNCC.Substring(Ptr + 2);
            }
            else
            {
                Ret = FullNCC;
            }
            return Ret;
        }

        /// <summary>
        /// Renvoie la valeur numérique à insérer dans une requête, ou NULL si elle n'est pas numérique
        /// </summary>
        private static string SqlNumber(string value)
        {
            int n;
            return int.TryParse(value, out n) ? n.ToString() : "NULL";
        }

        /// <summary>
        /// Renvoi un arraylist contenant le numéro d'arrondissement, le numéro de canton pour l'arrondissement donné
        /// </summary>
        /// <param name="CodePostal">Le code postal de la ville</param>
        /// <param name="Arrond">L'arrondissement choisi</param>
        /// <returns>ArrayList contenant les numéros d'arrondissement et de canton</returns>
        private ArrayList GetNumsArrond(string CodePostal, string Arrond)
        {
            string Command = "";
            string DepArrond = null;

            Arrond = GetNCC(Arrond);

            OleDbConnection DBconnectionArrond = new OleDbConnection(cInsee.DB_CONNECTION);
            ArrayList ListeNum = new ArrayList();

            // Postal codes starting with 20 do not carry the department, so it is resolved to 2A
            // or 2B. A shorter code searches both departments.
            if (CodePostal.Substring(0, 2) == "20") // CORSE donc CodePostal n'est pas le département
            {
                if (CodePostal.Length == 5)
                {
                    string Dept = GetDeptCorse(CodePostal);
                    Command = "SELECT AR,CT FROM Insee WHERE DEP=@dep AND NCC=@ncc";
                    DepArrond = Dept;
                }
                else
                {
                    Command = "SELECT AR,CT FROM Insee WHERE (DEP='2A' OR DEP='2B') AND NCC=@ncc";
                }
            }
            else
            {
                Command = "SELECT AR,CT FROM Insee WHERE DEP=@dep AND NCC=@ncc";
                DepArrond = CodePostal.Substring(0, 2);
            }
            
            OleDbCommand DBcommandArrond = new OleDbCommand(Command, DBconnectionArrond);
            // The @dep parameter is added only when the SQL has a @dep placeholder, which keeps
            // the positional binding aligned.
            if (DepArrond != null)
            {
                DBcommandArrond.Parameters.AddWithValue("@dep", DepArrond);
            }
            DBcommandArrond.Parameters.AddWithValue("@ncc", Arrond);

            try
            {
                DBconnectionArrond.Open();
                OleDbDataReader DBread = DBcommandArrond.ExecuteReader();
                while (DBread.Read())
                {
                    ListeNum.Add(DBread["AR"].ToString());
                    ListeNum.Add(DBread["CT"].ToString());
                }
                if (DBconnectionArrond.State == System.Data.ConnectionState.Open)
                {
                    DBconnectionArrond.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Insee.GetNumsArrond()", e);
            }
            return ListeNum;
        }

        /// <summary>
        /// Renvoi les arrondissements pour le département du Code Postal fourni en argument
        /// </summary>
        /// <param name="CodePostal">Le code postal de la ville</param>
        /// <returns>ArrayList contenant les arrondissements</returns>
        public ArrayList GetArrond(string CodePostal)
        {

            ArrayList List = new ArrayList();
            OleDbConnection DBconn = new OleDbConnection(cInsee.DB_CONNECTION);

            // Needs at least two characters, because the department prefix is read from them.
            // Shorter input returns an empty list.
            if (CodePostal.Length > 1)
            {
                OleDbCommand DBcmd;

                if (CodePostal.Substring(0, 2) == "20") // CORSE donc CodePostal n'est pas le département
                {
                    if (CodePostal.Length == 5)
                    {
                        string Dept = GetDeptCorse(CodePostal);
                        DBcmd = new OleDbCommand("SELECT artmaj,ncc FROM insee WHERE dep=@dep AND cheflieu IN (1,2) AND ct<'91' ORDER BY ct", DBconn);
                        DBcmd.Parameters.AddWithValue("@dep", Dept);
                    }
                    else
                    {
                        DBcmd = new OleDbCommand("SELECT artmaj,ncc FROM insee WHERE (dep='2A' OR dep='2B') AND cheflieu IN (1,2) AND ct<'91' ORDER BY ct", DBconn);
                    }
                }
                else
                {
                    DBcmd = new OleDbCommand("SELECT artmaj,ncc FROM insee WHERE dep=@dep AND cheflieu IN (1,2) AND ct<'91' ORDER BY ct", DBconn);
                    DBcmd.Parameters.AddWithValue("@dep", CodePostal.Substring(0, 2));
                }

                
                // ON cherche la valeur de l'INSEE pour les CP donnés (avec les chiffres ou les valeurs alpha du CP si celui ci est sur le type 20XX0
                try
                {
                    DBconn.Open();
                    OleDbDataReader DBread = DBcmd.ExecuteReader();

                    while (DBread.Read())
                    {
                        if (DBread["artmaj"].ToString().Length > 0)
                        {
                            List.Add(DBread["artmaj"].ToString() + " " + DBread["ncc"].ToString());
                        }
                        else
                        {
                            List.Add(DBread["ncc"].ToString());
                        }
                    }

                    DBread.Close();
                }
                catch (Exception e)
                {
                    Logger.Error("Insee.GetArrond()", e);
                }
            }
            // On ferme toujours la connexion 
            if (DBconn.State == System.Data.ConnectionState.Open)
            {
                DBconn.Close();
            }
            return List;
        }

        /// <summary>
        /// Renvoi la liste des cantons pour le code postal et l'arrondissement fournis en arguments
        /// </summary>
        /// <param name="CodePostal">Le code postal de la ville</param>
        /// <param name="Arrond">L'arrondissement choisi</param>
        /// <returns>ArrayList contenant les cantons</returns>
        public ArrayList GetCanton(string CodePostal, string Arrond)
        {

            OleDbConnection DBconnexion = new OleDbConnection(cInsee.DB_CONNECTION);
            Arrond = GetNCC(Arrond);

            OleDbCommand DBcommand;
            OleDbDataReader DBread;
            ArrayList List = new ArrayList();

            // Returns an empty list when the postal code is under two characters or the name is
            // empty after GetNCC.
            if (CodePostal.Length > 1 && Arrond.Length > 0)
            {
                ArrayList Result = GetNumsArrond(CodePostal, Arrond);
                string Commande = "";

                // No match, or an empty first AR value, skips the query and returns an empty list.
                if (Result.Count > 0 && Result[0].ToString().Length > 0)
                {
                    if (CodePostal.Substring(0, 2) == "20") // CORSE donc CodePostal n'est pas le département
                    {
                        string Dept = null;
                        if (CodePostal.Length == 5)
                        {
                            Dept = GetDeptCorse(CodePostal);
                            Commande = "SELECT ARTMAJ,NCC FROM Insee WHERE DEP=@dep AND CHEFLIEU>0 AND AR=" + SqlNumber(Result[0].ToString());
                        }
                        else
                        {
                            Commande = "SELECT ARTMAJ,NCC FROM Insee WHERE (DEP='2A' OR DEP='2B') AND CHEFLIEU>0 AND AR=" + SqlNumber(Result[0].ToString());
                        }
                        DBcommand = new OleDbCommand(Commande, DBconnexion);
                        if (Dept != null)
                        {
                            DBcommand.Parameters.AddWithValue("@dep", Dept);
                        }
                    }
                    else
                    {
                        DBcommand = new OleDbCommand("SELECT ARTMAJ,NCC FROM Insee WHERE DEP=@dep AND CHEFLIEU>0 AND AR=" + SqlNumber(Result[0].ToString()), DBconnexion);
                        DBcommand.Parameters.AddWithValue("@dep", CodePostal.Substring(0, 2));
                    }

                    try
                    {
                        DBconnexion.Open();
                        DBread = DBcommand.ExecuteReader();

                        while (DBread.Read())
                        {
                            if (DBread["ARTMAJ"].ToString().Length > 0)
                            {
                                List.Add(DBread["ARTMAJ"].ToString() + " " + DBread["NCC"].ToString());
                            }
                            else
                            {
                                List.Add(DBread["NCC"].ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Insee.GetCanton()", e);
                    }
                }
            }

            // On ferme toujours la connexion 
            if (DBconnexion.State == System.Data.ConnectionState.Open)
            {
                DBconnexion.Close();
            }
            return List;
        }

        /// <summary>
        /// Renvoi la liste des cantons pour le département fourni en argument
        /// </summary>
        /// <param name="dep">Le département ou le code postal de la ville</param>
        /// <returns>ArrayList contenant les cantons</returns>
        public ArrayList GetCanton(string dep)
        {

            ArrayList List = new ArrayList();
            OleDbConnection DBconn = new OleDbConnection(cInsee.DB_CONNECTION);

            if (dep.Length > 1)
            {
                OleDbCommand DBcmd;

                if (dep.Substring(0, 2) == "20") // CORSE donc CodePostal n'est pas le département
                {
                    if (dep.Length == 5)
                    {
                        string Dept = GetDeptCorse(dep);
                        DBcmd = new OleDbCommand("SELECT artmaj,ncc FROM insee WHERE dep=@dep AND cheflieu IN (1,2) AND ct<'91' ORDER BY ct", DBconn);
                        DBcmd.Parameters.AddWithValue("@dep", Dept);
                    }
                    else
                    {
                        DBcmd = new OleDbCommand("SELECT artmaj,ncc FROM insee WHERE (dep='2A' OR dep='2B') AND cheflieu IN (1,2) AND ct<'91' ORDER BY ct", DBconn);
                    }
                }
                else
                {
                    DBcmd = new OleDbCommand("SELECT artmaj,ncc FROM insee WHERE dep=@dep AND cheflieu IN (1,2) AND ct<'91' ORDER BY ct", DBconn);
                    DBcmd.Parameters.AddWithValue("@dep", dep.Substring(0, 2));
                }


                // ON cherche la valeur de l'INSEE pour les CP donnés (avec les chiffres ou les valeurs alpha du CP si celui ci est sur le type 20XX0
                try
                {
                    DBconn.Open();
                    OleDbDataReader DBread = DBcmd.ExecuteReader();

                    while (DBread.Read())
                    {
                        if (DBread["artmaj"].ToString().Length > 0)
                        {
                            List.Add(DBread["artmaj"].ToString() + " " + DBread["ncc"].ToString());
                        }
                        else
                        {
                            List.Add(DBread["ncc"].ToString());
                        }
                    }

                    DBread.Close();
                }
                catch (Exception e)
                {
                    Logger.Error("Insee.GetArrond()", e);
                }
            }
            // On ferme toujours la connexion 
            if (DBconn.State == System.Data.ConnectionState.Open)
            {
                DBconn.Close();
            }
            return List;
        }

        /// <summary>
        /// Renvoi la liste des communes pour le code postal, l'arrondissement et le canton fournis en arguments
        /// </summary>
        /// <param name="CodePostal">Le code postal de la ville</param>
        /// <param name="Arrond">L'arrondissement choisi</param>
        /// <param name="Canton">Le canton choisi</param>
        /// <returns>ArrayList contenant les communes</returns>
        public ArrayList GetCommune(string CodePostal, string Arrond, string Canton)
        {

            OleDbConnection DBconnection = new OleDbConnection(cInsee.DB_CONNECTION);
            Arrond = GetNCC(Arrond);
            Canton = GetNCC(Canton);

            ArrayList List = new ArrayList();

            if (CodePostal.Length > 1 && Canton.Length > 0)
            {
                ArrayList Result = GetNumsArrond(CodePostal, Canton);
                // Nothing matches the canton, or the lookup failed.
                if (Result.Count == 0)
                {
                    return List;
                }

                string CommandeCom = "";
                string DepCom = null;

                if (CodePostal.Substring(0, 2) == "20") // CORSE donc CodePostal n'est pas le département
                {
                    if (CodePostal.Length == 5)
                    {
                        string Dept = GetDeptCorse(CodePostal);
                        CommandeCom = "SELECT ARTMAJ,NCC FROM Insee WHERE DEP=@dep  AND AR=" + SqlNumber(Result[0].ToString()) + " AND (CT Not In (SELECT CT FROM Insee WHERE DEP=@dep2 AND CHEFLIEU>0) OR CT=@ct)";
                        DepCom = Dept;
                    }
                    else
                    {
                        CommandeCom = "SELECT ARTMAJ,NCC FROM Insee WHERE (DEP='2A' OR DEP='2B')  AND AR=" + SqlNumber(Result[0].ToString()) + " AND (CT Not In (SELECT CT FROM Insee WHERE (DEP='2A' OR DEP='2B') AND CHEFLIEU>0) OR CT=@ct)";
                    }
                }
                else
                {
                    CommandeCom = "SELECT ARTMAJ,NCC FROM Insee WHERE DEP=@dep  AND AR=" + SqlNumber(Result[0].ToString()) + " AND (CT Not In (SELECT CT FROM Insee WHERE DEP=@dep2 AND CHEFLIEU>0) OR CT=@ct)";
                    DepCom = CodePostal.Substring(0, 2);
                }

                OleDbCommand DBcommand = new OleDbCommand(CommandeCom, DBconnection);
                // Parameters bind by position: @dep, then @dep2, then @ct. Both @dep and @dep2
                // take the department (2A or 2B for Corsica); without one, only @ct is bound.
                if (DepCom != null)
                {
                    DBcommand.Parameters.AddWithValue("@dep", DepCom);
                    DBcommand.Parameters.AddWithValue("@dep2", DepCom);
                }
                DBcommand.Parameters.AddWithValue("@ct", Result[1].ToString());

                try
                {
                    DBconnection.Open();
                    OleDbDataReader DBread = DBcommand.ExecuteReader();

                    while (DBread.Read())
                    {
                        if (DBread["ARTMAJ"].ToString().Length > 0)
                        {
                            List.Add(DBread["ARTMAJ"].ToString() + " " + DBread["NCC"].ToString());
                        }
                        else
                        {
                            List.Add(DBread["NCC"].ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Insee.GetCommune()", e);
                }
            }

            // On ferme toujours la connexion 
            if (DBconnection.State == System.Data.ConnectionState.Open)
            {
                DBconnection.Close();
            }
            return List;
        }

        /// <summary>
        /// Renvoi la commune pour un nom et un CP donnes
        /// </summary>
        /// <param name="cp">code postal de la ville</param>
        /// <param name="cne">nom de la ville</param>
        /// <returns></returns>
        public Commune GetCommuneFromCPandName(string cp, string cne)
        {
            // The empty code makes the Commune constructor fall back to its defaults, and that
            // result is returned on every early exit.
            Commune c = new Commune("");

            if (string.IsNullOrEmpty(cp))
            {
                return c;
            }

            if (string.IsNullOrEmpty(cne))
            {
                return c;
            }

            if (cp.Length < 2)
            {
                return c;
            }

            int e;
            // The department prefix must be numeric, so a prefix that is not a two-digit number
            // returns the empty commune.
            if (!int.TryParse(cp.Substring(0, 2), out e))
            {
                return c;
            }

            using (OleDbConnection DBconnection = new OleDbConnection(DB_CONNECTION))
            {
                try
                {
                    DBconnection.Open();
                }
                catch
                {
                    return c;
                }

                string insee = null;
                string nomInBase;
                string compare = StringFormater.Clean(cne);

                OleDbCommand DBcommand = new OleDbCommand("SELECT DEP,COM,ARTMAJ,NCC,CP FROM Insee WHERE DEP=@dep ORDER BY NCC", DBconnection);
                // Corsican postal codes start with 20, whereas DEP is 2A or 2B.
                DBcommand.Parameters.AddWithValue("@dep", cp.StartsWith("20") ? GetDeptCorse(cp) : cp.Substring(0, 2));

                OleDbDataReader DBread = DBcommand.ExecuteReader();
                while (DBread.Read())
                {
                    nomInBase = "";
                    if (!string.IsNullOrEmpty(DBread["ARTMAJ"].ToString()))
                    {
                        nomInBase = DBread["ARTMAJ"].ToString();
                    }

                    nomInBase += DBread["NCC"].ToString();

                    if (StringFormater.Clean(nomInBase) == compare)
                    {
                        // The code is rebuilt as DEP followed by COM, which is the five-character
                        // form the Commune constructor splits.
                        insee = DBread["DEP"].ToString() + DBread["COM"].ToString();
                        break;
                    }
                }
                DBread.Close();

                if (!string.IsNullOrEmpty(insee))
                {
                    c = new Commune(insee);
                }
                
            }
            return c;
        }

        /// <summary>
        /// Renvoi la commune pour un code Insee donne
        /// </summary>
        /// <param name="insee">le code Insee</param>
        public string getCommuneFromInsee(string insee)
        {
            StringBuilder ret = new StringBuilder();

            OleDbConnection dbConn = new OleDbConnection(cInsee.DB_CONNECTION);
            OleDbDataReader dbDataR = null;

            int numC = 0;
            if (insee == null)
            {
                return "INCORRECT";
            }

            if (insee.Length != 5)
            {
                return "INCORRECT";
            }

            // The Corsican 2A or 2B is the only place letters may stand; the rest must be numeric.
            if (!int.TryParse(insee.StartsWith("2A") || insee.StartsWith("2B") ? insee.Substring(2) : insee, out numC))
            {
                return "INCORRECT";
            }

            try
            {
                dbConn.Open();
                OleDbCommand dbCmd = new OleDbCommand("SELECT ARTMAJ,NCC FROM Insee WHERE DEP=@dep AND COM=@com", dbConn);
                dbCmd.Parameters.AddWithValue("@dep", insee.Substring(0, 2));
                dbCmd.Parameters.AddWithValue("@com", insee.Substring(2, 3));
                dbDataR = dbCmd.ExecuteReader();

                if (dbDataR.Read())
                {
                    if (dbDataR["ARTMAJ"].ToString() != "")
                    {
                        ret.Append(dbDataR["ARTMAJ"].ToString() + " ");
                    }
                    ret.Append(dbDataR["NCC"].ToString());
                }
                dbDataR.Close();
            }
            catch (Exception e)
            {
                Logger.Error("Insee.getCommuneFromInsee()", e);
            }
            finally
            {
                dbConn.Close();
                dbConn.Dispose();
            }
            return ret.ToString();
        }

        /// <summary>
        /// Renvoi le departement pour le CP fourni en argument
        /// </summary>
        /// <param name="CodePostal">Le code postal de la ville</param>
        /// <returns>Chaîne de caractères contenant le nom du département</returns>
        public string GetDept(string CodePostal)
        {
            string RetourFonction = "";

            if (CodePostal.Length >= 2)
            {
                OleDbConnection DBconnectionDPT = new OleDbConnection(cInsee.DB_CONNECTION);
                string CommandeDPT = "SELECT NomDept FROM Dept WHERE NumDept=@num";
                string NumDept = CodePostal.Substring(0, 2);

                if (CodePostal.StartsWith("20"))
                {
                    if (CodePostal.Length == 5)
                    {
                        string Dept = GetDeptCorse(CodePostal);
                        NumDept = Dept;
                    }
                    else
                    {
                        // A Corsican code shorter than five characters cannot be resolved to 2A or
                        // 2B, so the generic name is returned without a query.
                        return "CORSE";
                    }
                }

                if (CodePostal.Length >= 3)
                {
                    // Overseas codes use a three-digit department number, so "97400" is looked up
                    // as "974".
                    if (CodePostal.StartsWith("97") || CodePostal.StartsWith("98"))
                    {
                        NumDept = CodePostal.Substring(0, 3);
                    }
                }
                try
                {
                    DBconnectionDPT.Open();

                    OleDbCommand DBcommandDPT = new OleDbCommand(CommandeDPT, DBconnectionDPT);
                    DBcommandDPT.Parameters.AddWithValue("@num", NumDept);
                    if (DBcommandDPT.ExecuteScalar() != null)
                    {
                        RetourFonction = DBcommandDPT.ExecuteScalar().ToString();
                    }

                    DBconnectionDPT.Close();
                }
                catch (Exception e)
                {
                    Logger.Error("Insee.GetDept()", e);
                }
            }
            return RetourFonction;
        }

        /// <summary>
        /// Renvoi la liste des codes insee et postaux disponibles pour la commune fournie en argument
        /// </summary>
        /// <param name="CodePostal">Le code postal de la ville</param>
        /// <param name="Commune">La ville choisie</param>
        /// <returns>ArrayList contenant les Codes Insee et les CP</returns>
        public ArrayList GetInseeCP(string CodePostal, string Commune)
        {
            // The result alternates the postal code and the five-character DEP+COM code for each
            // row with that name.
            string QueryCome = "";
            Commune = GetNCC(Commune);

            ArrayList List = new ArrayList();

            if (CodePostal.Length >= 2 && Commune.Length > 0)
            {
                OleDbConnection DBconn = new OleDbConnection(cInsee.DB_CONNECTION);
                bool Corse = false;

                // Corsican names are searched in both 2A and 2B, so only @ncc is bound.
                if (CodePostal.Substring(0, 2) == "20") // CORSE donc CodePostal n'est pas le département
                {
                    QueryCome = "SELECT CP,DEP,COM FROM Insee WHERE (DEP='2A' OR DEP='2B') AND NCC=@ncc";
                    Corse = true;
                }
                else
                {
                    QueryCome = "SELECT CP,DEP,COM FROM Insee WHERE DEP=@dep AND NCC=@ncc";
                }

                OleDbCommand DBcmd = new OleDbCommand(QueryCome, DBconn);
                if (!Corse)
                {
                    DBcmd.Parameters.AddWithValue("@dep", CodePostal.Substring(0, 2));
                }
                DBcmd.Parameters.AddWithValue("@ncc", Commune);

                try
                {
                    DBconn.Open();
                    OleDbDataReader DBread = DBcmd.ExecuteReader();
                    if (DBread.HasRows)
                    {

                        while (DBread.Read())
                        {
                            List.Add(DBread[0].ToString());
                            List.Add(DBread[1].ToString() + DBread[2].ToString());
                        }
                    }
                    DBread.Close();
                }
                catch (Exception e)
                {
                    Logger.Error("Insee.GetInseeCP()", e);
                }
                // On ferme toujours la connexion 
                if (DBconn.State == System.Data.ConnectionState.Open)
                {
                    DBconn.Close();
                }
            }
            return List;
        }

        /// <summary>
        /// Renvoi le pays pour un code Insee donne
        /// </summary>
        /// <param name="insee">le code Insee</param>
        public string getPaysFromInsee(string insee)
        {
            string ret = "";

            OleDbConnection dbConn = new OleDbConnection(cInsee.DB_CONNECTION);
            OleDbCommand dbCmd = null;

            int numC = 0;

            if (insee == null)
            {
                return "INCORRECT";
            }

            // Short codes are left-padded with 9, so "132" becomes "99132". Codes of five
            // characters or more are unchanged.
            insee = insee.PadLeft(5, '9');

            if (!int.TryParse(insee, out numC))
            {
                return "INCORRECT";
            }

            try
            {
                dbConn.Open();
                dbCmd = new OleDbCommand("SELECT LIBCOG FROM Pays WHERE COG=@cog", dbConn);
                dbCmd.Parameters.AddWithValue("@cog", insee);
                if (dbCmd.ExecuteScalar() != null)
                {
                    ret = dbCmd.ExecuteScalar().ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Insee.getPaysFromInsee()", e);
            }
            finally
            {
                dbConn.Close();
                dbConn.Dispose();
            }

            return ret;
        }
    }
    #endregion Methodes Privees
}
