namespace Infusion.CommonUtilities
{
    /// <summary>The lists that the program itself defines.</summary>
    public enum LookupInternal
    {
        AssetDepreciationMethod,
        Depreciation
    }

    /// <summary>The lists that the company keeps itself.</summary>
    public enum LookupExternal
    {
        ltCostCentre,
        Depreciation
    }

    /// <summary>The kind of entity a lookup field finds.</summary>
    public enum LookupGridType
    {
        FixedAsset
    }
}
