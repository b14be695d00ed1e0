/*
 * Book value and accumulated depreciation updates for all fixed assets, each a parameterless call
 * on the inherited Channel.
 */
namespace Infusion.BFClient
{
    public partial class ClientFixedAsset
    {
        public void UpdateFixedAssetBookValueAll()
        {
            Channel.UpdateFixedAssetBookValueAll();
        }

        public void UpdateFixedAssetAccumulatedDepn()
        {
            Channel.UpdateFixedAssetAccumulatedDepn();
        }
    }
}
