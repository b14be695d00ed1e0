/*
 * Runs a popup lookup that lets a field pick a staff member, fixed asset, GL account, product,
 * product type, group, subgroup, barcode, customer, customer group or customer region, either by
 * typing a code or by choosing it from a search grid. EntityLookupViewModel asks
 * EntityLookupFactory, on first use, for an IEntityLookup that matches EntityLookupType. Each
 * concrete lookup wraps one search view model, adds it to its own Workspace collection, checks
 * typed codes through the client helper and returns the chosen entity. Setting ReturnedEntityCode
 * verifies the code, and an unknown code opens the search dialog through ShowSearchView, which
 * disposes the previous lookup and creates a new one each time. The chosen object goes into Entity
 * and the display text into ReturnedEntityCode and ReturnEntityCode. OKCommand validates the
 * selection, sends it through the Mediator on the UI dispatcher, then closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Products;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a new instance for every import, so each lookup field gets its own
    /// view model, lookup and selection state instead of sharing one.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("EntityLookupViewModel", true)]
    public class EntityLookupViewModel : InfViewModelBase
    {
        #region Data

        /// <summary>
        /// Contract through which EntityLookupViewModel uses every kind of lookup. Callers never
        /// see the concrete search view model, only codes, entities and the workspace returned by
        /// GetWorkspace.
        /// </summary>
        public interface IEntityLookup
        {
            void AddWorkspace();
            void CloseSearchView();
            ViewModelBase GetWorkspace();
            string GetEntityCode();
            /// <summary>
            /// getSelected and currentEntityCode mean different things to different
            /// implementations. The financial lookup reads the grid selection only when getSelected
            /// is true. The product type, group and subgroup lookups return currentEntityCode
            /// itself, as a string, when nothing is selected. The other lookups ignore both
            /// arguments.
            /// </summary>
            object GetEntity(bool getSelected = false, string currentEntityCode = "");
            object GetEntityByID(int entityID);
            void SearchString(string searchString);
            /// <summary>
            /// Returns whether a typed code exists. Several implementations also keep the entity
            /// they found, so a following GetEntity call returns it instead of the grid selection.
            /// </summary>
            bool VerifyEntityCode(string entity);
            /// <summary>
            /// Gives a lookup the chance to reject a chosen entity before OKCommand publishes it.
            /// Only the financial lookup rejects anything; all other implementations return true.
            /// </summary>
            bool ValidateEntity(DOBase entity);
            void Dispose();
        }

        /// <summary>
        /// Base for all lookups. It owns the Workspace collection of search view models and wires
        /// each added view model's close event so that, when it fires, the view model is disposed
        /// and dropped from the collection.
        /// </summary>
        public abstract class AbstractLookupProduct : IEntityLookup, IDisposable
        {
            public abstract void AddWorkspace();
            public abstract void CloseSearchView();
            public abstract ViewModelBase GetWorkspace();
            public abstract string GetEntityCode();
            public abstract object GetEntity( bool getSelected, string currentCode);
            public abstract object GetEntityByID(int entityID);
            public abstract void SearchString(string searchString);
            public abstract bool VerifyEntityCode(string entity);
            public abstract bool ValidateEntity(DOBase entity);

            IClientHelper _currentClientHelper;

            /// <summary>
            /// Subclass constructors run after this one, so the CollectionChanged handler is
            /// attached before any subclass can call AddWorkspace, and every added workspace gets
            /// its close handler.
            /// </summary>
            public AbstractLookupProduct()
            {
                Workspace = new ObservableCollection<ViewModelBase>();
                Workspace.CollectionChanged += OnWorkspacesChanged;
            }

            #region Workspace

            /// <summary>
            /// The setter only takes a value while the backing field is still null. After the
            /// constructor's assignment the collection, together with its CollectionChanged
            /// subscription, stays the same object for the lookup's whole life.
            /// </summary>
            protected virtual ObservableCollection<ViewModelBase> Workspace
            {
                get { return _workspace; }
                set
                {
                    if (_workspace == null)
                    {
                        _workspace = value;
                        NotifyPropertyChanged(workspaceChangeArgs);
                    }
                }
            }
            ObservableCollection<ViewModelBase> _workspace;
            /// <summary>
            /// Built once per type and reused for every notification of Workspace, so raising the
            /// event allocates nothing.
            /// </summary>
            static readonly PropertyChangedEventArgs workspaceChangeArgs = ObservableHelper.CreateArgs<AbstractLookupProduct>(x => x.Workspace);

            #endregion // Workspace

            #region CurrentClientHelper

            protected IClientHelper CurrentClientHelper
            {
                get { return _currentClientHelper; }
                set { _currentClientHelper = value; }
            }

            #endregion	// CurrentClientHelper

            #region IDisposable Members

            /// <summary>
            /// Standard dispose pattern. Subclasses override Dispose(bool) to dispose their search
            /// view model first and then call this base version.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            bool disposed;
            protected virtual void Dispose(bool disposing)
            {
                disposed = true;
            }

            #endregion // IDisposable Members


            #region INotifyPropertyChanged Members
            /// <summary>
            /// Raised when a property on this object has a new value.
            /// </summary>
            public virtual event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises this object's PropertyChanged event.
            /// </summary>
            /// <param name="args">A PropertyChangedEventArgs containing the property that 
            /// has a new value.</param>
            protected virtual void NotifyPropertyChanged(PropertyChangedEventArgs args)
            {
                // The delegate is copied into a local first, so a handler removed on another
                // thread between the null check and the call cannot leave a null delegate to
                // invoke.
                var vtd = this.PropertyChanged;
                if (vtd != null)
                    vtd(this, args);
            }
            #endregion  // INotifyPropertyChanged Members

            #region Private Workspaces Stuff

            /// <summary>
            /// For each newly added view model, subscribes OnCloseWorkSpace to its CloseWorkSpace
            /// event through MakeWeak. MakeWeak is given a lambda that removes the wrapped handler
            /// from that same view model's event. Removals raise the event with NewItems null, so
            /// they pass the guard and attach nothing.
            /// </summary>
            void OnWorkspacesChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (e.NewItems != null && e.NewItems.Count != 0)
                    foreach (ViewModelBase workspace in e.NewItems)
                        workspace.CloseWorkSpace += new EventHandler<EventArgs>(OnCloseWorkSpace).MakeWeak(eh => workspace.CloseWorkSpace -= eh);
            }

            /// <summary>
            /// Runs when a hosted search view model raises CloseWorkSpace. It disposes the sender
            /// and then takes it out of Workspace, which ends this lookup's hold on it.
            /// </summary>
            void OnCloseWorkSpace(object sender, EventArgs e)
            {
                var workspace = sender as ViewModelBase;
                workspace.Dispose();
                Workspace.Remove(workspace);
            }

            #endregion // Private Workspaces Stuff
        }

        /// <summary>
        /// Lookup for staff members, backed by SearchStaffViewModel. Codes are checked against
        /// ClientStaff, and an entity loaded by ID is kept for later GetEntity calls.
        /// </summary>
        public class StaffLookupProduct : AbstractLookupProduct
        {
            public StaffLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                // The field is still null while the constructor runs, so a new search view model
                // is created on every construction. ShowSearchView builds a new lookup per dialog,
                // so each dialog gets a fresh grid.
                if (_searchStaffVM == null)
                {
                    _searchStaffVM = new SearchStaffViewModel();
                    _searchStaffVM.IsLookupGrid = true;
                    _searchStaffVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the owned search view model only on an explicit Dispose call, not from a
            /// finalizer, then lets the base finish.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchStaffVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Returns the StaffCode of the selected grid row, or an empty string when nothing is
            /// selected. ShowSearchView reads this after the dialog is confirmed.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchStaffVM.SelectedStaffResult != null)
                    return _searchStaffVM.SelectedStaffResult.StaffCode;
                else
                    return string.Empty;
            }

            /// <summary>
            /// An entity cached by GetEntityByID wins over the grid selection. Both arguments are
            /// ignored, and null comes back when neither is set.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                object entity = null;

                if (_entity != null)
                {
                    entity = _entity;
                }
                else if (_searchStaffVM.SelectedStaffResult != null)
                {
                    entity = _searchStaffVM.SelectedStaffResult;
                }

                return entity;
            }

            /// <summary>
            /// Adding raises Workspace.CollectionChanged, which hooks the view model's close event
            /// as set up in the base class.
            /// </summary>
            public override void AddWorkspace()
            {
                if (_searchStaffVM != null)
                    Workspace.Add(_searchStaffVM);
            }

            /// <summary>
            /// Runs the search view's own close command with true. If that raises CloseWorkSpace,
            /// the base handler disposes the view model and removes it from Workspace.
            /// </summary>
            public override void CloseSearchView()
            {
                if (_searchStaffVM != null)
                    _searchStaffVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchStaffVM;
            }

            /// <summary>
            /// Pushes the text into the grid's filter. ShowSearchView calls this right after
            /// AddWorkspace and before the dialog opens.
            /// </summary>
            public override void SearchString(string searchString)
            {
                _searchStaffVM.CurrentFilterText = searchString;
            }

            /// <summary>
            /// Checks only that a staff member with this code exists. Nothing is cached, so
            /// GetEntity still relies on the ID cache or the grid selection.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                if (CurrentClientHelper.ClientStaff.GetStaffMemberByCode(entityCode) != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Caches the staff member so that later GetEntity calls return it even when the grid
            /// holds no selection. A null result also clears the cache.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                _entity = CurrentClientHelper.ClientStaff.GetStaffMember(entityID);
                return _entity;
            }

            SearchStaffViewModel _searchStaffVM;
            object _entity;
        }

        /// <summary>
        /// Lookup for fixed assets, serving three lookup kinds. The kind decides the grid columns
        /// and whether sold assets are shown, and a verified asset is cached and preselected in the
        /// grid.
        /// </summary>
        public class FixedAssetLookupProduct : AbstractLookupProduct
        {
            public FixedAssetLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    // FixedAssetLookupByLocationCode gets the Location column layout.
                    // FixedAssetLookupSearch and FixedAssetLookupAvailableForSale both get
                    // BasicCol.
                    if (searchViewType == LookupGridType.FixedAssetLookupByLocationCode)
                        _searchVM = new SearchFixedAssetViewModel(FixedAssetGridViewDef.Location);
                    else
                        _searchVM = new SearchFixedAssetViewModel(FixedAssetGridViewDef.BasicCol);

                    _searchVM.IsLookupGrid = true;
                    _searchVM.IsCloseable = false;
                }

                // Show sold fixed assets
                if (searchViewType == LookupGridType.FixedAssetLookupAvailableForSale)
                    _searchVM.ShowSold = true;
            }

            /// <summary>
            /// Disposes the owned search view model only when called from Dispose().
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Prefers the asset found by VerifyEntityCode over the grid selection. The cast is
            /// safe in practice because _entity is only set from GetFixedAssetByAssetCode. Returns
            /// an empty string when neither is available.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_entity != null)
                    return (_entity as DOFixedAsset).AssetCode;
                else if (_searchVM.SelectedFixedAssetResult != null)
                    return _searchVM.SelectedFixedAssetResult.AssetCode;
                else
                    return string.Empty;
            }

            /// <summary>
            /// Same order as GetEntityCode: the verified asset first, then the selected grid row,
            /// then null. Both arguments are ignored.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                if (_entity != null)
                    return _entity;
                else if (_searchVM.SelectedFixedAssetResult != null)
                    return _searchVM.SelectedFixedAssetResult;
                else
                    return null;
            }

            /// <summary>
            /// Adding raises CollectionChanged, so the base class hooks the close event.
            /// </summary>
            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            /// <summary>
            /// Asks the search view to close. The base handler then disposes it and removes it if
            /// CloseWorkSpace is raised.
            /// </summary>
            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            public override void SearchString(string searchString)
            {
                _searchVM.CurrentFilterText = searchString;
            }

            /// <summary>
            /// Looks the code up and caches the result in _entity, overwriting any earlier asset. A
            /// failed lookup therefore leaves _entity null, and GetEntityCode and GetEntity fall
            /// back to the grid selection.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                // The using block keeps the wait cursor up only while the server lookup and any
                // synchronous grid fetch run.
                using (new WaitCursor())
                {
                    _entity = CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(entityCode);

                    if (_entity != null)
                    {
                        // When the grid has not loaded results yet, the assets are fetched
                        // synchronously and the row whose AssetCode equals the typed code is
                        // selected. For example, after a verified "A100", that row is preselected
                        // in the grid. If the grid has already loaded, the current selection is
                        // left as it is.
                        if (_searchVM.MatchedFixedAssets == null)
                        {
                            _searchVM.FetchAssetsSynchronously();
                            _searchVM.SelectedFixedAssetResult = _searchVM.MatchedFixedAssets.FirstOrDefault(x => x.AssetCode == entityCode);
                        }

                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Returns null, so SetCodeFromID leaves the field unchanged for fixed asset lookups.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return null;
            }

            SearchFixedAssetViewModel _searchVM;
            object _entity;
        }

        /// <summary>
        /// Fixed asset lookup for the receivables kind: BasicCol columns with sold assets hidden.
        /// It announces itself through the Mediator when created and never caches an entity.
        /// </summary>
        public class FixedAssetRecLookupProduct : AbstractLookupProduct
        {
            public FixedAssetRecLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new SearchFixedAssetViewModel(FixedAssetGridViewDef.BasicCol);

                    _searchVM.IsLookupGrid = true;
                    _searchVM.IsCloseable = false;
                    _searchVM.ShowSold = false;
                }

                // Sends "FixedAsset.GetRecLocationMessage" with true to Mediator colleagues. The
                // EntityLookup getter builds a new lookup after each ShowSearchView disposal, so
                // the message goes out again every time the dialog opens.
                Mediator.Instance.NotifyColleagues("FixedAsset.GetRecLocationMessage", true);
            }

            /// <summary>
            /// Disposes the owned search view model when disposed explicitly.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Code of the selected grid row, or an empty string when nothing is selected.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedFixedAssetResult != null)
                    return _searchVM.SelectedFixedAssetResult.AssetCode;
                else
                    return string.Empty;
            }

            /// <summary>
            /// Only the grid selection is returned, so codes verified by typing do not produce an
            /// entity here.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                if (_searchVM.SelectedFixedAssetResult != null)
                    return _searchVM.SelectedFixedAssetResult;
                else
                    return null;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            public override void SearchString(string searchString)
            {
                _searchVM.CurrentFilterText = searchString;
            }

            /// <summary>
            /// Existence check only; the found asset is not kept.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                if (CurrentClientHelper.ClientFixedAsset.GetFixedAssetByAssetCode(entityCode) != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Returns null, so SetCodeFromID does nothing for this kind.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return null;
            }

            SearchFixedAssetViewModel _searchVM;
        }

        /// <summary>
        /// Lookup for general ledger accounts, covering seven lookup kinds. The kind selects the
        /// grid layout and the validation rules. The parent EntityLookupViewModel is kept so its
        /// ShowControlAccountWarning flag can switch extra checks on.
        /// </summary>
        public class FinancialLookupProduct : AbstractLookupProduct
        {
            public FinancialLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType, object[] contextParameters, EntityLookupViewModel lookupVm)
            {
                CurrentClientHelper = _currentClientHelper;
                _viewType = searchViewType;
                _lookupVm = lookupVm;

                if (_searchVM == null)
                {
                    // Grid layouts by kind: Balance uses Plain; PostableSearch and its
                    // ControlAccounts variant use Basic; PLSearch uses P_AND_L_Names;
                    // BalanceSearch uses BalanceSheet. Search, ClosingAvailable and any other kind
                    // use the default constructor.
                    if (searchViewType == LookupGridType.FinancialLookupBalance)
                        _searchVM = new FinAccountSearchSimple2ViewModel(FinancialGridViewDef.Plain);
                    else if (searchViewType == LookupGridType.FinancialLookupSearch)
                        _searchVM = new FinAccountSearchSimple2ViewModel();
                    else if (searchViewType == LookupGridType.FinancialLookupSearchPostable || searchViewType == LookupGridType.FinancialLookupSearchPostableControlAccounts)
                        _searchVM = new FinAccountSearchSimple2ViewModel(FinancialGridViewDef.Basic);
                    else if (searchViewType == LookupGridType.FinancialLookupClosingAvailable)
                    {
                        _searchVM = new FinAccountSearchSimple2ViewModel();

                        double sortOrderMax = 0;
                        // The first context parameter's text must parse as a double, using
                        // double.TryParse with the current culture. For example, ContextParameters
                        // { "4000" } sets sortOrderMax to 4000. A null array or unparsable text
                        // throws InfusionException, which escapes the EntityLookup getter that
                        // creates the lookup.
                        if (contextParameters == null || !double.TryParse(contextParameters[0].ToString(), out sortOrderMax))
                        {
                            throw new InfusionException("A maximum sort number must be given when showing consolidation available accounts.");
                        }
                        else
                        {
                            _searchVM.sortOrderMax = sortOrderMax;
                        }
                    }
                    else if (searchViewType == LookupGridType.FinancialLookupPLSearch)
                        _searchVM = new FinAccountSearchSimple2ViewModel(FinancialGridViewDef.P_AND_L_Names);
                    else if (searchViewType == LookupGridType.FinancialLookupBalanceSearch)
                        _searchVM = new FinAccountSearchSimple2ViewModel(FinancialGridViewDef.BalanceSheet);
                    else
                        _searchVM = new FinAccountSearchSimple2ViewModel();

                    _searchVM.IsCloseable = false;
                    _searchVM.IsLookupGrid = true;
                }
            }

            /// <summary>
            /// Disposes the owned search view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            /// <summary>
            /// AccountCode of the selected account, or an empty string when nothing is selected.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedAccount != null)
                    return _searchVM.SelectedAccount.AccountCode;
                else
                    return string.Empty;
            }

            /// <summary>
            /// The stored entity is replaced by the grid selection only when getSelected is true
            /// and an account is selected. Otherwise whatever VerifyEntityCode last stored is
            /// returned. So ReturnedEntityCode, which passes false, gets the verified account,
            /// while OKCommand, which passes true, gets the row chosen in the grid.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                if (getSelected)
                {
                    if (_searchVM.SelectedAccount != null)
                        entity = _searchVM.SelectedAccount;
                }

                return entity;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            public override void SearchString(string searchString)
            {
                _searchVM.CurrentFilterText = searchString;
            }

            /// <summary>
            /// Fetches the account by code and runs ValidateEntity on it, which may show messages
            /// or yes/no prompts. The account is stored only when it passes; any failure clears the
            /// stored entity and returns false.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                var account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(entityCode);
                if (account != null && ValidateEntity(account))
                {
                    entity = account;
                    return true;
                }

                entity = null;
                return false;
            }

            /// <summary>
            /// Anything that is not a DOFinAccountGL, including null, fails. The view type then
            /// adds rules, and the control and bank account checks run only when the parent's
            /// ShowControlAccountWarning is set. Failures accumulate in validate, so a later Yes
            /// answer cannot undo an earlier rejection.
            /// </summary>
            public override bool ValidateEntity(DOBase _account)
            {
                bool validate = true;
                DOFinAccountGL account = _account as DOFinAccountGL;
                if (account != null)
                {
                    // For postable lookups, only GLAccount and Checking object types pass, with a
                    // message otherwise. An inactive account fails with no message.
                    if (_viewType == LookupGridType.FinancialLookupSearchPostable || _viewType == LookupGridType.FinancialLookupSearchPostableControlAccounts)
                    {
                        if (account.FinObjectTypeID != FinancialObjectType.GLAccount && account.FinObjectTypeID != FinancialObjectType.Checking)
                        {
                            _messageBoxService.ShowInformation("Only Transaction Accounts can be selected.");
                            validate = false;
                        }
                        if (!account.IsActive)
                        {
                            validate = false;
                        }
                    }
                    else if (_viewType == LookupGridType.FinancialLookupPLSearch)
                    {
                        // The P&L lookup accepts only the GLAccount object type.
                        if (account.FinObjectTypeID != FinancialObjectType.GLAccount)
                        {
                            _messageBoxService.ShowInformation("Only Closing Inventory Accounts can be selected.");
                            validate = false;
                        }
                    }

                    if (_lookupVm.ShowControlAccountWarning)
                    {
                        // A control account is refused with a message unless the session has the
                        // post-to-control-accounts role or is a super user. Those users are asked
                        // to confirm instead.
                        if (CurrentClientHelper.ClientCommon.IsControlAccount(account.AccountID))
                        {
                            if (!_searchVM.CurrentUserSession.HasRoleFinancials_Actions_CanPostToControlAccounts && !_searchVM.CurrentUserSession.User.IsSuperUser)
                            {
                                _messageBoxService.ShowInformation("Control Accounts cannot be selected for transactions.");
                                validate = false;
                            }
                            else
                            {
                                var result = _messageBoxService.ShowYesNo("This is a control account. Are you sure you want to use this?", CustomDialogIcons.Warning);
                                // Combined with the earlier result. For example, an inactive
                                // account in a postable lookup stays rejected even if the user
                                // answers Yes here.
                                validate = validate && (result == CustomDialogResults.Yes);
                            }
                        }

                        // A bank account, meaning BankAccount is not null, gets the same role
                        // check and confirmation, except in the PostableControlAccounts lookup,
                        // where bank accounts pass without a prompt.
                        if (_viewType != LookupGridType.FinancialLookupSearchPostableControlAccounts && account.BankAccount != null)
                        {
                            if (!_searchVM.CurrentUserSession.HasRoleFinancials_Actions_CanPostToControlAccounts && !_searchVM.CurrentUserSession.User.IsSuperUser)
                            {
                                _messageBoxService.ShowInformation("Bank Accounts cannot be selected for transactions.");
                                validate = false;
                            }
                            else
                            {
                                var result = _messageBoxService.ShowYesNo("This is a bank account. Are you sure you want to use this?", CustomDialogIcons.Warning);
                                if (result != CustomDialogResults.Yes)
                                    validate = false;
                            }
                        }
                    }
                }
                else
                {
                    validate = false;
                }

                return validate;
            }

            /// <summary>
            /// Loads the account by ID for SetCodeFromID. It is not stored, so GetEntity does not
            /// see it.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return CurrentClientHelper.ClientFinancial.GetGLAccount(entityID);
            }

            FinAccountSearchSimple2ViewModel _searchVM;
            LookupGridType _viewType;
            DOBase entity;
            EntityLookupViewModel _lookupVm;
        }

        /// <summary>
        /// Lookup for products, backed by ManageProductsViewModel. The lookup kind is passed on to
        /// the grid, and a product verified by code is cached for GetEntity.
        /// </summary>
        public class ProductLookupProduct : AbstractLookupProduct
        {
            public ProductLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                // The three product kinds share this class and differ only in the LookupGridType
                // handed to the grid view model.
                if (_searchVM == null)
                {
                    _searchVM = new ManageProductsViewModel();
                    _searchVM.IsLookupGrid = true;
                    _searchVM.IsCloseable = false;
                    _searchVM.LookupGridType = searchViewType;
                }
            }

            /// <summary>
            /// Disposes the product grid view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// ProductCode of the selected grid row, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedProductResult != null)
                    return _searchVM.SelectedProductResult.ProductCode;
                else
                    return string.Empty;
            }

            /// <summary>
            /// A product cached by VerifyEntityCode wins over the grid selection; null when neither
            /// exists.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                object entity = null;

                if (_entity != null)
                {
                    entity = _entity;
                }
                else if (_searchVM.SelectedProductResult != null)
                {
                    entity = _searchVM.SelectedProductResult;
                }

                return entity;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            public override void SearchString(string searchString)
            {
                _searchVM.CurrentFilterText = searchString;
            }

            /// <summary>
            /// Caches the product found by code. A miss stores null, which makes GetEntity fall
            /// back to the grid.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                _entity = CurrentClientHelper.ClientProducts.GetProductByProductCode(entityCode);

                if (_entity != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Returns the lite form of the product without caching it.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return CurrentClientHelper.ClientProducts.GetProductByProductIDLite(entityID);
            }

            ManageProductsViewModel _searchVM;
            object _entity;
        }

        /// <summary>
        /// Lookup for product types, backed by ManageProductTypesViewModel in lookup mode. Typed
        /// text is not forwarded to the grid, and GetEntity can return the raw code string.
        /// </summary>
        public class ProductTypesLookupProduct : AbstractLookupProduct
        {
            public ProductTypesLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new ManageProductTypesViewModel();
                    _searchVM.IsLookupMode = true;
                    _searchVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the product types view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Code of the selected product type, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedProductType != null)
                    return _searchVM.SelectedProductType.Code;
                else
                    return string.Empty;
            }

            /// <summary>
            /// With no selection, a non-blank currentCode is returned as a plain string.
            /// ReturnedEntityCode skips string results, so Entity is left unchanged in that case.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                if (_searchVM.SelectedProductType != null)
                {
                    return _searchVM.SelectedProductType;
                }
                else if (!string.IsNullOrWhiteSpace(currentCode))
                {
                    return currentCode;
                }
                
                return null;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            /// <summary>
            /// Intentionally empty, so the product types grid opens without a filter.
            /// </summary>
            public override void SearchString(string searchString)
            {
            }

            /// <summary>
            /// Existence check by code; nothing is cached.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                if (CurrentClientHelper.ClientProducts.GetProductTypeByCode(entityCode) != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Loads the product type by its type ID for SetCodeFromID.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return CurrentClientHelper.ClientProducts.GetProductTypeByTypeID(entityID);
            }

            ManageProductTypesViewModel _searchVM;
        }

        /// <summary>
        /// Lookup for product groups. It behaves like the product types lookup but uses
        /// ManageProductGroupsViewModel and the group calls on ClientProducts.
        /// </summary>
        public class ProductGroupsLookupProduct : AbstractLookupProduct
        {
            public ProductGroupsLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new ManageProductGroupsViewModel();
                    _searchVM.IsLookupMode = true;
                    _searchVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the product groups view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Code of the selected product group, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedProductGroup != null)
                    return _searchVM.SelectedProductGroup.Code;
                else
                    return string.Empty;
            }

            /// <summary>
            /// Selection first, then the non-blank typed code as a string, then null.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                if (_searchVM.SelectedProductGroup != null)
                {
                    return _searchVM.SelectedProductGroup;
                }
                else if (!string.IsNullOrWhiteSpace(currentCode))
                {
                    return currentCode;
                }
                
                return null;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            /// <summary>
            /// No filter is passed to the groups grid.
            /// </summary>
            public override void SearchString(string searchString)
            {
            }

            /// <summary>
            /// Existence check by group code; nothing is cached.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                if (CurrentClientHelper.ClientProducts.GetProductGroupByCode(entityCode) != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Loads the group by ID for SetCodeFromID.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return CurrentClientHelper.ClientProducts.GetProductGroupByGroupID(entityID);
            }

            ManageProductGroupsViewModel _searchVM;
        }

        /// <summary>
        /// Lookup for product subgroups. It follows the product types and groups pattern, using
        /// ManageProductSubGroupsViewModel.
        /// </summary>
        public class ProductSubGroupsLookupProduct : AbstractLookupProduct
        {
            public ProductSubGroupsLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new ManageProductSubGroupsViewModel();
                    _searchVM.IsLookupMode = true;
                    _searchVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the subgroups view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Code of the selected subgroup, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedProductSubGroup != null)
                    return _searchVM.SelectedProductSubGroup.Code;
                else
                    return string.Empty;
            }

            /// <summary>
            /// Selection first, then the non-blank typed code as a string, then null.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                if (_searchVM.SelectedProductSubGroup != null)
                {
                    return _searchVM.SelectedProductSubGroup;
                }
                else if (!string.IsNullOrWhiteSpace(currentCode))
                {
                    return currentCode;
                }
                
                return null;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            /// <summary>
            /// No filter is passed to the subgroups grid.
            /// </summary>
            public override void SearchString(string searchString)
            {
            }

            /// <summary>
            /// Existence check by subgroup code; nothing is cached.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                if (CurrentClientHelper.ClientProducts.GetProductSubGroupByCode(entityCode) != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Loads the subgroup by ID for SetCodeFromID.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return CurrentClientHelper.ClientProducts.GetProductSubGroupBySubGroupID(entityID);
            }

            ManageProductSubGroupsViewModel _searchVM;
        }

        /// <summary>
        /// Lookup for product barcodes, backed by SearchProductBarcodesViewModel. Only the grid
        /// selection becomes an entity.
        /// </summary>
        public class ProductBarcodeLookupProduct : AbstractLookupProduct
        {
            public ProductBarcodeLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new SearchProductBarcodesViewModel();
                    _searchVM.IsLookupGrid = true;
                    _searchVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the barcode search view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Barcode text of the selected row, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedBarcode != null)
                    return _searchVM.SelectedBarcode.Barcode;
                else
                    return string.Empty;
            }

            /// <summary>
            /// Returns only the selected barcode row. A barcode verified by typing yields null
            /// here, so Entity is not changed by it.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                if (_searchVM.SelectedBarcode != null)
                    return _searchVM.SelectedBarcode;
                else
                    return null;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            /// <summary>
            /// No filter is passed to the barcode grid.
            /// </summary>
            public override void SearchString(string searchString)
            {
            }

            /// <summary>
            /// Existence check by barcode; nothing is cached.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                if (CurrentClientHelper.ClientProducts.GetProductBarcodeByCode(entityCode) != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Returns null, so SetCodeFromID has no effect for barcodes.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return null;
            }

            SearchProductBarcodesViewModel _searchVM;
        }

        /// <summary>
        /// Lookup for customers, backed by ManageCustomersViewModel. A typed value is tried as a
        /// customer code first and then as a natural customer ID, and the match is cached.
        /// </summary>
        public class CustomerLookupProduct : AbstractLookupProduct
        {
            public CustomerLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new ManageCustomersViewModel();
                    _searchVM.IsLookupGrid = true;
                    _searchVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the customers view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// CustomerCode of the selected customer, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedCustomerResult != null)
                    return _searchVM.SelectedCustomerResult.CustomerCode;
                else
                    return string.Empty;
            }

            /// <summary>
            /// A customer cached by VerifyEntityCode wins over the grid selection.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                object entity = null;

                if (_entity != null)
                {
                    entity = _entity;
                }
                else if (_searchVM.SelectedCustomerResult != null)
                {
                    entity = _searchVM.SelectedCustomerResult;
                }

                return entity;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            public override void SearchString(string searchString)
            {
                _searchVM.CurrentFilterText = searchString;
            }

            /// <summary>
            /// Example: for input "C001", GetCustomerByCustomerCode is tried first. Only on a miss
            /// is the same text passed to GetCustomerByCustomerIDNatural. Whichever result comes
            /// last is cached, including null.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                _entity = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerCode(entityCode);

                if (_entity == null)
                {
                    _entity = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDNatural(entityCode);
                }

                if (_entity != null)
                    return true;

                return false;
            }

            /// <summary>
            /// Loads the lite form of the customer by ID without caching it.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                return CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDLite(entityID);
            }

            ManageCustomersViewModel _searchVM;
            object _entity;
        }

        /// <summary>
        /// Lookup for customer groups, backed by ManageCustomerGroupsViewModel. Codes are checked
        /// in the external lookup table of kind CustomerGroup.
        /// </summary>
        public class CustomerGroupsLookupProduct : AbstractLookupProduct
        {
            public CustomerGroupsLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new ManageCustomerGroupsViewModel();
                    _searchVM.IsLookupMode = true;
                    _searchVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the customer groups view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Code of the selected customer group, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedCustomerGroup != null)
                    return _searchVM.SelectedCustomerGroup.Code;
                else
                    return string.Empty;
            }

            /// <summary>
            /// An entity cached by GetEntityByID wins over the grid selection. VerifyEntityCode
            /// does not fill this cache.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                object entity = null;

                if (_entity != null)
                {
                    entity = _entity;
                }
                else if (_searchVM.SelectedCustomerGroup != null)
                {
                    entity = _searchVM.SelectedCustomerGroup;
                }

                return entity;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            public override void SearchString(string searchString)
            {
            }

            /// <summary>
            /// Asks ClientLookup for a CustomerGroup entry with this code; true only when one is
            /// found.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                var verified = false;

                DOLookupExternal code = CurrentClientHelper.ClientLookup.GetLookupExternalByCode(LookupExternal.CustomerGroup, entityCode, true, false);
                if (code != null)
                    verified = true;

                return verified;
            }

            /// <summary>
            /// Caches the external lookup entry so that later GetEntity calls return it.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                _entity = CurrentClientHelper.ClientLookup.GetLookupExternalByID(entityID,true);

                return _entity;
            }

            ManageCustomerGroupsViewModel _searchVM;
            object _entity;
        }

        /// <summary>
        /// Lookup for customer regions. It mirrors the customer groups lookup, using
        /// ManageCustomerRegionsViewModel and the CustomerRegion lookup kind.
        /// </summary>
        public class CustomerRegionsLookupProduct : AbstractLookupProduct
        {
            public CustomerRegionsLookupProduct(IClientHelper _currentClientHelper, LookupGridType searchViewType)
            {
                CurrentClientHelper = _currentClientHelper;
                if (_searchVM == null)
                {
                    _searchVM = new ManageCustomerRegionsViewModel(true);
                    _searchVM.IsLookupMode = true;
                    _searchVM.IsCloseable = false;
                }
            }

            /// <summary>
            /// Disposes the regions view model on explicit disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _searchVM.Dispose();

                base.Dispose(disposing);
            }

            public override bool ValidateEntity(DOBase entity)
            {
                bool validated = true;

                return validated;
            }

            /// <summary>
            /// Code of the selected customer region, or an empty string.
            /// </summary>
            public override string GetEntityCode()
            {
                if (_searchVM.SelectedCustomerRegion != null)
                    return _searchVM.SelectedCustomerRegion.Code;
                else
                    return string.Empty;
            }

            /// <summary>
            /// An entity cached by GetEntityByID wins over the grid selection.
            /// </summary>
            public override object GetEntity(bool getSelected, string currentCode)
            {
                object entity = null;

                if (_entity != null)
                {
                    entity = _entity;
                }
                else if (_searchVM.SelectedCustomerRegion != null)
                {
                    entity = _searchVM.SelectedCustomerRegion;
                }

                return entity;
            }

            public override void AddWorkspace()
            {
                if (_searchVM != null)
                    Workspace.Add(_searchVM);
            }

            public override void CloseSearchView()
            {
                if (_searchVM != null)
                    _searchVM.CloseWorkSpaceCommand.Execute(true);
            }

            public override ViewModelBase GetWorkspace()
            {
                return _searchVM;
            }

            public override void SearchString(string searchString)
            {
            }

            /// <summary>
            /// Asks ClientLookup for a CustomerRegion entry with this code; true only when one is
            /// found.
            /// </summary>
            public override bool VerifyEntityCode(string entityCode)
            {
                var verified = false;

                DOLookupExternal code = CurrentClientHelper.ClientLookup.GetLookupExternalByCode(LookupExternal.CustomerRegion, entityCode, true, false);
                if (code != null)
                    verified = true;

                return verified;
            }

            /// <summary>
            /// Caches the region entry so that later GetEntity calls return it.
            /// </summary>
            public override object GetEntityByID(int entityID)
            {
                _entity = CurrentClientHelper.ClientLookup.GetLookupExternalByID(entityID, true);

                return _entity;
            }

            ManageCustomerRegionsViewModel _searchVM;
            object _entity;
        }

        /// <summary>
        /// Maps a LookupGridType to the lookup class that serves it. The private constructor leaves
        /// the static method as the only entry point.
        /// </summary>
        public sealed class EntityLookupFactory
        {
            private EntityLookupFactory()
            {
            }

            /// <summary>
            /// contextParameters and lookupVm are passed only to FinancialLookupProduct; every
            /// other lookup receives just the client helper and the view type. Each call forces a
            /// full garbage collection before creating the lookup.
            /// </summary>
            public static IEntityLookup CreateEntityLookupFactory(LookupGridType searchViewType, IClientHelper currentClientHelper, object[] contextParameters, EntityLookupViewModel lookupVm)
            {
                // Workaround for WPF MemoryLeak
                GC.Collect();

                switch (searchViewType)
                {
                    case LookupGridType.StaffLookup:
                        return new StaffLookupProduct(currentClientHelper, searchViewType);

                    // Three fixed asset kinds share one class, which chooses its columns and
                    // sold-asset filter from the kind.
                    case LookupGridType.FixedAssetLookupSearch:
                    case LookupGridType.FixedAssetLookupAvailableForSale:
                    case LookupGridType.FixedAssetLookupByLocationCode:
                        return new FixedAssetLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.FixedAssetLookupSearchReceivables:
                        return new FixedAssetRecLookupProduct(currentClientHelper, searchViewType);

                    // Both groups of financial kinds build the same class; the kind decides grid
                    // layout and validation inside it.
                    case LookupGridType.FinancialLookupBalance:
                    case LookupGridType.FinancialLookupSearch:
                    case LookupGridType.FinancialLookupSearchPostable:
                    case LookupGridType.FinancialLookupSearchPostableControlAccounts:
                        return new FinancialLookupProduct(currentClientHelper, searchViewType, contextParameters, lookupVm);

                    case LookupGridType.FinancialLookupClosingAvailable:
                    case LookupGridType.FinancialLookupPLSearch:
                    case LookupGridType.FinancialLookupBalanceSearch:
                        return new FinancialLookupProduct(currentClientHelper, searchViewType, contextParameters, lookupVm);

                    case LookupGridType.ProductLookup:
                    case LookupGridType.ProductLookupForEstimates:
                    case LookupGridType.ProductManageLookup:
                        return new ProductLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.ProductTypesLookup:
                        return new ProductTypesLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.ProductGroupsLookup:
                        return new ProductGroupsLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.ProductSubGroupsLookup:
                        return new ProductSubGroupsLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.ProductBarcodeLookupSearch:
                        return new ProductBarcodeLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.CustomerLookup:
                        return new CustomerLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.CustomerGroupsLookup:
                        return new CustomerGroupsLookupProduct(currentClientHelper, searchViewType);

                    case LookupGridType.CustomerRegionsLookup:
                        return new CustomerRegionsLookupProduct(currentClientHelper, searchViewType);

                    // Any kind not listed, including the default value of a LookupGridType that
                    // was never set, throws NotImplementedException. That exception surfaces from
                    // the EntityLookup getter.
                    default:
                        throw new NotImplementedException("EntityLookupViewModel:CreateEntityLookupFactory");
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the two commands and the ReturnEntityCode wrapper, which is tied to this view
        /// model's change notification. The lookup itself is created on first access to
        /// EntityLookup, so EntityLookupType and ContextParameters can still be set after
        /// construction.
        /// </summary>
        public EntityLookupViewModel()
        {
            // The lookup command ignores its parameter. The OK command receives it, because
            // ExecuteOKCommand uses it to tell which search view the call is meant for.
            LookupEntityCommand = new SimpleCommand<object, object>(x => CanExecuteLookupEntityCommand, x => ExecuteLookupEntityCommand());
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, ExecuteOKCommand);
            ReturnEntityCode = new DataWrapper<string>(this, _returnEntityCodeChangeArgs);
            DisplayName = "Search";
        }

        #endregion

        #region CurrentViewMode

        /// <summary>
        /// The setter raises change notification even when the value is unchanged. The default is
        /// EditMode.
        /// </summary>
        public override Cinch.ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                _currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }
        private Cinch.ViewMode _currentViewMode = Cinch.ViewMode.EditMode;
        private static PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CurrentViewMode);


        #endregion // CurrentViewMode

        #region ReturnEntityCode

        private static readonly PropertyChangedEventArgs _returnEntityCodeChangeArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.ReturnEntityCode);

        private DataWrapper<string> _returnEntityCode;
        /// <summary>
        /// Wrapper that mirrors ReturnedEntityCode. Only the constructor creates it, and the
        /// ReturnedEntityCode setter writes each new display text into its DataValue.
        /// </summary>
        public DataWrapper<string> ReturnEntityCode
        {
            get { return _returnEntityCode; }
            private set
            {
                if (_returnEntityCode == value)
                    return;

                _returnEntityCode = value;
                NotifyPropertyChanged(_returnEntityCodeChangeArgs);
            }
        }

        #endregion // ReturnEntityCode

        #region ReturnedEntityCode

        public static readonly PropertyChangedEventArgs _returnedEntityCodeEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.ReturnedEntityCode);
        private string _returnedEntityCode = string.Empty;
        /// <summary>
        /// Text shown in the lookup field. Setting it can verify the code, open the search dialog
        /// and change Entity before the display text is chosen. Example with ValidateEntityCode on:
        /// "x1" fails verification, the user cancels the dialog, so value stays "x1". A product
        /// type lookup's GetEntity then returns the string "x1", which is ignored, and the stored
        /// text is "x1".
        /// </summary>
        public string ReturnedEntityCode
        {
            get { return _returnedEntityCode; }
            set
            {
                if (_returnedEntityCode == value)
                    return;

                // With ValidateEntityCode off, the text is stored as given and Entity is left
                // alone.
                if (ValidateEntityCode)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (!EntityLookup.VerifyEntityCode(value))
                        {
                            // ShowSearchView also sets Entity: to the chosen item on OK, or to
                            // null on cancel. A non-blank code from the dialog replaces the typed
                            // value.
                            var newEntityCode = ShowSearchView(string.Empty);
                            if (!string.IsNullOrWhiteSpace(newEntityCode))
                                value = newEntityCode;
                        }

                        // Lookup the object based on the entity code
                        var lookupEntity = EntityLookup.GetEntity(false, value);
                        // String results, from the type, group and subgroup fallbacks, are not
                        // entities, so only real objects replace Entity.
                        if (lookupEntity != null && lookupEntity.GetType() != typeof(string))
                            Entity = lookupEntity;
                    }
                    else
                    {
                        // Blank text clears the selected entity.
                        Entity = null;
                    }
                }

                if (!string.IsNullOrWhiteSpace(DisplayMemberPath) && Entity != null)
                {
                    Type entityType = Entity.GetType();
                    // If DisplayMemberPath names no property, GetProperty returns null and the
                    // call throws. The same happens when the value is null. The exception is
                    // swallowed and _returnedEntityCode keeps its previous text.
                    try
                    {
                        var entityDisplayMemberPath = entityType.GetProperty(DisplayMemberPath).GetValue(Entity, null);
                        _returnedEntityCode = entityDisplayMemberPath.ToString();
                    }
                    // ignore exception when display member path is not correct so editor still work
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Without a display path or entity, the verified or dialog-chosen code is
                    // stored as it is.
                    _returnedEntityCode = value;
                }

                // Keeps the wrapper in step with the display text. Bindings to either property
                // then see the same value.
                _returnEntityCode.DataValue = _returnedEntityCode;
                
                NotifyPropertyChanged(_returnedEntityCodeEventArgs);
            }
        }

        #endregion

        #region EntityLookupType

        public static readonly PropertyChangedEventArgs _entityLookupTypeEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.EntityLookupType);

        LookupGridType _entityLookupType;
        /// <summary>
        /// Selects which lookup the factory builds. A change after the lookup exists takes effect
        /// only when ShowSearchView disposes and recreates it.
        /// </summary>
        public LookupGridType EntityLookupType
        {
            get { return _entityLookupType; }
            set
            {
                if (_entityLookupType == value)
                    return;

                _entityLookupType = value;

                NotifyPropertyChanged(_entityLookupTypeEventArgs);
            }
        }

        #endregion

        #region Workspace

        public static readonly PropertyChangedEventArgs _workspaceEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.Workspace);
        
        /// <summary>
        /// Reads the backing field rather than the EntityLookup property, so it depends on the
        /// lookup already existing. ShowSearchView creates it before the dialog view is shown.
        /// </summary>
        public ViewModelBase Workspace
        {
            get
            {
                return _entityLookup.GetWorkspace();
            }
        }

        #endregion

        #region Lookup

        public static readonly PropertyChangedEventArgs _entityLookupEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.EntityLookup);

        IEntityLookup _entityLookup;
        /// <summary>
        /// Creates the lookup on first read from the current EntityLookupType, CurrentClientHelper
        /// and ContextParameters, with this view model as the parent. The setter replaces it
        /// outright, and ShowSearchView clears the field to force a new one.
        /// </summary>
        public IEntityLookup EntityLookup
        {
            get
            {
                if (_entityLookup == null)
                {
                    _entityLookup = EntityLookupFactory.CreateEntityLookupFactory(EntityLookupType, CurrentClientHelper, ContextParameters, this);
                }
                return _entityLookup;
            }
            set
            {
                if (_entityLookup == value)
                    return;

                _entityLookup = value;

                NotifyPropertyChanged(_entityLookupEventArgs);
            }
        }

        #endregion

        #region ValidateEntityCode

        public static readonly PropertyChangedEventArgs _validateEntityCodeEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.ValidateEntityCode);

        private bool _validateEntityCode = true;
        /// <summary>
        /// Defaults to true. When false, ReturnedEntityCode skips verification and the search
        /// dialog and stores the text directly.
        /// </summary>
        public bool ValidateEntityCode
        {
            get { return _validateEntityCode; }
            set
            {
                if (_validateEntityCode == value)
                    return;

                _validateEntityCode = value;

                NotifyPropertyChanged(_validateEntityCodeEventArgs);
            }
        }

        #endregion

        #region Entity

        public static readonly PropertyChangedEventArgs _entityEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.Entity);
        
        private object _entity;
        /// <summary>
        /// Selected object for the field. Equality here is reference equality on object, so setting
        /// the same instance raises no notification.
        /// </summary>
        public object Entity
        {
            get { return _entity; }
            set
            {
                if (_entity == value)
                    return;

                _entity = value;

                NotifyPropertyChanged(_entityEventArgs);
            }
        }

        #endregion

        #region ContextParameters

        public static readonly PropertyChangedEventArgs _contextParametersEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.ContextParameters);
        
        private object[] _contextParameters;
        /// <summary>
        /// Read only when the factory creates a lookup. Only FinancialLookupClosingAvailable uses
        /// it, and it needs element 0 to parse as a double.
        /// </summary>
        public object[] ContextParameters
        {
            get { return _contextParameters; }
            set
            {
                if (_contextParameters == value)
                    return;

                _contextParameters = value;

                NotifyPropertyChanged(_contextParametersEventArgs);
            }
        }

        #endregion

        #region AutoClose

        public static readonly PropertyChangedEventArgs _autoCloseEventArgs = InfObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.AutoClose);

        private bool _autoClose = false;
        /// <summary>
        /// When true, LookupEntityCommand skips the search dialog and goes straight to OKCommand
        /// with the current selection.
        /// </summary>
        public bool AutoClose
        {
            get
            {
                return _autoClose;
            }
            set
            {
                if (_autoClose == value)
                    return;

                _autoClose = value;

                NotifyPropertyChanged(_autoCloseEventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Fills the field from a stored ID. It does nothing when displayMemberPath is blank or the
        /// lookup returns no entity. Otherwise it sets Entity and assigns the named property's text
        /// to ReturnedEntityCode, which, with ValidateEntityCode on, verifies that text as a code.
        /// The DisplayMemberPath property, not this argument, decides what that setter finally
        /// shows.
        /// </summary>
        public void SetCodeFromID(int id, string displayMemberPath)
        {
            if (!string.IsNullOrWhiteSpace(displayMemberPath))
            {
                var lookupEntity = EntityLookup.GetEntityByID(id);
                if (lookupEntity != null)
                {
                    Entity = lookupEntity;
                    var entityDisplayMemberPath = Entity.GetType().GetProperty(displayMemberPath).GetValue(Entity, null);
                    ReturnedEntityCode = entityDisplayMemberPath.ToString();
                }
            }
        }

        #region DisplayMemberPath

        public static readonly PropertyChangedEventArgs _displayMemberPathEventArgs = InfObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.DisplayMemberPath);

        private string _displayMemberPath;
        /// <summary>
        /// Name of the entity property whose value the ReturnedEntityCode setter shows instead of
        /// the raw code. Blank means the raw code is shown.
        /// </summary>
        public string DisplayMemberPath
        {
            get
            {
                return _displayMemberPath;
            }
            set
            {
                if (_displayMemberPath == value)
                    return;

                _displayMemberPath = value;

                NotifyPropertyChanged(_displayMemberPathEventArgs);
            }
        }
        #endregion

        #region SelectedValuePath

        public static readonly PropertyChangedEventArgs _selectedValuePathEventArgs = InfObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.SelectedValuePath);

        private string _selectedValuePath;
        public string SelectedValuePath
        {
            get
            {
                return _selectedValuePath;
            }
            set
            {
                if (_selectedValuePath == value)
                    return;

                _selectedValuePath = value;

                NotifyPropertyChanged(_selectedValuePathEventArgs);
            }
        }
        #endregion

        #region ShowControlAccountWarning

        public static readonly PropertyChangedEventArgs _showControlAccountWarningEventArgs = ObservableHelper.CreateArgs<EntityLookupViewModel>(x => x.ShowControlAccountWarning);

        private bool _showControlAccountWarning;
        /// <summary>
        /// Read by FinancialLookupProduct.ValidateEntity through its parent reference. When true,
        /// control accounts and bank accounts go through the role check and confirmation prompt.
        /// </summary>
        public bool ShowControlAccountWarning
        {
            get { return _showControlAccountWarning; }
            set
            {
                if (_showControlAccountWarning == value)
                    return;

                _showControlAccountWarning = value;

                NotifyPropertyChanged(_showControlAccountWarningEventArgs);
            }
        }

        #endregion

        #region LookupEntityCommand

        bool CanExecuteLookupEntityCommand { get { return true; } }
        public SimpleCommand<object, object> LookupEntityCommand { get; private set; }

        /// <summary>
        /// Opens the search dialog unless AutoClose is set. The chosen code is upper-cased with the
        /// current culture and assigned to ReturnedEntityCode. A cancelled dialog returns an empty
        /// code, so the text stays, although ShowSearchView has already cleared Entity.
        /// </summary>
        void ExecuteLookupEntityCommand()
        {
            try
            {
                var entityCode = string.Empty;

                if (AutoClose == false)
                {
                    entityCode = ShowSearchView(string.Empty).ToUpper();
                }

                // Only update entity code if a valid code is returned
                if (!string.IsNullOrWhiteSpace(entityCode))
                    ReturnedEntityCode = entityCode;

                if (AutoClose == true)
                {
                    // With AutoClose, no dialog is shown and the OK path runs with true, so the
                    // workspace hash check is skipped.
                    OKCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to ExceptionHelper.CheckExceptionType with GlobalException, then
                // are logged as warnings and shown to the user, so a failed lookup does not escape
                // the command.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Warning);

                _messageBoxService.ShowError(ex.Message);
            }
        }
        #endregion

        #region OKCommand

        bool CanExecuteOKCommand { get { return true; } }
        public SimpleCommand<object, object> OKCommand { get; private set; }

        /// <summary>
        /// arg is either something that parses as a bool, such as true from LookupEntityCommand, or
        /// a workspace hash code from the close message. Example: a message carrying 12345 proceeds
        /// only when the current search view's GetHashCode() is 12345, so a close aimed at another
        /// lookup's view is ignored here.
        /// </summary>
        void ExecuteOKCommand(object arg)
        {
            try
            {
                bool ok;
                bool isOK = bool.TryParse(arg.ToString(), out ok);
                if (!isOK && EntityLookup.GetWorkspace().GetHashCode() != (int)arg)
                    return;

                // The financial lookup may show messages or ask for confirmation here. A rejected
                // or cancelled entity leaves the popup open and publishes nothing.
                if (EntityLookup.ValidateEntity(EntityLookup.GetEntity(true, string.Empty) as DOBase))
                {
                    // Use the application's dispatcher in case another thread is calling this code
                    var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
                    // Falls back to the calling thread's dispatcher when there is no WPF
                    // Application, so the code still runs outside the full application.
                    if (dispatcher == null) dispatcher = Dispatcher.CurrentDispatcher;
                    // Invoke runs synchronously. The entity is fetched again, broadcast as
                    // "Common.LookupGridClosedMessage" cast to DOBase (so a non-DOBase object
                    // arrives as null), and then the popup is closed.
                    dispatcher.Invoke((Action)(() =>
                    {
                        var entity = EntityLookup.GetEntity(true, string.Empty);
                        Mediator.Instance.NotifyColleagues("Common.LookupGridClosedMessage", entity as DOBase);

                        CloseActivePopUpCommand.Execute(true);
                    }), System.Windows.Threading.DispatcherPriority.Normal, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Warning);

                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region Misc Methods

        /// <summary>
        /// Opens the modal search dialog and returns the chosen code, or an empty string on cancel.
        /// Both callers pass an empty search string.
        /// </summary>
        string ShowSearchView(string searchString)
        {
            var entityCode = string.Empty;

            // Disposing the previous lookup and clearing the field makes the EntityLookup getter
            // build a fresh lookup. Each dialog therefore starts with a new search view model
            // built from the current EntityLookupType.
            if (_entityLookup != null)
            {
                _entityLookup.Dispose();
                _entityLookup = null;
            }

            // The workspace has to be added, and the filter set, before the dialog opens, because
            // the dialog view reads Workspace from this view model.
            EntityLookup.AddWorkspace();
            EntityLookup.SearchString(searchString);
            
            // ShowDialog returns a nullable bool. Null and false are both treated as cancel.
            var result = _uiVisualizerService.ShowDialog("Common.EntityLookupSearchView", this);
            if (result.HasValue && result.Value == true)
            {
                // On OK, the code and entity come from the grid of the new lookup, with GetEntity
                // called using getSelected false.
                entityCode = EntityLookup.GetEntityCode();
                Entity = EntityLookup.GetEntity(false, string.Empty);
            }
            else
            {
                entityCode = string.Empty;
                Entity = null;
            }

            // Runs on both paths, so the search view model is closed whether the dialog was
            // confirmed or cancelled.
            EntityLookup.CloseSearchView();

            return entityCode;
        }

        #endregion

        /// <summary>
        /// Mediator sink for a close request that carries a search view's hash code. It hands that
        /// code to OKCommand, which acts only if the code matches this lookup's workspace.
        /// </summary>
        [MediatorMessageSink("Common.CloseEntityLookupViewMessage ")]
        void CloseEntityLookupViewMessage(int vmHashCode)
        {
            OKCommand.Execute(vmHashCode);
        }

        /// <summary>
        /// Disposes the lookup, and with it the search view model it owns, before the base view
        /// model cleans up.
        /// </summary>
        protected override void OnDispose()
        {
            EntityLookup.Dispose();
            base.OnDispose();
        }
    }
}
