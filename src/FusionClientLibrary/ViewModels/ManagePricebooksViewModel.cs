using MEFedMVVM.ViewModelLocator;
using Cinch;
using System.Windows;
using System;
namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel for managing pricebooks.
    /// Note that it derives from InfViewModelBase
    /// </summary>
    [ExportViewModel("ManagePricebooksViewModel", true)]
    public class ManagePricebooksViewModel : InfViewModelBase
    {
            /// <summary>
            /// Initializes a new instance of the ManagePricebooksViewModel class.
            /// </summary>
            public ManagePricebooksViewModel()
            {
                DisplayName = "Manage Pricebooks";
                AddPricebookCommand = new SimpleCommand<object,object>(x => CanExecuteAddPricebookCommand, x => ExecuteAddPricebookCommand());
                EditPricebookCommand = new SimpleCommand<object, object>(x => CanExecuteEditPricebookCommand, x => ExecuteEditPricebookCommand());
                DeletePricebookCommand = new SimpleCommand<object, object>(x => CanExecuteDeletePricebookCommand, x => ExecuteDeletePricebookCommand());
            }

             #region AddPricebookCommand

            bool CanExecuteAddPricebookCommand
            {
                get { return true; }
            }

            /// <summary>
            /// Command that adds a pricebook
            /// </summary>
            public SimpleCommand<object, object> AddPricebookCommand { get; private set; }

            /// <summary>
            /// Method that is called when AddPricebookCommand command is executed
            /// </summary>
            void ExecuteAddPricebookCommand()
            {
            
                try
                {                
                    EnterDescriptionViewModel enterDescription = new EnterDescriptionViewModel();
                    enterDescription.DisplayName = "Pricebook Title";
                    bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", enterDescription);

                    if(result != null &&  result==true)
                    {
                        object newPricebookName =  enterDescription.Description.DataValue;
                    }
                }
                catch (Exception ex)
                {
                    Infusion.CommonUtilities.Exceptions.ExceptionHelper.CheckExceptionType(ex, typeof(Infusion.CommonUtilities.Exceptions.GlobalException));
                    _messageBoxService.ShowError(ex.Message);
                    CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.GeneralAudit);
                }

            }
            #endregion

            #region EditPricebookCommand

            bool CanExecuteEditPricebookCommand
            {
                get { return true; }
            }

            /// <summary>
            /// Command that edits a pricebook
            /// </summary>
            public SimpleCommand<object, object> EditPricebookCommand { get; private set; } 
            
            /// <summary>
            /// Method that is called when EditPricebookCommand command is executed
            /// </summary>
            void ExecuteEditPricebookCommand()
            {

            }

        #endregion

            #region DeletePricebookCommand

            bool CanExecuteDeletePricebookCommand
            {
                get { return true; }
            }

            /// <summary>
            /// Command that deletes a pricebook
            /// </summary>
            public SimpleCommand<object, object> DeletePricebookCommand { get; private set; }

            /// <summary>
            /// Method that is called when DeletePricebookCommand command is executed
            /// </summary>
            void ExecuteDeletePricebookCommand()
            {

            }

            #endregion

       
}
}
