/*
 * A fixed asset's full record as a data contract built on DOAsset. It covers codes, type,
 * location, purchase and sale, depreciation groups, warranty, service, insurance and finance
 * terms, notes, files and custom fields. Some related data comes only as ids, such as AssetTypeID
 * and AssetLocationID. The group comes three ways at once: GroupID, GroupName and the AssetGroup
 * object.
 */
using Infusion.CommonUtilities;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using Infusion.DataObjects.Reporting;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A fixed asset.</summary>
    [DataContract]
    public class DOFixedAsset : DOAsset
    {
        [DataMember] public DOLabelQuantity LabelQuantity { get; set; }
        [DataMember] public string AssetCode { get; set; }
        [DataMember] public int AssetTypeID { get; set; }
        [DataMember] public int AssetLocationID { get; set; }
        [DataMember] public int DepartmentID { get; set; }
        [DataMember] public DateTime PurchaseDate { get; set; }
        [DataMember] public double PurchaseValue { get; set; }
        /// <summary>
        /// SoldDate is a DateTime that is not nullable, so when it is never set it stays at
        /// DateTime.MinValue.
        /// </summary>
        [DataMember] public DateTime SoldDate { get; set; }
        [DataMember] public bool HasFinYearRollover { get; set; }
        [DataMember] public bool IsDuplicate { get; set; }
        /// <summary>
        /// Each entry holds the method, rate and totals for one depreciation group, so the asset's
        /// book value can differ from one group to another.
        /// </summary>
        [DataMember] public List<DOAssetDepreciation> AssetDepreciations { get; set; }
        [DataMember] public string Barcode { get; set; }
        /// <summary>
        /// Warranty and service each pair an AssetFinanceFreqType with an int: WarrantyTermType
        /// goes with WarrantyTermFreq, and ServiceFreqType goes with ServiceFrequency.
        /// </summary>
        [DataMember] public AssetFinanceFreqType WarrantyTermType { get; set; }
        [DataMember] public int WarrantyTermFreq { get; set; }
        [DataMember] public int InsuranceCompanyID { get; set; }
        [DataMember] public int FinanceCompanyID { get; set; }
        [DataMember] public AssetFinanceFreqType ServiceFreqType { get; set; }
        [DataMember] public int Quantity { get; set; }
        [DataMember] public bool IsConfirmed { get; set; }
        [DataMember] public bool HasServiceTracking { get; set; }
        /// <summary>
        /// GroupID, AssetGroup and GroupName are separate members, and nothing here keeps them in
        /// step. Code that changes one must set the others to match.
        /// </summary>
        [DataMember] public int GroupID { get; set; }
        [DataMember] public DOFixedAssetGroup AssetGroup { get; set; }
        [DataMember] public DateTime WarrantyExpiry { get; set; }
        [DataMember] public DateTime ServiceNext { get; set; }
        [DataMember] public DateTime ServiceLast { get; set; }
        [DataMember] public int ServiceFrequency { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        /// <summary>
        /// Notes is an ObservableCollection rather than a List, so a view bound to it is told when
        /// notes are added or removed.
        /// </summary>
        [DataMember] public ObservableCollection<DONoteValue> Notes { get; set; }
        [DataMember] public DateTime LastPaymentDate { get; set; }
        [DataMember] public string InsurancePolicyNumber { get; set; }
        [DataMember] public bool GSTexempt { get; set; }
        [DataMember] public double FinanceDeposit { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int WarrantyTypeID { get; set; }
        [DataMember] public List<DOResource> Thumbnails { get; set; }
        [DataMember] public int InsuranceTypeID { get; set; }
        [DataMember] public string GroupName { get; set; }
        [DataMember] public DateTime FirstPaymentDate { get; set; }
        [DataMember] public List<DOResource> Documents { get; set; }
        [DataMember] public List<DOCustomFieldValue> CustomFields { get; set; }
        [DataMember] public int AssignedToID { get; set; }
    }
}
