// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
namespace Cinch
{
    /// <summary>A view model that is handed the view-aware status service of the view that shows it.</summary>
    public interface IViewStatusAwareInjectionAware
    {
        void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService);
    }
}
