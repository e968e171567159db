/*
 * Reads and updates MetaDataDrillThruSetColumn rows through the Query and Execute helpers
 * inherited from BaseDAL. One method finds the highest display order among a set's live columns;
 * the other sets one column's fk_ocvid by its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer;

public class MetadataDrillThruColumnDAL : BaseDAL
{
    public static void Initialize()
    {

    }

    /// <summary>
    /// Soft-deleted rows are ignored; if columns 1 and 3 remain, the result is 3. A set with no
    /// live columns makes SQL Max return NULL, so 0 comes back.
    /// </summary>
    public static int GetMDSDisplayOrder(int mdsId)
    {
        int? output = 0;
        string sql = @"select Max(DisplayOrder) from MetaDataDrillThruSetColumn 
            where MetaDataDrillThruSetId=@mdsId and DeletedOn is null";
        Dictionary<string, object> parameters = new Dictionary<string, object>() { 
            {"mdsId",mdsId },
        };

        output = Query<int?>(sql, parameters).FirstOrDefault();
        if (output.HasValue)
            return output.Value;
        else
            return 0;

    }

    /// <summary>
    /// Only the row whose Id matches is changed.
    /// </summary>
    public static void UpdateOCVMDSC(int mdsColumnId, int fk_ocvid) {

        try
        {
            string sql = @"Update MetaDataDrillThruSetColumn set fk_ocvid = @fk_ocvid where Id = @mdsColumnId";

            Dictionary<string, object> parameters = new Dictionary<string, object>() { 
                {"mdsColumnId",mdsColumnId},
                {"fk_ocvid",fk_ocvid}
            };
            Execute(sql, parameters);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}
