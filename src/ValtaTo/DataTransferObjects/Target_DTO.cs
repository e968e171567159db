/*
 * Carries a stored Target row as plain numbers, where DTO_Target uses the TargetType enum and a
 * float value.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One row of Target as stored.
    /// </summary>
    public class Target_DTO
    {
        public int Id { get; set; }
        public int TargetType { get; set; }
        public double TargetValue { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        /// <summary>
        /// Read as Helper.CalculationInputType: 1 (BusinessParameter) means TargetValue holds a
        /// parameter id, not the value itself.
        /// </summary>
        public int TargetInputType { get; set; }
    }
}
