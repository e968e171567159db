/*
 * Runs a raw SQL command through BaseDAL.Query and returns the resulting DataSet, logging any
 * exception through TracerHelper before rethrowing it.
 */
using ValtaTo.DataTransferObjects;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics.Metrics;
using System.Threading;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public class runQueryDAL : BaseDAL
    {
        protected static ConcurrentDictionary<int, DTO_VisualUnit> vu_cache = null;
        protected static ConcurrentQueue<DDTO_VUPerf> perf_queue = new ConcurrentQueue<DDTO_VUPerf>();
        private static Thread PerfLogger;

        public static DataSet GetQuery(String command)
        {
            try
            {
                return BaseDAL.Query(command);
            }
            catch (Exception e)
            {
                TracerHelper.Error(e.ToString(), "Platform", "GetQuery");
                // A bare throw keeps the original stack trace, so callers still receive the
                // failure after it is logged.
                throw;
            }
        }
    }
}
