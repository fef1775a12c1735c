/*
 * Looks up administrative names and codes in an Access database through the Jet OLE DB provider,
 * and each method opens and closes its own connection. Postal-code methods use the first two
 * characters as the DEP value, except for a "20" prefix. For that prefix, a five-character code is
 * resolved to one DEP through GetDeptCorse, and shorter input searches DEP '2A' and '2B' together.
 * The list methods chain: GetArrond yields display names, then GetCanton and GetCommune strip them
 * back with GetNCC and use the AR and CT numbers from GetNumsArrond to narrow the next list.
 * Errors are caught and passed to Logger.Error, and the method returns an empty or partial result.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.Xml.Serialization;
using System.Data.OleDb;

namespace Ixroro.Insee
{
	/// <summary>
	/// Holds no instance fields besides the constant, so one instance can serve any number of calls
	/// in any order with no setup.
	/// </summary>
	public class cInsee 
	{
     
           /// <summary>
           /// The path is absolute, so the database must sit at that location on every machine
           /// running this code; the Jet 4.0 provider exists only for 32-bit processes.
           /// </summary>
           private const string DBconn_string = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\\app-euro\\bases\\insee.mdb"; 
        


           /// <summary>
           /// Returns the sorted display names of rows with CHEFLIEU above 1 in the postal code's
           /// department, each as ARTMAJ, a space and NCC, or NCC alone when ARTMAJ is empty. Input
           /// shorter than two characters returns an empty list without opening the database; a
           /// null argument throws.
           /// </summary>
           public System.Collections.ArrayList GetArrond(string CodePostal)
        {
            ArrayList arr = new ArrayList();
            OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
            

            if (CodePostal.Length > 1)
             {
                 OleDbCommand Cmd;
                 // A "20" prefix is not matched as DEP. A five-character code lets GetDeptCorse
                 // find the exact DEP from CP, and any other length falls back to both '2A' and
                 // '2B'.
                 if (CodePostal.Substring(0, 2) == "20")
                 {
                     if (CodePostal.Length == 5)
                     {
                         // If no Insee row has this CP, dept is empty and the query returns no
                         // rows.
                         string dept = GetDeptCorse(CodePostal);
                         Cmd = new OleDbCommand("SELECT ARTMAJ,NCC FROM Insee WHERE DEP=? AND CHEFLIEU>1 ORDER BY NCC", DB_conn);
                         Cmd.Parameters.AddWithValue("@DEP", dept);
                     }
                     else
                     {
                         Cmd = new OleDbCommand("SELECT ARTMAJ,NCC FROM Insee WHERE (DEP='2A' OR DEP='2B') AND CHEFLIEU>1 ORDER BY NCC", DB_conn);
                     }
                 }
                 else
                 {
                     Cmd = new OleDbCommand("SELECT ARTMAJ,NCC FROM Insee WHERE DEP=? AND CHEFLIEU>1 ORDER BY NCC", DB_conn);
                     Cmd.Parameters.AddWithValue("@DEP", CodePostal.Substring(0, 2));
                 }
                 try
                 {
                     DB_conn.Open();
                     OleDbDataReader dr = Cmd.ExecuteReader();

                     while (dr.Read())
                     {
                         // GetNCC later removes everything up to the first ')' and the character
                         // after it, which undoes this prefix when ARTMAJ ends in ')'.
                         if (dr["ARTMAJ"].ToString().Length > 0)
                             arr.Add(dr["ARTMAJ"].ToString() + " " + dr["NCC"].ToString());
                         else
                             arr.Add(dr["NCC"].ToString());
                     }
                     dr.Close();
                 }
                 catch (Exception eX)
                 {
                     // Rows read before a failure stay in the returned list.
                     Logger.Error("Insee.GetArrond()", eX);
                 }
             }

             // The close happens outside the try, so it also runs after the catch; when the length
             // check fails, the connection was never opened.
             if (DB_conn.State == ConnectionState.Open)
                 DB_conn.Close();
             return arr;
        }

        /// <summary>
        /// Returns display names of rows with CHEFLIEU above 0 that share the AR number of the
        /// named Arrond. Arrond is first reduced to its NCC, then GetNumsArrond supplies the AR of
        /// the first row with that NCC in the department. The result is empty when the postal code
        /// is under two characters, the name is empty or no row matches.
        /// </summary>
        public ArrayList GetCanton(string CodePostal, string Arrond)
        {
            OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
            Arrond = GetNCC(Arrond);
            OleDbCommand Cmd;
            OleDbDataReader dr;
            ArrayList arr = new ArrayList();
            if (CodePostal.Length > 1 && Arrond.Length > 0)
            {
                // Holds AR,CT pairs, one per row whose NCC matches, in row order. Index 0 is the
                // AR of the first match; the list is empty when nothing matches.
                ArrayList ArrondNum = GetNumsArrond(CodePostal, Arrond);
                string requestStr = "";
                // Only the first match's AR is used; other rows sharing the NCC are ignored.
                if (ArrondNum.Count > 0 && ArrondNum[0].ToString().Length > 0)
                {
                    if (CodePostal.Substring(0, 2) == "20")
                    {
                        if (CodePostal.Length == 5)
                        {
                            string dept = GetDeptCorse(CodePostal);
                            requestStr = "SELECT ARTMAJ,NCC FROM Insee WHERE DEP=? AND CHEFLIEU>0 AND AR=?";
                            Cmd = new OleDbCommand(requestStr, DB_conn);
                            Cmd.Parameters.AddWithValue("@DEP", dept);
                        }
                        else
                        {
                            // No DEP parameter is added in this branch, so the single ? binds to
                            // AR.
                            requestStr = "SELECT ARTMAJ,NCC FROM Insee WHERE (DEP='2A' OR DEP='2B') AND CHEFLIEU>0 AND AR=?";
                            Cmd = new OleDbCommand(requestStr, DB_conn);
                        }
                    }
                    else
                    {
                        Cmd = new OleDbCommand("SELECT ARTMAJ,NCC FROM Insee WHERE DEP=? AND CHEFLIEU>0 AND AR=?", DB_conn);
                        Cmd.Parameters.AddWithValue("@DEP", CodePostal.Substring(0, 2));
                    }
                    // OleDb binds parameters by position, not by name, so AR must be added after
                    // DEP to match the ? order in every branch.
                    Cmd.Parameters.AddWithValue("@AR", ArrondNum[0].ToString());

                    try
                    {
                        // GetNumsArrond already used and closed a separate connection of its own.
                        DB_conn.Open();
                        dr = Cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            if (dr["ARTMAJ"].ToString().Length > 0)
                                arr.Add(dr["ARTMAJ"].ToString() + " " + dr["NCC"].ToString());
                            else
                                arr.Add(dr["NCC"].ToString());
                        }
                    }
                    catch (Exception eX)
                    {
                        Logger.Error("Insee.GetCanton()", eX);
                    }
                }
            }
            if (DB_conn.State == ConnectionState.Open)
                DB_conn.Close();
            return arr;
        }

        /// <summary>
        /// Lists rows in the same AR as the named Canton whose CT belongs to no row with CHEFLIEU
        /// above 0 in the department, plus rows whose CT equals the Canton's own CT. The Canton
        /// name is stripped with GetNCC and looked up through GetNumsArrond, whose first pair gives
        /// AR and CT.
        /// </summary>
        public ArrayList GetCommune(string CodePostal, string Arrond, string Canton)
        {
            OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
            Arrond = GetNCC(Arrond);
            Canton = GetNCC(Canton);

            ArrayList arr = new ArrayList();
            if (CodePostal.Length > 1 && Canton.Length > 0)
            {
                // ArrondNum holds AR,CT pairs, so index 1 exists whenever the count is non-zero.
                ArrayList ArrondNum = GetNumsArrond(CodePostal, Canton);
                // Nothing matches the canton, or the lookup failed.
                if (ArrondNum.Count == 0)
                    return arr;
                string requestStr = "";
                // Values are collected in the order of the ? markers in requestStr and bound by
                // position below; in the general branch the order is DEP, AR, DEP, CT.
                ArrayList paramValues = new ArrayList();

                string dept;
                OleDbCommand Cmd;
                OleDbDataReader dr;
                if (CodePostal.Substring(0, 2) == "20")
                {
                    if (CodePostal.Length == 5)
                    {
                        dept = GetDeptCorse(CodePostal);
                        requestStr = "SELECT ARTMAJ,NCC FROM Insee WHERE DEP=?  AND AR=?"
                                   + " AND (CT Not In (SELECT CT FROM Insee WHERE DEP=? AND CHEFLIEU>0) OR CT=?)";
                        paramValues.Add(dept);
                        paramValues.Add(ArrondNum[0].ToString());
                        paramValues.Add(dept);
                        paramValues.Add(ArrondNum[1].ToString());
                    }
                    else
                    {
                        requestStr = "SELECT ARTMAJ,NCC FROM Insee WHERE (DEP='2A' OR DEP='2B')  AND AR=?"
                                   + " AND (CT Not In (SELECT CT FROM Insee WHERE (DEP='2A' OR DEP='2B') AND CHEFLIEU>0) OR CT=?)";
                        paramValues.Add(ArrondNum[0].ToString());
                        paramValues.Add(ArrondNum[1].ToString());
                    }
                }
                else
                {
                    requestStr = "SELECT ARTMAJ,NCC FROM Insee WHERE DEP=?  AND AR=?"
                                   + " AND (CT Not In (SELECT CT FROM Insee WHERE DEP=? AND CHEFLIEU>0) OR CT=?)";
                    paramValues.Add(CodePostal.Substring(0, 2));
                    paramValues.Add(ArrondNum[0].ToString());
                    paramValues.Add(CodePostal.Substring(0, 2));
                    paramValues.Add(ArrondNum[1].ToString());
                }

                Cmd = new OleDbCommand(requestStr, DB_conn);
                foreach (object paramValue in paramValues)
                    Cmd.Parameters.AddWithValue("?", paramValue);
                try
                {
                    DB_conn.Open();
                    dr = Cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        if (dr["ARTMAJ"].ToString().Length > 0)
                            arr.Add(dr["ARTMAJ"].ToString() + " " + dr["NCC"].ToString());
                        else
                            arr.Add(dr["NCC"].ToString());
                    }
                }
                catch (Exception eX)
                {
                    Logger.Error("Insee.GetCommune()", eX);
                }
            }

            if (DB_conn.State == ConnectionState.Open)
                DB_conn.Close();
            return arr;

        }

        /// <summary>
        /// Finds rows whose NCC equals the stripped Commune and returns a flat list of two strings
        /// per row: CP, then DEP joined to COM. For example, a row with CP "12100", DEP "12" and
        /// COM "034" adds "12100" and then "12034".
        /// </summary>
        public ArrayList GetInseeCP(string CodePostal, string Commune)
        {
            string requestStr = ""; 
            Commune = GetNCC(Commune);
            ArrayList arr = new ArrayList();
            if (CodePostal.Length >= 2 && Commune.Length > 0)
            {
                OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
                // With a "20" prefix, the postal code length is not checked and both '2A' and '2B'
                // are searched, so only NCC narrows the match.
                if (CodePostal.Substring(0, 2) == "20")
                {
                    requestStr = "SELECT CP,DEP,COM FROM Insee WHERE (DEP='2A' OR DEP='2B') AND NCC=?";
                }
                else
                    requestStr = "SELECT CP,DEP,COM FROM Insee WHERE DEP=? AND NCC=?";

                OleDbCommand Cmd = new OleDbCommand(requestStr , DB_conn);
                // DEP is bound only when the command text has a DEP marker, which keeps NCC in the
                // right position.
                if (CodePostal.Substring(0, 2) != "20")
                    Cmd.Parameters.AddWithValue("@DEP", CodePostal.Substring(0, 2));
                Cmd.Parameters.AddWithValue("@NCC", Commune);
                try
                {
                    DB_conn.Open();
                    OleDbDataReader dr = Cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            arr.Add(dr[0].ToString());
                            arr.Add(dr[1].ToString() + dr[2].ToString());
                        }
                    }
                    dr.Close();
                }
                catch (Exception eX)
                {
                    Logger.Error("Insee.GetInseeCP()", eX);
                }
                if (DB_conn.State == ConnectionState.Open)
                    DB_conn.Close();
            }
            return arr;


        }

        /// <summary>
        /// Returns NomDept from the Dept table for the postal code's department, or an empty
        /// string.
        /// </summary>
        public string GetDept(string CodePostal)
        {
            string deptStr = "";
            if (CodePostal.Length >= 2)
            {
                OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
                string requestStr = "";
                string dept = "";
                if (CodePostal.Substring(0, 2) == "20")
                {
                    if (CodePostal.Length == 5)
                    {
                        dept = GetDeptCorse(CodePostal);
                        requestStr = "SELECT NomDept FROM Dept WHERE NumDept=?";
                    }
                    else
                        requestStr = "";
                }
                else
                {
                    dept = CodePostal.Substring(0, 2);
                    requestStr = "SELECT NomDept FROM Dept WHERE NumDept=?";
                }

                // For a "20" code that is not five characters long, the command text is empty, so
                // executing it throws. When no row matches, ExecuteScalar returns null and
                // ToString throws. In both cases the catch logs the error and "" is returned.
                OleDbCommand Cmd = new OleDbCommand(requestStr , DB_conn);
                Cmd.Parameters.AddWithValue("@NumDept", dept);
                try
                {
                    DB_conn.Open();
                    deptStr = Cmd.ExecuteScalar().ToString();
                    // Closing inside the try leaves the later state check to handle the failure
                    // path.
                    DB_conn.Close();
                }
                catch (Exception eX)
                {
                    Logger.Error("Insee.GetDept()", eX);
                }
                if (DB_conn.State == ConnectionState.Open)
                    DB_conn.Close();
            }
            return deptStr;

        }

        /// <summary>
        /// Maps a five-character postal code to the DEP of the first Insee row with that CP.
        /// Returns "" when the length differs, no row matches or the query fails; the callers shown
        /// pass only "20"-prefixed codes.
        /// </summary>
        private string GetDeptCorse(string CodePostal)
        {
            string deptStr = "";
            if (CodePostal.Length == 5)
            {
                OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
                OleDbCommand Cmd = new OleDbCommand("SELECT DEP FROM Insee WHERE CP=?", DB_conn);
                Cmd.Parameters.AddWithValue("@CP", CodePostal);
                try
                {
                    DB_conn.Open();
                    OleDbDataReader dr = Cmd.ExecuteReader();

                    if (dr.HasRows)
                    {
                        // Only the first row is read, and with no ORDER BY the database decides
                        // which row comes first when several share this CP.
                        dr.Read();
                        deptStr = dr[0].ToString();
                    }
                    DB_conn.Close();
                }
                catch (Exception eX)
                {
                    Logger.Error("Insee.GetDeptCorse()", eX);
                }
            }
            return deptStr;
        }

        /// <summary>
        /// Looks up AR and CT for every row in the department whose NCC equals the stripped name.
        /// CodePostal needs at least two characters, because Substring(0, 2) throws otherwise; the
        /// public callers check this first.
        /// </summary>
        private ArrayList GetNumsArrond(string CodePostal, string Arrond)
        {
            string requestStr = "";
            Arrond = GetNCC(Arrond);
            OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
            ArrayList ArrondNum = new ArrayList();
            // Stays null only in the two-department branch, which has no DEP marker.
            string dept = null;

            if (CodePostal.Substring(0, 2) == "20")
            {
                if (CodePostal.Length == 5)
                {
                    dept = GetDeptCorse(CodePostal);
                    requestStr = "SELECT AR,CT FROM Insee WHERE DEP=? AND NCC=?";
                }
                else
                {
                    requestStr = "SELECT AR,CT FROM Insee WHERE (DEP='2A' OR DEP='2B') AND NCC=?";
                }
            }
            else
            {
                dept = CodePostal.Substring(0, 2);
                requestStr = "SELECT AR,CT FROM Insee WHERE DEP=? AND NCC=?";
            }

            OleDbCommand Cmd = new OleDbCommand(requestStr, DB_conn);
            if (dept != null)
                Cmd.Parameters.AddWithValue("@DEP", dept);
            Cmd.Parameters.AddWithValue("@NCC", Arrond);
            try
            {
                DB_conn.Open();
                OleDbDataReader dr = Cmd.ExecuteReader();

                while (dr.Read())
                {
                    // AR and CT are added together, so the list holds pairs that callers index as
                    // 0 for AR and 1 for CT.
                    ArrondNum.Add(dr["AR"].ToString());
                    ArrondNum.Add(dr["CT"].ToString());
                }
                if (DB_conn.State == ConnectionState.Open)
                    DB_conn.Close();
            }
            catch (Exception eX)
            {
                Logger.Error("Insee.GetNumsArrond()", eX);
            }

            return ArrondNum;
        }

        /// <summary>
        /// Removes a prefix ending in ')' together with the single character after it. For example,
        /// "(LA) ROCHE" has ')' at index 3, so Substring(5) gives "ROCHE". Text without ')' is
        /// returned unchanged; a ')' as the last character makes Substring throw, since the start
        /// index would pass the string length.
        /// </summary>
        private string GetNCC(string FullNCC)
        {
            string commune;
            int indexSeparateur = FullNCC.IndexOf(')');

            if (indexSeparateur != -1)
                commune = FullNCC.Substring(indexSeparateur + 2);
            else
                commune = FullNCC;

            return commune;
        }

        /// <summary>
        /// permet à partir d'un code Insee de trouver le Pays
        /// </summary>
        /// <param name="insee">le code Insee sur 5 chiffres, entièrement numérique</param>
        /// <returns>le pays</returns>
        public string getPaysFromInsee(string insee)
        {

            string result = "";
            OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
            OleDbCommand sqlCommand = null;

            //le code insee doit faire 5 caracteres
            int Dummy_int;

            // Validation returns "INCORRECT" before any connection is opened, while a valid code
            // with no Pays row yields "", so callers can tell the two cases apart.
            if (insee == null) return "INCORRECT";
            if (insee.Length != 5) return "INCORRECT";

            //le numéro insee doit etre entièrement numérique
            if (!int.TryParse(insee, out Dummy_int)) return "INCORRECT";

            try
            {
                DB_conn.Open();

                sqlCommand = new OleDbCommand("SELECT LIBCOG FROM Pays WHERE COG=?", DB_conn);
                sqlCommand.Parameters.AddWithValue("@COG", insee);

                // The query runs twice: once to test for a row and once to read it.
                if (sqlCommand.ExecuteScalar() != null)
                {
                    result = sqlCommand.ExecuteScalar().ToString();
                }
            }
            catch (Exception eX)
            {
                Logger.Error("Insee.getPaysFromInsee()", eX);
            }
            finally
            {
               // Close and Dispose in the finally release the connection on every path after
               // validation, including when Open itself fails.
               DB_conn.Close();
               DB_conn.Dispose();
            }             
            return result;
        }
        /// <summary>
        /// Turns a five-character numeric code into the display name of its row by splitting it
        /// into DEP and COM; for example, "12034" gives DEP "12" and COM "034". Returns "INCORRECT"
        /// for invalid input, and an empty string when no row matches or the query fails.
        /// </summary>
        public string getCommuneFromInsee(string insee)
        {
            StringBuilder result = new StringBuilder(); 
            OleDbConnection DB_conn = new OleDbConnection(DBconn_string);
            OleDbCommand sqlCommand = null;
            OleDbDataReader dr = null;
            //le code insee doit faire 5 caracteres
            int Dummy_int;

            if (insee == null) return "INCORRECT";
            if (insee.Length != 5) return "INCORRECT";

            //le numéro insee doit etre entièrement numérique
            if (!int.TryParse(insee, out Dummy_int)) return "INCORRECT";

            try
            {
                DB_conn.Open();

                sqlCommand = new OleDbCommand("SELECT ARTMAJ,NCC FROM Insee WHERE DEP=? AND COM=?", DB_conn);
                sqlCommand.Parameters.AddWithValue("@DEP", insee.Substring(0, 2));
                sqlCommand.Parameters.AddWithValue("@COM", insee.Substring(2, 3));

                dr = sqlCommand.ExecuteReader();

                // Only the first matching row is used.
                if (dr.Read())
                {
                    // ARTMAJ and its trailing space are added only when ARTMAJ is non-empty,
                    // matching the format the list methods build.
                    if (dr["ARTMAJ"].ToString() != "") result.Append(dr["ARTMAJ"].ToString() + " ");
                    result.Append(dr["NCC"].ToString());
                }

                dr.Close();          
            }
            catch (Exception eX)
            {
                Logger.Error("Insee.getCommuneFromInsee()", eX);
            }
            finally
            {
                DB_conn.Close();
                DB_conn.Dispose();
            }             
            return result.ToString();
        }
        
	}
}
