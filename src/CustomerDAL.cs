/*
 * Checks customer and listener Guids against their tables and lists a customer's listeners. The
 * connection string is resolved once in the constructor from configuration. Each method opens a
 * SqlConnection in a using block, while the query itself runs through Query on a new
 * FoundationsContext built from the same connection string. The validity checks return the
 * matching row's Id, or -1 when no available row matches.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public class CustomerDAL : BaseDAL
    {
        private string ConnectionString { get; set; }
        public CustomerDAL()
        {
            // The setting ConnectionStringFileType gives the name of the connection string, which
            // is then looked up among the app configuration's connection strings.
            ConnectionString = Helper.GetAppConfig().GetConnectionString(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ConnectionStringFileType));
        }

        public int IsValidCustomer(string guid)
        {
            int returnVal;
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                string query = @"SELECT Id FROM Customer 
							WHERE Guid = @Guid 
							AND Available = 'Y' ";
                var param = new Dictionary<string, object>();
                param["Guid"] = guid;
                List<int> list = new List<int>();
                list = Query<int>(new FoundationsContext(ConnectionString), query, param);
                // The first returned Id wins when several rows share the Guid, and without an
                // ORDER BY which one comes first is not fixed.
                returnVal = list.Count() > 0 ? list[0] : -1;
                return returnVal;
            }
        }

        public int IsValidListener(string guid, int serverId, string customerguid = null)
        {
            int returnVal;
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {

                conn.Open();
                // A listener matches only when its Guid, its owning customer Guid and Available =
                // 'Y' all agree.
                string query = @"SELECT Id FROM Listener 
            			WHERE Guid = @Guid 
            			AND CustomerGuid = @CustomerGuid
            			AND Available = 'Y' ";

                var param = new Dictionary<string, object>();
                param["Guid"] = guid;
                param["CustomerGuid"] = customerguid;

                List<int> list = new List<int>();
                list = Query<int>(new FoundationsContext(ConnectionString), query, param);
                returnVal = list.Count() > 0 ? list[0] : -1;
                return returnVal;
            }
        }

        public List<DTO_DataLoadListener> GetListeners(string customerGuid, string available)
        {
            List<DTO_DataLoadListener> returnVal = new List<DTO_DataLoadListener>();
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                // Listeners are joined to their customer by Guid, and the customer's own Available
                // flag is not checked. The results are sorted oldest first by CreatedOn.
                string query = @"SELECT LI.* 
						FROM Customer CU, Listener LI
						WHERE LI.CustomerGuid = CU.Guid 
						AND CU.Guid = @CustomerGuid ";

                // A null or empty available returns listeners of every availability, and the
                // clause and its parameter are added under the same test.
                if (!string.IsNullOrEmpty(available))
                {
                    query += " AND LI.Available = @Available ";
                }
                query += " ORDER BY LI.CreatedOn ";

                var param = new Dictionary<string, object>();
                param["CustomerGuid"] = customerGuid;
                if (!string.IsNullOrEmpty(available))
                {
                    param["Available"] = available;
                }
                returnVal = Query<DTO_DataLoadListener>(new FoundationsContext(ConnectionString), query, param);
                return returnVal;
            }
        }
    }
}
