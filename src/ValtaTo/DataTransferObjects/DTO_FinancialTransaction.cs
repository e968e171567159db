using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A financial transaction on an order, identified by its accession number.
    /// </summary>
    public class DTO_FinancialTransaction
    {
        public string accessionnumber { get; set; }
        public string transactiontype { get; set; }
    }
}
