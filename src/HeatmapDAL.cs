/*
 * Returns a new, empty FIPS code dictionary for a heatmap, whatever stateSQL contains.
 */
namespace ValtaTo.DataLayer;
public class HeatmapDAL
{
    public static IDictionary<string, string> GetFIPSforHeatmap(string stateSQL)
    {
        IDictionary<string, string> fipsCodes = new Dictionary<string, string>();

        return fipsCodes;

    }



}
