/*
 * Screen model for managing product stocktakes. It loads open stocktakes in the background, lets
 * the user create, close off or delete one, add or discard batches for it, and open count entry
 * for a batch. Setting IsBusy to true starts the load; its completion fills CurrentStocktakes,
 * selects the first one and clears IsBusy. Selecting a stocktake reloads CurrentBatches from the
 * client. Commands that act on a stocktake or a batch are enabled only while SelectedStocktake or
 * SelectedBatch is non-null, and every Execute method shows and audit-logs any exception it
 * catches instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
/// <summary>
/// Exported under the name "StocktakeViewModel" for view-model lookup; the dialog, message box and
/// client services it uses come from InfViewModelBase and the helper classes.
/// </summary>
[ExportViewModel("StocktakeViewModel", true)]
public class StocktakeViewModel : InfViewModelBase
{
	#region variables
	/// <summary>
	/// Loader for the stocktake list, built once in the constructor and rerun each time IsBusy
	/// changes from false to true.
	/// </summary>
	private BackgroundTaskManager<List<DOProductStocktake>, List<DOProductStocktake>>
		_bgWorkerStocktakes;
	#endregion

	#region Constructors
	/// <summary>
	/// SetupBgWorkerStocktakes must run before IsBusy is set to true, because the IsBusy setter
	/// calls RunBackgroundTask on _bgWorkerStocktakes; reversed, that field would still be null and
	/// the setter would throw.
	/// </summary>
	public StocktakeViewModel()
	{
		IsFloat = false;
		CanFloat = false;
		DisplayName = "Product Stocktake Manager";

		// Create commands.
		AddStocktakeCommand =
			new SimpleCommand<object, object>(x => CanExecuteAddStocktakeCommand,
				x => ExecuteAddStocktakeCommand());
		CloseOffStocktakeCommand =
			new SimpleCommand<object, object>(x => CanExecuteCloseOffStocktakeCommand,
				x => ExecuteCloseOffStocktakeCommand());
		DeleteStocktakeCommand =
			new SimpleCommand<object, object>(x => CanExecuteDeleteStocktakeCommand,
				x => ExecuteDeleteStocktakeCommand());
		AddBatchCommand =
			new SimpleCommand<object, object>(x => CanExecuteAddBatchCommand,
				x => ExecuteAddBatchCommand());
		DiscardBatchCommand =
			new SimpleCommand<object, object>(x => CanExecuteDiscardBatchCommand,
				x => ExecuteDiscardBatchCommand());

		BatchStocktakeEntryCommand =
			new SimpleCommand<object, object>(x => CanExecuteBatchStocktakeEntryCommand,
				x => ExecuteBatchStocktakeEntryCommand());


		// Create background worker.
		SetupBgWorkerStocktakes();

		// Populate stuff.
		IsBusy = true;
	}
	#endregion

	#region Commands

	#region AddStocktakeCommand
	/// <summary>
	/// Always true, so a new stocktake can be started even while the list is still loading.
	/// </summary>
	private bool CanExecuteAddStocktakeCommand
	{
		get
		{
			return true;
		}
	}
	public SimpleCommand<object, object> AddStocktakeCommand { get; private set; }
	/// <summary>
	/// Creates a fresh AddStocktakeViewModel each time so no input carries over, saves the accepted
	/// stocktake inside a progress window job, then selects the result and goes straight into
	/// adding its first batch.
	/// </summary>
	private void ExecuteAddStocktakeCommand()
	{
		try
		{
			AddStocktakeVM = new AddStocktakeViewModel();
			bool? dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", AddStocktakeVM);
			if (dialogResult != null && dialogResult.Value)
			{
				IProgressContext progressContext = _uiVisualizerService.CreateProgressWindow("Common.ProgressDialog", this);
				progressContext.UpdateStatus("Creating Snapshot. Please wait ...");
				// Filled in by the job delegate and read only after the progress dialog has
				// returned.
				DOProductStocktake spResult = null;
				progressContext.StartJob(delegate
				{
					spResult = CurrentClientHelper.ClientProducts.SaveProductStocktakeLocation(AddStocktakeVM.CurrentStocktake);
				}, true);
				progressContext.ShowDialog();
				// Rethrows an error captured by the job so the catch below reports it the same way
				// as any other failure.
				if (progressContext.Error != null)
					throw progressContext.Error;

				if (spResult != null)
				{
					CurrentStocktakes.Add(spResult);
					// Must be set before the batch flow runs, because ExecuteAddBatchCommand reads
					// SelectedStocktake; the setter also loads the new stocktake's batches, which
					// the single-user check uses.
					SelectedStocktake = spResult;

					// Add batch automatically.
					AddBatchCommand.Execute(true);
				}
			}
		}
		catch (Exception ex)
		{
			// Each command ends with this same handler: the exception is passed to
			// ExceptionHelper.CheckExceptionType with GlobalException, then its message is shown
			// and it is logged under ClientServices.
			ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
			_messageBoxService.ShowError(ex.Message);
			CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientServices);
		}
	}
	#endregion

	#region CloseOffStocktakeCommand
	private bool CanExecuteCloseOffStocktakeCommand
	{
		get
		{
			return SelectedStocktake != null;
		}
	}
	public SimpleCommand<object, object> CloseOffStocktakeCommand { get; private set; }
	/// <summary>
	/// Closing off stamps ClosedOffDate with local time and saves; the stocktake is removed from
	/// the list only if the save does not throw.
	/// </summary>
	private void ExecuteCloseOffStocktakeCommand()
	{
		try
		{
			if (_messageBoxService.ShowYesNo("Have you entered all of your stocktake figures and printed the Stocktake Variance Report?",
				CustomDialogIcons.Question) == CustomDialogResults.Yes)
			{
				SelectedStocktake.ClosedOffDate = DateTime.Now;
				CurrentClientHelper.ClientProducts.SaveProductStocktakeLocation(SelectedStocktake);
				CurrentStocktakes.Remove(SelectedStocktake);
			}
		}
		catch (Exception ex)
		{
			ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
			_messageBoxService.ShowError(ex.Message);
			CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientServices);
		}
	}
	#endregion

	#region DeleteStocktakeCommand
	private bool CanExecuteDeleteStocktakeCommand
	{
		get
		{
			return SelectedStocktake != null;
		}
	}
	public SimpleCommand<object, object> DeleteStocktakeCommand { get; private set; }
	private void ExecuteDeleteStocktakeCommand()
	{
		try
		{
			if (_messageBoxService.ShowYesNo("This process will CLEAR the current stocktake.\r\n\r\nAre you sure?",
				CustomDialogIcons.Warning) == CustomDialogResults.Yes)
			{
                // Deleted on the server first, so a failed delete leaves the list unchanged.
                CurrentClientHelper.ClientProducts.DeleteProductStocktakeLocation(SelectedStocktake);
				CurrentStocktakes.Remove(SelectedStocktake);

				// When the last stocktake goes, the selection is cleared; SelectedStocktake set to
				// null also sets CurrentBatches to null.
				if (CurrentStocktakes.Count == 0)
				{
					SelectedBatch = null;
					SelectedStocktake = null;
				}
			}
		}
		catch (Exception ex)
		{
			ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
			_messageBoxService.ShowError(ex.Message);
			CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientServices);
		}
	}
	#endregion

	#region AddBatchCommand
	private bool CanExecuteAddBatchCommand
	{
		get
		{
			return SelectedStocktake != null;
		}
	}
	public SimpleCommand<object, object> AddBatchCommand { get; private set; }
	/// <summary>
	/// Two dialogs in a row: batch description, then item selection. Only when both are accepted is
	/// a batch created and saved, after which its products are generated in the background. For
	/// example, a single-user stocktake that already has one batch stops at the guard with a
	/// message and opens no dialog.
	/// </summary>
	private void ExecuteAddBatchCommand()
	{
		try
		{
			// Can't open multiple batches on a single-user stocktake activity!
			if (SelectedStocktake.IsMultiUser == false && CurrentBatches.Count > 0)
			{
				_messageBoxService.ShowInformation(
					"Only multi-user stocktakes can contain multiple batches.");
				return;
			}

			// EnterDescriptionVM is reused between batches, so the description is reset to a
			// default naming the current user on every call.
			EnterDescriptionVM.Description.DataValue =
				string.Format("New Stocktake (USER: {0})", CurrentUserSession.UserFullName);
			EnterDescriptionVM.DisplayName = "Batch Description";

			bool? dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", EnterDescriptionVM);
			if (dialogResult != null && dialogResult.Value)
			{
				string batchDescription = EnterDescriptionVM.Description.DataValue;
				SelectStocktakeItemsVM = new SelectStocktakeItemsViewModel();

				dialogResult = _uiVisualizerService.ShowDialog("Common.GenericWindow", SelectStocktakeItemsVM);
				if (dialogResult != null && dialogResult.Value)
				{
					var batch =
						CurrentClientHelper.ClientProducts.CreateProductStocktakeBatch(SelectedStocktake.ProductStocktakeID);
					batch.Description = batchDescription;
					// The saved batch replaces the created one, and the worker closure reads its
					// ProductStocktakeBatchID.
					batch = CurrentClientHelper.ClientProducts.SaveProductStocktakeBatch(batch);

					// Kick off background worker to handle product filtering.
					BackgroundWorker bgWorkerProductFiltering = new BackgroundWorker();
					bgWorkerProductFiltering.DoWork +=
						(param0, param1) =>
							{
								// The item preferences chosen in the dialog are tied to the saved
								// batch before the client generates that batch's product rows.
								SelectStocktakeItemsVM.CurrentBatchPrefs.ProductStocktakeBatchID =
									batch.ProductStocktakeBatchID;
								CurrentClientHelper.ClientProducts.CreateAndSaveProductStocktakeProducts(
								   SelectStocktakeItemsVM.CurrentBatchPrefs);
							};
					bgWorkerProductFiltering.RunWorkerCompleted +=
						(param0, param1) =>
							{
								// Errors from the product generation surface here, after the batch
								// has already been added and selected, so the batch stays in the
								// list even if its products failed.
								if (param1.Error != null)
								{
									_messageBoxService.ShowError(param1.Error.Message);
									CurrentClientHelper.ClientAudit.LogException(param1.Error, EventCategory.ClientServices);
								}
							};
					bgWorkerProductFiltering.RunWorkerAsync();

					// Runs without waiting for the worker, so the batch appears at once while its
					// products may still be generating.
					CurrentBatches.Add(batch);
					SelectedBatch = batch;
				}
			}
		}
		catch (Exception ex)
		{
			ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
			_messageBoxService.ShowError(ex.Message);
			CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientServices);
		}
	}
	#endregion

	#region DiscardBatchCommand
	private bool CanExecuteDiscardBatchCommand
	{
		get
		{
			return SelectedBatch != null;
		}
	}
	public SimpleCommand<object, object> DiscardBatchCommand { get; private set; }
	private void ExecuteDiscardBatchCommand()
	{
		try
		{
			if (_messageBoxService.ShowYesNo("This process will DISCARD the current batch.\r\n\r\nAre you sure?",
				CustomDialogIcons.Warning) == CustomDialogResults.Yes)
			{
				CurrentClientHelper.ClientProducts.DeleteProductStocktakeBatch(SelectedBatch);
				CurrentBatches.Remove(SelectedBatch);
				SelectedBatch = null;
			}
		}
		catch (Exception ex)
		{
			ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
			_messageBoxService.ShowError(ex.Message);
			CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientServices);
		}
	}
	#endregion

	#region BatchStocktakeEntryCommand
	private bool CanExecuteBatchStocktakeEntryCommand
	{
		get
		{
			return SelectedBatch != null;
		}
	}
	public SimpleCommand<object, object> BatchStocktakeEntryCommand { get; private set; }
	/// <summary>
	/// The entry dialog opens straight away with IsBusy true; the background task fetches the
	/// selected batch's products and, when done, fills Products and clears IsBusy.
	/// </summary>
	private void ExecuteBatchStocktakeEntryCommand()
	{
		try
		{
            StocktakeEntryVM = new ProductStocktakeEntryViewModel();
			StocktakeEntryVM.IsBusy = true;

			var bgManager = new BackgroundTaskManager<List<DOProductStocktakeProduct>, List<DOProductStocktakeProduct>>(
				(args) =>
					{
						// Reads SelectedBatch on the background side, so it uses whatever batch is
						// selected when the task actually runs.
						var bgResult =
							CurrentClientHelper.ClientProducts.GetProductStocktakeProductsBatchID(
								SelectedBatch.ProductStocktakeBatchID);
						return bgResult;
					},
				(bgResult) =>
					{
						StocktakeEntryVM.Products = new ObservableCollection<DOProductStocktakeProduct>(bgResult);
						StocktakeEntryVM.IsBusy = false;
					});
			bgManager.RunBackgroundTask();

			_uiVisualizerService.ShowDialog("Common.GenericWindow", StocktakeEntryVM);
		}
		catch (Exception ex)
		{
			ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
			_messageBoxService.ShowError(ex.Message);
			CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ClientServices);
		}
	}
	#endregion
    #endregion

    #region Properties

    #region StocktakeEntryVM
    /// <summary>
    /// Each property setter below returns early when the new value equals the stored one, so no
    /// change notice is raised for an unchanged value; notices use a static
    /// PropertyChangedEventArgs built once per class.
    /// </summary>
    private ProductStocktakeEntryViewModel _stocktakeEntryVM;
    [DataMember]
    public virtual ProductStocktakeEntryViewModel StocktakeEntryVM
	{
		get
		{
			return _stocktakeEntryVM;
		}
		set
		{
			if (_stocktakeEntryVM == value)
				return;
			_stocktakeEntryVM = value;
			NotifyPropertyChanged(_stocktakeEntryVMEventArgs);
		}
	}
	public static readonly PropertyChangedEventArgs _stocktakeEntryVMEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.StocktakeEntryVM);
	#endregion

	#region AddStocktakeVM
	private AddStocktakeViewModel _addStocktakeVM;
	[DataMember]
	public virtual AddStocktakeViewModel AddStocktakeVM
	{
		get
		{
			return _addStocktakeVM;
		}
		set
		{
			if (_addStocktakeVM == value)
				return;
			_addStocktakeVM = value;
			NotifyPropertyChanged(_addStocktakeVMEventArgs);
		}
	}
	public static readonly PropertyChangedEventArgs _addStocktakeVMEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.AddStocktakeVM);
	#endregion

	#region EnterDescriptionVM
	private EnterDescriptionViewModel _enterDescriptionVM;
	[DataMember]
	public virtual EnterDescriptionViewModel EnterDescriptionVM
	{
		// Created lazily on first read without raising a change notice, and kept for later
		// batches.
		get
		{
			if (_enterDescriptionVM == null)
				_enterDescriptionVM = new EnterDescriptionViewModel();
			return _enterDescriptionVM;
		}
		set
		{
			if (_enterDescriptionVM == value)
				return;
			_enterDescriptionVM = value;
			NotifyPropertyChanged(_enterDescriptionVMEventArgs);
		}
	}
	public static readonly PropertyChangedEventArgs _enterDescriptionVMEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.EnterDescriptionVM);
	#endregion

	#region SelectStocktakeItemsVM
	private SelectStocktakeItemsViewModel _selectStocktakeItemsVM;
	[DataMember]
	public virtual SelectStocktakeItemsViewModel SelectStocktakeItemsVM
	{
		get
		{
			return _selectStocktakeItemsVM;
		}
		set
		{
			if (_selectStocktakeItemsVM == value)
				return;
			_selectStocktakeItemsVM = value;
			NotifyPropertyChanged(_selectStocktakeItemsVMEventArgs);
		}
	}
	public static readonly PropertyChangedEventArgs _selectStocktakeItemsVMEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.SelectStocktakeItemsVM);
	#endregion

	#region CurrentStocktakes
	private ObservableCollection<DOProductStocktake> _currentStocktakes;
	public ObservableCollection<DOProductStocktake> CurrentStocktakes
	{
		get
		{
			return _currentStocktakes;
		}
		set
		{
			if (_currentStocktakes == value)
				return;
			_currentStocktakes = value;
			NotifyPropertyChanged(_currentStocktakesEventArgs);
		}
	}
	public static readonly PropertyChangedEventArgs _currentStocktakesEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.CurrentStocktakes);
    #endregion

    #region SelectedStocktake
    private DOProductStocktake _selectedStocktake;
    [DataMember]
    public virtual DOProductStocktake SelectedStocktake
	{
		get
		{
			return _selectedStocktake;
		}
		// A non-null selection loads that stocktake's batches through a client call made directly
		// in the setter; null clears CurrentBatches. SelectedBatch is not changed here.
		set
		{
			if (_selectedStocktake == value)
				return;
			_selectedStocktake = value;
			NotifyPropertyChanged(_selectedStocktakeEventArgs);

			if (_selectedStocktake != null)
			{
				CurrentBatches =
					new ObservableCollection<DOProductStocktakeBatch>(
					CurrentClientHelper.ClientProducts.GetProductStocktakeBatchesByStocktakeLocationID(
					_selectedStocktake.ProductStocktakeID));
			}
			else
				CurrentBatches = null;
		}
	}
	public static readonly PropertyChangedEventArgs _selectedStocktakeEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.SelectedStocktake);
	#endregion

	#region CurrentBatches
	private ObservableCollection<DOProductStocktakeBatch> _currentBatches;
	public ObservableCollection<DOProductStocktakeBatch> CurrentBatches
	{
		get
		{
			return _currentBatches;
		}
		set
		{
			if (_currentBatches == value)
				return;
			_currentBatches = value;
			NotifyPropertyChanged(_currentBatchesEventArgs);
		}
	}
	public static readonly PropertyChangedEventArgs _currentBatchesEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.CurrentBatches);
    #endregion

    #region SelectedBatch
    private DOProductStocktakeBatch _selectedBatch;
    public DOProductStocktakeBatch SelectedBatch
	{
		get
		{
			return _selectedBatch;
		}
		set
		{
			if (_selectedBatch == value)
				return;
			_selectedBatch = value;
			NotifyPropertyChanged(_selectedBatchEventArgs);
		}
	}
	public static readonly PropertyChangedEventArgs _selectedBatchEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.SelectedBatch);
	#endregion

	#region IsBusy
	private bool _isBusy;
	[DataMember]
	public virtual bool IsBusy
	{
		get
		{
			return _isBusy;
		}
		// Going from false to true starts the stocktake load; setting true again while already
		// true is ignored by the equality check, so a second load is not started until the
		// completion sets IsBusy back to false.
		set
		{
			if (_isBusy == value)
				return;
			_isBusy = value;
			NotifyPropertyChanged(_isBusyEventArgs);

			// Populate stocktakes.
			if (_isBusy)
			{
				_bgWorkerStocktakes.RunBackgroundTask();
			}
		}
	}
	public static readonly PropertyChangedEventArgs _isBusyEventArgs = 
		InfObservableHelper.CreateArgs<StocktakeViewModel>(x => x.IsBusy);
	#endregion
    #endregion

    #region Private Methods

    /// <summary>
    /// The fetch returns stocktake locations from the client; the completion is queued at Loaded
    /// priority on Dispatcher.CurrentDispatcher, which is the dispatcher of whichever thread runs
    /// the completion callback.
    /// </summary>
    void SetupBgWorkerStocktakes()
	{
		_bgWorkerStocktakes =
			new BackgroundTaskManager<List<DOProductStocktake>, List<DOProductStocktake>>(
				(args) =>
				{
					var bgResult = CurrentClientHelper.ClientProducts.GetProductStocktakeLocations(false, false);
					return bgResult;
				},
				(bgResult) =>
				{
					Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
						{
							// The list is replaced before selecting, so the selection comes from
							// the new data.
							CurrentStocktakes = new ObservableCollection<DOProductStocktake>(bgResult);
							// FirstOrDefault gives null for an empty result, which in turn sets
							// CurrentBatches to null.
							SelectedStocktake = _currentStocktakes.FirstOrDefault();

							// Cleared last, so the next change of IsBusy to true starts a fresh
							// load.
							IsBusy = false;
						}));
				});
	}
	#endregion
}

}
