/*
 * Shared static settings for the service plus a query helper: GetDataset opens a new SqlConnection
 * from connString, fills one table named tbl in a new DataSet and returns it, so connString must
 * be assigned before any call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace PosService
{
    public class global
    {       
        public static string apppath= AppContext.BaseDirectory;        
        public static string connString = "";
        /// <summary>
        /// The reporting endpoint, polled for requests and posted the replies; set from ReportUrl.
        /// </summary>
        public static string reporturl = "";
        public static string clientid = "";
        public static string companyName = "";
        #region "Dataset" 
        public static DataSet GetDataset(string strsql, string tbl)
        {
            try
            {
                using var conn = new SqlConnection();
                conn.ConnectionString = connString;
                conn.Open();
                var adapter = new SqlDataAdapter(strsql, conn);
                var ds = new DataSet();
                adapter.Fill(ds, tbl);
                conn.Close();
                conn.Dispose();
                return ds;
            }
            catch (Exception ex)
            {
                // Any exception, whether from opening the connection or from running strsql, ends
                // here and yields null, so callers must check the result.
                return null;
            }
        }
        #endregion
    }
}
