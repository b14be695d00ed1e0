using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Cinch;
using Infusion.BFClient;
using Infusion.BusinessUtilities.SessionManager;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.BusinessUtilities
{
    /// <summary>
    /// Composes the MEF container that the view models get their services from: the UI services it is handed and
    /// the session over a client of the server. The program's start calls it once with the WPF services.
    /// </summary>
    public static class ClientComposition
    {
        public static CompositionContainer Compose(IClientHelper clientHelper, IMessageBoxService messageBoxService,
            IUIVisualizerService uiVisualizerService, IViewAwareStatus viewAwareStatus,
            IOpenFileService openFileService, ISaveFileService saveFileService)
        {
            var container = new CompositionContainer();
            var batch = new CompositionBatch();
            batch.AddExportedValue<ISessionObjects>(new SessionObjects(clientHelper));
            batch.AddExportedValue(messageBoxService);
            batch.AddExportedValue(uiVisualizerService);
            batch.AddExportedValue(viewAwareStatus);
            batch.AddExportedValue(openFileService);
            batch.AddExportedValue(saveFileService);
            container.Compose(batch);
            ViewModelRepository.Instance.Resolver.Container = container;
            return container;
        }
    }
}
