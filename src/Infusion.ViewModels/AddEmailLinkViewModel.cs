using System;

using System.Net.Mail;

using System.ComponentModel;
using System.Windows;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.BFProxy;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Add Email Link lets the user choose an associated contact and the email address to link.
    /// </summary>
    public class AddEmailLinkViewModel : InfViewModelBase
    {
        #region Member Variables

        #region AssociatedContacts

        /// <summary>
        /// AssociatedContacts variable
        /// </summary>
        private ObservableCollection<DOAssociatedContact> _associatedContacts;

        /// <summary>
        /// AssociatedContacts EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _associatedContactsEventArgs = InfObservableHelper.CreateArgs<AddEmailLinkViewModel>(x => x.AssociatedContacts);
        #endregion

        #region SelectedAssociatedContact
        /// <summary>
        /// SelectedAssociatedContact variable
        /// </summary>
        private DOAssociatedContact _selectedAssociatedContact;

        /// <summary>
        /// SelectedAssociatedContact EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedAssociatedContactEventArgs = InfObservableHelper.CreateArgs<AddEmailLinkViewModel>(x => x.SelectedAssociatedContact);
        #endregion

        #region EmailToUse
        /// <summary>
        /// EmailToUse variable
        /// </summary>
        private EmailToUse _emailToUse;

        /// <summary>
        /// EmailToUse EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _emailToUseEventArgs = InfObservableHelper.CreateArgs<AddEmailLinkViewModel>(x => x.EmailToUse);
        #endregion

        #region EmailLinkTypes
        /// <summary>
        /// EmailLinkTypes variable
        /// </summary>
        private ObservableCollection<DOLookupInternal> _emailLinkTypes;

        /// <summary>
        /// EmailLinkTypes EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _emailLinkTypesEventArgs = InfObservableHelper.CreateArgs<AddEmailLinkViewModel>(x => x.EmailLinkTypes);
        #endregion

        #region SelectedEmailType
        /// <summary>
        /// SelectedEmailType variable
        /// </summary>
        private DOLookupInternal _selectedEmailType;

        /// <summary>
        /// SelectedEmailType EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _selectedEmailTypeEventArgs = InfObservableHelper.CreateArgs<AddEmailLinkViewModel>(x => x.SelectedEmailType);
        #endregion

        #region IsRadioButtonsVisible

        /// <summary>
        /// IsRadioButtonsEnabled variable
        /// </summary>
        private bool _isRadioButtonsVisible;

        /// <summary>
        /// IsRadioButtonsEnabled EventArgs
        /// </summary>
        public static readonly PropertyChangedEventArgs _isRadioButtonsVisibleEventArgs = InfObservableHelper.CreateArgs<AddEmailLinkViewModel>(x => x.IsRadioButtonsEnabled);
        #endregion
        #endregion

        /// <summary>
        /// Constructor that initialises a new instance of the AddEmailLinkViewModel
        /// </summary>
        public AddEmailLinkViewModel(AssociatedContactType type, Int32 entityID)
        {
            //----- Create Commands Here
            CancelCommand = new SimpleCommand<object, object>(x => CanExecuteCancelCommand, x => ExecuteCancelCommand());
            // OK stays disabled until an associated contact is selected.
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }
        #region OkCommand

        /// <summary>
        /// Determines if user can execute OkCommand
        /// </summary>
        /// <returns>Whether user can execute OkCommand</returns>        
        private bool CanExecuteOKCommand
        {
            get
            {
                // This is the only gate on OK. EmailToUse and SelectedEmailType always have some
                // value by then, because EmailToUse is set on selection and SelectedEmailType
                // defaults to the first link type.
                return SelectedAssociatedContact != null;
            }
        }

        /// <summary>
        /// Set when the OK Command is pushed
        /// </summary>
        public SimpleCommand<Object, Object> OKCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Executes the OkCommand
        /// </summary>
        private void ExecuteOKCommand()
        {
            try
            {
                
                    // OK only closes the popup with a true result. The chosen contact, email and
                    // link type remain on this view model's properties.
                    CloseActivePopUpCommand.Execute(true);
               
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.InformationalOnly);
            }
        }
        #endregion OkCommand


        #region Cancel

        /// <summary>
        /// Determines if the user can execute ExecuteCancelCommand
        /// </summary>
        private bool CanExecuteCancelCommand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Set when the cancel command is called.
        /// </summary>
        public SimpleCommand<Object, Object> CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Executes the ExecuteCancelCommand
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                
               // Cancel closes with a false result and leaves the current selections unchanged.
               CloseActivePopUpCommand.Execute(false);
               
            }
            catch (Exception e)
            {
                ExceptionHelper.CheckExceptionType(e, typeof(GlobalException));
                _messageBoxService.ShowError(e.Message);
                CurrentClientHelper.ClientAudit.LogException(e, EventCategory.InformationalOnly);
            }
        }
        #endregion Cancel

        #region Public Properties

        /// <summary>
        /// Accessor for the ObservableCollection of DOAssociatedContact objects
        /// </summary>
        public ObservableCollection<DOAssociatedContact> AssociatedContacts
        {
            get { return _associatedContacts; }

            set
            {
                if (_associatedContacts == value)
                {
                    return;
                }

                _associatedContacts = value;

                NotifyPropertyChanged(_associatedContactsEventArgs);
            }
        }

        /// <summary>
        /// Gets and sets the currently selected associated contact.
        /// </summary>        
        public DOAssociatedContact SelectedAssociatedContact
        {
            get { return _selectedAssociatedContact; }

            set
            {
                if (_selectedAssociatedContact == value)
                {
                    return;
                }

                _selectedAssociatedContact = value;

                // Clearing the selection to null leaves EmailToUse and IsRadioButtonsEnabled at
                // their previous values.
                if (_selectedAssociatedContact != null)
                {
                    // The selected contact must have a ContactDetailObject, or this line throws. A
                    // non-blank personal address is preferred; otherwise Business is chosen, even
                    // when the business address is also blank.
                    if (!string.IsNullOrWhiteSpace(_selectedAssociatedContact.ContactDetailObject.EmailPersonal))
                    {
                        EmailToUse = CommonUtilities.EmailToUse.Personal;
                    
                    }
                    else
                    {
                        EmailToUse = CommonUtilities.EmailToUse.Business;
                    }

                    // Both addresses must be non-blank before the user can choose between them.
                    // With only one address the choice is fixed by the default above.
                    if (!string.IsNullOrWhiteSpace(_selectedAssociatedContact.ContactDetailObject.EmailPersonal) && !string.IsNullOrWhiteSpace(_selectedAssociatedContact.ContactDetailObject.EmailBusiness))
                    {
                        IsRadioButtonsEnabled = true;
                    
                    }
                    else
                    {
                        IsRadioButtonsEnabled = false;
                   
                    }
                }
                

                // This is raised after EmailToUse and IsRadioButtonsEnabled have been updated, so
                // listeners already see the matching values.
                NotifyPropertyChanged(_selectedAssociatedContactEventArgs);
            }
        }

        /// <summary>
        /// Accessor for the email address to use
        /// </summary>
        public EmailToUse EmailToUse
        {
            get { return _emailToUse; }

            set
            {
                if (_emailToUse == value)
                {
                    return;
                }
                _emailToUse = value;

                NotifyPropertyChanged(_emailToUseEventArgs);
            }
        }

        /// <summary>
        /// Accessor for the Email Link Types
        /// </summary>
        public ObservableCollection<DOLookupInternal> EmailLinkTypes
        {
            get { return _emailLinkTypes; }

            set
            {
                if (_emailLinkTypes == value)
                {
                    return;
                }

                _emailLinkTypes = value;

                if (_emailLinkTypes != null)
                {
                    // A new list preselects its first entry, and an empty list gives a null
                    // selection. Assigning null leaves the current selection unchanged.
                    SelectedEmailType = _emailLinkTypes.FirstOrDefault();
                }

                NotifyPropertyChanged(_emailLinkTypesEventArgs);
            }
        }

        /// <summary>
        /// Gets and Sets the SelectedEmailType of the DOLookupInternal SelectedEmailType
        /// </summary>
        /// <remarks>
        /// If you modify this property you must not forget to modify the equivalent
        /// EventArg field that is also in this class.
        /// </remarks>
        public DOLookupInternal SelectedEmailType
        {
            get { return _selectedEmailType; }
            set
            {
                if (_selectedEmailType == value)
                {
                    return;
                }

                _selectedEmailType = value;

                NotifyPropertyChanged(_selectedEmailTypeEventArgs);
            }
        }

        /// <summary>
        /// Determines if the Radio Buttons are enabled.
        /// </summary>
        public bool IsRadioButtonsEnabled
        {
            // The backing field is named for visibility, but its event args are built from
            // IsRadioButtonsEnabled, so notifications carry the property's name.
            get { return _isRadioButtonsVisible; }
            set
            {
                if (_isRadioButtonsVisible == value)
                {
                    return;
                }

                _isRadioButtonsVisible = value;

                NotifyPropertyChanged(_isRadioButtonsVisibleEventArgs);
            }
        }

        #endregion
    }
}
