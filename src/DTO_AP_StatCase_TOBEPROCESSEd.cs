/*
 * Extends DTO_AP_StatCase with the details of an action taken on the case: the action, its time,
 * the reason, a new accession number and the acting user.
 */
using System;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    public class DTO_AP_StatCase_TOBEPROCESSEd : DTO_AP_StatCase
    {
        public int deleterkey { get; set; }
        public string? newaccessionnumber { get; set; }
        public string? action { get; set; }
        public DateTime ts_action { get; set; }
        public string? reason { get; set; }
        public DTO_User actiontakerobject { get; set; } = null;
    }
}
