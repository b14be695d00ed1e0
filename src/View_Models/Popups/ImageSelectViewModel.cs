/*
 * Hosts an ImagesViewModel inside a popup and offers a single OK command that closes the popup as
 * accepted. The caller supplies ImagesVM, and the view binds to it. If closing fails, the
 * exception goes through the GlobalException check, is written to the client audit and is shown in
 * an error box.
 */
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;


namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so separate popups never share
    /// ImagesVM.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ImageSelectViewModel", true)]
    public class ImageSelectViewModel : InfViewModelBase
    {        
        private ImagesViewModel _imagesVm;
        public static readonly PropertyChangedEventArgs _imagesVmEventArgs = ObservableHelper.CreateArgs<ImageSelectViewModel>(x => x.ImagesVM);

        public ImageSelectViewModel()
       {
            // The method group receives the command parameter, which ExecuteOKCommand does not
            // use. CanExecute is always true.
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, ExecuteOKCommand);                        
        }                        
       
        private bool CanExecuteOKCommand
        {
            get{return true;}
        }


        public SimpleCommand<Object, Object> OKCommand { get; private set; }
       
        private void ExecuteOKCommand(object args)
        {
            try
            {
                // true marks the popup as accepted. With no Cancel command here, this is the only
                // way this view model closes it.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientGlobal);
                _messageBoxService.ShowError("OKCommand Error:" + ex.Message);
            }
        }
      
        #region POCO Properties      

        /// <summary>
        /// The caller assigns this. Reassigning the same instance is ignored, and a new one raises
        /// the change through the cached args.
        /// </summary>
        public ImagesViewModel ImagesVM 
        {
            get
            {
                return _imagesVm;
            }
            set
            {
                if (_imagesVm == value)
                    return;

                _imagesVm = value;
                NotifyPropertyChanged(_imagesVmEventArgs);
            }
        }                         
       
        #endregion
    }
}
