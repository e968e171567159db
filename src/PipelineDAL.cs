/*
 * Reads PipelineConfig rows and runs a named stored procedure with timing and trace logging.
 * GetPipelineProcedure returns only rows flagged Available, while GetPipelineProcedures returns
 * every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Diagnostics;

namespace ValtaTo.DataLayer
{
    public class PipelineDAL :BaseDAL
    {
        /// <summary>
        /// Delegates to SchemaInitDAL to set up the pipeline procedures schema.
        /// </summary>
        public static void Initialize(string moreinfo)
        {
            ValtaTo.DataLayer.SchemaInitDAL.Initialize_PipelineProceduresSchema();
        }

       

        public static List<DTO_PipelineProcedures> GetPipelineProcedures()
        {
            var query = @"select *  from  PipelineConfig";
                     
               Dictionary<string, Object> parms = new Dictionary<string, object>{
            };
            return Query<DTO_PipelineProcedures>(query, parms).ToList();
        }

        public static DTO_PipelineProcedures GetPipelineProcedure(string procedureName)
        {
            string query = @"select *  from  PipelineConfig where Available=1 and ProcedureName=@ProcedureName;";
            Dictionary<string, Object> parms = new Dictionary<string, object>{
             {"ProcedureName",procedureName}
            };
            // Null when no available row has that procedure name.
            return Query<DTO_PipelineProcedures>(query, parms).FirstOrDefault();
        }



        /// <summary>
        /// Runs procName with no parameters and logs the elapsed time under "Platform" on both
        /// success and failure. After the error entry is written, throw rethrows the original
        /// exception with its stack intact.
        /// </summary>
        public static void RunPipelineStoredProcedure(string procName)
        {

            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
               
                var parms = new Dictionary<string, object>{
                }; 
               RunStoredProcedure(procName,parms);
                sw.Stop();
                TracerHelper.Info($"Success-RunProcedure:ProcName-{procName}:TimeTaken-{sw.Elapsed.ToString()}", "Platform", "RunPipelineStoredProcedure");
            }
            catch (Exception ex)
            {
                var error = ex.ToString();
                sw.Stop();
                TracerHelper.Error($"Exception-RunProcedure:ProcName-{procName}:TimeTaken-{sw.Elapsed.ToString()}:Exception-{error}", "Platform", "RunPipelineStoredProcedure");


                throw;
            }
        }
    }
}
