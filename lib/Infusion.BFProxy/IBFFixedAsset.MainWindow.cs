namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
        /// <summary>Every asset's book value in each depreciation group: purchase value less the depreciation so far.</summary>
        void UpdateFixedAssetBookValueAll();

        /// <summary>Every asset's accumulated depreciation in each group: purchase value less book value and this year's depreciation.</summary>
        void UpdateFixedAssetAccumulatedDepn();
    }
}
