/*
 * Defines the view model for the customer compulsory fields screen, exported to the view model
 * locator with a new instance for each import. The only behaviour shown is the window title set in
 * its constructor.
 */
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Transient;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel;
using System.Windows.Markup;
using System.Xml.Serialization;

namespace Infusion.ViewModels
{
    /// <summary>
    /// view model for managing customer compulsory fields
    /// </summary>
    [ExportViewModel("ManageCustomerCompulsoryFieldsView", true)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManageCustomerCompulsoryFieldsViewModel : InfEditableValidatingViewModelBase
    {
        /// <summary>
        /// constructor
        /// </summary>
        public ManageCustomerCompulsoryFieldsViewModel(bool isManage)
        {
            // Every instance gets this same fixed title.
            DisplayName = "Manage Customer Compulsory Fields";
        }
    }
}
