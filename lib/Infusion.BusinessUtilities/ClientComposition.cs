using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Cinch;
using Infusion.BFClient;
using Infusion.BusinessUtilities.SessionManager;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.BusinessUtilities
{
    /// <summary>
    /// Composes the MEF container that the view models get their services from: the UI services it is handed, the
    /// session over a client of the server, and the view models the assembly exports. The program's start calls it
    /// once with the WPF services.
    /// </summary>
    public static class ClientComposition
    {
        public static CompositionContainer Compose(IClientHelper clientHelper, IMessageBoxService messageBoxService,
            IUIVisualizerService uiVisualizerService, IViewAwareStatus viewAwareStatus,
            IOpenFileService openFileService, ISaveFileService saveFileService, Assembly viewModels)
        {
            // The view models the assembly exports by name ([ExportViewModel] and the like).
            var exported = LoadableTypes(viewModels).Where(t => t.IsDefined(typeof(ExportAttribute), false));
            var container = new CompositionContainer(new TypeCatalog(exported));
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

        /// <summary>The assembly's types, less any whose own dependencies this machine cannot load.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
