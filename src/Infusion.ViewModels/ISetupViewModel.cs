using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>A page of the initial setup: its OK command keeps what the page holds.</summary>
    public interface ISetupViewModel
    {
        SimpleCommand<object, object> OKCommand { get; }
    }
}
