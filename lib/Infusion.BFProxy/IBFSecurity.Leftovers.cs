namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        /// <summary>Sets one company setting (named "FixedAsset.JournalExportPath" for FixedAsset_JournalExportPath) on the server.</summary>
        void UpdateApplicationSettingValue(string settingName, string value);
    }
}
