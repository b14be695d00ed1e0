namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
        public void UpdateApplicationSettingValue(string settingName, string value) { Channel.UpdateApplicationSettingValue(settingName, value); }
    }
}
