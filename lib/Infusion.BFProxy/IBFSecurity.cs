using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public interface IBFSecurity
    {
        DOApplicationSettingContext GetApplicationSettingsContext();
    }
}
