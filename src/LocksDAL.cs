/*
 * Keeps row-level edit locks in the z_Form_Locks table, where each lock ties a lock GUID and the
 * locking user to a table name and an object locator id, with LockedAt as its timestamp.
 * Initialize must run first so that the table and its unique constraint on table and locator
 * exist. After that, callers acquire, look up, refresh, release by GUID or purge expired locks
 * through static methods that pass parameter dictionaries to the inherited Query and Execute
 * helpers.
 */
using System;
using System.Collections.Generic;

using ValtaTo.DataTransferObjects;
using System.Linq;


namespace ValtaTo.DataLayer
{
    public class LocksDAL : BaseDAL
    {





        public static void Initialize()
        {
            CreateLocksTable();


        }

        private static void CreateLocksTable()
        {
            // The CREATE TABLE text is passed to check_create_table together with the table name,
            // which that method uses to decide whether to run it.
            SchemaInitDAL.check_create_table("z_Form_Locks", @"CREATE TABLE [dbo].[z_Form_Locks](
                                            	[Id] [int] IDENTITY(1,1) NOT NULL,
                                                [LockGuid] [varchar](50) NOT NULL,
                                            	[fk_Tablename] [varchar](50) NOT NULL,
                                            	[fk_ObjectLocatorId] [varchar](50) NOT NULL,
                                            	[LockedById] [int] NOT NULL,
                                            	[LockedAt] [datetime] NOT NULL,
                                                PRIMARY KEY CLUSTERED 
                                                (
                                                [Id] ASC
                                                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                                ) ON [PRIMARY]");

            if (SchemaInitDAL.check_table_exist("z_Form_Locks", null))
            {
                // The OBJECT_ID check means this step can run again safely, because the constraint
                // is added only when no unique constraint of that name exists. Once it is in
                // place, only one lock row can exist for each pair of table name and locator id,
                // so the database rejects a second insert for the same pair.
                string sql = @"
                            IF (OBJECT_ID('dbo.uq_z_Form_Locks_tablename_objectLocatorId', 'UQ') IS  NULL)
                           alter table z_Form_Locks
                            Add constraint uq_z_Form_Locks_tablename_objectLocatorId 
                            unique (fk_TableName,fk_ObjectLocatorId);";
                SchemaInitDAL.runsql(sql);

            }
           

           
            



        }




        /// <summary>
        /// sqlParams must contain tableName and rowId. formLockGuid and userId are optional, and
        /// each one adds a filter when its key is present; for example, passing userId returns the
        /// lock only if that user holds it. The method returns FirstOrDefault's default when
        /// nothing matches.
        /// </summary>
        public static DTO_Locks GetLockDetails(Dictionary<string, object> sqlParams)
        {
          

            string sql = "select * from z_Form_Locks where fk_Tablename=@tableName and fk_ObjectLocatorId=@rowId";
            if (sqlParams.ContainsKey("formLockGuid"))
            {
                sql = sql + " and LockGuid=@formLockGuid";
            }
            if (sqlParams.ContainsKey("userId"))
            {
                sql = sql + " and LockedById=@userId";
            }


            DTO_Locks lockObj = Query<DTO_Locks>(sql, sqlParams).FirstOrDefault();
                

            return lockObj;
        }

        public static void DeleteExpiredLocks(int configuredMinutes)
        {
            // A lock expires once LockedAt plus the configured minutes is earlier than the
            // database clock; with 30 minutes, a lock taken at 10:00 is deleted by any call made
            // after 10:30.
            string sql = "  Delete from z_Form_Locks where  DATEADD(mi, @configuredMinutes,  LockedAt)<GETDATE()";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("configuredMinutes" , configuredMinutes);
            Execute(sql, sqlParams, 0);
        }

        public static void DeleteLocksByformLockGuid(string formLockGuid)
        {
            string sql = "Delete from z_Form_Locks where LockGuid=@lockGuid";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("lockGuid", formLockGuid);
            Execute(sql, sqlParams, 0);
        }

        /// <summary>
        /// formLockObj supplies all five column values, and LockedAt is stored as given rather than
        /// read from the database clock.
        /// </summary>
        public static void AcquireNewLock(DTO_Locks formLockObj, DTO_FormsEngineForm formObject = null)
        {
           

            string sql = "";

            if (formObject?.SQLHelper != null)
            {
                // The form's SQLHelper text runs in the same batch before the insert, with every
                // $key$ token replaced by the @fk_ObjectLocatorId parameter so it can refer to the
                // row being locked.
                sql = sql + formObject.SQLHelper.Replace("$key$", "@fk_ObjectLocatorId ");
            }

            sql = sql + @" INSERT INTO [dbo].[z_Form_Locks]
                          ([LockGuid],[fk_Tablename],[fk_ObjectLocatorId],[LockedById] ,[LockedAt])
                          VALUES (@LockGuid, @fk_Tablename,@fk_ObjectLocatorId ,@LockedById,@LockedAt)
                         ";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("LockGuid" , formLockObj.LockGuid);
            sqlParams.Add("fk_Tablename", formLockObj.Fk_TableName);
            sqlParams.Add("fk_ObjectLocatorId", formLockObj.Fk_ObjectLocatorId);
            sqlParams.Add("LockedById", formLockObj.LockedById);
            sqlParams.Add("LockedAt", formLockObj.LockedAt);

            Execute(sql, sqlParams, 0);
        }

        public static void UpdateLockDetails(DTO_Locks dTO_Locks)
        {
            // Rewriting LockedAt moves the lock's expiry under DeleteExpiredLocks forward, and
            // every row with this GUID is updated.
            string sql = "Update z_Form_Locks set LockedAt=@lockedAt where LockGuid=@lockGuid";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("lockedAt", dTO_Locks.LockedAt);
            sqlParams.Add("lockGuid", dTO_Locks.LockGuid);
            Execute(sql, sqlParams, 0);

        }
    }
}
