/*
 * Drives a fixed-asset search grid. It loads asset search results into MatchedFixedAssets and
 * exposes them through a collection view that the grid binds to. Most commands only broadcast a
 * Mediator message carrying the selected asset's code, so the actual screen is opened by whichever
 * colleague listens; delete, reverse sale and print label do their work here. Every reload goes
 * through IsBusy: setting it to true starts the background search, and the completion callback
 * refills the collection, restores the grid position and sets IsBusy back to false. The include
 * flags, a delete and the refresh message all request a reload this way, and a location received
 * by message can filter the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using Cinch;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.FixedAsset;
using MEFedMVVM.ViewModelLocator;
using Application = System.Windows.Application;

namespace Infusion.ViewModels
{
  /// <summary>
  /// MEF exports this view model under the given name for the view-model locator. NonShared
  /// creation means each import gets its own instance, so each grid keeps its own selection,
  /// location filter and background worker.
  /// </summary>
  [ExportViewModel("SearchFixedAssetViewModel", true)]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class SearchFixedAssetViewModel : InfViewModelBase
  {
    /// <summary>
    /// Location received through the SetRecLocationMessage sink. When it is not null,
    /// FilterLocation uses it to hide rows, and the MatchedFixedAssets setter reapplies it whenever
    /// the collection is replaced.
    /// </summary>
    private DOFixedAssetLocation filterLocation;

    #region Constructor

    /// <summary>
    /// Builds the instance without a grid view definition, so GridDefView stays null until
    /// something assigns it.
    /// </summary>
    private SearchFixedAssetViewModel()
    {
      Initialize();
    }

    public SearchFixedAssetViewModel(FixedAssetGridViewDef viewDef)
    {
      
      // Assigned before Initialize, so the definition is already in place when the first fetch
      // that Initialize queues reaches SearchFixedAssets.
      GridDefView = viewDef;
      Initialize();
    }

    /// <summary>
    /// General initialize method to hook up event handlers etc.
    /// </summary>
    private void Initialize()
    {
      IsFloat = false;
      CanFloat = false;
      DisplayName = "Fixed Assets";
      // The worker must exist before anything sets IsBusy to true, because the IsBusy setter
      // starts it. It is therefore created ahead of the commands and the queued first fetch.
      SetUpBackgroundWorker();
      DoSearchCommand = new SimpleCommand<object, object>(x => ExecuteDoSearchCommand());
      // Each can-execute lambda reads its property afresh every time it is asked, so enablement
      // follows the current selection and CanEditFixedAsset.
      EditFixedAssetCommand = new SimpleCommand<object, object>(x => CanExecuteEditFixedAssetCommand, x => ExecuteEditFixedAssetCommand());
      ViewFixedAssetCommand = new SimpleCommand<object, object>(x => CanExecuteViewFixedAssetCommand,
                                                                          x => ExecuteViewFixedAssetCommand());
      AdvancedFilterCommand = new SimpleCommand<object, object>(x => ExecuteAdvancedFilterCommand());
      AddFixedAssetCommand = new SimpleCommand<object, object>(x => CanExecuteAddFixedAssetCommand, x => ExecuteAddFixedAssetCommand());
      DoubleClickCommand = new SimpleCommand<object, object>(x => CanExecuteDoubleClickCommand, x => ExecuteDoubleClickCommand());
      DuplicateFixedAssetCommand = new SimpleCommand<object, object>(x => CanExecuteDuplicateFixedAssetCommand, x => ExecuteDuplicateFixedAssetCommand());
      IncreaseAssetValueCommand = new SimpleCommand<object, object>(x => CanExecuteIncreaseAssetValueCommand, x => ExecuteIncreaseAssetValueCommand());
      SellAssetCommand = new SimpleCommand<object, object>(x => CanExecuteSellAssetCommand, x => ExecuteSellAssetCommand());
      DeleteAssetCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteAssetCommand, x => ExecuteDeleteAssetCommand());
      ReverseSaleCommand = new SimpleCommand<object, object>(x => CanExecuteReverseSaleCommand, x => ExecuteReverseSaleCommand());
      PrintLabelCommand = new SimpleCommand<object, object>(x => CanExecutePrintLabelCommand, x => ExecutePrintLabelCommand());
      RefreshGridCommand = new SimpleCommand<object, object>(x => CanExecuteRefreshGridCommand, x => ExecuteRefreshGridCommand());
      // The first load is queued at Background priority instead of running here. Construction
      // returns before any search starts, and the fetch waits until the dispatcher has handled
      // higher-priority work.
      Application.Current.Dispatcher.BeginInvoke(new Action(() => LazyFetchAssets()), DispatcherPriority.Background, null);

      // SingleOrDefault throws when more than one entry matches, and reading Description on a
      // missing entry throws. Construction therefore needs exactly one system depreciation and
      // exactly one non-system depreciation.
      var deps = CurrentClientHelper.ClientFixedAsset.GetDepreciations();
      // The system depreciation supplies the accounting caption. For example, a Description of
      // "Accounting" gives "Accounting Book Value"; the non-system one gives the tax caption the
      // same way.
      AccountingDescription = string.Format("{0} Book Value", deps.SingleOrDefault(x => x.IsSystem).Description);
      var dep = deps.SingleOrDefault(x => !x.IsSystem);
      TaxDescription = string.Format("{0} Book Value", dep.Description);
      TaxDepnActive = dep.IsActive;
    }
    #endregion

    #region Properties
    //Define the module for this class
    public override InfusionModules CurrentModule { get { return InfusionModules.FixedAsset; } }

    //========================================
    // Commands
    //========================================
    #region Search

    public SimpleCommand<object, object> DoSearchCommand { get; private set; }

    private void ExecuteDoSearchCommand()
    {
      //ignore for now, we operate two-way binding
    }
    #endregion

    #region EditFixedAssetCommand
    /// <summary>
    /// Edit and duplicate also require CanEditFixedAsset, which the EditingMessage sink clears
    /// while an editor reports that it is editing.
    /// </summary>
    private bool CanExecuteEditFixedAssetCommand
    {
      get
      {
        return SelectedFixedAssetResult != null && (CanEditFixedAsset);
      }
    }

    public SimpleCommand<object, object> EditFixedAssetCommand { get; private set; }

    private void ExecuteEditFixedAssetCommand()
    {
      try
      {
        //Send a message to the SearchFixedAssetView.cs view telling it to open a Edit Fixed Asset tab already
        Mediator.Instance.NotifyColleagues("FixedAsset.EditMessage", SelectedFixedAssetResult.AssetCode);
      }
      catch (Exception exception)
      {
        // The exception goes through CheckExceptionType, is written to the audit log, and the user
        // then sees a fixed message instead of the exception text.
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
        _messageBoxService.ShowError("There was a problem editing the Asset.");
      }
    }
    #endregion
    #region ViewFixedAssetCommand
    private bool CanExecuteViewFixedAssetCommand
    {
      get
      {
        return SelectedFixedAssetResult != null;
      }
    }

    public SimpleCommand<object, object> ViewFixedAssetCommand { get; private set; }

    private void ExecuteViewFixedAssetCommand()
    {
      try
      {
        // The null check repeats the can-execute test because DoubleClickCommand is always enabled
        // and calls Execute on this command directly, so the call can arrive with no selection.
        if (SelectedFixedAssetResult != null)
        {
          //Send a message to the SearchFixedAssetView.cs view telling it to open a Edit Fixed Asset tab already
          Mediator.Instance.NotifyColleagues("FixedAsset.ViewMessage", SelectedFixedAssetResult.AssetCode);
        }
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
        _messageBoxService.ShowError("There was a problem viewing the Fixed Asset." + Environment.NewLine + "Please check error log for more detail.");
      }
    }
    #endregion
    #region AdvancedFilter
    public SimpleCommand<object, object> AdvancedFilterCommand { get; private set; }

    private void ExecuteAdvancedFilterCommand()
    {
      // Flips the flag; the setter raises the change because a toggle always alters the value.
      AdvancedFilter = !AdvancedFilter;
    }
    #endregion
    #region Duplicate Fixed Asset
    private bool CanExecuteDuplicateFixedAssetCommand
    {
      get
      {
        return SelectedFixedAssetResult != null && (CanEditFixedAsset);
      }
    }

    public SimpleCommand<object, object> DuplicateFixedAssetCommand { get; private set; }

    private void ExecuteDuplicateFixedAssetCommand()
    {
      try
      {
        // Only the asset code travels in the message, so the listener has to load the asset itself
        // before copying it.
        Mediator.Instance.NotifyColleagues("FixedAsset.DuplicateMessage", SelectedFixedAssetResult.AssetCode);
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
        _messageBoxService.ShowError(exception.Message);
      }
    }
    #endregion
    #region Add Fixed Asset
    private bool CanExecuteAddFixedAssetCommand
    {
      get
      {
        // Adding needs no selection, so the command is always enabled and the message carries only
        // true.
        return true;
      }
    }

    public SimpleCommand<object, object> AddFixedAssetCommand { get; private set; }

    private void ExecuteAddFixedAssetCommand()
    {
      try
      {
        Mediator.Instance.NotifyColleagues("FixedAsset.AddMessage", true);
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
        _messageBoxService.ShowError(exception.Message);
      }
    }
    #endregion

    #region DoubleClick
    private bool CanExecuteDoubleClickCommand
    {
      get
      {
        return true;
      }
    }

    public SimpleCommand<object, object> DoubleClickCommand { get; private set; }

    private void ExecuteDoubleClickCommand()
    {
      try
      {
        // In a normal grid a double click opens the selected asset read-only. In a lookup grid it
        // instead asks for the lookup window to close, with this instance's hash code as the
        // payload. The message key includes its trailing space, and receivers must register that
        // exact string.
        if (!_isLookupGrid)
          ViewFixedAssetCommand.Execute(true);
        else
          Mediator.Instance.NotifyColleagues("Common.CloseEntityLookupViewMessage ", GetHashCode());
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
        _messageBoxService.ShowError(exception.Message);
      }
    }
    #endregion

    #region IncreaseAssetValue
    private bool CanExecuteIncreaseAssetValueCommand
    {
      get
      {
        // Increasing value, selling and deleting need only a selection. Unlike edit and duplicate,
        // they ignore CanEditFixedAsset.
        return SelectedFixedAssetResult != null;
      }
    }

    public SimpleCommand<object, object> IncreaseAssetValueCommand { get; private set; }

    private void ExecuteIncreaseAssetValueCommand()
    {
      try
      {
        //Send a message to the SearchFixedAssets.cs view telling it to open the Increase Asset Value View
        Mediator.Instance.NotifyColleagues("FixedAsset.IncreaseAssetValueMessage", SelectedFixedAssetResult.AssetCode);
      }
      catch (Exception exception)
      {
        // In this catch and the later ones, the message is shown before the exception is logged;
        // the handling is otherwise the same as in edit.
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        _messageBoxService.ShowError(exception.Message);
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
      }
    }
    #endregion
    #region SellAsset
    private bool CanExecuteSellAssetCommand
    {
      get
      {
        return SelectedFixedAssetResult != null;
      }
    }

    public SimpleCommand<object, object> SellAssetCommand { get; private set; }

    private void ExecuteSellAssetCommand()
    {
      try
      {
        //Send a message to the SearchFixedAssets.cs view telling it to open the Sell Asset View
          Mediator.Instance.NotifyColleagues("FixedAsset.SellFixedAssetMessage", SelectedFixedAssetResult.AssetCode);
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        _messageBoxService.ShowError(exception.Message);
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
      }
    }
    #endregion
    #region DeleteAsset
    private bool CanExecuteDeleteAssetCommand
    {
      get
      {
        return SelectedFixedAssetResult != null;
      }
    }

    public SimpleCommand<object, object> DeleteAssetCommand { get; private set; }

    private void ExecuteDeleteAssetCommand()
    {
      try
      {
        //Ask the user if they are sure they want to delete the selected Fixed Asset
        if (_messageBoxService.ShowYesNo("Are you sure you wish to delete the selected Fixed Asset?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
        {
          //If yes then delete the selected Fixed Asset.
          CurrentClientHelper.ClientFixedAsset.DeleteFixedAsset(SelectedFixedAssetResult.AssetID);
          _messageBoxService.ShowInformation("The Fixed Asset has been successfully deleted.");
          // Setting IsBusy to true starts a background reload so the deleted row leaves the grid.
          // If a reload is already running, no second one starts.
          IsBusy = true;
        }
      }
      catch (ValidationException ex)
      {
        // A validation failure is shown as-is and is not logged. Any other exception passes
        // through CheckExceptionType, is shown and is logged.
        _messageBoxService.ShowError(ex.Message);
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        _messageBoxService.ShowError(exception.Message);
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
      }
    }
    #endregion
    #region ReverseSale
    private bool CanExecuteReverseSaleCommand
    {
      get
      {
        // Reversal needs a SoldDate later than GlobalConstants.MinimumDate. A date equal to or
        // earlier than that constant keeps the command disabled.
        return SelectedFixedAssetResult != null && SelectedFixedAssetResult.SoldDate > GlobalConstants.MinimumDate;
      }
    }

    public SimpleCommand<object, object> ReverseSaleCommand { get; private set; }

    private void ExecuteReverseSaleCommand()
    {
      try
      {
        //Ask the user if they are sure they want to reverse the selected Fixed Asset Sale
        if (_messageBoxService.ShowYesNo("Are you sure you wish to reverse the Sale of this Asset?", CustomDialogIcons.Question) == CustomDialogResults.Yes)
        {
          //If yes then reverse the selected Fixed Asset Sale.
          CurrentClientHelper.ClientFixedAsset.ReverseAssetSale(SelectedFixedAssetResult.AssetID);
          _messageBoxService.ShowInformation("The Asset Sale has been reversed successfully.");
          // The key, including its trailing space, matches RefreshAssetGridMessageSink below,
          // which sets IsBusy and reloads the grid.
          Mediator.Instance.NotifyColleagues("FixedAsset.RefreshAssetGrid ", true);
        }
      }
      catch (ValidationException ex)
      {
        // Here a validation failure is shown as a warning, where delete shows it as an error.
        _messageBoxService.ShowWarning(ex.Message);
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        _messageBoxService.ShowError(exception.Message);
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
      }
    }
    #endregion
    #region PrintLabel
    private bool CanExecutePrintLabelCommand
    {
      get
      {
        return true;
      }
    }

    public SimpleCommand<object, object> PrintLabelCommand { get; private set; }

    private void ExecutePrintLabelCommand()
    {
      try
      {
        // The quick-print view model receives the current selection and is shown through the
        // Common.GenericWindow view as a dialog.
        var vm = new AssetLabelQuickPrintViewModel(SelectedFixedAssetResult);
        _uiVisualizerService.ShowDialog("Common.GenericWindow", vm);
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        _messageBoxService.ShowError(exception.Message);
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
      }
    }
    #endregion
    #region RefreshGrid
    private bool CanExecuteRefreshGridCommand
    {
      get
      {
        return true;
      }
    }

    public SimpleCommand<object, object> RefreshGridCommand { get; private set; }

    private void ExecuteRefreshGridCommand()
    {
      try
      {
        // A refresh goes through IsBusy like every other reload, so it starts nothing while a load
        // is already running.
        LazyFetchAssets();
      }
      catch (Exception exception)
      {
        ExceptionHelper.CheckExceptionType(exception, typeof(GlobalException));
        _messageBoxService.ShowError(exception.Message);
        CurrentClientHelper.ClientAudit.LogException(exception, EventCategory.General);
      }
    }
    #endregion
    //========================================
    // Properties
    //========================================
    private bool _canEditFixedAsset = true;
    /// <summary>
    /// Starts true and is set to the opposite of the flag that EditingMessage carries. It gates
    /// both edit and duplicate.
    /// </summary>
    public bool CanEditFixedAsset
    {
      get { return _canEditFixedAsset; }

      set
      {
        if (_canEditFixedAsset == value)
          return;
        _canEditFixedAsset = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_canEditFixedAssetEventArgs);
      }
    }
    /// <summary>
    /// Each of these static argument objects is built once and reused for every notification of its
    /// property.
    /// </summary>
    public static readonly PropertyChangedEventArgs _canEditFixedAssetEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.CanEditFixedAsset);

    /// <summary>
    /// Reloads Clear and AddRange into this same instance, so the existing view stays bound to it.
    /// Only the setter replaces it.
    /// </summary>
    private AddRangeObservableCollection<DOFixedAssetResult> _matchedFixedAssets = new AddRangeObservableCollection<DOFixedAssetResult>();
    public AddRangeObservableCollection<DOFixedAssetResult> MatchedFixedAssets
    {
      get { return _matchedFixedAssets; }

      set
      {
        // There is no equality check, so every assignment raises the change and rebuilds the
        // default view for the new collection. The location filter is reapplied whenever one is
        // stored, whether or not this is a lookup grid.
        _matchedFixedAssets = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_matchedFixedAssetsEventArgs);
        CollectionViewAssets = CollectionViewSource.GetDefaultView(_matchedFixedAssets);
        if (filterLocation != null)
          CollectionViewAssets.Filter = FilterLocation;
      }
    }
    public static readonly PropertyChangedEventArgs _matchedFixedAssetsEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.MatchedFixedAssets);

    private DOFixedAssetResult _selectedFixedAssetResult;
    /// <summary>
    /// The can-execute checks of most commands read this, and most command actions take AssetCode
    /// or AssetID from it.
    /// </summary>
    public DOFixedAssetResult SelectedFixedAssetResult
    {
      get { return _selectedFixedAssetResult; }

      set
      {
        if (_selectedFixedAssetResult == value)
          return;
        _selectedFixedAssetResult = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_currentStaffEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _currentStaffEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.SelectedFixedAssetResult);

    private List<string> _availableViews;
    public List<string> AvailableViews
    {
      get { return _availableViews; }

      set
      {
        if (_availableViews == value)
          return;
        _availableViews = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_availableViewsEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _availableViewsEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.AvailableViews);

    private bool _advancedFilter;
    public bool AdvancedFilter
    {
      get { return _advancedFilter; }

      set
      {
        if (_advancedFilter == value)
          return;
        _advancedFilter = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_advancedFilterEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _advancedFilterEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.AdvancedFilter);

    private string _currentFilterText;
    public string CurrentFilterText
    {
      get { return _currentFilterText; }

      set
      {
        if (_currentFilterText == value)
          return;
        _currentFilterText = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_currentFilterTextEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _currentFilterTextEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.CurrentFilterText);

    private bool _isLookupGrid;
    public bool IsLookupGrid
    {
      get { return _isLookupGrid; }

      set
      {
        if (_isLookupGrid == value)
          return;
        _isLookupGrid = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_isLookupGridEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _isLookupGridEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.IsLookupGrid);

    private bool _includeSold;
    public bool IncludeSold
    {
      get { return _includeSold; }

      set
      {
        if (_includeSold == value)
          return;
        _includeSold = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_includeSoldEventArgs);
        // _includeSold is an argument of the search, so changing it reloads the grid. ShowSold
        // below only notifies.
        LazyFetchAssets();
      }
    }
    public static readonly PropertyChangedEventArgs _includeSoldEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.IncludeSold);

    private bool _showSold;
    public bool ShowSold
    {
      get { return _showSold; }

      set
      {
        if (_showSold == value)
          return;
        _showSold = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_showSoldEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _showSoldEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.ShowSold);

    private bool _includeInactive;
    public bool IncludeInactive
    {
      get { return _includeInactive; }

      set
      {
        if (_includeInactive == value)
          return;
        _includeInactive = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_includeInactiveEventArgs);
        // _includeInactive is also a search argument, so a change here reloads the grid through
        // IsBusy.
        LazyFetchAssets();
      }
    }
    public static readonly PropertyChangedEventArgs _includeInactiveEventArgs = ObservableHelper.CreateArgs<SearchStaffViewModel>(x => x.IncludeInactive);

    private ICollectionView _collectionViewAssets;
    public ICollectionView CollectionViewAssets
    {
      get
      {
        // The view is created lazily from the current collection on first read. Because it is
        // assigned through the setter, that first read also raises the change.
        if (_collectionViewAssets == null)
        {
          CollectionViewAssets = CollectionViewSource.GetDefaultView(_matchedFixedAssets);
        }
        return _collectionViewAssets;
      }

      set
      {
        if (_collectionViewAssets == value)
          return;
        _collectionViewAssets = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_collectionViewAssetsEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _collectionViewAssetsEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.CollectionViewAssets);

    private FixedAssetGridViewDef _gridDefView;
    public virtual FixedAssetGridViewDef GridDefView
    {
      get { return _gridDefView; }

      set
      {
        if (_gridDefView == value)
          return;
        _gridDefView = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_gridDefViewEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _gridDefViewEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.GridDefView);

    private bool _isBusy;
    /// <summary>
    /// The setter is the single trigger for a background load. Going from false to true raises the
    /// change and starts the worker, while going to false only notifies. Setting true while it is
    /// already true returns early, so overlapping reload requests collapse into the one already
    /// running. For example, if IncludeSold is toggled twice quickly, the second toggle starts no
    /// search, and the running search keeps the flag values it read.
    /// </summary>
    public bool IsBusy
    {
      get { return _isBusy; }
      set
      {
        if (_isBusy == value)
          return;

        _isBusy = value;
        // Invoke at Send priority raises the notification synchronously on the application
        // dispatcher before the worker starts, so bound controls receive it on their own thread.
        Application.Current.Dispatcher.Invoke(new Action(() => NotifyPropertyChanged(_isBusyEventArgs)), DispatcherPriority.Send);
        if (_isBusy)
          bgWorker.RunBackgroundTask();
      }
    }
    public static readonly PropertyChangedEventArgs _isBusyEventArgs =
      ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(vm => vm.IsBusy);

    private string _accountingDescription;
    public string AccountingDescription
    {
      get { return _accountingDescription; }

      set
      {
        if (_accountingDescription == value)
          return;
        _accountingDescription = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_accountingDescriptionEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _accountingDescriptionEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.AccountingDescription);

    private string _taxDescription;
    public string TaxDescription
    {
      get { return _taxDescription; }

      set
      {
        if (_taxDescription == value)
          return;
        _taxDescription = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_taxDescriptionEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _taxDescriptionEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.TaxDescription);

    private bool _taxDepnActive;
    public bool TaxDepnActive
    {
      get { return _taxDepnActive; }

      set
      {
        if (_taxDepnActive == value)
          return;
        _taxDepnActive = value;
        //notify subscribers to 'events'
        NotifyPropertyChanged(_taxDepnActiveEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _taxDepnActiveEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.TaxDepnActive);

    private IList<DOCustomField> _customFieldSource;
    public IList<DOCustomField> CustomFieldSource
    {
      get
      {
        // The custom fields are fetched on the first read and cached. Later reads reuse the list,
        // and the lazy load bypasses the setter, so it raises no change.
        if (_customFieldSource == null)
        {
          _customFieldSource = CurrentClientHelper.ClientCustomField.GetCustomFieldsDisplayable(InfusionEntity.FixedAsset);
        }
        return _customFieldSource;
      }
      set
      {
        if (_customFieldSource == value)
          return;
        _customFieldSource = value;
        NotifyPropertyChanged(_customFieldSourceEventArgs);
      }
    }
    public static readonly PropertyChangedEventArgs _customFieldSourceEventArgs = ObservableHelper.CreateArgs<SearchFixedAssetViewModel>(x => x.CustomFieldSource);
    #endregion

    #region MessageSinks

    [MediatorMessageSink("FixedAsset.EditingMessage")]
    private void EditingFixedAssetMessageSink(bool isEditing)
    {
      // While another view reports that it is editing, edit and duplicate are disabled here; they
      // are enabled again when it reports false.
      this.CanEditFixedAsset = !isEditing;
    }

    /// <summary>
    /// The key carries a trailing space that senders must match. The bool payload is ignored,
    /// because receiving the message is itself the request to reload.
    /// </summary>
    [MediatorMessageSink("FixedAsset.RefreshAssetGrid ")]
    private void RefreshAssetGridMessageSink(bool dummy)
    {
      IsBusy = true;
    }

    [MediatorMessageSink("FixedAsset.SetRecLocationMessage")]
    private void SetRecLocationMessageSink(DOFixedAssetLocation loc)
    {
      filterLocation = loc;
      // The filter is applied at once only in a lookup grid, and a null location removes it.
      // Otherwise the location is only stored and takes effect the next time MatchedFixedAssets is
      // replaced.
      if (IsLookupGrid)
        CollectionViewAssets.Filter = filterLocation != null ? FilterLocation : (Predicate<object>)null;
    }

    private bool FilterLocation(object value)
    {
      // Null rows always pass the filter.
      if (value == null) return true;

      // A row passes when its AssetLocation text does not contain the location's Description. With
      // Description "Store", a row at "Main Store" is hidden and a row at "Office" is shown.
      return !((DOFixedAssetResult)value).AssetLocation.Contains(filterLocation.Description);
    }

    #endregion

    #region BackgroundTaskManager

    /// <summary>
    /// This only requests the load and returns at once; the search itself runs in the background
    /// worker started by the IsBusy setter.
    /// </summary>
    public void LazyFetchAssets()
    {
      IsBusy = true;
    }

    public void FetchAssetsSynchronously()
    {
      try
      {
        // Assigning the field directly bypasses the setter, so the background worker is not
        // started, and the change is raised by hand on the next line.
        _isBusy = true;
        NotifyPropertyChanged(_isBusyEventArgs);
        // Clear happens before the search call, so if the search throws, the grid is left empty.
        MatchedFixedAssets.Clear();
        MatchedFixedAssets.AddRange(CurrentClientHelper.ClientFixedAsset.SearchFixedAssets(GridDefView, true, _includeInactive, _includeSold));
      }
      finally
      {
        // Going through the setter here raises the change even when the search throws, so the busy
        // state does not stay set.
        IsBusy = false;
      }
    }

    /// <summary>
    /// Created once in Initialize and run again on each false-to-true change of IsBusy. Its
    /// operation returns the list of search results.
    /// </summary>
    BackgroundTaskManager<ObservableCollection<DOFixedAssetResult>, List<DOFixedAssetResult>> bgWorker;
    private void SetUpBackgroundWorker()
    {
      try
      {
        this.bgWorker = new BackgroundTaskManager<ObservableCollection<DOFixedAssetResult>, List<DOFixedAssetResult>>(
          //Operation to be executed on background thread
          args =>
          {
            // The grid definition and both include flags are read when the operation runs, so a
            // flag changed after that is picked up only by the next reload.
            var result = CurrentClientHelper.ClientFixedAsset.SearchFixedAssets(GridDefView, true, _includeInactive, _includeSold);

            return result;
          },
          //When complete
          result =>
          {
            // Defaults to 0, so if reading the position throws, the finally block still moves to
            // the first row.
            var index = 0;
            try
            {
              // The position is captured before Clear, because clearing the collection resets the
              // view's current item.
              index = CollectionViewAssets.CurrentPosition;
              Mediator.Instance.NotifyColleagues("SetVerticalScrollFixedAsset", true);
              var currentItem = CollectionViewAssets.CurrentItem;
              if (currentItem != null)
              {
                var fa = currentItem as DOFixedAssetResult;
                long recurr = fa.AssetID;
              }
              // The collection is refilled in place rather than replaced, so the view and any
              // filter stay attached.
              MatchedFixedAssets.Clear();
              MatchedFixedAssets.AddRange(result);
            }
            finally
            {
              // IsBusy is reset in the finally block so that a failed refill still lets the next
              // reload start.
              IsBusy = false;
              // Restoring the row is queued so that it runs after the grid has processed the reset
              // and add notifications. A captured position of -1, which means no current item, is
              // not restored. For example, if row 5 was current before, the view moves to index 5
              // of the new list, which holds a different asset if the order changed.
              // ScrollFixedAsset pairs with the SetVerticalScrollFixedAsset message sent before
              // the clear.
              Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                                                    {
                                                                      if (index >= 0)
                                                                      {
                                                                        CollectionViewAssets.MoveCurrentToPosition(index);
                                                                      }
                                                                    Mediator.Instance.NotifyColleagues("ScrollFixedAsset", true);
                                          
                                                                    }));
            }
          });
      }
      catch (Exception ex)
      {
        // If the worker cannot be built, the error is logged and shown and construction continues
        // with bgWorker unset.
        ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
        CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.General);
        _messageBoxService.ShowError(ex.Message);
      }
    }

    #endregion
  }
}
