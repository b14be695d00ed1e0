/*
 * Order-transaction variant of the base view model that passes either constructor's arguments
 * straight through. All listing, Order filtering and command behaviour come from the base class.
 */
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Products;


namespace Infusion.ViewModels
{
    public class ManageOrderProductsTransactionsViewModel : ManageBaseProductsTransactionsViewModel
    {
        public ManageOrderProductsTransactionsViewModel(DOProductLocation location)
            : base(location)
        {
        }

        public ManageOrderProductsTransactionsViewModel(bool showActive, bool showDeleted)
            : base(showActive, showDeleted)
        {
        }
    }
}
