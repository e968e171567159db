/*
 * Can be built empty for row mapping, or through the full constructor, which also derives SecCode
 * from the enum.
 */
using System;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A feature permission (a row of AppSecurityCodes); SecCode is the HLOperation name, and the
    /// securityenum column fills SecEnum.
    /// </summary>
    public class DTO_FeatureSecurity
    {
        public DTO_FeatureSecurity() { }

        /// <summary>
        /// SecCode is set from secEnum.ToString(), so an HLOperation member named X gives "X".
        /// imagepointer is not set here and stays null.
        /// </summary>
        public DTO_FeatureSecurity(bool available, HLOperation secEnum, string secDescription, string secHelpText, bool restricted)
        {
            Available = available;
            SecEnum = secEnum;
            SecCode = secEnum.ToString();
            SecDescription = secDescription;
            SecHelpText = secHelpText;
            Restricted = restricted;
        }

        public HLOperation SecEnum { get; set; }
        /// <summary>
        /// Forwards to SecEnum, so setting it later leaves SecCode unchanged.
        /// </summary>
        public HLOperation securityenum { get { return SecEnum; } set { SecEnum = value; } }
        public string SecCode { get; set; }
        public string SecDescription { get; set; }
        public string SecHelpText { get; set; }
        public string imagepointer { get; set; }
        /// <summary>
        /// Defaults to true, so an instance that never sets Available counts as available.
        /// </summary>
        public bool Available { get; set; } = true;
        public bool Restricted { get; set; }
    }
}
