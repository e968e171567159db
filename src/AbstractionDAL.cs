/*
 * Records, looks up, soft-deletes and purges rows of the ALObjects table, each describing a stored
 * file by its filename, functional module, cloud status, encryption token, source file and
 * original size. Deletion is two-phase: the delete methods only set Deleted = 'Y' and stamp
 * DeletedOn, and Cleanup later returns rows soft-deleted more than 30 days earlier, grouped by
 * module, without changing them. Read methods rebuild a DTO from the row, deriving its Guid from
 * the filename and its module enum from the stored module name. All methods are static and share
 * no state beyond the table.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using Microsoft.Data.SqlClient;
using System.Data;

using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Helper = ValtaTo.Utilities.Helper;
using System.Collections;
using System.Text.Json;
using System.Diagnostics.Tracing;
using System.Linq;


namespace ValtaTo.DataLayer
{
    public class AbstractionDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_AbstractionLayerSchema();
        }

        /// <summary>
        /// Inserts one row and returns its new Id. The flag is stored as 'Y' or 'N', pwd goes into
        /// FileToken, Deleted starts as 'N', CreatedOn is local time, and originalFileSize stays -1
        /// when the caller does not pass one.
        /// </summary>
        public static int CreateObject(string filename, string oncloud, string funcmodule, bool encrypt = false, string pwd = "", string fromfile = "",Int64 originalFileSize = -1)
        {
            char encryptStatus = ( encrypt == true ) ? 'Y':'N' ;
            // The batch ends by selecting SCOPE_IDENTITY cast to int, so the Id returned is the
            // one generated by this INSERT.
            string sql = @"INSERT INTO ALObjects (Filename,OnCloud,CreatedOn,Deleted,FunctionalModule,FileToken,Encrypted,FromFile, OriginalFileSize) 
						 VALUES (@Filename,@OnCloud,@CreatedOn,@Deleted,@FunctionalModule,@FileToken,@Encrypted,@FromFile,@originalFileSize); SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, object> paramList = new Dictionary<string, object>() { { "Filename", filename }, { "OnCloud", oncloud }, { "CreatedOn", DateTime.Now }, { "Deleted", "N" }, { "FunctionalModule", funcmodule }, { "FileToken", pwd }, { "Encrypted", encryptStatus }, { "FromFile", fromfile }, { "originalFileSize", originalFileSize } };
            return ExecuteAndReturnIdentity(sql, paramList);
        }

        /// <summary>
        /// Soft-deletes every row with this filename, including rows already deleted, whose
        /// DeletedOn is overwritten with the current time.
        /// </summary>
        public static int DeleteObject(string filename)
        {
            string sql = @"UPDATE ALObjects SET 
							Deleted = 'Y' ,
                            DeletedOn = @DeletedOn
							WHERE Filename = @Filename";

            Dictionary<string, object> paramList = new Dictionary<string, object>() { { "Filename", filename }, { "DeletedOn", DateTime.Now } };
            return Execute(sql, paramList);
        }

        /// <summary>
        /// Only rows not yet deleted are touched, so rows deleted earlier keep their original
        /// DeletedOn and stay on their cleanup schedule.
        /// </summary>
        public static int DeleteObjectsBySourceFilename(string fromFilename)
        {
            string sql = @"UPDATE ALObjects SET 
            Deleted = 'Y' ,
                                 DeletedOn = @DeletedOn
            WHERE FromFile = @fromFilename AND DeletedOn IS NULL";

            Dictionary<string, object> paramList = new Dictionary<string, object>() { { "fromFilename", fromFilename }, { "DeletedOn", DateTime.Now } };
            return Execute(sql, paramList);
        }

        public static int DeleteObjectsOlderThanDays(int olderThanDays, Helper.FunctionalModule functionalModule = Helper.FunctionalModule.None)
        {
            string sql = @"UPDATE ALObjects SET 
							Deleted = 'Y' ,
                            DeletedOn = @DeletedOn
							WHERE DeletedOn IS NULL AND CreatedOn < DATEADD(day, @olderThanDays, CONVERT (date, SYSDATETIME())) ";

            // If the filter is required then adding the condition
            if (functionalModule != Helper.FunctionalModule.None)
            {
                // The leading space keeps this clause separate from the WHERE text above.
                sql += " AND FunctionalModule = @functionalModule ";
            }

            // Negated so that DATEADD moves the cutoff into the past.
            Dictionary<string, object> paramList = new Dictionary<string, object>() { { "olderThanDays", (-1 * olderThanDays) }, { "DeletedOn", DateTime.Now } };
            if (functionalModule != Helper.FunctionalModule.None)
            {
                // The module is matched by its enum name, the same form that the read methods
                // parse back.
                paramList["functionalModule"] = functionalModule.ToString();
            }

            return Execute(sql, paramList);
        }

        /// <summary>
        /// Returns the FileToken of the first encrypted row with this filename. Returns an empty
        /// string when no row matches or the row is not marked encrypted.
        /// </summary>
        public static string ReadObject(string filename)
        {
            string result = string.Empty;

            string sql = "SELECT FileToken FROM ALObjects where Filename=@Filename and Encrypted='Y'";
            var param = new Dictionary<string, object> { { "Filename", filename } };
            string? strresult = Query<string>(sql, param).FirstOrDefault();
            if (strresult != null)
                result = strresult;

            return result;
        }

        // Reads the object from the table using the filename as the key
        public static DTO_ObjectStorageAbstraction? ReadALObjectFromDBUsingFileName(string filename)
        {
            // FunctionalModule is cast to NVARCHAR and aliased so it fills the DTO's string field,
            // which is parsed into the enum below.
            string sql = "SELECT CAST(FunctionalModule AS NVARCHAR(50)) AS functionalmodulestring,Id,Filename, FromFile, OriginalFileSize FROM ALObjects  where Filename=@Filename";

            var param = new Dictionary<string, object> { { "Filename", filename } };
            // If no row matches, this empty DTO is returned rather than null.
            DTO_ObjectStorageAbstraction res = new DTO_ObjectStorageAbstraction();

            List<DTO_ObjectStorageAbstraction> result = Query<DTO_ObjectStorageAbstraction>(sql, param)!;
            if (result.Count > 0)
            {
                // If several rows share the filename, the last row read overwrites the earlier
                // ones.
                foreach (DTO_ObjectStorageAbstraction dtoRes in result)
                {
                    res.originalFileSize = Helper.ConvertToLong( dtoRes.originalFileSize);
                    res.fromFile = Helper.ConvertToString(dtoRes.fromFile);
                    res.filename = Helper.ConvertToString(dtoRes.filename);
                    // The filename must be "<guid>.<extension>". Its text before the last dot is
                    // parsed, so "3f2504e0-4f89-11d3-9a0c-0305e82c3301.xml" yields that Guid. A
                    // name without a dot makes LastIndexOf return -1, and Substring then throws.
                    res.guid = Guid.Parse(res.filename.Substring(0, res.filename.LastIndexOf('.')));
                    res.Id = Helper.ConvertToInt32(dtoRes.Id);
                    // Enum.Parse reads the stored module name.
                    res.functionalmodule = (Helper.FunctionalModule)Enum.Parse(typeof(Helper.FunctionalModule), Helper.ConvertToString(dtoRes.functionalmodulestring));
                }
               
            }
            return res;
        }

        /// <summary>
        /// Runs the GetCCDAListByKey procedure and then, for each Id it returns, loads the full
        /// object with ReadALObjectFromDBUsingId. This costs one extra query per row. A null key is
        /// sent as DBNull.
        /// </summary>
        public static List<DTO_ObjectStorageAbstraction> getCCDAListByKey(string key)
        {
            List<DTO_ObjectStorageAbstraction> objectList = new List<DTO_ObjectStorageAbstraction>();
            string sqlString = "EXEC GetCCDAListByKey @key";
            var paramList = new Dictionary<string, object> { { "key", (object?)key ?? DBNull.Value } };
            DTO_ObjectStorageAbstraction res = new DTO_ObjectStorageAbstraction();
            DataSet? dataResult = Query(sqlString, paramList);
            foreach (DataRow row in Helper.GetDataSetRows(dataResult))
            {
                res = ReadALObjectFromDBUsingId(Helper.ConvertToInt32( row["Id"]));
                objectList.Add( res );
            }
            return objectList;
        }


        // Reads the object from the table using the object Id as the key
        public static DTO_ObjectStorageAbstraction? ReadALObjectFromDBUsingId(int objectId)
        {
            // Id is not selected here; it is copied from objectId below.
            string sql = "SELECT CAST(FunctionalModule AS NVARCHAR(50)) AS functionalmodulestring,Filename, FromFile, OriginalFileSize FROM ALObjects where Id=@objectId";

            var param = new Dictionary<string, object> { { "objectId", objectId } };
            DTO_ObjectStorageAbstraction res = new DTO_ObjectStorageAbstraction();

            List<DTO_ObjectStorageAbstraction> result = Query<DTO_ObjectStorageAbstraction>(sql, param)!;
            if (result.Count > 0)
            {
                foreach (DTO_ObjectStorageAbstraction dtoRes in result)
                {
                    res.originalFileSize = Helper.ConvertToLong(dtoRes.originalFileSize);
                    res.fromFile = Helper.ConvertToString(dtoRes.fromFile);
                    res.filename = Helper.ConvertToString(dtoRes.filename);
                    res.guid = Guid.Parse(res.filename.Substring(0, res.filename.LastIndexOf('.')));
                    res.Id = Helper.ConvertToInt32(objectId);
                    res.functionalmodule = (Helper.FunctionalModule)Enum.Parse(typeof(Helper.FunctionalModule), Helper.ConvertToString(dtoRes.functionalmodulestring));                    
                }

            }
            return res;
        }

        /// <summary>
        /// Matches any filename that contains the text, for example a Guid without its extension,
        /// and returns the first such row or null. Deleted rows are not excluded.
        /// </summary>
        public static DTO_ObjectStorageAbstraction? ReadALObjectWithoutFileType(string filename)
        {
            string sql = "SELECT OriginalFileSize as originalFileSize ,FromFile as fromFile,Id, Filename as filename FROM ALObjects where Filename Like @filename;";
            var param = new Dictionary<string, object> { { "filename", "%" + filename + "%" } };
            return Query<DTO_ObjectStorageAbstraction>(sql, param).FirstOrDefault();
        }

        /// <summary>
        /// Sets OnCloud on every row with this filename.
        /// </summary>
        public static int UpdateOnCloudStatus(string filename, string status)
        {
            string sql = @"UPDATE ALObjects SET 
							OnCloud = @OnCloud 
							WHERE Filename = @Filename";

            Dictionary<string, object> paramList = new Dictionary<string, object>() { { "Filename", filename }, { "OnCloud", status } };
            return Execute(sql, paramList);
        }

        /// <summary>
        /// Builds a map from module name to the filenames soft-deleted more than 30 days before the
        /// database server's current time. If an exception occurs, it is logged and the entries
        /// collected so far are returned.
        /// </summary>
        public static Dictionary<string, ArrayList> Cleanup()
        {
            Dictionary<string, ArrayList> toDelete = new Dictionary<string, ArrayList>();
            try
            {
                string sql = "SELECT CAST(FunctionalModule AS NVARCHAR(50)) AS functionalmodulestring, Filename FROM ALObjects where DeletedOn < DATEADD(day, -30, GETDATE()) and Deleted='Y'";
                List<DTO_ObjectStorageAbstraction> result = Query<DTO_ObjectStorageAbstraction>(sql);

                if (result.Count > 0 )
                {
                    foreach (DTO_ObjectStorageAbstraction dtoRes in result)
                    {
                        // The grouping key is the stored module name.
                        string functionalmodule = dtoRes.functionalmodulestring;
                        string filename = dtoRes.filename.ToString();
                        ArrayList deleteList = new ArrayList();
                        // An existing list is reused so that filenames accumulate under their
                        // module.
                        if ( toDelete.ContainsKey( functionalmodule ))
                        {
                            deleteList = toDelete[functionalmodule];
                        }
                        deleteList.Add(filename);
                        toDelete[functionalmodule] = deleteList;
                    }
                }
                return toDelete;
            }
            catch (Exception e)
            {
                TracerHelper.Error("Error during Snapshot cleanup: " + e, "Platform", "Cleanup");
                return toDelete;
            }
        }
    }
}
