/*
 * Extends the date-entry dialog of EnterDateViewModel with a bank statement reference text field
 * and a CanClose flag. The base constructor runs first and creates the date wrapper and OK
 * command. This constructor then adds the reference wrapper with the default text "None". CanClose
 * starts as true, and nothing in this class changes it.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Cinch;
using System.Net.Mail;

using Infusion.CommonUtilities;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Capture Close Off Details
    /// </summary>
    [ExportViewModel("EnterCloseOffDetailsViewModel", true)]
    public class EnterCloseOffDetailsViewModel : EnterDateViewModel
    {
        #region Event Args
        //Event args for the bank statement reference
        static readonly PropertyChangedEventArgs _bankStatementReferenceChangeArgs = ObservableHelper.CreateArgs<EnterCloseOffDetailsViewModel>(x => x.BankStatementReference);

        #endregion

        /// <summary>
        /// Constructor that initialises a new instance of the EnterCloseOffDetailsViewModel
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public EnterCloseOffDetailsViewModel()
            : base()
        {
            // The wrapper is created with this view model and the BankStatementReference event
            // args, which tie it to this property. It must exist before the next line writes
            // through the field.
            BankStatementReference = new DataWrapper<string>(this, _bankStatementReferenceChangeArgs);
            // The default "None" keeps the reference from being blank if the user leaves it
            // untouched. It is written through the field because the wrapper was just assigned.
            _bankStatementReference.DataValue = "None";
        }


        #region Public Properties

        #region BankStatementReference
        /// <summary>
        /// Private variable for the BankStatementReference.
        /// </summary>
        private DataWrapper<string> _bankStatementReference;

        /// <summary>
        /// Gets the current BankStatementReference.
        /// </summary>        
        public DataWrapper<string> BankStatementReference
        {
            get
            {
                return _bankStatementReference;
            }

            // Only the constructor assigns the wrapper. The view edits its DataValue, so the same
            // wrapper instance is kept for the life of the dialog.
            private set
            {
                if (_bankStatementReference == value)
                {
                    return;
                }

                _bankStatementReference = value;

                NotifyPropertyChanged(_bankStatementReferenceChangeArgs);
            }
        }
        #endregion

        #region CanClose
        /// <summary>
        /// Private variable for the CanClose
        /// </summary>
        private bool _canClose = true;

        public static readonly PropertyChangedEventArgs _canCloseEventArgs = ObservableHelper.CreateArgs<EnterCloseOffDetailsViewModel>(x => x.CanClose);

        /// <summary>
        /// Gets the current CanClose.
        /// </summary>        
        public bool CanClose
        {
            get
            {
                return _canClose;
            }
            // Assigning the current value returns early and raises no notification.
            set
            {
                if (_canClose == value)
                {
                    return;
                }

                _canClose = value;

                NotifyPropertyChanged(_canCloseEventArgs);
            }
        }
        #endregion



        #endregion
    }

}
