/*
 * Holder of a report definition as passed to the code that runs it. Its detail lists start out
 * empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A report definition to run: its details split into axes, filters and measures.
    /// </summary>
    public class DDTO_VisualUnit
    {
        /// <summary>
        /// Stays 0 until set.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string CustomSQL { get; set; }
        public string CustomDTSQL { get; set; }
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public bool BuildQuery { get; set; }
        /// <summary>
        /// These initializers let callers Add details without a null check, unless a setter or
        /// deserializer later assigns null.
        /// </summary>
        public List<DDTO_VisualUnitDetail> XAxisList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public List<DDTO_VisualUnitDetail> YAxisList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public List<DDTO_VisualUnitDetail> FilterableList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public List<DDTO_VisualUnitDetail> __ANDORFilterableList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public List<DDTO_VisualUnitDetail> MeasureList { get; set; } = new List<DDTO_VisualUnitDetail>();
    }
}
