/*
 * Lets the user maintain the list of signature resources that belong to one InfusionEntity. The
 * Signatures setter hooks the collection's default view, and each change of its current item runs
 * SignatureCollectionView_CurrentChanged. That handler loads a signature's data on demand and sets
 * SelectedSignature, which also refreshes SignatureEditorIsEnabled. The add command asks for a
 * name in a dialog and appends a new resource, while the delete command confirms first. Saved
 * signatures that get deleted are queued as trimmed copies in SignaturesToDelete, and unsaved ones
 * are dropped from the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Cinch;

using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.BFProxy;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("SignaturesViewModel", true)]
    public class SignaturesViewModel : InfViewModelBase
    {
        #region Properties

        #region Private members

        /// <summary>
        /// Set once by the public constructor and passed as the owner when new signature resources
        /// are created.
        /// </summary>
        private InfusionEntity _entity;//constructor initialized

        /// <summary>
        /// Default view of the current Signatures collection; it tracks the current item, and the
        /// Signatures setter replaces it.
        /// </summary>
        private ICollectionView _signaturesCollectionView;

        /// <summary>
        /// Static, so every instance shares one rule, and each constructor call replaces it with a
        /// new one.
        /// </summary>
        private static SimpleRule emptyFieldRule;

        #endregion

        #region Signatures

        private ObservableCollection<DOResource> _signatures;

        public static readonly PropertyChangedEventArgs _signaturesEventArgs =
                                 ObservableHelper.CreateArgs<SignaturesViewModel>(x => x.Signatures);

        public ObservableCollection<DOResource> Signatures
        {
            get { return _signatures; }

            set
            {
                if (_signatures == value) return;

                _signatures = value;
                NotifyPropertyChanged(_signaturesEventArgs);

                // Unhooks the old view first so that selection changes in a previous collection no
                // longer update this view model.
                if (_signaturesCollectionView != null)
                {
                    _signaturesCollectionView.CurrentChanged -= SignatureCollectionView_CurrentChanged;
                }

                // GetDefaultView returns the same view for the same collection, so controls bound
                // to Signatures share this current item.
                _signaturesCollectionView = CollectionViewSource.GetDefaultView(_signatures);
                // Parking at -1 before subscribing and then moving to 0 forces a position change
                // after the handler is attached, so with a non-empty list the first signature is
                // loaded and selected even if the view already sat at 0.
                _signaturesCollectionView.MoveCurrentToPosition(-1);
                _signaturesCollectionView.CurrentChanged += SignatureCollectionView_CurrentChanged;
                _signaturesCollectionView.MoveCurrentToPosition(0);
            }
        }

        #endregion

        #region SignaturesToDelete

        private List<DOResource> _signaturesToDelete = new List<DOResource>();

        public static readonly PropertyChangedEventArgs _signaturesToDeleteEventArgs =
                                 ObservableHelper.CreateArgs<SignaturesViewModel>(x => x.SignaturesToDelete);

        public List<DOResource> SignaturesToDelete
        {
            get { return _signaturesToDelete; }

            set
            {
                if (_signaturesToDelete == value) return;

                _signaturesToDelete = value;
                NotifyPropertyChanged(_signaturesToDeleteEventArgs);
            }
        }

        #endregion

        #region Signature View Mode

        ViewMode currentViewMode = ViewMode.ItemView;

        private static PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.CurrentViewMode);

        public override ViewMode CurrentViewMode
        {
            get
            {
                return currentViewMode;
            }
            set
            {
                // Passes the value to the base first, then keeps a local copy; there is no
                // equality check, so every assignment raises a notification.
                base.CurrentViewMode = value;
                currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        #endregion

        #region SelectedSignature

        private DOResource _selectedSignature;

        public static readonly PropertyChangedEventArgs _selectedSignatureEventArgs =
                                 ObservableHelper.CreateArgs<SignaturesViewModel>(x => x.SelectedSignature);

        public DOResource SelectedSignature
        {
            get { return _selectedSignature; }

            set
            {
                if (_selectedSignature == value) return;

                _selectedSignature = value;
                NotifyPropertyChanged(_selectedSignatureEventArgs);
                // SignatureEditorIsEnabled is derived from SelectedSignature, so bindings to it
                // are told to re-read as well.
                NotifyPropertyChanged(_signatureEditorIsEnabledEventArgs);
            }
        }

        #endregion

        #region SignatureEditorIsEnabled

        private bool _signatureEditorIsEnabled;

        public bool SignatureEditorIsEnabled
        {
            // The getter ignores the backing field; the editor is enabled exactly when a signature
            // is selected.
            get { return (SelectedSignature != null); }
            set
            {
                if (_signatureEditorIsEnabled == value) return;
                _signatureEditorIsEnabled = value;

                NotifyPropertyChanged(_signatureEditorIsEnabledEventArgs);
            }
        }

        public static readonly PropertyChangedEventArgs _signatureEditorIsEnabledEventArgs =
                                 ObservableHelper.CreateArgs<SignaturesViewModel>(x => x.SignatureEditorIsEnabled);

        #endregion

        #region SigData

        private string _sigData;
        public static readonly PropertyChangedEventArgs _sigDataEventArgs = ObservableHelper.CreateArgs<SignaturesViewModel>(x => x.SigData);
        public string SigData
        {
            get { return _sigData; }
            set
            {
                if (_sigData == value) return;
                _sigData = value;
                NotifyPropertyChanged(_sigDataEventArgs);
            }
        }
        
        #endregion
        
        #endregion

        #region Constructor

        private SignaturesViewModel() { }//never use this constructor

        public SignaturesViewModel(InfusionEntity entity)
        {
            _entity = entity;

            #region AddSignatureCommand

            // The can-execute value is re-read from the property on each query, so adding is
            // blocked while CurrentViewMode is EditView.
            AddSignatureCommand =
                new SimpleCommand<object, object>(x => CanExecuteAddSignatureCommand, x => ExecuteAddSignatureCommand());

            #endregion

            #region DeleteSignatureCommand

            DeleteSignatureCommand =
                new SimpleCommand<object, object>(x => CanExecuteDeleteSignatureCommand, x => ExecuteDeleteSignatureCommand());

            #endregion
            #region Define empty field rule
            // The rule reports a failure when DataValue is null or empty; it assumes the object it
            // checks is a DataWrapper<String>.
            emptyFieldRule = new SimpleRule("DataValue", "Signature name cannot be empty.",
                                             domainObject => String.IsNullOrEmpty(((DataWrapper<String>)domainObject).DataValue));
            #endregion
        }

        #endregion

        #region AddSignatureCommand

        private bool CanExecuteAddSignatureCommand
        {
            get { return CurrentViewMode != ViewMode.EditView; }
        }

        public SimpleCommand<object, object> AddSignatureCommand { get; private set; }

        private void ExecuteAddSignatureCommand()
        {
            try
            {
                var enterNameViewModel = new EnterDescriptionViewModel();
                enterNameViewModel.Description.AddRule(emptyFieldRule);

                enterNameViewModel.DisplayName = "New Signature Name";
                enterNameViewModel.Description.DataValue = "New Signature";

                // ShowDialog returns a nullable bool; only an explicit true goes on, and false or
                // null leaves the list unchanged.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterNameViewModel);
                if (result.HasValue && result.Value == true)
                {
                    // The "as" cast yields null if the created object is not a DOResource, and the
                    // next line would then throw into the catch below.
                    DOResource doSignature = ((IBFStaff)CurrentClientHelper.ClientStaff).CreateResource(ResourceType.Signature, _entity) as DOResource;
                    doSignature.Description = enterNameViewModel.Description.DataValue;

                    Signatures.Add(doSignature);

                    // Making the new item current runs the CurrentChanged handler, which selects
                    // it.
                    _signaturesCollectionView.MoveCurrentTo(doSignature);
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialog or from creating the resource end here: the message is
                // shown to the user and the exception is logged through the audit client.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                ((IBFAudit)CurrentClientHelper.ClientAudit).LogException(ex, EventCategory.GlobalException);
            }
        }
        #endregion

        #region DeleteSignatureCommand

        private bool CanExecuteDeleteSignatureCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> DeleteSignatureCommand { get; private set; }

        private void ExecuteDeleteSignatureCommand()
        {
            try
            {
                // Any answer other than Yes returns before anything changes.
                if ((CustomDialogResults)(_messageBoxService.ShowYesNo("Are you sure you wish to delete the selected signature?", CustomDialogIcons.Question)) != CustomDialogResults.Yes) return;

                // The clone lets OriginalData be cleared on the queued copy without touching the
                // instance still in the list, which is removed by reference below.
                DOResource selectedSignature = GlobalFunctions.DeepClone(SelectedSignature);
                //We don't need to potentially a large amount of resource data to the dead signature list
                selectedSignature.OriginalData = null;

                // Only signatures with a nonzero ResourceID are queued; one with ID 0 is simply
                // removed from the list.
                if (selectedSignature.ResourceID != 0)
                {
                    SignaturesToDelete.Add(selectedSignature);
                }

                Signatures.Remove(SelectedSignature);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                ((IBFAudit)CurrentClientHelper.ClientAudit).LogException(ex, EventCategory.GlobalException);
            }
        }

        #endregion

        #region Private Methods

        private DOResource GetResourceFromFile(DOResource resource)
        {
            // The common client provides a temporary file name for the resource, and the
            // DOResource is then read back from that file on the server; the result is null if the
            // object read is not a DOResource.
            String filename = ((IBFCommon)CurrentClientHelper.ClientCommon).GetResourceAsTempFileName(resource);
            var doResourceWithResourceData = CommonFunctions.GetDataObjectFromFileOnServer(typeof(DOResource),
                                                               filename, CurrentClientHelper);

            return (doResourceWithResourceData as DOResource);
        }

        #region CollectionView

        private void SignatureCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            // A null current item, as with an empty list or a position past the end, clears the
            // selection and therefore disables the editor.
            if (_signaturesCollectionView.CurrentItem == null)
            {
                SelectedSignature = null;
                return;
            }

            DOResource doResource = _signaturesCollectionView.CurrentItem as DOResource;

            //We only retrieve the OriginalData only when the user is in fact viewing the signature.
            if(doResource.OriginalData == null && doResource.EntityID != 0)
            {
                // The wait cursor shows while the data is fetched, and the using block removes it
                // even if the fetch throws.
                using (new WaitCursor())
                {
                    doResource.OriginalData = GetResourceFromFile(doResource).OriginalData;
                }
            }

            // Runs after any loading, so the editor only sees a signature once its data is
            // present.
            SelectedSignature = doResource;
        }
        #endregion

        #endregion
    }
}
