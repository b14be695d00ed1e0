/*
 * Edits a staff member's emergency contact inside a popup and hands the field editing to a child
 * PartyDetailsViewModel. The child is created on first access with its relationship field shown.
 * Setting CurrentViewMode gives the child the current contact detail and the mode, and in Add or
 * Edit mode it starts an edit. The begin and end edit overrides then make the child load the
 * contact into its fields and later write them back. For that reason CurrentContactDetail has to
 * be set before the view mode. OK only closes the popup with true.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.ComponentModel;

using Cinch;
using MEFedMVVM.ViewModelLocator;

using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;



namespace Infusion.ViewModels
{
    [ExportViewModel("ManageStaffEmergencyContactViewModel", true)]
    public class ManageStaffEmergencyContactViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor
        public ManageStaffEmergencyContactViewModel()
        {
            // This constructor overload is given only the execute delegate.
            OKCommand = new SimpleCommand<Object, Object>(ExecuteOKCommand);
            
        }
        #endregion

        #region OK Button
        /// <summary>
        /// OK ICommand.
        /// </summary>
        private bool CanExecuteOKCommand
        {
            get { return true; }
        }
        /// <summary>
        /// OK ICommand.
        /// </summary>
        public SimpleCommand<Object, Object> OKCommand { get; private set; }
        /// <summary>
        /// Execute OKCommand ICommand.
        /// </summary>
        private void ExecuteOKCommand(object args)
        {
            try
            {
                // A failure while closing is checked for its type, logged as Unexpected and shown
                // to the user.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Unexpected);
                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
            }
        }
        #endregion
        
        #region Contact Details
        private DOContactDetail _currentContactDetail;
        public static readonly PropertyChangedEventArgs _currentContactDetailEventArgs =
                   ObservableHelper.CreateArgs<ManageStaffEmergencyContactViewModel>(x => x.CurrentContactDetail);
        /// <summary>
        /// Setting this only raises PropertyChanged. The child receives the contact only when
        /// CurrentViewMode is next assigned.
        /// </summary>
        public DOContactDetail CurrentContactDetail
        {
            get { return _currentContactDetail; }
            set
            {
                if (_currentContactDetail != value)
                {
                    _currentContactDetail = value;
                    NotifyPropertyChanged(_currentContactDetailEventArgs);
                }
            }
        }

        private PartyDetailsViewModel _partyDetailVM;
        public static readonly PropertyChangedEventArgs _partyDetailVMEventArgs =
                       ObservableHelper.CreateArgs<ManageStaffEmergencyContactViewModel>(x => x.PartyDetailVM);
        public PartyDetailsViewModel PartyDetailVM
        {
            get
            {
                // Reads never return null. If null is assigned, the next read creates a new child
                // with RelationshipVisible set.
                if (_partyDetailVM == null)
                {
                    _partyDetailVM = new PartyDetailsViewModel();
                    _partyDetailVM.RelationshipVisible = true;
                }

                return _partyDetailVM;
            }
            set
            {
                if (_partyDetailVM != value)
                {
                    _partyDetailVM = value;
                    NotifyPropertyChanged(_partyDetailVMEventArgs);
                }
            }
        }
        #endregion

        private ViewMode _currentViewMode = ViewMode.Add;

        public override ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                // There is no equality check. Every assignment, even of the same mode, passes the
                // detail to the child again and, for Add or Edit, calls BeginEdit again.
                _currentViewMode = value;

                // The child is given the contact and the mode before BeginEdit runs, so the
                // conversion in OnBeginEdit reads this contact.
                PartyDetailVM.CurrentPartyDetail = CurrentContactDetail;
                PartyDetailVM.CurrentViewMode = CurrentViewMode;

                switch (_currentViewMode)
                {
                    case ViewMode.Add:
                        BeginEdit();
                        break;
                    case ViewMode.Edit:
                        BeginEdit();
                        break;
                    // Delete mode starts no edit and only raises the notification.
                    case ViewMode.Delete:
                        
                        break;
                }

                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        /// <summary>
        /// The base end-edit step runs first, and then the child writes its field values back onto
        /// its party detail object.
        /// </summary>
        protected override void OnEndEdit()
        {
            base.OnEndEdit();
            this.PartyDetailVM.TranslateViewModelToDOPartyDetail();
        }
        /// <summary>
        /// The base begin-edit step runs first, and then the child fills its fields from the party
        /// detail it was given.
        /// </summary>
        protected override void OnBeginEdit()
        {
            base.OnBeginEdit();
            this.PartyDetailVM.ConvertDOPartyDetailToViewModel();
        }
        /// <summary>
        /// These args are built from the CurrentViewMode expression of AddEditStaffViewModel, which
        /// gives the same property name.
        /// </summary>
        private static PropertyChangedEventArgs currentViewModeChangeArgs =
            ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CurrentViewMode);
    }
}
