using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOApplicationSettingContext
    {
        /// <summary>The company accounts by branch.</summary>
        [DataMember] public bool Financials_BranchesActive { get; set; }

        /// <summary>The control account that purchases go to by default (0 when not set up).</summary>
        [DataMember] public int Financials_CtlLnkDefaultPurchases { get; set; }

        /// <summary>The control account that closing stock goes to (0 when not set up).</summary>
        [DataMember] public int Financials_CtlLnkClosingStock { get; set; }

        /// <summary>The first day an account's transactions show from, unless the user shows them all.</summary>
        [DataMember] public DateTime System_TransDateFrom { get; set; }

        /// <summary>The last day an account's transactions show to.</summary>
        [DataMember] public DateTime System_TransDateTo { get; set; }

        /// <summary>An account's transactions show whatever their date.</summary>
        [DataMember] public bool System_ShowAllTrans { get; set; }

        /// <summary>The interest (percent) charged on a customer's overdue balance when the customer takes the system's rate.</summary>
        [DataMember] public double Customers_DefaultOverdueInterestRate { get; set; }
    }
}
