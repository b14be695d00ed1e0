/*
 * Manages the images attached to one entity: a gallery of thumbnails, a large view of the selected
 * image, and commands to add, delete and step through the images. `Thumbnails` is wrapped in its
 * default collection view, whose current item feeds `SelectedThumbnail`. The navigation commands
 * move that view and then run the view command, which loads full image bytes on demand into
 * `LargeImage` and hides the gallery. Adding reads a chosen file into a new resource. Deleting
 * queues a copy with `ResourceID` 0 in `DeletedImages` and purges the original. `Thumbnails` must
 * be assigned before adding, deleting or navigating, because those paths use the collection or its
 * view directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Cinch;
using System.Windows.Controls;
using Infusion.CommonUtilities.Exceptions;
using System.Windows.Threading;
using Infusion.BFProxy;
using System.Windows.Data;
using System.ComponentModel;
using MEFedMVVM.ViewModelLocator;
using Infusion.CommonUtilities.Helpers;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Registers this class with the MEFedMVVM view model locator under the name "ImagesViewModel",
    /// so a view can ask for it by that string.
    /// </summary>
    [ExportViewModel("ImagesViewModel", true)]
    public class ImagesViewModel : InfViewModelBase
    {
        #region Data
        /// <summary>
        /// Owner entity passed to the constructor; it is used only in SaveImage, as the owner of
        /// each newly created image resource.
        /// </summary>
        InfusionEntity _entity;
        /// <summary>
        /// Rebuilt each time Thumbnails is assigned; its current item drives SelectedThumbnail, and
        /// MoveSelectImage moves it.
        /// </summary>
        System.ComponentModel.ICollectionView _thumbnailCollectionView;

        /// <summary>
        /// Holds copies of deleted images for removal from the database. It starts empty, and this
        /// class only ever adds to it.
        /// </summary>
        ObservableCollection<DOResource> _deletedImages = new ObservableCollection<DOResource>();
        /// <summary>
        /// Each property's change args are built once in a static field, so notifying does not
        /// rebuild them.
        /// </summary>
        public static readonly PropertyChangedEventArgs _deletedImagesEventArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.DeletedImages);

        ObservableCollection<DOResource> _thumbnails;
        public static readonly PropertyChangedEventArgs _thumbnailsEventArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.Thumbnails);

        /// <summary>
        /// True shows the thumbnail gallery; false shows LargeImage instead.
        /// </summary>
        bool _galleryVisible = true;
        public static readonly PropertyChangedEventArgs _galleryVisibleEventArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.GalleryVisible);

        /// <summary>
        /// Bytes of the image in the large view; only ExecuteViewImageCommand sets it.
        /// </summary>
        byte[] _largeImage;
        public static readonly PropertyChangedEventArgs _largeImageEventArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.LargeImage);

        DOResource _selectedThumbnail;
        public static readonly PropertyChangedEventArgs _selectedThumbnailEventArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.SelectedThumbnail);

        /// <summary>
        /// Starts in edit mode, so adding and deleting are allowed until the mode is set to
        /// ViewMode.
        /// </summary>
        ViewMode currentViewMode = ViewMode.EditMode;
        private static System.ComponentModel.PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.CurrentViewMode);

        bool _isEnabled = true;
        public static readonly PropertyChangedEventArgs _isEnabledEventArgs = ObservableHelper.CreateArgs<ImagesViewModel>(x => x.IsEnabled);
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the entity and every command unset, so only the entity constructor gives a
        /// working instance.
        /// </summary>
        private ImagesViewModel() { } 
        public ImagesViewModel(InfusionEntity entity)
        {
            _entity = entity;

            // Each can-execute lambda ignores its argument and reads the property on every query,
            // so a command's enabled state follows the current mode and selection.
            ViewImageCommand = new SimpleCommand<Object, Object>(x => CanExecuteViewImageCommand, ExecuteViewImageCommand);
            HideImageCommand = new SimpleCommand<Object, Object>(x => CanExecuteHideImageCommand, ExecuteHideImageCommand);
            AddImageCommand = new SimpleCommand<Object, Object>(x => CanExecuteAddImageCommand, ExecuteAddImageCommand);
            DeleteImageCommand = new SimpleCommand<Object, Object>(x => CanExecuteDeleteImageCommand, ExecuteDeleteImageCommand);

            // The navigation execute methods take no argument, so they are wrapped in lambdas that
            // drop the command parameter.
            LastEntityCommand = new SimpleCommand<Object, Object>(x => CanExecuteLastEntityCommand, x => ExecuteLastEntityCommand());
            NextEntityCommand = new SimpleCommand<Object, Object>(x => CanExecuteNextEntityCommand, x => ExecuteNextEntityCommand());
            PreviousEntityCommand = new SimpleCommand<Object, Object>(x => CanExecutePreviousEntityCommand, x => ExecutePreviousEntityCommand());
            FirstEntityCommand = new SimpleCommand<Object, Object>(x => CanExecuteFirstEntityCommand, x => ExecuteFirstEntityCommand());
        }

        #endregion

        #region ViewImage Command
        bool CanExecuteViewImageCommand
        {
            // The SelectedThumbnail getter picks the first thumbnail when nothing is selected. So
            // this is true whenever Thumbnails has any item.
            get { return SelectedThumbnail != null; }
        }
        public SimpleCommand<Object, Object> ViewImageCommand { get; private set; }
        void ExecuteViewImageCommand(object args)
        {
            try
            {
                using (new WaitCursor())
                {
                    // Full image bytes are fetched only once; they are then kept on the resource
                    // object, so later views of the same image skip the call.
                    if (SelectedThumbnail.OriginalData == null)
                        SelectedThumbnail.OriginalData = CurrentClientHelper.ClientStaff.GetResource(SelectedThumbnail).OriginalData;
                    LargeImage = SelectedThumbnail.OriginalData;
                    // The wait cursor is disposed when the using block ends, even if loading
                    // throws.
                    GalleryVisible = false;
                }
            }
            catch (FileNotFoundException)
            {
                // A missing backing file lets the user drop the broken link. Purging removes the
                // stored resource, and removing it from Thumbnails drops it from the gallery.
                if(_messageBoxService.ShowYesNo("The selected image could not be found. Would you like to remove the link?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    CurrentClientHelper.ClientStaff.PurgeResource(SelectedThumbnail);
                    Thumbnails.Remove(SelectedThumbnail);
                }
                // The gallery is shown again whether or not the link was removed, so the user is
                // not left on an empty large view.
                GalleryVisible = true;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(ex.Message);
                // Restores the gallery after any other failure while loading the image.
                GalleryVisible = true;
            }
        }
        #endregion

        #region HideImage Command
        bool CanExecuteHideImageCommand
        {
            get { return true; }
        }
        public SimpleCommand<Object, Object> HideImageCommand { get; private set; }
        void ExecuteHideImageCommand(object args)
        {
            try
            {
                GalleryVisible = true;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region AddImageCommand
        bool CanExecuteAddImageCommand
        {
            // Adding is blocked only in ViewMode; every other mode allows it.
            get { return CurrentViewMode != ViewMode.ViewMode; }
        }
        public SimpleCommand<Object, Object> AddImageCommand { get; private set; }
        void ExecuteAddImageCommand(object param)
        {
            try
            {
                // Clears the last chosen name so the dialog does not open with it preselected.
                _openFileService.FileName = string.Empty;
                _openFileService.Filter = "Picture Files (*.jpg,*.jpeg,*.bmp,*.png)|*.jpg;*.jpeg;*.bmp;*.png";

                if (_openFileService.ShowDialog(null) == true)
                {
                    // The extension is lowercased and then looked up in this string, so ".PNG"
                    // passes the same as ".png".
                    if (".jpg,.jpeg,.bmp,.png".Contains(Path.GetExtension(_openFileService.FileName).ToLower()))
                    {
                        var FileInfo = new FileInfo(_openFileService.FileName);
                        // The limit is 1024*1024*5 = 5,242,880 bytes. A file of exactly that size
                        // fails the strict less-than and is refused.
                        if (FileInfo.Length < (1024 * 1024 * 5)) // < 5MB  
                        {
                            using (new WaitCursor())
                            {
                                SaveImage(_openFileService.FileName);
                            }
                        }
                        else
                            _messageBoxService.ShowInformation(String.Format("The selected file is to large, it must be below {0}MB.", Convert.ToInt32(5)));
                    }
                    else
                        _messageBoxService.ShowError(String.Format("The file {0} is not a valid image file.", Path.GetFileName(_openFileService.FileName)));
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region DeleteImageCommand
        bool CanExecuteDeleteImageCommand
        {
            get { return CurrentViewMode != ViewMode.ViewMode && SelectedThumbnail != null; }
        }
        public SimpleCommand<Object, Object> DeleteImageCommand { get; private set; }
        void ExecuteDeleteImageCommand(object param)
        {
            try
            {
                if (_messageBoxService.ShowYesNo("Are you sure you wish to delete the selected image?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    // A thumbnail whose ResourceID is already 0 skips the copy and the purge, and
                    // is only removed from the list.
                    if (SelectedThumbnail.ResourceID != 0)
                    {
                        // Add a copy of the resource with a id of 0 to be deleted in the db
                        var deleteThumbnail = GlobalFunctions.DeepClone<Infusion.DataObjects.DOResource>(SelectedThumbnail);
                        // Deep clone does not deep clone stream data
                        if (deleteThumbnail.OriginalData == null)
                            deleteThumbnail.OriginalData = CurrentClientHelper.ClientStaff.GetResource(deleteThumbnail).OriginalData;
                        // Used to delete resource from the db
                        deleteThumbnail.ResourceID = 0;
                        // Queued for whatever consumes DeletedImages; nothing in this class
                        // removes items from that list.
                        DeletedImages.Add(deleteThumbnail);

                        // Delete the file on the file system
                        SelectedThumbnail.OriginalData = null;
                        CurrentClientHelper.ClientStaff.PurgeResource(SelectedThumbnail);
                    }
                    // The current item is removed from Thumbnails, which the collection view
                    // tracks. The view may move its current item, and through CurrentChanged that
                    // updates SelectedThumbnail.
                    Thumbnails.Remove(SelectedThumbnail);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
                _messageBoxService.ShowError(ex.Message);
            }

        }
        #endregion

        #region FirstEntity Command
        bool CanExecuteFirstEntityCommand
        {
            // Navigation is always enabled; whether a move happens depends on MoveEntity and the
            // current position.
            get { return true; }
        }
        public SimpleCommand<Object, Object> FirstEntityCommand { get; private set; }
        void ExecuteFirstEntityCommand()
        {
            try
            {
                MoveSelectImage(EntityNavigation.First);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The navigation handlers show the message before logging the exception, which is
                // the reverse of the order used by the other handlers.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion

        #region Previous Entity Command
        bool CanExecutePreviousEntityCommand
        {
            get { return true; }
        }
        public SimpleCommand<Object, Object> PreviousEntityCommand { get; private set; }
        void ExecutePreviousEntityCommand()
        {
            try
            {
                MoveSelectImage(EntityNavigation.Previous);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion

        #region NextEntity Command
        bool CanExecuteNextEntityCommand
        {
            get { return true; }
        }
        public SimpleCommand<Object, Object> NextEntityCommand { get; private set; }
        void ExecuteNextEntityCommand()
        {
            try
            {
                MoveSelectImage(EntityNavigation.Next);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion

        #region LastEntity Command
        bool CanExecuteLastEntityCommand
        {
            get { return true; }
        }
        public SimpleCommand<Object, Object> LastEntityCommand { get; private set; }
        void ExecuteLastEntityCommand()
        {
            try
            {
                MoveSelectImage(EntityNavigation.Last);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets/sets the ObservableCollection of DOResource to be deleted
        /// </summary>
        public ObservableCollection<DOResource> DeletedImages
        {
            get { return _deletedImages; }
            set
            {
                // Compares references, so assigning the same collection instance raises no
                // notification.
                if (_deletedImages == value)
                    return;
                _deletedImages = value;
                NotifyPropertyChanged(_deletedImagesEventArgs);
            }
        }

        /// <summary>
        /// Gets/sets the Observablecollection of DOResource
        /// </summary>
        public ObservableCollection<DOResource> Thumbnails
        {
            get { return _thumbnails; }
            set
            {
                if (_thumbnails == value)
                    return;
                _thumbnails = value;
                NotifyPropertyChanged(_thumbnailsEventArgs);

                // Unhooks the handler from the old view, so the replaced collection can no longer
                // change SelectedThumbnail.
                if (_thumbnailCollectionView != null)
                    _thumbnailCollectionView.CurrentChanged -= new EventHandler(ThumbnailCollectionView_CurrentChanged);

                // GetDefaultView returns the same default view that WPF controls bound to this
                // collection use. So currency here and selection in the view stay linked.
                _thumbnailCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(_thumbnails);
                _thumbnailCollectionView.CurrentChanged += new EventHandler(ThumbnailCollectionView_CurrentChanged);
                // Moving to position 0 raises CurrentChanged, which makes the first thumbnail the
                // selection.
                _thumbnailCollectionView.MoveCurrentToPosition(0);
            }
        }
        /// <summary>
        /// Gets/Sets if the gallery flyout is visible
        /// </summary>
        public bool GalleryVisible
        {
            get { return _galleryVisible; }
            set
            {
                if (_galleryVisible == value)
                    return;
                _galleryVisible = value;
                NotifyPropertyChanged(_galleryVisibleEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets the original data of the selected thumbnail
        /// </summary>
        public byte[] LargeImage
        {
            get { return _largeImage; }
            set
            {
                // Compares array references: a new array with identical bytes still notifies, and
                // re-assigning the same array does not.
                if (_largeImage == value)
                    return;
                _largeImage = value;
                NotifyPropertyChanged(_largeImageEventArgs);
            }
        }
        /// <summary>
        /// Gets/Sets the selected thumbnail, sets the first as selected if one exists
        /// </summary>
        public DOResource SelectedThumbnail
        {
            get 
            {
                // Reading this property can assign the first thumbnail and raise PropertyChanged
                // as a side effect. It returns null only when Thumbnails is null or empty, or its
                // first item is null.
                if (_selectedThumbnail == null && Thumbnails != null && Thumbnails.Count > 0)
                    SelectedThumbnail = Thumbnails[0];
                return _selectedThumbnail;
            }
            set
            {
                // Assigning the same resource again is ignored and does not notify.
                if (_selectedThumbnail == value)
                    return;
                _selectedThumbnail = value;
                NotifyPropertyChanged(_selectedThumbnailEventArgs);
            }
        }

        public override ViewMode CurrentViewMode
        {
            get { return currentViewMode; }
            set
            {
                // There is no equality check here, so every assignment notifies, even when the
                // value is unchanged.
                currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        /// <summary>
        /// Nothing in this class reads IsEnabled; it only stores and announces the value for
        /// bindings.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged(_isEnabledEventArgs);
            }
        }
        #endregion

        #region Event Handler
        void ThumbnailCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            // The as cast yields null for a non-DOResource item. A cleared selection is filled
            // again with the first thumbnail the next time the getter runs.
            if (_thumbnailCollectionView.CurrentItem != null)
                SelectedThumbnail = _thumbnailCollectionView.CurrentItem as DOResource;
            else
                SelectedThumbnail = null;
        }
        #endregion

        #region Image Handling
        void SaveImage(string filePath)
        {
            // The chosen path is converted to a UNC path before reading, so the stored file name
            // below comes from the converted path.
            filePath = ResourceManagementHelper.GetUNCPath(filePath);

            DOResource resource = CurrentClientHelper.ClientStaff.CreateResource(ResourceType.Image, _entity);
            resource.OriginalData = ResourceManagementHelper.ReadFileToBinaryData(filePath);
            // The thumbnail is always created as ".jpg" at 100 by 100, whatever the source format.
            resource.ThumbnailData = ResourceManagementHelper.CreateThumbnail(".jpg", resource.OriginalData, 100, 100);
            var fileInfo = new FileInfo(filePath);
            // Only the file name is stored, without its directory.
            resource.FileName = fileInfo.Name;

            // Requires Thumbnails to be assigned. The new resource is selected directly, without
            // moving the collection view, so the view's current item can differ from
            // SelectedThumbnail.
            Thumbnails.Add(resource);

            SelectedThumbnail = resource;
        }

        /// <summary>
        /// Moves the current thumbnail selection according to the provided parameter
        /// </summary>
        void MoveSelectImage(EntityNavigation direction)
        {

            // Moving the view raises CurrentChanged, so SelectedThumbnail already reflects the new
            // position by the time of the check below.
            Helpers.CommonFunctions.MoveEntity(direction, _thumbnailCollectionView);

            if (SelectedThumbnail != null)
            {
                // Navigation opens the large view of the newly selected image. Because the getter
                // auto-selects, this check fails only when there are no thumbnails.
                ViewImageCommand.Execute(null);
            }
        }
        #endregion


    }
}
