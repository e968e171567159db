using System.Collections.Generic;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One condition of an API list request: its kind and the values it applies.
    /// </summary>
    public class Conditions
    {
        public Helper.APIConditionType conditionTypeEnum { get; set; }
        public List<string> conditionData { get; set; }
    }
}
