using Cinch;

namespace Infusion.ViewModels
{
    /// <summary>What the main window asks of every screen's view model, whichever base it has.</summary>
    public interface IViewModelBase
    {
        ViewMode CurrentViewMode { get; set; }
        bool IsFloat { get; }
        bool CanClose();
    }
}
