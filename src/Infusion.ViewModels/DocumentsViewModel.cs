/*
 * Keeps the list of document resources attached to one entity and exposes commands to open, add
 * and delete them. Selection comes from the collection's default view: the Documents setter hooks
 * its current-item and collection-changed events, and the handlers copy the view's current item
 * into SelectedDocument, which the open and delete commands act on. Opening fetches a document's
 * binary data only when it has none, then broadcasts it through the mediator. Adding reads a
 * chosen file into a new resource, and deleting purges a stored resource and drops it from the
 * list. Add and delete are refused in viewing mode.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Data;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("DocumentsViewModel", true)]
    public class DocumentsViewModel : InfViewModelBase
    {
        /// <summary>
        /// Leaves the entity and all three commands unset; only the public constructor below
        /// creates them.
        /// </summary>
        private DocumentsViewModel()
        {
        }

        //constructor
        public DocumentsViewModel(InfusionEntity entity)
        {
            // The entity is kept for creating new resources on add; each command ignores its
            // parameter when deciding whether it can run and reads the matching property below
            // instead.
            _entity = entity;
            //setup the commands
            OpenDocumentCommand = new SimpleCommand<object, object>(x => CanExecuteOpenDocumentCommand, ExecuteOpenDocumentCommand);
            AddDocumentCommand = new SimpleCommand<object, object>(x => CanExecuteAddDocumentCommand, ExecuteAddDocumentCommand);
            DeleteDocumentCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteDocumentCommand, ExecuteDeleteDocumentCommand);
        }

        #region View Model Properties

        #region OpenDocumentCommand

        private bool CanExecuteOpenDocumentCommand
        {
            get
            {
                return SelectedDocument != null;
            }
        }

        public SimpleCommand<object, object> OpenDocumentCommand
        {
            get;
            private set;
        }

        private void ExecuteOpenDocumentCommand(object args)
        {
            try
            {
                //we have to check if the original Data is null and if it is we need to grab the binary data from the DB
                if (SelectedDocument.OriginalData == null)
                {
                    // A document loaded without its binary content gets it on first open; the
                    // fetched resource replaces the selection, so the message below carries the
                    // data.
                    SelectedDocument = CurrentClientHelper.ClientStaff.GetResource(SelectedDocument);
                }
                // Listeners registered for this message key do the actual opening; this view model
                // only broadcasts the resource.
                Cinch.Mediator.Instance.NotifyColleagues<DOResource>("Common.OpenDocumentMessage", SelectedDocument);
            }
            catch (Exception ex)
            {
                // The failure is checked against GlobalException, logged under the shared category
                // and its message shown to the user; the add and delete commands end the same way.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.SHARED);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion OpenDocumentCommand

        #region AddDocumentCommand

        private bool CanExecuteAddDocumentCommand
        {
            get
            {
                return CurrentViewMode != Cinch.ViewMode.ViewingMode;
            }
        }

        public SimpleCommand<object, object> AddDocumentCommand
        {
            get;
            private set;
        }

        private void ExecuteAddDocumentCommand(object args)
        {
            DOResource newRes;
            try
            {
                // Resetting the name means the dialog opens without the previous choice, and the
                // filter shows every file type.
                _openFileService.FileName = string.Empty;
                _openFileService.Filter = "All Files (*.*)|*.*";
                // The result is a nullable bool; a cancelled or closed dialog gives false or null
                // and adds nothing.
                var result = _openFileService.ShowDialog(null);
                if (result == true)
                {
                    // The new resource is only added to the in-memory list; this method does not
                    // store it.
                    newRes = CurrentClientHelper.ClientStaff.CreateResource(ResourceType.ResourceDocument, _entity);
                    // The chosen path is turned into a UNC path both for reading the bytes and for
                    // the recorded location.
                    newRes.OriginalData = ResourceManagementHelper.ReadFileToBinaryData(ResourceManagementHelper.GetUNCPath(_openFileService.FileName));
                    newRes.FileLocation = ResourceManagementHelper.GetUNCPath(_openFileService.FileName);

                    // If this is the first document, the CollectionChanged handler makes it
                    // current, which in turn sets SelectedDocument.
                    Documents.Add(newRes);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.SHARED);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion AddDocumentCommand

        #region DeleteDocumentCommand

        private bool CanExecuteDeleteDocumentCommand
        {
            get
            {
                return SelectedDocument != null && CurrentViewMode != Cinch.ViewMode.ViewingMode;
            }
        }

        public SimpleCommand<object, object> DeleteDocumentCommand
        {
            get;
            private set;
        }

        private void ExecuteDeleteDocumentCommand(object args)
        {
            try
            {
                var result = _messageBoxService.ShowYesNo("Are you sure you wish to delete the selected document?", CustomDialogIcons.Question);
                if (result == CustomDialogResults.Yes)
                {
                    //we only want to purge the entity if it was in the database previously
                    if (SelectedDocument.ResourceID != 0)
                        CurrentClientHelper.ClientStaff.PurgeResource(SelectedDocument);

                    // Removing the current item makes the view move its current position, and the
                    // CurrentChanged handler then updates SelectedDocument.
                    Documents.Remove(SelectedDocument);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.SHARED);
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion DeleteDocumentCommand

        //Property Changed Event Args
        public static readonly PropertyChangedEventArgs _documentsEventArgs = ObservableHelper.CreateArgs<DocumentsViewModel>(x => x.Documents);
        private InfusionEntity _entity;
        private ICollectionView _documentCollectionView;

        //Documents
        private ObservableCollectionWrapper<DOResource> _documents;

        public ObservableCollectionWrapper<DOResource> Documents
        {
            get
            {
                return _documents;
            }

            set
            {
                // With no equality check, assigning even the same collection re-raises the change
                // and rebinds the view.
                _documents = value;
                NotifyPropertyChanged(_documentsEventArgs);
                if (_documentCollectionView != null)
                {
                    // Unhooks the previous view so a replaced collection no longer drives the
                    // selection.
                    _documentCollectionView.CurrentChanged -= DocumentCollectionView_CurrentChanged;
                }

                // GetDefaultView returns the same view object each time for the same collection.
                _documentCollectionView = CollectionViewSource.GetDefaultView(_documents);
                _documentCollectionView.CurrentChanged += DocumentCollectionView_CurrentChanged;
                // Because the same collection yields the same view, removing the handler before
                // adding it keeps a reassignment from subscribing twice.
                _documentCollectionView.CollectionChanged -= _documentCollectionView_CollectionChanged;
                _documentCollectionView.CollectionChanged += _documentCollectionView_CollectionChanged;
                // Moving to -1 first forces a current-item change even if the view already sat on
                // the first item, so SelectedDocument resyncs; for an empty list position 0 is
                // past the end and there is no current item.
                _documentCollectionView.MoveCurrentToPosition(-1);
                _documentCollectionView.MoveCurrentToPosition(0);
            }
        }
        private void _documentCollectionView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the add that makes the list one item long selects the new item: adding A to an
            // empty list makes A current, while adding B next leaves A selected.
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) && (e.NewItems != null) && (Documents.Count == 1))
            {
                _documentCollectionView.MoveCurrentTo(e.NewItems[0]);
            }
        }

        //Selected Document
        private DOResource _selectedDocument;

        public static readonly PropertyChangedEventArgs _selectedDocumentEventArgs = ObservableHelper.CreateArgs<DocumentsViewModel>(x => x.SelectedDocument);

        public DOResource SelectedDocument
        {
            get
            {
                return _selectedDocument;
            }
            set
            {
                // Setting this directly does not move the collection view; the view's current item
                // drives it, not the other way round.
                if (_selectedDocument == value)
                    return;

                _selectedDocument = value;
                NotifyPropertyChanged(_selectedDocumentEventArgs);
            }
        }

        //CurrentViewMode
        private static PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.CurrentViewMode);

        public override Cinch.ViewMode CurrentViewMode
        {
            get
            {
                return currentViewMode;
            }
            set
            {
                // Raises the change on every assignment, even for an unchanged mode; the starting
                // mode is EditMode.
                currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        //IsEnabled
        public static readonly PropertyChangedEventArgs _isEnabledEventArgs = ObservableHelper.CreateArgs<DocumentsViewModel>(x => x.IsEnabled);
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Starts as true; every assignment raises the change, even with the same value.
                _isEnabled = value;
                NotifyPropertyChanged(_isEnabledEventArgs);
            }
        }

        #endregion View Model Properties

        private Cinch.ViewMode currentViewMode = Cinch.ViewMode.EditMode;

        private void DocumentCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            // The as-cast yields null for a current item that is not a DOResource, and the else
            // branch clears the selection when the view has no current item, such as after an
            // empty list is assigned.
            if (_documentCollectionView.CurrentItem != null)
            {
                SelectedDocument = _documentCollectionView.CurrentItem as DOResource;
            }
            else
            {
                SelectedDocument = null;
            }
        }
    }
}
