/*
 * Exports a dockable view model with the NonShared creation policy, so each import gets a new
 * instance. It declares no members beyond a parameterless constructor that only calls the base
 * constructor.
 */
#region Using Directives

using Infusion.BusinessUtilities;
using Infusion.BusinessUtilities.Events;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;
using Infusion.ViewModels.Interfaces;
using JetBrains.Annotations;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;

using Cinch;

#endregion

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("LinksViewModel")]
    public class LinksViewModel : InfViewModelBase, IDockable    {
        public LinksViewModel(): base(){
                                     }
    }
}
