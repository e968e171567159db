/*
 * Makes sure a stored procedure named SP_HLMaintenance exists and offers a way to run it.
 * Initialize creates a placeholder body that only prints a message, and only when the procedure is
 * absent, so an existing one is never replaced. ExecuteHLMaintenance runs the procedure and logs
 * any exception instead of rethrowing it.
 */
using ValtaTo.Utilities;
using System;

namespace ValtaTo.DataLayer
{
    public class CleanUpDAL : BaseDAL
    {

        public static void Initialize()
        {

            CreateHLMaintenanceSP();

        }

        private static void CreateHLMaintenanceSP()
        {
            bool procedureExists = (SchemaInitDAL.check_sub_procedure_exist("SP_HLMaintenance"));
            if (procedureExists == false)
            {
                string query = @"CREATE PROCEDURE [dbo].[SP_HLMaintenance] 
                        AS
                        BEGIN
	                    Print 'Please update the SP'
                        END";


                BaseDAL.Execute(query);
            }
        }


        public static void ExecuteHLMaintenance()
        {

            try
            {
                RunStoredProcedure("SP_HLMaintenance");
            }
            catch (Exception ex)
            {
                TracerHelper.Error("Exception in HLMaintenance: " + ex.InnerException, "Platform", "ExecuteHLMaintenance");
            }
        }



    }
}
