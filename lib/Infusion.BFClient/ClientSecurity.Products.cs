using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
        public void SaveApplicationSettings(DOApplicationSettingContext settings)
        {
            Channel.SaveApplicationSettings(settings);
        }
    }
}
