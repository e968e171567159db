/*
 * Manages the z_DFX_ChangeLog table, which records field value changes. Initialize creates the
 * table if it is missing, and insertDFXLogEntry appends one row per change through
 * BaseDAL.Execute. Initialize has to run first, or the insert has no table to write to.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
	public class DFXDAL : BaseDAL
	{
		/// <summary>
		/// Errors from the schema checks and from table creation are passed to ErrorHandler rather
		/// than thrown, so startup carries on even if the change log cannot be created.
		/// </summary>
		public static void Initialize()
		{
            try
            {
                string str_sql = "";
                bool bool_fact = SchemaInitDAL.check_table_exist("z_dim_closuredevice");
                bool bool_fact_1 = SchemaInitDAL.check_table_exist("z_dim_intracoronary_device");      
                bool bool_fact2 = SchemaInitDAL.check_table_exist("z_dim_closuredevice");

                //Change Log
                str_sql= @"CREATE TABLE [dbo].[z_DFX_ChangeLog](
	                    [_key] [bigint] IDENTITY(1,1) NOT NULL,
	                    [fk_user] [int] NOT NULL,
	                    [Subjectcontextstring] [varchar](50) NOT NULL,
	                    [Subjectcontextkey] [varchar](50) NOT NULL,
	                    [oldvalue] [nvarchar](max) NULL,
	                    [newvalue] [nvarchar](max) NULL,
	                    [MetadataId] [int] NULL,
	                    [fieldname] [varchar](50) NULL,
	                    [fieldId] [int] NULL,
	                    [formSectionName] [varchar](50) NULL,
	                    [formSectionId] [int] NULL,
	                    [rootcontextstring] [varchar](50) NULL,
	                    [rootcontextkey] [varchar](50) NULL,
	                    [rootcontextgroup] [varchar](50) NULL,
	                    [formtype] [varchar](50) NULL
                    ) ON [PRIMARY]";
                // SchemaInitDAL.check_create_table receives the table name together with the full
                // CREATE statement.
                SchemaInitDAL.check_create_table("z_DFX_ChangeLog", str_sql);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "error with DFX initialization");
			}
		}



		/// <summary>
		/// Both userContext and changeContext are read before the query runs, so neither may be
		/// null.
		/// </summary>
		public static void insertDFXLogEntry(DTO_User userContext, DTO_DFXLogContext changeContext, string oldValue, string newValue)
		{
			// Only five columns are written. The _key column comes from the IDENTITY seed, and the
			// metadata, field, section, root context and formtype columns stay NULL.
			string sqlString = @"INSERT INTO z_DFX_ChangeLog
           			(fk_user
           			,Subjectcontextstring
           			,Subjectcontextkey
           			,oldvalue
           			,newvalue) 
                               VALUES   
           				(@Userid
           				,@Subjectcontextstring
           				,@Subjectcontextkey
           				,@oldvalue
           				,@newvalue)";
			// Dictionary keys are given without the @ prefix that the SQL text uses.
			var sqlparams = new Dictionary<string, object>
				{
					{"UserId",userContext.Id },
					{"Subjectcontextstring",changeContext.Subjectcontextstring },
					{"Subjectcontextkey",changeContext.Subjectcontextkey },
					{"oldvalue",oldValue },
					{"newvalue",newValue }
				};

			int NumberOfRows = BaseDAL.Execute(sqlString, sqlparams);
		}
	}
}
