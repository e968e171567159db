/*
 * Provides static helpers that probe a SQL Server schema through catalog views (tables, columns,
 * table types, default constraints, procedures, functions, views, rows, databases) and return a
 * bool, int or list. It also provides "check then act" wrappers that run caller-supplied DDL or
 * DML only when a probe says it is needed, and then probe again to report the real outcome. All
 * SQL goes through BaseDAL.Query or BaseDAL.Execute, mostly with a Dictionary of named parameters.
 * Table, column and database names are concatenated into the statement text. The Create* methods
 * at the end use these helpers to build and seed the user, role, user-type and preference tables,
 * so a rerun against an existing database only adds what is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// Answers whether a user table with the given name exists. When dbName is given, it
        /// delegates to check_table_exist_in_DB. Otherwise it searches sysobjects in the
        /// connection's current database for xtype 'U', which is a user table.
        /// </summary>
        public static bool check_table_exist(string tname, string dbName = null)
        {
            string strSQL = string.Empty;
            try
            {
                // Null and empty dbName both fall through to the current-database query, so ""
                // behaves like omitting the argument.
                if (!string.IsNullOrEmpty(dbName))
                {
                    return SchemaInitDAL.check_table_exist_in_DB(dbName, tname);
                }
                // The IF NOT EXISTS / ELSE form always produces a single scalar row, 0 or 1, so
                // the caller never has to tell "no rows" apart from "false".
                strSQL =
                    @"if not exists (select * from sysobjects where name=@tablename and xtype='U')
                              select 0
											else
											 select 1 "
                                           ;
                var parms = new Dictionary<string, object>
                {
                    { "tablename", tname }
                };

                var ltable_exist = BaseDAL.Query<int>(strSQL, parms);

                // Convert.ToBoolean maps 1 to true and 0 to false. If Query returned nothing,
                // FirstOrDefault gives 0, which also reads as false.
                var p_exist = Convert.ToBoolean(ltable_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (SqlException sqlEx)
            {
                // SQL errors are rewrapped in a FoundationsException whose message carries the
                // statement and the full SqlException text. The statement is also stored under
                // Data["SQLString"], so a handler can read it without parsing the message. Other
                // exceptions propagate to the caller.
                FoundationsException thisEx = new FoundationsException("SQL WITH BAD DATA", "We ran into issue running into following: " + strSQL + sqlEx.ToString());
                thisEx.Data["SQLString"] = strSQL;
                throw (thisEx);
            }
            catch (Exception generalEx)
            {
                throw (generalEx);
            }
        }

        /// <summary>
        /// Checks for a table in another database on the same server by reading that database's
        /// sys.tables, which lists only user tables, so no type filter is needed. The parameter
        /// order is (dbName, tname), the reverse of check_table_exist.
        /// </summary>
        public static bool check_table_exist_in_DB(string dbName, string tname)
        {
            string strSQL = string.Empty;
            try
            {
                // A database name cannot be a SQL parameter, so it is spliced in as a prefix. For
                // dbName "Stage" the query reads Stage.sys.tables. Only the table name travels as
                // @tablename.
                strSQL = @"if not exists (select * from " + dbName + @".sys.tables where name=@tablename)
                            select 0
											else
											select 1";
                var parms = new Dictionary<string, object>
                {
                    { "tablename", tname }
                };

                var ltable_exist = BaseDAL.Query<int>(strSQL, parms);

                var p_exist = Convert.ToBoolean(ltable_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (SqlException sqlEx)
            {
                // Same wrapping as in check_table_exist: the failing statement is kept both in the
                // message and in Data["SQLString"].
                FoundationsException thisEx = new FoundationsException("SQL WITH BAD DATA", "We ran into issue running into following: " + strSQL + sqlEx.ToString());
                thisEx.Data["SQLString"] = strSQL;
                throw (thisEx);
            }
            catch (Exception generalEx)
            {
                throw (generalEx);
            }
        }

        /// <summary>
        /// Drops the named table without checking first, so dropping a missing table makes SQL
        /// Server raise an error, which the catch passes on. Whatever BaseDAL.Execute returns goes
        /// through Convert.ToBoolean, so a nonzero numeric result reads as true and zero as false.
        /// </summary>
        public static bool drop_table(string tname)
        {
            try
            {
                // The name is used exactly as given, so a bracketed or schema-qualified name such
                // as dbo.X is accepted.
                string strSQL = "drop table " + tname;
                var result = BaseDAL.Execute(strSQL);

                return Convert.ToBoolean(result);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Function that checks if specified UDT (User defined type) exists in DB.
        /// </summary>
        public static bool check_UserDefinedTypes_exist(string typeName)
        {
            // Only table types match (is_table_type = 1), so a scalar alias type with the same
            // name reports false. The single 0/1 row is converted the same way as in the other
            // probes.
            try
            {
                string strSQL =
                    @"IF EXISTS (SELECT * FROM sys.types WHERE is_table_type = 1 AND name = @typename)
                            select 1
                        else
                            select 0";

                var parms = new Dictionary<string, object>
                {
                    { "typename", typeName }
                };

                var ltabletype_exist = BaseDAL.Query<int>(strSQL, parms);
                var p_exist = Convert.ToBoolean(ltabletype_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Reports whether column cname exists on table tname, using INFORMATION_SCHEMA.COLUMNS of
        /// the current database, or of dbName when that is non-empty. Matching uses table_name
        /// only, with no schema filter, so a same-named table in any schema counts.
        /// </summary>
        public static bool check_column_exist(string tname, string cname, string dbName = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(dbName))
                {
                    // check_column_exist_in_DB takes (tname, cname, dbName), unlike
                    // check_table_exist_in_DB, which puts dbName first.
                    return SchemaInitDAL.check_column_exist_in_DB(tname, cname, dbName);
                }
                // The selected @column is only a placeholder inside EXISTS. What decides the
                // result is whether any row satisfies the WHERE clause.
                string strSQL =
                    @"if not exists (select
                             @column
						from
						INFORMATION_SCHEMA.COLUMNS
               			where
               			      table_name = @tablename
               			      and column_name = @column)
                        select 0
						else
						select 1";
                var parms = new Dictionary<string, object>
                {
                    { "tablename", tname },
                    { "column", cname }
                };

                var lcolumn_exist = BaseDAL.Query<int>(strSQL, parms);
                var p_exist = Convert.ToBoolean(lcolumn_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public static bool check_column_exist_in_DB(string tname, string cname, string dbName)
        {
            try
            {
                // dbName goes in front of .INFORMATION_SCHEMA.COLUMNS, giving for example
                // Stage.INFORMATION_SCHEMA.COLUMNS. The table and column names still travel as
                // parameters.
                string strSQL =
                    @"if not exists (select
                             @column
						from
						 " + dbName +
                       @".INFORMATION_SCHEMA.COLUMNS
               			where
               			      table_name = @tablename
               			      and column_name = @column)
                        select 0
						else
						select 1";
                var parms = new Dictionary<string, object>
                {
                    { "tablename", tname },
                    { "column", cname }
                };

                var lcolumn_exist = BaseDAL.Query<int>(strSQL, parms);
                var p_exist = Convert.ToBoolean(lcolumn_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Tests for a default constraint on tname.colname whose stored definition text equals
        /// constraint exactly. SQL Server keeps definitions in normalized form, so for a column
        /// declared DEFAULT 0 the stored text is ((0)), and passing "0" returns false. Check
        /// constraints are not examined.
        /// </summary>
        public static bool check_constraint_exists(string tname, string colname, string constraint)
        {
            try
            {
                string strSQL =
                    @"if not exists(
                SELECT 
                    DefaultConstraintName = df.name,
                    df.definition
                FROM 
                   sys.default_constraints df
                INNER JOIN 
                    sys.tables t ON df.parent_object_id = t.object_id
                INNER JOIN 
                    sys.columns c ON c.object_id = df.parent_object_id AND df.parent_column_id = c.column_id
                WHERE 
                    t.Name = @tname
                   AND c.Name = @colname
                   and df.definition = @constraint
                   and df.definition IS NOT NULL)
                   select 0
                   else select 1 ";

                var parms = new Dictionary<string, object>
                {
                    { "tname", tname },
                    { "colname", colname },
                    { "constraint", constraint }
                };
                var lconstraint_exist = BaseDAL.Query<int>(strSQL, parms);
                var p_exist = Convert.ToBoolean(lconstraint_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }


        /// <summary>
        /// Lists the names of constraints that sysconstraints ties to the given column of the named
        /// user table, using the legacy sysobjects and syscolumns views. Table-level constraints
        /// carry column id 0 in sysconstraints, which matches no column, so they are not listed.
        /// </summary>
        public static List<string> check_userdefined_constraint_exists(string tname, string colname)
        {
            try
            {
                string strSQL =
                    @"Select SysObjects.[Name] As [ContraintName] 
                               From SysObjects Inner Join (Select [Name],[ID] From SysObjects Where XType = 'U') As Tab
                               On Tab.[ID] = Sysobjects.[Parent_Obj]
                               Inner Join sysconstraints On sysconstraints.Constid = Sysobjects.[ID]
                               Inner Join SysColumns Col On Col.[ColID] = sysconstraints.[ColID] And Col.[ID] = Tab.[ID]
                               where Tab.[Name] =@tname and Col.[Name]=@colname order by Col.[Name];";

                var parms = new Dictionary<string, object>
                {
                    { "tname", tname },
                    { "colname", colname }
                };
                var lconstraint_exist = new List<string>();
                lconstraint_exist = BaseDAL.Query<string>(strSQL, parms);

                return (lconstraint_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Executes arbitrary SQL and discards what BaseDAL.Execute returns. There is no catch, so
        /// errors reach the caller.
        /// </summary>
        public static void runsql(string sql)
        {
            var returnvalue = BaseDAL.Execute(sql);
        }
        /// <summary>
        /// Returns the first value Query yields as int, or 0 when nothing comes back. A real 0
        /// therefore cannot be told apart from an empty result.
        /// </summary>
        public static int runsql_returnValue(string sql)
        {
            int returnvalue = 0;
            returnvalue = BaseDAL.Query<int>(sql).FirstOrDefault();

            return (returnvalue);
        }
        /// <summary>
        /// String counterpart of runsql_returnValue. With no row, FirstOrDefault makes the result
        /// null.
        /// </summary>
        public static string runsql_returnStringValue(string sql)
        {
            string result = BaseDAL.Query<string>(sql).FirstOrDefault();

            return (result);
        }

        //  Runs the given SQL to create the column if it does not exist yet
        public static bool check_add_column(string tname,
                                                        string cname,
                                                        string sql)
        {
            // The column is looked up before and after running sql, so the result reflects the
            // real outcome. It is true if the column already existed or the statement created it,
            // and false if sql ran without adding cname. The lookup has the same schema-blind
            // matching as check_column_exist.
            bool colexists = SchemaInitDAL.check_column_exist(tname, cname);
            if (!colexists)
            {
                var result = BaseDAL.Execute(sql);
                colexists = SchemaInitDAL.check_column_exist(tname, cname);
            }
            return (colexists);
        }

        /// <summary>
        /// Mirror of check_add_column: sql runs only while cname exists, and the method returns
        /// true when the column is absent afterwards. If the column is present and sql drops it,
        /// the second check gives false and the method returns true. If it was already absent, it
        /// returns true without running sql.
        /// </summary>
        public static bool check_Delete_column(string tname,
                                                        string cname,
                                                        string sql)
        {
            bool result = SchemaInitDAL.check_column_exist(tname, cname);
            if (result)
            {
                BaseDAL.Execute(sql);
                result = SchemaInitDAL.check_column_exist(tname, cname);
            }
            return !result;
        }
        /// <summary>
        /// Insert-if-missing keyed on one column value. It checks tname.cname = value, runs sql
        /// with the optional sqlParams only when no row matches, then checks again. The result is
        /// true when a matching row exists at the end, so if sql does not produce that key row the
        /// method returns false.
        /// </summary>
        public static bool check_insert_row_exist(string tname,
                                                       string cname,
                                                       string value,
                                                       string sql, Dictionary<string, object> sqlParams = null)
        {
            bool rowexists = SchemaInitDAL.check_row_exist(tname, cname, value);
            if (!rowexists)
            {
                var result = BaseDAL.Execute(sql, sqlParams);
                rowexists = SchemaInitDAL.check_row_exist(tname, cname, value);
            }
            return (rowexists);
        }

        /// <summary>
        /// Runs sql only when a row with cname = value already exists. It returns that pre-run
        /// existence, not the outcome of the statement, and does not check again.
        /// </summary>
        public static bool check_update_row_exist(string tname,
                                                       string cname,
                                                       string value,
                                                       string sql)
        {
            bool rowexists = SchemaInitDAL.check_row_exist(tname, cname, value);
            if (rowexists)
            {
                var result = BaseDAL.Execute(sql);
            }
            return (rowexists);
        }

        /// <summary>
        /// Inserts through ExecuteAndReturnIdentity only when no matching row exists, and returns
        /// the id that call yields. When the row is already there it returns -1 without looking up
        /// its id, so callers must read -1 as "already present".
        /// </summary>
        public static int check_insert_row_exist_return_rowid(string tname,
                                                     string cname,
                                                     string value,
                                                     string sql)
        {
            int rowId = -1;
            bool rowexists = SchemaInitDAL.check_row_exist(tname, cname, value);
            if (!rowexists)
            {
                rowId = BaseDAL.ExecuteAndReturnIdentity(sql);
            }
            return (rowId);
        }

        public static bool check_row_exist(string tname,
                                   string cname,
                                   string value)
        {
            try
            {
                string strSQL = @"
                            select 1 from " + tname + " where " + cname + " = @value";
                var parms = new Dictionary<string, object>
                {
                    { "value", value ?? string.Empty }
                };

                var lexist = BaseDAL.Query<int>(strSQL, parms);
                // An empty result gives FirstOrDefault 0 and therefore false. Any matching row
                // gives 1 and therefore true, however many rows match.
                var p_exist = Convert.ToBoolean(lexist.FirstOrDefault());

                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Two-column form of check_row_exist: true only when a single row matches both cname1 =
        /// value1 and cname2 = value2. Null values become empty strings the same way.
        /// </summary>
        public static bool check_row_combo_exist(string tname,
                                   string cname1,
                                   string value1,
                                   string cname2,
                                   string value2)
        {
            try
            {
                string strSQL = @"
                            select 1 from " + tname + " where " + cname1 + " = @value1" +
                                                                " AND " + cname2 + " = @value2";
                var parms = new Dictionary<string, object>
                {
                    { "value1", value1 ?? string.Empty },
                    { "value2", value2 ?? string.Empty }
                };
                var lexist = BaseDAL.Query<int>(strSQL, parms);
                var p_exist = Convert.ToBoolean(lexist.FirstOrDefault());
                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// Queries the sys.objects to see if a sql sub/stored procedure exists with name specified
        public static bool check_sub_procedure_exist(string spname)
        {
            // Resolves spname with OBJECT_ID, so a schema-qualified name such as dbo.MyProc works,
            // while a bare name resolves against the caller's default schema. Types P and PC cover
            // T-SQL and CLR stored procedures.
            try
            {
                string strSQL =
                    @"IF NOT EXISTS ( SELECT  *
                                FROM    sys.objects
            					WHERE   object_id = OBJECT_ID(@spname)
            					        AND type IN ( N'P', N'PC' ) ) 
            					SELECT 0
								ELSE
								select 1";

                var parms = new Dictionary<string, object>
                {
                    { "spname", spname },
                };

                var lsp_exist = BaseDAL.Query<int>(strSQL, parms);

                var p_exist = Convert.ToBoolean(lsp_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// For user defined functions
        public static bool check_create_sqludf(string fnname, string createsql)
        {
            // Runs createsql only when fnname is not found, then always checks again. If the
            // function is still missing it throws with the name and the script, so this method
            // never returns false. The script must create an object that OBJECT_ID(fnname) can
            // resolve.
            bool found = SchemaInitDAL.check_sqludf_function_exist(fnname);

            if (!found)
            {
                BaseDAL.Execute(createsql);
            }
            found = SchemaInitDAL.check_sqludf_function_exist(fnname);
            if (!found)
            {
                throw new Exception("BOOTSTRAP ERROR STOP STOP - Cannot Create SQL UDF " + fnname + "::::" + createsql);
            }
            return (found);
        }

        public static bool check_sqludf_function_exist(string fnname)
        {
            try
            {
                string strSQL =
                    @"IF NOT EXISTS ( SELECT  *
                                FROM    sys.objects
            					WHERE   object_id = OBJECT_ID(@spname)
            					        AND type IN ( N'FN', N'IF', N'TF', N'FS', N'FT' ) ) 
            					SELECT 0
								ELSE
								select 1";

                var parms = new Dictionary<string, object>
                {
                    { "spname", fnname },
                };

                var lsp_exist = BaseDAL.Query<int>(strSQL, parms);

                var p_exist = Convert.ToBoolean(lsp_exist.FirstOrDefault());

                return (p_exist);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Counts views with the given name in sys.views of the current database, and any count
        /// above zero gives true. The match is on the bare name, so a schema-qualified vwname is
        /// not found.
        /// </summary>
        public static bool check_view_exists(string vwname)
        {
            string strSQL = "select count(name) FROM sys.views where name = @vwName";

            var parms = new Dictionary<string, object>
            {
                { "vwname", vwname },
            };

            var existView = BaseDAL.Query<int>(strSQL, parms);

            bool viewExist = (existView.FirstOrDefault() > 0) ? true : false;

            return viewExist;
        }


        /// <summary>
        /// Returns max(Id) of dbo.MetaDataDrillThruSet, or 0 when Query yields no value.
        /// </summary>
        public static int check_maxId_DrillThruSet()
        {
            string strSQL = "select max(Id) FROM dbo.MetaDataDrillThruSet";

            var results = BaseDAL.Query<int>(strSQL).FirstOrDefault();

            return results;
        }

        /// <summary>
        /// Returns the Id of the first row whose HLSysType matches, or 0 when none does. A null
        /// argument is sent as an empty string.
        /// </summary>
        public static int check_Id_DrillThruSet(string HLSysType)
        {
            string strSQL = "select Id FROM dbo.MetaDataDrillThruSet where HLSysType=@HLSysType";

            var parms = new Dictionary<string, object>
            {
                { "HLSysType", HLSysType ?? string.Empty },
            };

            var results = BaseDAL.Query<int>(strSQL, parms).FirstOrDefault();

            return results;
        }

        /// <summary>
        /// Returns FieldKey for the first MetaDataField row with this ColumnName, or 0 when none
        /// matches. Unlike check_Id_DrillThruSet, a null ColumnName is passed through as is.
        /// </summary>
        public static int check_fieldKey_MetaDataField(string ColumnName)
        {
            string strSQL = "select FieldKey FROM dbo.MetaDataField where ColumnName= @ColumnName";

            var parms = new Dictionary<string, object>
            {
                { "ColumnName", ColumnName },
            };

            var results = BaseDAL.Query<int>(strSQL, parms).FirstOrDefault();

            return results;
        }


        /// <summary>
        /// Always recreates the view: it drops it if check_view_exists finds it, then runs sql,
        /// which must create a view named vwname, and reports whether that view exists afterwards.
        /// Pass a bare name, since the existence check compares against sys.views.name.
        /// </summary>
        public static bool check_drop_create_view(string vwname, string sql)
        {
            if (SchemaInitDAL.check_view_exists(vwname))
            {
                string strSQL = "DROP VIEW " + vwname;
                BaseDAL.Execute(strSQL);
            }
            BaseDAL.Execute(sql);
            return SchemaInitDAL.check_view_exists(vwname);
        }
        /// <summary>
        /// Creates a confirming dimension table if it doesn't already exist and then
        /// does an insert with Unknown, Reserved as FriendlyName and ETLMatchValue
        /// </summary>
        /// <param name="dimension">Name of the dimension; the table is named dim_ followed by it</param>
        /// <returns>True when both the Unknown and the Reserved rows exist</returns>
        public static bool check_create_confirming_dimension_table(string dimension)
        {
            // For dimension "Region" the table is dim_Region. The name is bracketed in the CREATE
            // but used unbracketed in the INSERT and in the row probes.
            string lproposedtablename = "dim_" + dimension;
            bool retvalue = false;
            try
            {
                // IDENTITY(-1, 1) starts key numbering at -1, so rows inserted into a new table
                // get keys from -1 upward.
                string lsql = @"SET ANSI_NULLS ON
                        CREATE TABLE [dbo].[" + lproposedtablename + @"]
                        	([_key] [int] IDENTITY(-1, 1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128),
	                        [ETLMatchValue] [nvarchar](128),
                        	[ETLOutputKey] [int], 
                        	[Available] [bit])";

                SchemaInitDAL.check_create_table(lproposedtablename, lsql);

                lsql = @"INSERT INTO " + lproposedtablename + @" (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) ";
                lsql += " VALUES ('Unknown', 'Unknown', '1' ), ('Reserved', 'Reserved', '1') ";

                // The guard keys on the Unknown row alone. When that row exists, the whole two-row
                // INSERT is skipped, and the return value then depends on whether Reserved is
                // already present.
                SchemaInitDAL.check_insert_row_exist(lproposedtablename,
                    "FriendlyName",
                    "Unknown",
                    lsql);
                retvalue = ((SchemaInitDAL.check_row_exist(lproposedtablename,
                    "FriendlyName",
                    "Unknown")
                    && (SchemaInitDAL.check_row_exist(lproposedtablename,
                    "FriendlyName",
                    "Reserved"))));
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the probes, is reported through
                // ErrorHandler.AppHandleError under "Bootstrap". It is then rethrown with the
                // dimension name, and the original exception is kept as InnerException.
                ErrorHandler.AppHandleError(ex, "Bootstrap");
                throw new Exception("Error creating Confirming Dimension: " + dimension, ex);
            }
            return retvalue;
        }

        /// <summary>
        /// Returns true when sys.databases lists dbName. Any exception yields false, so false means
        /// "not found or could not be checked". A null dbName is sent as an empty string.
        /// </summary>
        public static bool check_database_exists(string dbName)
        {
            try
            {
                string sql = @"Select name from sys.databases where Name=@dbName";
                var parms = new Dictionary<string, object>
                {
                    { "dbName", dbName ?? string.Empty },
                };
                if (!string.IsNullOrEmpty(BaseDAL.Query<string>(sql, parms).FirstOrDefault()))
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates and seeds UserTypes only when the table is missing. An existing table, even an
        /// empty one, is left alone and not reseeded.
        /// </summary>
        public static void CreateUserTypeTable()
        {
            bool isUserTypeTableExist = SchemaInitDAL.check_table_exist("UserTypes");
            if (!isUserTypeTableExist)
            {
                BaseDAL.Execute(@"
                            SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            CREATE TABLE [dbo].[UserTypes](
	                            [Id]  [int] IDENTITY(1,1) NOT NULL,
	                            [Name] [nvarchar](20) NOT NULL,
	                            [Description] [nvarchar](250) NOT NULL,
                                CONSTRAINT [PK_UserTypes] PRIMARY KEY CLUSTERED 
                            (
	                            [Id] ASC
                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                            ) ON [PRIMARY]
                 ");

                // All four types go in a single INSERT. A non-positive result from Execute counts
                // as failure and stops bootstrap with an exception.
                if (BaseDAL.Execute(@"INSERT INTO UserTypes (Name, Description)
                                                     VALUES
                                                           ('system-admin', 'Foundations System Administrator'),
	                                                       ('customer-admin', 'Customer IT Administrator'),
	                                                       ('power-user', 'Power User'),
	                                                       ('simple-user', 'Regular User')
                                                        ")
                    <= 0)
                {
                    throw new Exception("BOOTSTRAP ERROR, Cannot Insert User Types, STOP STOP");
                }
            }
        }

        public static void CreateRoleSecurityTables()
        {
            string aTable = "AppRoleSecMap";
            bool isExist = SchemaInitDAL.check_table_exist(aTable);
            // On an existing AppRoleSecMap it adds seccode and secenum only when they are absent.
            // Otherwise it creates the table with both columns. No rows are seeded either way.
            if (isExist)
            {
                SchemaInitDAL.check_add_column(aTable, "seccode",
                                               " alter table AppRoleSecMap add seccode varchar(64) NULL ");
                // A NOT NULL column added to a populated table needs the DEFAULT, so that existing
                // rows receive -1.
                SchemaInitDAL.check_add_column(aTable, "secenum",
                                              " alter table AppRoleSecMap add secenum int NOT NULL DEFAULT (-1) ");
            }
            else
            {
                BaseDAL.Execute(@" 
                            SET ANSI_NULLS ON 
                            SET QUOTED_IDENTIFIER ON 
                            CREATE TABLE [dbo].[AppRoleSecMap]( 
                                [_key] [int] IDENTITY(1,1) NOT NULL, 
                                [fk_role] [int] NOT NULL, 
                                [secenum] int NOT NULL DEFAULT (-1),
                                [seccode] varchar(64) NOT NULL
                            ) ON [PRIMARY] 
                            ");
            }
        }

        /// <summary>
        /// Creates Roles and inserts the five base roles only when the table is new. Then, on every
        /// run, it adds each later role only if no row with that Name exists, and adds IsRestricted
        /// when absent. IDENTITY(0,1) numbers a new table's rows from 0 upward.
        /// </summary>
        public static void CreateRolesTable()
        {
            bool isRoleTableExist = SchemaInitDAL.check_table_exist("Roles");

            string roleInsertSQL = "";
            if (!isRoleTableExist)
            {
                BaseDAL.Execute(@"
                            SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            CREATE TABLE [dbo].[Roles](
	                            [Id] [int] IDENTITY(0,1) NOT NULL,
	                            [Name] [nvarchar](50) NOT NULL,
	                            [Sequence] [int] NOT NULL,
	                            [AutoApprove] [bit] NULL,
	                            [Available] [bit] NULL,
                                [IsRestricted] [bit] NOT NULL DEFAULT (0),
                                CONSTRAINT [PK_Roles] PRIMARY KEY CLUSTERED 
                            (
	                            [Id] ASC
                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                            ) ON [PRIMARY]                 
                            ");

                roleInsertSQL = @"INSERT INTO Roles (Name, Sequence, AutoApprove, Available)
                                                     VALUES
                                                           ('FoundationsSystemAdmin', -1, 0, 1),
                                                           ('IT Administrator', 1, 0, 1),
                                                           ('Management', 5, 0, 1),
                                                           ('Physician', 10, 0, 1),
                                                           ('Nurse', 15, 0, 1)
                                                        ";
                // As in CreateUserTypeTable, a non-positive result from Execute stops bootstrap
                // with an exception.
                if (BaseDAL.Execute(roleInsertSQL) <= 0)
                {
                    throw new Exception("BOOTSTRAP ERROR, Cannot Insert Roles, STOP STOP");
                }
            }


            // These guarded inserts also run right after the table is created, so new and existing
            // databases end up with the same additional roles.
            roleInsertSQL = @"INSERT INTO Roles (Name, Sequence, AutoApprove, Available)
                                                     VALUES
                                                           ('OpenID SimpleUser', 99, 1, 0)
                                                        ";
            SchemaInitDAL.check_insert_row_exist("Roles", "Name", "OpenID SimpleUser", roleInsertSQL);

            string sql = @"
                               INSERT INTO Roles (Name, Sequence, AutoApprove, Available)
                                                     VALUES
                                                           ('PowerUser', 20, 0, 1);";
            SchemaInitDAL.check_insert_row_exist("Roles", "Name", "PowerUser", sql);

            sql = @"
                               INSERT INTO Roles (Name, Sequence, AutoApprove, Available)
                                                     VALUES
                                                           ('CustomerAdmin', 25, 0, 1);";
            SchemaInitDAL.check_insert_row_exist("Roles", "Name", "CustomerAdmin", sql);

            string sql1 = @"ALTER TABLE [dbo].[Roles]

                                      ADD [IsRestricted] [bit] NOT NULL DEFAULT 0;";
            // IsRestricted is already in the CREATE statement, so this call only acts on a Roles
            // table that lacks the column.
            SchemaInitDAL.check_add_column("Roles", "IsRestricted", sql1);
        }

        /// <summary>
        /// Builds the user tables in order: Users, then columns an existing Users table may lack,
        /// then UserPreferences with its DeveloperMode column, then the two fixed user rows, then
        /// UserAttributes and UserDashBoard. Every step goes through a check_* helper, so the
        /// method can run again against an existing database.
        /// </summary>
        public static void CreateUserTable()
        {

            // IDENTITY(-1,1) starts Users numbering at -1, the id the Unknown seed row sets
            // explicitly below. DisplayName is computed from FirstName and LastName. The trailing
            // ALTER in the same batch adds a named default for LastPasswordUpdatedOn.
            string lsql = @"    SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                CREATE TABLE [dbo].[Users](
	                [Id] [int] IDENTITY(-1,1) NOT NULL,
	                [EmailAddress] [nvarchar](100) NOT NULL,
	                [EmailGuid] [nvarchar](250) NOT NULL,
	                [FirstName] [nvarchar](50) NOT NULL,
	                [LastName] [nvarchar](50) NOT NULL,
	                [Password] [nvarchar](250) NOT NULL,
	                [UserStatus] [nvarchar](20) NOT NULL,
	                [RoleId] [int] NOT NULL,
	                [UserTypeId] [int] NOT NULL,
	                [NationalProviderID] [nvarchar](15) NULL,
	                [OrganizationName] [nvarchar](100) NULL,
	                [CreatedOn] [datetime] NOT NULL,
	                [ConfirmedOn] [datetime] NULL,
	                [ApprovedOn] [datetime] NULL,
	                [ApprovedComment] [text] NULL,
	                [RejectedOn] [datetime] NULL,
	                [RejectedComment] [text] NULL,
	                [DeletedOn] [datetime] NULL,
	                [DeletedComment] [text] NULL,
	                [LastUpdatedOn] [datetime] NULL,
	                [LastSignInOn] [datetime] NULL,
	                [SessionId] [nvarchar](250) NULL,
	                [REMOVE_GroupId] [int] NULL,
	                [ProviderId] [int] NULL,
	                [LastNotificationVisitOn] [datetime] NULL,
	                [AllowDataExport] [bit] NULL,
	                [LastPasswordUpdatedOn] [datetime] NOT NULL,
	                [AllowPatientLookup] [bit] NULL,
	                [AllowDataFix] [bit] NULL,
	                [AllowUserNote] [bit] NULL,
	                [AllowActivePanel] [bit] NULL,
	                [DomainSlashUserid] [nvarchar](50) NULL,
	                [LastAccessedOn] [datetime] NULL,
                    [Available] [bit] NOT NULL DEFAULT ((1)),
                    [DisplayName]  AS (([FirstName]+' ')+[LastName]),
                    [ExternalUserId] [varchar](48),
                    [ExternalUserEmail] [varchar](48),
                    [dur_lastsignin_to_today] [int] NULL,
                    [ForceUserToChangePassword] bit not null DEFAULT(0),
                    [DisplayMode] int not null DEFAULT(1),
                    [FailedLoginAttempts] int not null DEFAULT(0),
                    [LockedTime] [datetime] NULL
                    CONSTRAINT [PK_Users] PRIMARY KEY CLUSTERED 
                    (
	                    [Id] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                ALTER TABLE [dbo].[Users] ADD  CONSTRAINT [DF_Users_LastPasswordUpdatedOn]  DEFAULT ('2012-09-15 20:23:24.780') FOR [LastPasswordUpdatedOn] ";
            SchemaInitDAL.check_create_table("Users", lsql);
            // These ALTERs add columns an existing Users table may lack. On a table just created
            // from the statement above, SessionId, FailedLoginAttempts and LockedTime already
            // exist, so only ReleasePopupShown gets added.
            string sql = @"ALTER TABLE [dbo].[Users]

                                      ADD [ReleasePopupShown] [bit] NOT NULL DEFAULT 1;";
            SchemaInitDAL.check_add_column("Users", "ReleasePopupShown", sql);
            sql = @"ALTER TABLE [dbo].[Users]
                                      ADD [SessionId] nvarchar(250) NULL;";
            SchemaInitDAL.check_add_column("Users", "SessionId", sql);
            sql = @"ALTER TABLE [dbo].[Users]
                                ADD [FailedLoginAttempts] INT NOT NULL DEFAULT 0;";
            SchemaInitDAL.check_add_column("Users", "FailedLoginAttempts", sql);
            sql = @"ALTER TABLE [dbo].[Users]
                                ADD [LockedTime] DATETIME NULL;";
            SchemaInitDAL.check_add_column("Users", "LockedTime", sql);

            lsql = @"  CREATE TABLE [dbo].[UserPreferences](
	                [Id] [int] NOT NULL,
	                [ShowFirstTimeHelpWorkspace] [char](1) NOT NULL,
	                [CurrentDashBoardId] [int] NOT NULL,
	                [TempVUNumber] [int] NOT NULL,
	                [EmailSummaryReport] [char](1) NOT NULL,
	                [EmailNewNotes] [char](1) NOT NULL,
	                [EmailNewDictValues] [char](1) NOT NULL,
	                [EmailListenerActivity] [char](1) NOT NULL,
	                [MostRecentSiteCode] [nvarchar](10) NULL,
                    [UserFavWorkspace] [nvarchar](100) NOT NULL DEFAULT 'home',
                    [DeveloperMode] [bit] NOT NULL DEFAULT 0
                CONSTRAINT [PK_UserPreferences] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]                
                ";
            // UserPreferences.Id has no IDENTITY, so rows need an explicit Id supplied by whoever
            // inserts them.
            SchemaInitDAL.check_create_table("UserPreferences", lsql);

            sql = @"ALTER TABLE [dbo].[UserPreferences]
                                      ADD [DeveloperMode] [bit] NOT NULL DEFAULT 0;";
            SchemaInitDAL.check_add_column("UserPreferences", "DeveloperMode", sql);

            // IDENTITY_INSERT is turned on so the row gets the fixed Id -1, and turned off in the
            // same batch because only one table per session may have it on. RoleId 0 and
            // UserTypeId 1 equal the identity seeds of Roles and UserTypes. The insert is keyed on
            // EmailAddress, so reruns skip it.
            string sqlInitUser = @"
                                SET IDENTITY_INSERT Users ON;
                                INSERT INTO Users 
                                (Id,EmailAddress, EmailGuid, FirstName, LastName, Password, UserStatus, RoleId, UserTypeId
                                , CreatedOn, ConfirmedOn, ApprovedOn) 
								 VALUES (-1,
								 'unknown@vendor.example', 'Unknown', 'Unknown', ' ', 'to-be-reset', 'Approved', 0, 1, 
                             getdate(), getdate(), getdate()); SET IDENTITY_INSERT Users OFF;SELECT CAST(scope_identity() AS INT)";

            SchemaInitDAL.check_insert_row_exist("Users", "EmailAddress", "unknown@vendor.example", sqlInitUser);

            // Same pattern for the system administrator row, which gets the fixed Id 1 and the
            // same RoleId and UserTypeId.
            sqlInitUser = @" SET IDENTITY_INSERT Users ON;
                            INSERT INTO Users 
                                (Id,EmailAddress, EmailGuid, FirstName, LastName, Password, UserStatus, RoleId, UserTypeId
                                , CreatedOn, ConfirmedOn, ApprovedOn) 
								 VALUES (1, 
								 'sysadmin@vendor.example', 'InternalSysAdmin', 'SystemAdmin', 'ValtaTo', 'to-be-reset', 'Approved', 0, 1, 
                             getdate(), getdate(), getdate()); SET IDENTITY_INSERT Users OFF; SELECT CAST(scope_identity() AS INT)";
            SchemaInitDAL.check_insert_row_exist("Users", "EmailAddress", "sysadmin@vendor.example", sqlInitUser);

            lsql = @"CREATE TABLE [dbo].[UserAttributes](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [UserId] [int] NOT NULL,
	                                [MetaDataId] [int] NOT NULL,
	                                [MetaDataValueId] [int] NOT NULL,
	                                [KeyValue] [bigint] NULL,
                                 CONSTRAINT [PK_UserAttributes] PRIMARY KEY CLUSTERED 
                                (
	                                [Id] ASC
                                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                ) ON [PRIMARY]";
            // UserAttributes and UserDashBoard are created only when missing. No ALTER calls
            // follow for them, so an existing copy is left as it is.
            SchemaInitDAL.check_create_table("UserAttributes", lsql);

            lsql = @"SET ANSI_NULLS ON
                                    SET QUOTED_IDENTIFIER ON
                                    CREATE TABLE [dbo].[UserDashBoard](
	                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                    [UserId] [int] NOT NULL,
	                                    [DashBoardId] [int] NOT NULL,
	                                    [DisplayOrder] [int] NOT NULL,
	                                    [ShareType] [nvarchar](15) NOT NULL,
	                                    [SharedBy] [int] NOT NULL,
	                                    [SharedOn] [datetime] NOT NULL,
	                                    [LastAccessedOn] [datetime] NULL,
                                        [rgborname_color] [varchar] (128) NULL
                                     CONSTRAINT [PK_UserDashBoard] PRIMARY KEY CLUSTERED 
                                    (
	                                    [Id] ASC
                                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                    ) ON [PRIMARY]";
            SchemaInitDAL.check_create_table("UserDashboard", lsql);
        }
    }
}
