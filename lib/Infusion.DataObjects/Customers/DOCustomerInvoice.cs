/*
 * Carries an invoice as a data contract, adding the customer, dates, contact details, status flags
 * and total to the members of DOSalePurchDocBase.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>An invoice to a customer, known by the audit number of its transaction.</summary>
    [DataContract]
    public class DOCustomerInvoice : DOSalePurchDocBase
    {
        [DataMember] public int AuditNumber { get; set; }
        [DataMember] public int CustomerID { get; set; }
        /// <summary>
        /// The customer comes both as CustomerID and as a full DOCustomer; nothing here keeps the
        /// two in step, and sending the object carries all of the customer's lists with it.
        /// </summary>
        [DataMember] public DOCustomer CustomerObject { get; set; }
        [DataMember] public bool EmailInvoice { get; set; }
        [DataMember] public string InvoiceNumber { get; set; }
        /// <summary>
        /// TransactionDate, InvoiceDate, DeliveryDate and DueDate are plain DateTime values, not
        /// nullable ones, so a date that was never set travels as DateTime.MinValue.
        /// </summary>
        [DataMember] public DateTime TransactionDate { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public DateTime InvoiceDate { get; set; }
        [DataMember] public int ProductTransactionID { get; set; }
        [DataMember] public int InvoiceID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Reference { get; set; }
        [DataMember] public string Delivery { get; set; }
        [DataMember] public DateTime DeliveryDate { get; set; }
        [DataMember] public DateTime DueDate { get; set; }
        /// <summary>
        /// The charge-to and delivery contacts go by ID only.
        /// </summary>
        [DataMember] public int ChargeToContactDetailID { get; set; }
        [DataMember] public int DeliveryContactDetailID { get; set; }
        [DataMember] public bool IsPending { get; set; }
        [DataMember] public bool IsHeld { get; set; }
        [DataMember] public decimal Total { get; set; }
    }
}
