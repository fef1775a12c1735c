/*
 * Loads one commune's details from the Insee table by its code. The constructor splits the code
 * into a two-character department and a three-character commune number, reads the first matching
 * row, and fills the string properties. The arrondissement name comes from a second query on a
 * separate connection, and the department name comes from cInsee.GetDept using the postal code.
 * Failures in the constructor are caught and ignored, so a bad code or a missing row leaves the
 * defaults in place.
 */
using System;
using System.Data.OleDb;

namespace Ixroro.Insee
{
    public class Commune : IDisposable
    {
        /// <summary>
        /// The constructor opens, closes and disposes this connection, so it serves only the
        /// constructor's query.
        /// </summary>
        OleDbConnection dbconn = new OleDbConnection(DBconn_string);
        /// <summary>
        /// Each helper call replaces this with a new connection.
        /// </summary>
        OleDbConnection dbconn2;
        OleDbCommand dbCmd;
        OleDbDataReader dbDataR;

        private const string DBconn_string = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\\app-euro\\bases\\insee.mdb";

        public Commune(string insee)
        {
            cInsee cin = new cInsee();

            this.Nom = "";
            this.NomArticle = "";
            // A failed lookup keeps CP at 00000, while the other properties stay empty.
            this.CP = "00000";
            this.Insee = "";
            this.Arrond = "";
            this.Dept = "";
            this.DeptNum = "";

            try
            {
                dbconn.Open();
                dbCmd = new OleDbCommand("SELECT * FROM Insee WHERE DEP=@dep AND COM=@com", dbconn);
                // For code 2A004 this binds DEP=2A and COM=004. A null or shorter code throws
                // here, and the catch leaves the defaults.
                dbCmd.Parameters.AddWithValue("@dep", insee.Substring(0, 2));
                dbCmd.Parameters.AddWithValue("@com", insee.Substring(2, 3));

                dbDataR = dbCmd.ExecuteReader();

                // Only the first matching row is used.
                if (dbDataR.Read())
                {
                    this.Nom = dbDataR["NCC"].ToString();
                    this.NomArticle = dbDataR["ARTMAJ"].ToString();
                    this.CP = dbDataR["CP"].ToString();
                    this.Insee = insee;
                    this.Arrond = getArrondFromInsee(this.Insee, dbDataR["AR"].ToString());
                    // The department name is looked up from the postal code, not the Insee code.
                    this.Dept = cin.GetDept(this.CP);
                    this.DeptNum = insee.Substring(0, 2);

                }

                dbDataR.Close();
                dbDataR.Dispose();
            }
            catch { }
            finally
            {
                dbconn.Close();
                dbconn.Dispose();
            }
        }

        /// <summary>
        /// Returns the name of the town in the same department with the same AR and CHEFLIEU above
        /// 1, as NCC followed by ARTMAJ when ARTMAJ is not null. Returns empty if either input is
        /// empty, nothing matches, or the query throws, including when int.Parse rejects arrond.
        /// </summary>
        private string getArrondFromInsee(string insee, string arrond)
        {
            if (string.IsNullOrEmpty(insee)
                || string.IsNullOrEmpty(arrond))
            {
                return "";
            }

            string ret = "";

            dbconn2 = new OleDbConnection(DBconn_string);

            OleDbDataReader dbDataR = null;

            try
            {
                dbconn2.Open();
                // int.Parse means only an integer's digits are concatenated into the SQL text.
                OleDbCommand dbCmd = new OleDbCommand("SELECT NCC,ARTMAJ FROM Insee WHERE DEP=@dep AND AR=" + int.Parse(arrond) + " AND CHEFLIEU>1", dbconn2);
                dbCmd.Parameters.AddWithValue("@dep", insee.Substring(0, 2));
                dbDataR = dbCmd.ExecuteReader();

                if (dbDataR.Read())
                {
                    if (dbDataR["ARTMAJ"] != DBNull.Value)
                    {
                        ret = dbDataR["NCC"].ToString() + " " + dbDataR["ARTMAJ"].ToString();
                    }
                    else
                    {
                        ret = dbDataR["NCC"].ToString();
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (dbDataR != null)
                {
                    dbDataR.Close();
                    dbDataR.Dispose();
                }
                dbconn2.Close();
            }

            return ret;

        }
        /// <summary>
        /// Works like getArrondFromInsee but accepts CHEFLIEU above 0, and it also disposes its
        /// connection.
        /// </summary>
        private string getCantonFromInsee(string insee, string arrond, string canton)
        {

            string ret = "";
            OleDbDataReader dbDataR = null;

            dbconn2 = new OleDbConnection(DBconn_string);


            try
            {

                dbconn2.Open();
                OleDbCommand dbCmd = new OleDbCommand("SELECT NCC,ARTMAJ FROM Insee WHERE DEP=@dep AND CHEFLIEU>0 AND AR=" + int.Parse(arrond), dbconn2);
                dbCmd.Parameters.AddWithValue("@dep", insee.Substring(0, 2));
                dbDataR = dbCmd.ExecuteReader();

                if (dbDataR.Read())
                {
                    if (dbDataR["ARTMAJ"] != DBNull.Value)
                    {
                        ret = dbDataR["NCC"].ToString() + " " + dbDataR["ARTMAJ"].ToString();
                    }
                    else
                    {
                        ret = dbDataR["NCC"].ToString();
                    }
                }
            }
            catch { }
            finally
            {
                if (dbDataR != null)
                {
                    dbDataR.Close();
                    dbDataR.Dispose();
                }
                dbconn2.Close();
                dbconn2.Dispose();
            }
            return ret;

        }

        public string Arrond { get; set; }
        public string Canton { get; set; }
        public string CP { get; set; }
        public string Dept { get; set; }
        public string DeptNum { get; set; }
        public string Insee { get; set; }
        public string Nom { get; set; }
        public string NomArticle { get; set; }

        /// <summary>
        /// Connections are disposed only if they are not already closed; the constructor has
        /// already disposed dbconn.
        /// </summary>
        public void Dispose()
        {
            if (dbCmd != null)
            {
                dbCmd.Dispose();
            }

            if (dbconn != null && dbconn.State != System.Data.ConnectionState.Closed)
            {
                dbconn.Dispose();
            }

            if (dbconn2 != null && dbconn2.State != System.Data.ConnectionState.Closed)
            {
                dbconn2.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
