/*
 * Data contract for a stock transaction's header, passed between client and server by DataContract
 * serialization. TransactionType gives its kind. Both ends of the movement are given as location
 * and address numbers alongside loaded objects. The staff member who sold it travels as a number,
 * as a full member and as a search result. Its lines, documents, a version number and the audit
 * number go with it.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Staff;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Products
{
    /// <summary>A stock movement (receipt, transfer, write-off, manual sale, order) between locations; saved until it is posted.</summary>
    [DataContract]
    public class DOProductTransaction
    {
        [DataMember] public int ProductTransactionID { get; set; }
        [DataMember] public ProductTransactionType TransactionType { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public DateTime PostedDate { get; set; }
        /// <summary>
        /// The location numbers and the loaded location objects are separate members, and nothing
        /// in this class keeps them in step, so code that changes one must set the other.
        /// </summary>
        [DataMember] public int LocationFromID { get; set; }
        [DataMember] public DOProductLocation LocationFromObject { get; set; }
        [DataMember] public DOContactDetail LocationFromAddressObject { get; set; }
        [DataMember] public int LocationToID { get; set; }
        [DataMember] public DOProductLocation LocationToObject { get; set; }
        [DataMember] public DOContactDetail LocationToAddressObject { get; set; }
        [DataMember] public int LocationFromAddressID { get; set; }
        [DataMember] public int LocationToAddressID { get; set; }
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public string OrderNumber { get; set; }
        [DataMember] public string PublicNotes { get; set; }
        [DataMember] public double TransactionTotal { get; set; }
        [DataMember] public double TaxAmount { get; set; }
        [DataMember] public int SoldByStaffID { get; set; }
        [DataMember] public DOStaffMember SoldByStaffMemberObject { get; set; }
        [DataMember] public DOStaffResult SoldByStaffResult { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public int Version { get; set; }
        /// <summary>
        /// Each line points back to its transaction by ProductTransactionID. Like the other lists
        /// here, it is null until filled.
        /// </summary>
        [DataMember] public List<DOProductTransactionLine> TransactionLines { get; set; }
        [DataMember] public int AuditNumber { get; set; }
        [DataMember] public string InternalNotes { get; set; }
        [DataMember] public List<DOResource> Documents { get; set; }
    }
}
