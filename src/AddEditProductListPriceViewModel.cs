/*
 * Backs a popup that applies changes to the product list prices. Its save command checks whether
 * any of the settings "Products.Price1" to "Products.Price8" is dirty in the current application
 * setting context, and only then runs the price update on a modal progress dialog and confirms
 * success. With no dirty setting it simply closes the popup with false; after a successful update
 * it closes it with true. ActivePriceLevels is a bindable collection that raises a change
 * notification when it is replaced.
 */
using System;
using System.ComponentModel.Composition;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using System.Windows;
using Infusion.BFClient;
using System.ComponentModel;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View model for updating product list prices.
    /// </summary>
    public class AddEditProductListPriceViewModel : InfViewModelBase
    {
        public AddEditProductListPriceViewModel()
        {
            this.SaveCommand = new SimpleCommand<Object, Object>(x => this.CanExecuteSaveCommand, x => this.ExecuteSaveCommand());
        }

        #region Commands

        public SimpleCommand<Object, Object> SaveCommand { get; private set; }

        private bool CanExecuteSaveCommand
        {
            // Save is always enabled; the check for dirty settings happens inside
            // ExecuteSaveCommand instead.
            get { return true; }
        }
        private void ExecuteSaveCommand()
        {
            // Stays false when no price setting changed, so the caller can tell that no update was
            // run.
            bool result = false;
            try
            {
                if (this.CurrentApplicationSettingContext.IsDirty("Products.Price1")
                    || this.CurrentApplicationSettingContext.IsDirty("Products.Price2")
                    || this.CurrentApplicationSettingContext.IsDirty("Products.Price3")
                    || this.CurrentApplicationSettingContext.IsDirty("Products.Price4")
                    || this.CurrentApplicationSettingContext.IsDirty("Products.Price5")
                    || this.CurrentApplicationSettingContext.IsDirty("Products.Price6")
                    || this.CurrentApplicationSettingContext.IsDirty("Products.Price7")
                    || this.CurrentApplicationSettingContext.IsDirty("Products.Price8"))
                    {
                        IProgressContext progressWindow = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
                        progressWindow.UpdateStatus(string.Format("Updating product price levels.{0}Please wait ...", Environment.NewLine));
                        // The update runs as the progress window's job, and ShowDialog blocks
                        // until the window closes.
                        progressWindow.StartJob(() =>
                            {
                                CurrentClientHelper.ClientProducts.UpdateStaticProductPrices(null, this.CurrentApplicationSettingContext);
                            }, true);
                        progressWindow.ShowDialog();
                        if (progressWindow.Error != null)
                        {
                            // An error captured by the job is rethrown here so that it follows the
                            // same catch path as any other failure, skipping the success message
                            // and the close.
                            throw progressWindow.Error;
                        }
                        _messageBoxService.ShowInformation("Product pricing levels updated successfully");
                        result = true;
                    }
                // Also reached when nothing was dirty, closing the popup without calling the
                // service.
                CloseActivePopUpCommand.Execute(result);
            }
            catch (Exception ex)
            {
                //rethrow any Global(business rule) exceptions
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The popup stays open after an error, since the close call is skipped.
                _messageBoxService.ShowError(ex.Message);

                //Add error in audit log and log file.
                this.CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.DataError);
            }
        }

        #endregion

        #region Props
        public virtual AddRangeObservableCollection<DOLookupExternal> ActivePriceLevels
        {
            get { return this._activePriceLevels; }
            set
            {
                if (this._activePriceLevels == value) return;
                this._activePriceLevels = value;
                this.NotifyPropertyChanged(_activePriceLevelsEventArgs);
            }
        }
        private AddRangeObservableCollection<DOLookupExternal> _activePriceLevels;

        /// <summary>
        /// Created once in the field initializer and reused for every notification about
        /// ActivePriceLevels.
        /// </summary>
        public static readonly PropertyChangedEventArgs _activePriceLevelsEventArgs = InfObservableHelper.CreateArgs<AddEditProductListPriceViewModel>(x => x.ActivePriceLevels);

        #endregion
    }


}
