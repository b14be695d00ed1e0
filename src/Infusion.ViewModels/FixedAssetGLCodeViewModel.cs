/*
 * Edits one fixed-asset type or location, together with the general-ledger references stored on
 * it, through Cinch DataWrappers that views bind to and validate. Setting CurrentAssetType or
 * CurrentAssetLocation makes that same object the CurrentGLCode. That assignment copies its values
 * into the wrappers, attaches the description and GL validation rules, and loads the full list of
 * types or locations minus the edited entry and its descendants. With the financials module on,
 * each stored GL ID is resolved to an account object, lazily on first read, and the account's code
 * and ID are written back through deferred dispatcher calls; otherwise the raw ID strings are
 * edited directly. Saving checks the cached wrappers and the description, copies the wrapper
 * values back onto the same model objects, and closes the active pop-up. The base class's
 * CurrentUserSession supplies the module flag and CurrentClientHelper supplies every data lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using MEFedMVVM.ViewModelLocator;
using Cinch;

using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;

using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Financials;


namespace Infusion.ViewModels
{
	/// <summary>
	/// MEFedMVVM's ExportViewModel attribute registers the class under this name so a view can
	/// obtain it through the view model locator; editing, validation and pop-up support come from
	/// InfEditableValidatingViewModelBase.
	/// </summary>
	[ExportViewModel("FixedAssetGLCodeViewModel")]
    public class FixedAssetGLCodeViewModel : InfEditableValidatingViewModelBase
	{
        #region ctors
		/// <summary>
		/// Every DataWrapper is created here, before anything else can reach them. The
		/// CurrentAssetType and CurrentAssetLocation setters add rules to these wrappers, and the
		/// GL account setters write into the Code wrappers, so assigning either current object
		/// before construction finished would dereference a null wrapper.
		/// </summary>
		public FixedAssetGLCodeViewModel()
		{
            // Each wrapper gets this view model as its parent and the static change args of its
            // own property. The validation rules later cast ParentViewModel back to
            // FixedAssetGLCodeViewModel to read ParentID, the current type or location, and the
            // client helper. Assigning through the private setters also hooks the PropertyChanged
            // handlers of AssetGLID, GainGLID, LossGLID and AdjustGLID.
            Description              = new DataWrapper<string>(this,_descriptionChangeArgs);
            AssetGLID                = new DataWrapper<string>(this, _assetGLIDChangeArgs);
            AccumDepGLID             = new DataWrapper<string>(this, _accumDepGLIDChangeArgs);
            ExpenseDepGLID           = new DataWrapper<string>(this, _expenseDepGLIDChangeArgs);
            Category                 = new DataWrapper<int>(this, _categoryChangeArgs);
            CanClaimDepInYoS         = new DataWrapper<bool>(this, _canClaimDepInYoSChangeArgs);
            GainGLID                 = new DataWrapper<string>(this, _gainGLIDChangeArgs);
            LossGLID                 = new DataWrapper<string>(this, _lossGLIDChangeArgs);
            AdjustGLID               = new DataWrapper<string>(this, _adjustGLIDChangeArgs);

            // The Code wrappers hold the account code text shown for each GL reference when the
            // financials module is on, while the matching GLID wrappers hold the stored ID string;
            // the GL account setters keep the Code wrappers and CurrentGLCode in step.
            AssetGLIDCode = new DataWrapper<string>(this, _assetGLIDCodeChangeArgs);
            AccumDepGLIDCode = new DataWrapper<string>(this, _accumDepGLIDCodeChangeArgs);
            ExpenseDepGLIDCode = new DataWrapper<string>(this, _expenseDepGLIDCodeChangeArgs);
            GainGLIDCode = new DataWrapper<string>(this, _gainGLIDCodeChangeArgs);
            LossGLIDCode = new DataWrapper<string>(this, _lossGLIDCodeChangeArgs);
            AdjustGLIDCode = new DataWrapper<string>(this, _adjustGLIDCodeChangeArgs);

            //We cache this to increase performance of IsValid and to prevent Linq queries
            //Bare in mind after accessing the Accessors.ListOfDataWrappers property
            //any DataWrappers added or removed from the collection will not be reflected
            //unless you force the code to Requery. This only really is appropriate to use
            //when the types are seeded at compile type
            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties<FixedAssetGLCodeViewModel>(this);

            // This must come after the caching line above, because the CurrentViewMode setter
            // hands _cachedListOfDataWrappers to DataWrapperHelper.SetMode; assigning the mode
            // first would pass a null list. Starting in EditingExistingRow puts every cached
            // wrapper into that mode.
            CurrentViewMode = ViewMode.EditingExistingRow;

            // The command's enabled state comes from CanExecuteSaveCommand, and the execute
            // delegate calls ExecuteSaveCommand. Both delegates ignore the command parameter.
            SaveCommand = new SimpleCommand<Object, Object>(
            x => CanExecuteSaveCommand,
            x => ExecuteSaveCommand());
		}
        #endregion

        //{BEGIN PROPERTY}
        /// <summary>
        /// CanExecuteSaveCommand Method
        /// </summary>
        bool CanExecuteSaveCommand
        {
           // The enabled state reads only the asset, accumulated-depreciation and expense GLID
           // wrappers. Without the financials module these carry the empty rules, and each of
           // those rules reports a break only while ParentID is 0.
           get { return _assetGLID.IsValid && _accumDepGLID.IsValid && _expenseDepGLID.IsValid; }     
        }
        //{END PROPERTY}

        //{BEGIN COMMAND HANDLER}
        /// <summary>
        /// Cinch SimpleCommand property SaveCommand which calls
        /// method ExecuteSaveCommand in response to the command binding firing.
        /// </summary>
        public SimpleCommand<Object, Object> SaveCommand{get;private set;}

        /// <summary>
        /// ExecuteSaveCommand Method
        /// </summary>
        private void ExecuteSaveCommand()
        {
          
            try
            {
                // IsValid combines the base checks with every cached wrapper, and the description
                // is then checked on its own as well. If either check fails, the method returns
                // without converting or closing, and the pop-up stays open.
                if (IsValid && _description.IsValid)
                {
                   
                    // Writes the wrapper values back onto the same CurrentAssetType or
                    // CurrentAssetLocation and CurrentGLCode instances the caller assigned. The
                    // caller therefore sees the edits through its own references, and no
                    // persistence call is made here.
                    ConvertViewModelToModel();

                    // The pop-up closes only after ConvertViewModelToModel has returned without
                    // throwing, so a failure during conversion leaves it open with the partly
                    // written model.
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                // Anything thrown during conversion lands here, including failures of client
                // account lookups triggered by reading the GL account properties. After the type
                // check, the exception is logged through the client audit under ApplicationError,
                // and its message is shown to the user in an error box.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationError);
                _messageBoxService.ShowError(ex.Message);
            }

        }
        //{END COMMAND HANDLER}

		#region Description
		private static SimpleRule descriptionEmptyRule = new SimpleRule("DataValue", "Description cannot be empty.", (domainObject) =>
		{
			// The lambda returns true when the description is null, empty or only white space. For
			// example, "   " breaks this rule, but the GL empty rules below use IsNullOrEmpty, so
			// the same "   " would pass them.
			bool HasBrokenRule = false;
			DataWrapper<string> info = (DataWrapper<string>)domainObject;
			HasBrokenRule = string.IsNullOrWhiteSpace(info.DataValue);

			return HasBrokenRule;

		}

		);


        /// <summary>
        /// This rule is added only by the CurrentAssetType setter. It checks uniqueness only for an
        /// editable wrapper that has content and only while a type is current, passing the typed
        /// text and the current type's ID to a client call that runs on each validation.
        /// </summary>
        private static SimpleRule typeDescriptionUniqueRule = new SimpleRule("DataValue", "Description must be unique."
        , (domainObject) =>
        {
            bool HasBrokenRule = false;
            DataWrapper<string> info = (DataWrapper<string>)domainObject;
            if (info.IsEditable)
            {
                var parent = info.ParentViewModel as FixedAssetGLCodeViewModel;
                // ValidateRule returns the empty rule's broken flag, so its negation means the
                // description has content. Because && short-circuits, the client uniqueness lookup
                // runs only after the two cheaper checks pass.
                if(!descriptionEmptyRule.ValidateRule(info)
                    && parent.CurrentAssetType != null                
                    && !parent.CurrentClientHelper.ClientFixedAsset.IsFixedAssetTypeDescriptionUnique(info.DataValue, parent.CurrentAssetType.FixedAssetTypeID))
                {
                    HasBrokenRule = true;
                }
            }
            return HasBrokenRule;

        }
        );


        /// <summary>
        /// This is the location counterpart of the type uniqueness rule, added only by the
        /// CurrentAssetLocation setter. It passes the current location's ID with the text to the
        /// client's location uniqueness check.
        /// </summary>
        private static SimpleRule locationDescriptionUniqueRule = new SimpleRule("DataValue", "Description must be unique.", (domainObject) =>
            {
                DataWrapper<string> info = (DataWrapper<string>)domainObject;
                bool HasBrokenRule = false;
                if (info.IsEditable)
                {
                    var parent = info.ParentViewModel as FixedAssetGLCodeViewModel;
                    // The same short-circuit order applies: the client lookup runs only for a
                    // non-empty description while a location is current.
                    if(!descriptionEmptyRule.ValidateRule(info)
                        && parent.CurrentAssetLocation != null
                        && !parent.CurrentClientHelper.ClientFixedAsset.IsFixedAssetLocationDescriptionUnique(info.DataValue, parent.CurrentAssetLocation.FixedAssetLocationID))
                    {
                        HasBrokenRule = true;
                    }
                }
                return HasBrokenRule;

            }
            );

        /// <summary>
        /// The change args are built once per class from the property expression, so notifications
        /// carry no hand-typed property names. Every wrapper and property in this class follows the
        /// same pattern.
        /// </summary>
        private static readonly PropertyChangedEventArgs _descriptionChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.Description);
        private DataWrapper<string> _description;

        /// <summary>
        /// Description
        /// </summary>
        public DataWrapper<String> Description
        { 
            get
            {
                return _description;
            }
            private set
            {
                // This is a reference comparison, so assigning the same wrapper instance again
                // raises no notification.
                if (_description == value)
                    return;

                _description = value;
                NotifyPropertyChanged(_descriptionChangeArgs);
               

                
                
            }
        }
        #endregion

        #region AssetGLID
        /// <summary>
        /// A blank asset GL value is an error only when ParentID is 0, so an entry with a parent
        /// may leave it empty. For example, ParentID 0 with "" breaks the rule, while ParentID 7
        /// with "" does not. The CurrentAssetType setter adds this rule to AssetGLIDCode or to
        /// AssetGLID, depending on the financials module.
        /// </summary>
        private static SimpleRule assetGLIDEmptyRule = new SimpleRule("DataValue", "Asset GL Code cannot be empty."
        , (domainObject) =>
        {
            bool HasBrokenRule = false;
            DataWrapper<string> assetGLID = (DataWrapper<string>)domainObject;
            // The cast assumes the wrapper's parent is this view model. ParentID is read when
            // validation runs, so a later ParentID change alters the result the next time the
            // wrapper is validated.
            if ((assetGLID.ParentViewModel as FixedAssetGLCodeViewModel).ParentID == 0)
            { 
            HasBrokenRule = string.IsNullOrEmpty(assetGLID.DataValue);
            }
            return HasBrokenRule;

        }
        );

        private static readonly PropertyChangedEventArgs _assetGLIDChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AssetGLID);
        private DataWrapper<string> _assetGLID;

        public DataWrapper<String> AssetGLID
        {
            get
            {
                return _assetGLID;
            }
            private set
            {
                if (_assetGLID == value)
                    return;
                _assetGLID = value;
                NotifyPropertyChanged(_assetGLIDChangeArgs);
                // Removing the handler before adding it leaves exactly one subscription even if
                // the same wrapper were hooked twice, so the handler never runs twice for one
                // change.
                _assetGLID.PropertyChanged -= _assetGLID_PropertyChanged;
                _assetGLID.PropertyChanged += _assetGLID_PropertyChanged;
            }
        }

        /// <summary>
        /// This runs on any PropertyChanged raised by the AssetGLID wrapper, not only on DataValue
        /// changes. Because it only tests the current value, repeated calls do no harm.
        /// </summary>
        private void _assetGLID_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A blank ID clears AssetGLAccount. If an account was held, its setter then blanks
            // AssetGLIDCode and CurrentGLCode.AssetGLID at once; if none was held, the setter
            // returns early and nothing else changes.
            if (string.IsNullOrWhiteSpace(_assetGLID.DataValue))
                AssetGLAccount = null;
        }
        #endregion

        #region AccumDepGLID
        /// <summary>
        /// This applies the same ParentID-gated emptiness check as the asset rule to the
        /// accumulated depreciation reference; a parent of 0 with an empty string is the only
        /// breaking case.
        /// </summary>
        private static SimpleRule accDepGLIDEmptyRule = new SimpleRule("DataValue", "Accumulated Deprecation GL Code cannot be empty."
        , (domainObject) =>
        {
            bool HasBrokenRule = false;
            DataWrapper<string> info = (DataWrapper<string>)domainObject;
            if ((info.ParentViewModel as FixedAssetGLCodeViewModel).ParentID == 0)
            {
                HasBrokenRule = string.IsNullOrEmpty(info.DataValue);
            }
            return HasBrokenRule;

        }
        );
        private static readonly PropertyChangedEventArgs _accumDepGLIDChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AccumDepGLID);
        private DataWrapper<string> _accumDepGLID;
        /// <summary>
        /// AccumDepGLID
        /// </summary>
        public DataWrapper<String> AccumDepGLID
        {
            get
            {
                return _accumDepGLID;
            }
            private set
            {
                if (_accumDepGLID == value)
                    return;

                _accumDepGLID = value;
                NotifyPropertyChanged(_accumDepGLIDChangeArgs);
            }
        }
        #endregion

        #region ExpenseDepGLID
        /// <summary>
        /// This applies the same ParentID-gated emptiness check to the depreciation expense
        /// reference; white-space-only text passes, because IsNullOrEmpty is used.
        /// </summary>
        private static SimpleRule expenseGLIDEmptyRule = new SimpleRule("DataValue", "Expense GL Code cannot be empty."
        , (domainObject) =>
        {
            bool HasBrokenRule = false;
            DataWrapper<string> info = (DataWrapper<string>)domainObject;
            if ((info.ParentViewModel as FixedAssetGLCodeViewModel).ParentID == 0)
            {
                HasBrokenRule = string.IsNullOrEmpty(info.DataValue);
            }
            return HasBrokenRule;

        }
        );
        private static readonly PropertyChangedEventArgs _expenseDepGLIDChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.ExpenseDepGLID);
        private DataWrapper<string> _expenseDepGLID;
        /// <summary>
        /// ExpenseDepGLID
        /// </summary>
        public DataWrapper<String> ExpenseDepGLID
        {
            get
            {
                return _expenseDepGLID;
            }
            private set
            {

                _expenseDepGLID = value;
                NotifyPropertyChanged(_expenseDepGLIDChangeArgs);



            }
        }
        #endregion

        #region GainGLID
        private static SimpleRule gainGLIDEmptyRule = new SimpleRule("DataValue", "Gain on Sale GL Code cannot be empty."
        , (domainObject) =>
        {
            bool HasBrokenRule = false;
            DataWrapper<string> info = (DataWrapper<string>)domainObject;
            if ((info.ParentViewModel as FixedAssetGLCodeViewModel).ParentID == 0)
            {
                HasBrokenRule = string.IsNullOrEmpty(info.DataValue);
            }
            return HasBrokenRule;

        }
        );
        private static readonly PropertyChangedEventArgs _gainGLIDChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.GainGLID);
        private DataWrapper<string> _gainGLID;
        /// <summary>
        /// GainGLID
        /// </summary>
        public DataWrapper<String> GainGLID
        {
            get
            {
                return _gainGLID;
            }
            private set
            {
                if (_gainGLID == value)
                    return;
                _gainGLID = value;
                NotifyPropertyChanged(_gainGLIDChangeArgs);

                // The unsubscribe-then-subscribe pair keeps a single gain handler on the wrapper,
                // as it does for the asset wrapper.
                _gainGLID.PropertyChanged -=_gainGLID_PropertyChanged;
                _gainGLID.PropertyChanged += _gainGLID_PropertyChanged;
            }
        }

        /// <summary>
        /// A blank gain ID clears GainGLAccount. When an account was held, this also empties
        /// GainGLIDCode and CurrentGLCode.GainGLID.
        /// </summary>
        private void _gainGLID_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_gainGLID.DataValue))
                GainGLAccount = null;
        }
        #endregion

        #region LossGLID
        private static SimpleRule lossGLIDEmptyRule = new SimpleRule("DataValue", "Loss on Sale GL Code cannot be empty."
        , (domainObject) =>
        {
            bool HasBrokenRule = false;
            DataWrapper<string> info = (DataWrapper<string>)domainObject;
            if ((info.ParentViewModel as FixedAssetGLCodeViewModel).ParentID == 0)
            {
                HasBrokenRule = string.IsNullOrEmpty(info.DataValue);
            }
            return HasBrokenRule;

        }
        );
        private static readonly PropertyChangedEventArgs _lossGLIDChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.LossGLID);
        private DataWrapper<string> _lossGLID;
        /// <summary>
        /// LossGLID
        /// </summary>
        public DataWrapper<String> LossGLID
        {
            get
            {
                return _lossGLID;
            }
            private set
            {
                if (_lossGLID == value)
                    return;
                _lossGLID = value;
                NotifyPropertyChanged(_lossGLIDChangeArgs);

                // The unsubscribe-then-subscribe pair keeps a single loss handler on the wrapper.
                _lossGLID.PropertyChanged -= _lossGLID_PropertyChanged;
                _lossGLID.PropertyChanged += _lossGLID_PropertyChanged;
            }
        }

        /// <summary>
        /// A blank loss ID clears LossGLAccount. When an account was held, this also empties
        /// LossGLIDCode and CurrentGLCode.LossGLID.
        /// </summary>
        private void _lossGLID_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_lossGLID.DataValue))
                LossGLAccount = null;
        }
        #endregion

        #region AdjustGLID
        private static SimpleRule adjustGLIDEmptyRule = new SimpleRule("DataValue", "Asset Adjustment GL Code cannot be empty."
        , (domainObject) =>
        {
            bool HasBrokenRule = false;
            DataWrapper<string> info = (DataWrapper<string>)domainObject;
            if ((info.ParentViewModel as FixedAssetGLCodeViewModel).ParentID == 0)
            {
                HasBrokenRule = string.IsNullOrEmpty(info.DataValue);
            }
            return HasBrokenRule;

        }
        );
        private static readonly PropertyChangedEventArgs _adjustGLIDChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AdjustGLID);
        private DataWrapper<string> _adjustGLID;
        /// <summary>
        /// AdjustGLID
        /// </summary>
        public DataWrapper<String> AdjustGLID
        {
            get
            {
                return _adjustGLID;
            }
            private set
            {
                if (_adjustGLID == value)
                    return;
                _adjustGLID = value;
                NotifyPropertyChanged(_adjustGLIDChangeArgs);

                // The unsubscribe-then-subscribe pair keeps a single adjustment handler on the
                // wrapper.
                _adjustGLID.PropertyChanged -= _adjustGLID_PropertyChanged;
                _adjustGLID.PropertyChanged += _adjustGLID_PropertyChanged;
            }
        }

        /// <summary>
        /// A blank adjustment ID clears AdjustGLAccount. When an account was held, this also
        /// empties AdjustGLIDCode and CurrentGLCode.AdjustGLID.
        /// </summary>
        private void _adjustGLID_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_adjustGLID.DataValue))
                AdjustGLAccount = null;
        }
        #endregion

        #region AssetGLIDCode
        /// <summary>
        /// AssetGLIDCode holds the asset account's code text. AssetGLAccount's setter writes it,
        /// either with string.Empty at once or with the account's AccountCode through a deferred
        /// dispatcher call.
        /// </summary>
        private static readonly PropertyChangedEventArgs _assetGLIDCodeChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AssetGLIDCode);
        private DataWrapper<string> _assetGLIDCode;
        /// <summary>
        /// AssetGLIDCode
        /// </summary>
        public DataWrapper<String> AssetGLIDCode
        {
            get
            {
                return _assetGLIDCode;
            }
            private set
            {
                if (_assetGLIDCode == value)
                    return;

                _assetGLIDCode = value;
                NotifyPropertyChanged(_assetGLIDCodeChangeArgs);

            }
        }
        #endregion
        #region AccumDepGLIDCode
        private static readonly PropertyChangedEventArgs _accumDepGLIDCodeChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AccumDepGLIDCode);
        private DataWrapper<string> _accumDepGLIDCode;
        /// <summary>
        /// AccumDepGLIDCode
        /// </summary>
        public DataWrapper<String> AccumDepGLIDCode
        {
            get
            {
                return _accumDepGLIDCode;
            }
            private set
            {
                if (_accumDepGLIDCode == value)
                    return;

                _accumDepGLIDCode = value;
                NotifyPropertyChanged(_accumDepGLIDCodeChangeArgs);
            }
        }
        #endregion
        #region ExpenseDepGLIDCode
        private static readonly PropertyChangedEventArgs _expenseDepGLIDCodeChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.ExpenseDepGLIDCode);
        private DataWrapper<string> _expenseDepGLIDCode;
        /// <summary>
        /// ExpenseDepGLIDCode
        /// </summary>
        public DataWrapper<String> ExpenseDepGLIDCode
        {
            get
            {
                return _expenseDepGLIDCode;
            }
            private set
            {
                if (_expenseDepGLIDCode == value)
                    return;

                _expenseDepGLIDCode = value;
                NotifyPropertyChanged(_expenseDepGLIDCodeChangeArgs);
            }
        }
        #endregion
        #region GainGLIDCode
        private static readonly PropertyChangedEventArgs _gainGLIDCodeChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.GainGLIDCode);
        private DataWrapper<string> _gainGLIDCode;
        /// <summary>
        /// GainGLIDCode
        /// </summary>
        public DataWrapper<String> GainGLIDCode
        {
            get
            {
                return _gainGLIDCode;
            }
            private set
            {
                if (_gainGLIDCode == value)
                    return;

                _gainGLIDCode = value;
                NotifyPropertyChanged(_gainGLIDCodeChangeArgs);
            }
        }
        #endregion
        #region LossGLIDCode
        private static readonly PropertyChangedEventArgs _lossGLIDCodeChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.LossGLIDCode);
        private DataWrapper<string> _lossGLIDCode;
        /// <summary>
        /// LossGLIDCode
        /// </summary>
        public DataWrapper<String> LossGLIDCode
        {
            get
            {
                return _lossGLIDCode;
            }
            private set
            {
                if (_lossGLIDCode == value)
                    return;

                _lossGLIDCode = value;
                NotifyPropertyChanged(_lossGLIDCodeChangeArgs);
            }
        }
        #endregion
        #region AdjustGLIDCode
        private static readonly PropertyChangedEventArgs _adjustGLIDCodeChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AdjustGLIDCode);
        private DataWrapper<string> _adjustGLIDCode;
        /// <summary>
        /// AdjustGLIDCode
        /// </summary>
        public DataWrapper<String> AdjustGLIDCode
        {
            get
            {
                return _adjustGLIDCode;
            }
            private set
            {
                if (_adjustGLIDCode == value)
                    return;

                _adjustGLIDCode = value;
                NotifyPropertyChanged(_adjustGLIDCodeChangeArgs);
            }
        }
        #endregion

        #region Category
        /// <summary>
        /// Category is an integer copied from CurrentGLCode.Category on load and written back on
        /// save, in both module modes.
        /// </summary>
        private static readonly PropertyChangedEventArgs _categoryChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.Category);
        private DataWrapper<int> _category;
        public DataWrapper<int> Category
        {
            get
            {
                return _category;
            }
            private set
            {
                if (_category == value)
                    return;

                _category = value;
                NotifyPropertyChanged(_categoryChangeArgs);
            }
        }
        #endregion

        #region CanClaimDepInYoS

        /// <summary>
        /// Only an asset type supplies and receives this flag. When a location is being edited, the
        /// wrapper keeps whatever value it last held.
        /// </summary>
        private static readonly PropertyChangedEventArgs _canClaimDepInYoSChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.CanClaimDepInYoS);
        private DataWrapper<bool> _canClaimDepInYoS;
        public DataWrapper<bool> CanClaimDepInYoS
        {
            get
            {
                return _canClaimDepInYoS;
            }
            private set
            {
                if (_canClaimDepInYoS == value)
                    return;

                _canClaimDepInYoS = value;
                NotifyPropertyChanged(_canClaimDepInYoSChangeArgs);
            }
        }
        #endregion

        #region FixedAssetTypes
        /// <summary>
        /// The CurrentAssetType setter fills this with every type from the client, minus the edited
        /// type and its descendants. It stays null until a non-null type is assigned.
        /// </summary>
        private AddRangeObservableCollection<DOFixedAssetType> _fixedAssetTypes;
        /// <summary>
        /// Gets/sets FixedAssetTypes value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _fixedAssetTypesEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.FixedAssetTypes);
        public AddRangeObservableCollection<DOFixedAssetType> FixedAssetTypes
        {
            get
            {
                return _fixedAssetTypes;
            }
            set
            {
                if (_fixedAssetTypes == value)
                    return;
                _fixedAssetTypes = value;
                NotifyPropertyChanged(_fixedAssetTypesEventArgs);
            }
        }
        #endregion

        #region FixedAssetLocations

        /// <summary>
        /// The CurrentAssetLocation setter fills this with every location from the client, minus
        /// the edited location and its descendants. It stays null until a non-null location is
        /// assigned.
        /// </summary>
        private AddRangeObservableCollection<DOFixedAssetLocation> _fixedAssetLocations;
        /// <summary>
        /// Gets/sets FixedAssetLocations value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _fixedAssetLocationsEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.FixedAssetLocations);
        public virtual AddRangeObservableCollection<DOFixedAssetLocation> FixedAssetLocations
        {
            get
            {
                return _fixedAssetLocations;
            }
            set
            {
                if (_fixedAssetLocations == value)
                    return;
                _fixedAssetLocations = value;
                NotifyPropertyChanged(_fixedAssetLocationsEventArgs);
            }
        }
        #endregion

        #region IsAssetType / IsAssetLocation
        /// <summary>
        /// These flags are computed on every read from the two current objects. IsTypeLoc is true
        /// only when neither a type nor a location is set.
        /// </summary>
        public bool IsAssetType
        {
            get
            {
                return CurrentAssetType != null;
            }
        }

        public bool IsAssetLocation
        {
            get
            {
                return CurrentAssetLocation != null;
            }
        }

        public bool IsTypeLoc
        {
            get
            {
                return CurrentAssetLocation == null && CurrentAssetType == null;
            }
        }

        private string _assetTypeDescription;
        /// <summary>
        /// Gets/sets AssetTypeDescription value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetTypeDescriptionEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AssetTypeDescription);
        public string AssetTypeDescription
        {
            get
            {
                return _assetTypeDescription;
            }
            set
            {
                if (_assetTypeDescription == value)
                    return;
                _assetTypeDescription = value;
                NotifyPropertyChanged(_assetTypeDescriptionEventArgs);
            }
        }

        private string _assetLocationDescription;
        /// <summary>
        /// Gets/sets AssetLocationDescription value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetLocationDescriptionEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AssetLocationDescription);
        public string AssetLocationDescription
        {
            get
            {
                return _assetLocationDescription;
            }
            set
            {
                if (_assetLocationDescription == value)
                    return;
                _assetLocationDescription = value;
                NotifyPropertyChanged(_assetLocationDescriptionEventArgs);
            }
        }

        private bool _showCategory;
        /// <summary>
        /// Gets/sets ShowCategory value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _showCategoryEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.ShowCategory);
        public bool ShowCategory
        {
            get
            {
               return _showCategory;
            }
            set
            {
                if (_showCategory == value)
                   return;
                _showCategory = value;
                NotifyPropertyChanged(_showCategoryEventArgs);
            }
        }
        #endregion

        #region CurrentGLCode

        /// <summary>
        /// CurrentGLCode is the object whose GL ID strings and Category are edited. The type and
        /// location setters assign it the very instance they receive, so it always equals whichever
        /// current object was set last.
        /// </summary>
        private DOFixedAssetGLCode _currentGLCode;
        /// <summary>
        /// Gets/sets CurrentGLCode value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentGLCodeEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.CurrentGLCode);
        public DOFixedAssetGLCode CurrentGLCode
        {
            get
            {                
                return _currentGLCode;
            }
            set
            {
                if (_currentGLCode == value)
                    return;
                
                _currentGLCode = value;
                NotifyPropertyChanged(_currentGLCodeEventArgs);

                // Conversion runs after the field is stored, so it reads the new object. Because
                // the type and location setters store their own field before assigning here, the
                // conversion can also tell which of the two is current.
                ConvertDataModeltoViewModel();
            }
        }
        #endregion

        #region CurrentAssetType
        private DOFixedAssetType _currentAssetType;
        /// <summary>
        /// Gets/sets CurrentAssetType value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentAssetTypeEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.CurrentAssetType);
        public DOFixedAssetType CurrentAssetType
        {
            get
            {
                return _currentAssetType;
            }
            set
            {
                if (_currentAssetType == value)
                    return;
                // The field must be stored before the GL code assignment below, whose conversion
                // reads CurrentAssetType to fill Description, CanClaimDepInYoS and ParentID.
                _currentAssetType = value;
                // The type object doubles as the GL code record, and assigning it runs
                // ConvertDataModeltoViewModel. With a null type, CurrentGLCode becomes null and
                // the conversion fills no GL fields.
                this.CurrentGLCode = _currentAssetType;
                // Rules are added each time this setter runs with a different value. The
                // description gets the empty rule and the type uniqueness rule.
                _description.AddRule(descriptionEmptyRule);
                _description.AddRule(typeDescriptionUniqueRule);
                // With financials on, the empty rules go on the Code wrappers, which hold the
                // displayed account codes; without it, they go on the raw GLID wrappers. In both
                // cases only the asset, accumulated depreciation and expense references become
                // required, and only while ParentID is 0.
                if (CurrentUserSession.HasModuleFinancials)
                {
                    
                    _assetGLIDCode.AddRule(assetGLIDEmptyRule);
                    _accumDepGLIDCode.AddRule(accDepGLIDEmptyRule);
                    _expenseDepGLIDCode.AddRule(expenseGLIDEmptyRule);
                }
                else
                {
                    
                    _assetGLID.AddRule(assetGLIDEmptyRule);
                    _accumDepGLID.AddRule(accDepGLIDEmptyRule);
                    _expenseDepGLID.AddRule(expenseGLIDEmptyRule);
                }
                // The type list is loaded only for a non-null type, and
                // GetFixedAssetTypesFull(false) is called again on each such assignment, replacing
                // the previous collection.
                if (_currentAssetType != null)
                {
                    FixedAssetTypes = new AddRangeObservableCollection<DOFixedAssetType>(
                            CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypesFull(false));
                    // A type with ID 0 has no list entry of its own to match, so the list is left
                    // whole and no descendants are pruned.
                    if (_currentAssetType.FixedAssetTypeID != 0)
                    {
                        // The edited type is found by ID because the freshly loaded list holds its
                        // own instances, not _currentAssetType itself.
                        FixedAssetTypes
                            .Remove(FixedAssetTypes
                            .FirstOrDefault(x => x.FixedAssetTypeID == _currentAssetType.FixedAssetTypeID));
                        // Descendants are pruned starting from the edited type's own Children;
                        // FindAndRemoveTypeChildren walks them depth first.
                        FindAndRemoveTypeChildren(_currentAssetType);

                    }
                }
                
                // The notification is raised only after the GL code, rules and list are all in
                // place, so listeners see a fully prepared state.
                NotifyPropertyChanged(_currentAssetTypeEventArgs);
                // Focus is requested through the dispatcher at Loaded priority, so it runs after
                // the current work and after pending layout, when the Description control exists
                // and can take focus.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    this.RaiseFocusEvent("Description");
                    
                }), DispatcherPriority.Loaded);
            }
        }
        #endregion

        #region CurrentAssetLocation
        private DOFixedAssetLocation _currentAssetLocation;
        /// <summary>
        /// Gets/sets CurrentAssetLocation value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentAssetLocationEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.CurrentAssetLocation);
        public DOFixedAssetLocation CurrentAssetLocation
        {
            get
            {
                return _currentAssetLocation;
            }
            set
            {
                if (_currentAssetLocation == value)
                    return;
                _currentAssetLocation = value;
                // The location follows the same pattern as the type: it becomes the GL code
                // record, and its assignment runs the conversion, which fills Description and
                // ParentID from the location.
                this.CurrentGLCode = _currentAssetLocation;


                // Locations get description rules only. No GL empty rules are added in this
                // setter, so a location's GL references are not required by it.
                _description.AddRule(descriptionEmptyRule);

                _description.AddRule(locationDescriptionUniqueRule);
                _description.AddRule(locationDescriptionUniqueRule);
                // The location list is loaded only for a non-null location, with a fresh client
                // call on each such assignment.
                if (_currentAssetLocation != null)
                {
                    FixedAssetLocations = new AddRangeObservableCollection<DOFixedAssetLocation>(
                           CurrentClientHelper.ClientFixedAsset.GetFixedAssetLocationsFull(false));
                    //now pass down the children too to be removed
                    if (_currentAssetLocation.FixedAssetLocationID != 0)
                    {
                        // The edited location is matched by FixedAssetLocationID, because the
                        // loaded list holds different instances from _currentAssetLocation.
                        FixedAssetLocations.Remove
                            (FixedAssetLocations.FirstOrDefault(x => x.FixedAssetLocationID == _currentAssetLocation.FixedAssetLocationID));

                        // The location's descendants are pruned depth first; see
                        // FindAndRemoveLocationChildren for a traced example.
                        FindAndRemoveLocationChildren(_currentAssetLocation);
                    }
                }
                
                NotifyPropertyChanged(_currentAssetLocationEventArgs);
                // As for types, focus on Description is deferred to Loaded priority so the view
                // has finished layout first.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    this.RaiseFocusEvent("Description");
                    
                }), DispatcherPriority.Loaded);
            }
        }
        #endregion
                
        #region CurrentViewMode
        /// <summary>
        /// We intercept the base and propogate changes to each property that is a datawrapper
        /// </summary>
        private static PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.CurrentViewMode);
        /// <summary>
        /// This overrides the base mode property. After storing the value, the setter pushes the
        /// mode to every cached wrapper and then raises the notification.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            set
            {
                // There is no equality check, so every assignment, including a repeated one,
                // reapplies the mode to the wrappers and notifies.
                _currentViewMode = value;

                //Control therefore RO props based on current viewMode
                //As CurrentView has been assigned we propagate changes based on ViewMode
                switch (_currentViewMode)
                {

                    case ViewMode.AddingNewRow:

                        break;
                    case ViewMode.EditingExistingRow:


                        break;
                    case ViewMode.ViewingExistingRow:


                        break;
                    default:


                        break;
                }

                // SetMode uses the list cached in the constructor, so a wrapper created or
                // replaced after caching would not receive the mode.
                DataWrapperHelper.SetMode(_cachedListOfDataWrappers, _currentViewMode);
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }
        #endregion

        #region AssetGLAccount
        private DOFinAccountGL _assetGLAccount;

        /// <summary>
        /// Gets/sets AssetGLAccount value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _assetGLAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AssetGLAccount);
        /// <summary>
        /// The getter resolves the account lazily from CurrentGLCode.AssetGLID on the first read,
        /// while the setter updates the displayed code and the stored ID.
        /// </summary>
        public DOFinAccountGL AssetGLAccount
        {
            get
            {
                // Resolution runs only with financials on, no account held yet, and a non-blank
                // stored ID. The stored ID is read only after the first two checks pass, so
                // without financials CurrentGLCode is never touched here.
                if (CurrentUserSession.HasModuleFinancials && _assetGLAccount == null && !string.IsNullOrWhiteSpace(this.CurrentGLCode.AssetGLID))
                {
                    DOFinAccountGL account = null;
                    int id = 0;
                    // The stored string is tried first as a numeric account ID, then as an account
                    // code. For example, "1203" parses, so GetGLAccount(1203) is called, and if
                    // that finds nothing, GetGLAccountByCode("1203"); "CASH-01" fails to parse and
                    // goes straight to the code lookup.
                    if (int.TryParse(this.CurrentGLCode.AssetGLID, out id))
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccount(id);
                        if (account == null)
                        {
                            account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.AssetGLID);
                        }
                    }
                    else
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.AssetGLID);
                    }
                    // The result goes through the setter, so a found account queues the code and
                    // ID update, and later reads return the held account without another lookup.
                    this.AssetGLAccount = account;
                    // A null result leaves _assetGLAccount null, so the setter returned early
                    // without clearing anything. The stored ID is blanked here instead, which
                    // makes the guard fail on later reads and stops the lookup from repeating.
                    if (account == null)
                    {
                        this.CurrentGLCode.AssetGLID = string.Empty;
                    }
                }
            
                return _assetGLAccount;
            }
            set
            {
                if (_assetGLAccount == value)
                    return;
                _assetGLAccount = value;
                NotifyPropertyChanged(_assetGLAccountEventArgs);
                // A non-null account has its code and ID written later, at DataBind priority, not
                // now. Code that reads AssetGLIDCode or CurrentGLCode.AssetGLID right after
                // assigning an account still sees the old values.
                if (_assetGLAccount != null)
                {
                    // The queued action reads _assetGLAccount when it runs, not the value passed
                    // to this setter, so it uses whichever account is held at that moment.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                       this.AssetGLIDCode.DataValue = _assetGLAccount.AccountCode;
                       // The numeric AccountID is stored as text; for example, AccountID 42
                       // becomes "42", so the next lookup from this ID takes the GetGLAccount path
                       // first.
                       this.CurrentGLCode.AssetGLID = _assetGLAccount.AccountID.ToString();
                    }), DispatcherPriority.DataBind);
                  
                }
                else
                {
                    // Clearing happens immediately, unlike the deferred update. The blank stored
                    // ID then makes the getter's guard fail, so no lookup follows.
                    this.AssetGLIDCode.DataValue = string.Empty;
                    this.CurrentGLCode.AssetGLID = string.Empty;
                }

            }
        }
        #endregion




        #region AccumGLAccount
        private DOFinAccountGL _accumGLAccount;

        /// <summary>
        /// Gets/sets AccumGLAccount value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _accumGLAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AccumGLAccount);
        /// <summary>
        /// AccumGLAccount uses the same lazy ID-then-code resolution and deferred write-back as
        /// AssetGLAccount, for the accumulated depreciation reference. Here the notification is
        /// raised after the code and ID handling rather than before it.
        /// </summary>
        public DOFinAccountGL AccumGLAccount
        {
            get
            {
                if (CurrentUserSession.HasModuleFinancials && _accumGLAccount == null && !string.IsNullOrWhiteSpace(this.CurrentGLCode.AccumDepGLID))
                {
                    DOFinAccountGL account = null;
                    int id = 0;
                    if (int.TryParse(this.CurrentGLCode.AccumDepGLID, out id))
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccount(id);
                        if (account == null)
                        {
                            account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.AccumDepGLID);
                        }
                    }
                    else
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.AccumDepGLID);
                    }
                    this.AccumGLAccount = account;
                    if (account == null)
                    {
                        // When no account matches, the stored ID is blanked here, because the
                        // setter returned early on an unchanged null value.
                        this.CurrentGLCode.AccumDepGLID = string.Empty;
                    }
                }

                return _accumGLAccount;
            }
            set
            {
                if (_accumGLAccount == value)
                    return;
                _accumGLAccount = value;
                if (_accumGLAccount != null)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this.AccumDepGLIDCode.DataValue = _accumGLAccount.AccountCode;
                        this.CurrentGLCode.AccumDepGLID = _accumGLAccount.AccountID.ToString();
                    }), DispatcherPriority.DataBind);
                   
                }
                else
                {
                    this.AccumDepGLIDCode.DataValue = string.Empty;
                    this.CurrentGLCode.AccumDepGLID = string.Empty;
                }
                NotifyPropertyChanged(_accumGLAccountEventArgs);

            }
        }
        #endregion        

        #region ExpenseGLAccount
        private DOFinAccountGL _expenseGLAccount;

        /// <summary>
        /// Gets/sets ExpenseGLAccount value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _expenseGLAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.ExpenseGLAccount);
        /// <summary>
        /// ExpenseGLAccount uses the same lazy resolution for the depreciation expense reference. A
        /// found account writes its code to ExpenseDepGLIDCode and its AccountID text to
        /// CurrentGLCode.ExpenseDepGLID through a DataBind-priority dispatcher call.
        /// </summary>
        public DOFinAccountGL ExpenseGLAccount
        {
            get
            {
                if (CurrentUserSession.HasModuleFinancials && _expenseGLAccount == null && !string.IsNullOrWhiteSpace(this.CurrentGLCode.ExpenseDepGLID))
                {
                    DOFinAccountGL account = null;
                    int id = 0;
                    if (int.TryParse(this.CurrentGLCode.ExpenseDepGLID, out id))
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccount(id);
                        if (account == null)
                        {
                            account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.ExpenseDepGLID);
                        }
                    }
                    else
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.ExpenseDepGLID);
                    }
                    this.ExpenseGLAccount = account;
                    if (account == null)
                    {
                        // When no account matches, the stored ID is blanked here, so the guard
                        // stops repeated lookups on later reads.
                        this.CurrentGLCode.ExpenseDepGLID = string.Empty;
                    }
                }

                return _expenseGLAccount;
            }
            set
            {
                if (_expenseGLAccount == value)
                    return;
                _expenseGLAccount = value;
                if (_expenseGLAccount != null)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this.ExpenseDepGLIDCode.DataValue = _expenseGLAccount.AccountCode;
                        this.CurrentGLCode.ExpenseDepGLID = _expenseGLAccount.AccountID.ToString();
                    }), DispatcherPriority.DataBind);

                }
                else
                {
                    this.ExpenseDepGLIDCode.DataValue = string.Empty;
                    this.CurrentGLCode.ExpenseDepGLID = string.Empty;
                }
                NotifyPropertyChanged(_expenseGLAccountEventArgs);

            }
        }
        #endregion

         #region GainGLAccount
        private DOFinAccountGL _gainGLAccount;

        /// <summary>
        /// Gets/sets GainGLAccount value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _gainGLAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.GainGLAccount);
        /// <summary>
        /// GainGLAccount uses the same lazy resolution for the gain-on-sale reference. It is also
        /// cleared by the GainGLID wrapper's handler when that ID is blanked.
        /// </summary>
        public DOFinAccountGL GainGLAccount
        {
            get
            {
                if (CurrentUserSession.HasModuleFinancials && _gainGLAccount == null && !string.IsNullOrWhiteSpace(this.CurrentGLCode.GainGLID))
                {
                    DOFinAccountGL account = null;
                    int id = 0;
                    if (int.TryParse(this.CurrentGLCode.GainGLID, out id))
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccount(id);
                        if (account == null)
                        {
                            account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.GainGLID);
                        }
                    }
                    else
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.GainGLID);
                    }
                    this.GainGLAccount = account;
                    if (account == null)
                    {
                        // When no account matches, the stored ID is blanked here, so the lookup
                        // does not repeat on each read.
                        this.CurrentGLCode.GainGLID = string.Empty;
                    }
                }

                return _gainGLAccount;
            }
            set
            {
                if (_gainGLAccount == value)
                    return;
                _gainGLAccount = value;
                if (_gainGLAccount != null)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this.GainGLIDCode.DataValue = _gainGLAccount.AccountCode;
                        this.CurrentGLCode.GainGLID = _gainGLAccount.AccountID.ToString();
                    }), DispatcherPriority.DataBind);

                }
                else
                {
                    this.GainGLIDCode.DataValue = string.Empty;
                    this.CurrentGLCode.GainGLID = string.Empty;
                }
                NotifyPropertyChanged(_gainGLAccountEventArgs);

            }
        }
        #endregion

        #region LossGLAccount
        private DOFinAccountGL _lossGLAccount;

        /// <summary>
        /// Gets/sets LossGLAccount value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _lossGLAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.LossGLAccount);
        /// <summary>
        /// LossGLAccount uses the same lazy resolution for the loss-on-sale reference. It is also
        /// cleared by the LossGLID wrapper's handler when that ID is blanked.
        /// </summary>
        public DOFinAccountGL LossGLAccount
        {
            get
            {
                if (CurrentUserSession.HasModuleFinancials && _lossGLAccount == null && !string.IsNullOrWhiteSpace(this.CurrentGLCode.LossGLID))
                {
                    DOFinAccountGL account = null;
                    int id = 0;
                    if (int.TryParse(this.CurrentGLCode.LossGLID, out id))
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccount(id);
                        if (account == null)
                        {
                            account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.LossGLID);
                        }
                    }
                    else
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.LossGLID);
                    }
                    this.LossGLAccount = account;
                    if (account == null)
                    {
                        // When no account matches, the stored ID is blanked here, so the lookup
                        // does not repeat on each read.
                        this.CurrentGLCode.LossGLID = string.Empty;
                    }
                }

                return _lossGLAccount;
            }
            set
            {
                if (_lossGLAccount == value)
                    return;
                _lossGLAccount = value;
                if (_lossGLAccount != null)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this.LossGLIDCode.DataValue = _lossGLAccount.AccountCode;
                        this.CurrentGLCode.LossGLID = _lossGLAccount.AccountID.ToString();
                    }), DispatcherPriority.DataBind);

                }
                else
                {
                    this.LossGLIDCode.DataValue = string.Empty;
                    this.CurrentGLCode.LossGLID = string.Empty;
                }
                NotifyPropertyChanged(_lossGLAccountEventArgs);

            }
        }
        #endregion

        #region AdjustGLAccount
        private DOFinAccountGL _adjustGLAccount;

        /// <summary>
        /// Gets/sets AdjustGLAccount value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _adjustGLAccountEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.AdjustGLAccount);
        /// <summary>
        /// AdjustGLAccount uses the same lazy resolution for the asset adjustment reference. It is
        /// also cleared by the AdjustGLID wrapper's handler when that ID is blanked.
        /// </summary>
        public DOFinAccountGL AdjustGLAccount
        {
            get
            {
                if (CurrentUserSession.HasModuleFinancials && _adjustGLAccount == null && !string.IsNullOrWhiteSpace(this.CurrentGLCode.AdjustGLID))
                {
                    DOFinAccountGL account = null;
                    int id = 0;
                    if (int.TryParse(this.CurrentGLCode.AdjustGLID, out id))
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccount(id);
                        if (account == null)
                        {
                            account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.AdjustGLID);
                        }
                    }
                    else
                    {
                        account = CurrentClientHelper.ClientFinancial.GetGLAccountByCode(this.CurrentGLCode.AdjustGLID);
                    }
                    this.AdjustGLAccount = account;
                    if (account == null)
                    {
                        // When no account matches, the stored ID is blanked here, so the lookup
                        // does not repeat on each read.
                        this.CurrentGLCode.AdjustGLID = string.Empty;
                    }
                }

                return _adjustGLAccount;
            }
            set
            {
                if (_adjustGLAccount == value)
                    return;
                _adjustGLAccount = value;
                if (_adjustGLAccount != null)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this.AdjustGLIDCode.DataValue = _adjustGLAccount.AccountCode;
                        this.CurrentGLCode.AdjustGLID = _adjustGLAccount.AccountID.ToString();
                    }), DispatcherPriority.DataBind);

                }
                else
                {
                    this.AdjustGLIDCode.DataValue = string.Empty;
                    this.CurrentGLCode.AdjustGLID = string.Empty;
                }
                NotifyPropertyChanged(_adjustGLAccountEventArgs);

            }
        }
        #endregion
        #region ParentID
        private int _parentID;
        /// <summary>
        /// Gets/sets ParentID value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _parentIDEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.ParentID);
        /// <summary>
        /// ParentID 0 is the only case in which the GL empty rules report a break. The conversion
        /// sets it from the current type or location, and saving writes it back.
        /// </summary>
        public int ParentID
        {
            get
            {
                return _parentID;
            }
            set
            {
                if (_parentID == value)
                    return;
                _parentID = value;
                NotifyPropertyChanged(_parentIDEventArgs);

                // Re-raising the three required GL wrappers and their Code wrappers lets bindings
                // re-read them, since their empty rules depend on ParentID. The gain, loss and
                // adjustment wrappers are not re-raised.
                NotifyPropertyChanged(_expenseDepGLIDChangeArgs);
                NotifyPropertyChanged(_accumDepGLIDChangeArgs);
                NotifyPropertyChanged(_assetGLIDChangeArgs);

                NotifyPropertyChanged(_expenseDepGLIDCodeChangeArgs);
                NotifyPropertyChanged(_accumDepGLIDCodeChangeArgs);
                NotifyPropertyChanged(_assetGLIDCodeChangeArgs);


            }
        }
        #endregion

        #region DepreciationTypes
        private List<DOLookupInternal> _depreciationTypes;
        /// <summary>
        /// Gets DepreciationTypes value.
        /// </summary>
        public static readonly PropertyChangedEventArgs _depreciationTypesEventArgs = ObservableHelper.CreateArgs<FixedAssetGLCodeViewModel>(x => x.DepreciationTypes);
        /// <summary>
        /// The depreciation types are loaded on first read from the client's cached internal lookup
        /// and kept for the life of this view model, and no change notification is raised when they
        /// load.
        /// </summary>
        public List<DOLookupInternal> DepreciationTypes
        {
            get
            {
                if (_depreciationTypes == null)
                    _depreciationTypes = CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.Depreciation);
                return _depreciationTypes;
            }
        }
        #endregion

        /// <summary>
        /// Method to pass info from the datamodel into the viewmodel
        /// NotifyPropertyChanged gets fired from here in a deliberated/controlled manner
        /// </summary>
        private void ConvertDataModeltoViewModel()
        {
            //Set the known values from the datamodel to the viewmodel
            if(CurrentAssetType != null)
            {
                // A type takes precedence over a location. With neither set, Description and
                // ParentID keep their previous values.
                this.Description.DataValue           = CurrentAssetType.Description;
                this.CanClaimDepInYoS.DataValue      = CurrentAssetType.CanClaimDepInYOS;
                // Assigning ParentID through the property raises the GL wrapper notifications,
                // whose empty rules depend on it.
                this.ParentID                        = CurrentAssetType.ParentID;


            }
            else if (CurrentAssetLocation != null)
            {
                this.Description.DataValue = CurrentAssetLocation.Description;
                this.ParentID = CurrentAssetLocation.ParentID;
            }
            if (CurrentGLCode != null)
            {
                // With financials on, only the asset account is taken here, from the GL code's
                // AssetAccountObject. The other five accounts are resolved lazily by their getters
                // when first read.
                if (CurrentUserSession.HasModuleFinancials)
                    this.AssetGLAccount = this.CurrentGLCode.AssetAccountObject;
                else
                {
                    this.AssetGLID.DataValue = this.CurrentGLCode.AssetGLID;
                    this.AccumDepGLID.DataValue = this.CurrentGLCode.AccumDepGLID;
                    this.ExpenseDepGLID.DataValue = this.CurrentGLCode.ExpenseDepGLID;
                    this.GainGLID.DataValue = this.CurrentGLCode.GainGLID;
                    this.LossGLID.DataValue = this.CurrentGLCode.LossGLID;
                    this.AdjustGLID.DataValue = this.CurrentGLCode.AdjustGLID;
                }
                this.Category.DataValue = this.CurrentGLCode.Category;
            }

            // The method returns when there is no GL code. Otherwise the raw GLID wrappers are
            // filled from CurrentGLCode in both module modes.
            if (CurrentGLCode == null)
                return;

            // Setting these DataValues raises wrapper PropertyChanged, so a blank ID reaching the
            // asset, gain, loss or adjustment wrapper runs its handler and clears the matching
            // account.
            this.AssetGLID.DataValue = this.CurrentGLCode.AssetGLID;
            this.AccumDepGLID.DataValue = this.CurrentGLCode.AccumDepGLID;
            this.ExpenseDepGLID.DataValue = this.CurrentGLCode.ExpenseDepGLID;
            this.GainGLID.DataValue = this.CurrentGLCode.GainGLID;
            this.LossGLID.DataValue = this.CurrentGLCode.LossGLID;
            this.AdjustGLID.DataValue = this.CurrentGLCode.AdjustGLID;
            this.Category.DataValue = this.CurrentGLCode.Category;

        }

        /// <summary>
        /// Using the state of the ViewModel's properties set the DataModel
        /// </summary>
        private void ConvertViewModelToModel()
        {
            // The save mirrors the load: a type receives Description, CanClaimDepInYOS and
            // ParentID, and a location receives Description and ParentID.
            if(CurrentAssetType != null)
            {
                CurrentAssetType.Description         = Description.DataValue;              
                CurrentAssetType.CanClaimDepInYOS    = CanClaimDepInYoS.DataValue;
                CurrentAssetType.ParentID            = ParentID;
            }
            else if (CurrentAssetLocation != null)
            {
                CurrentAssetLocation.Description = Description.DataValue;      
                CurrentAssetLocation.ParentID = ParentID;
            }
            // Reading each account property here can trigger its lazy lookup, so the client may be
            // called during save. Each non-null account writes its AccountID as text, while a null
            // account leaves the existing ID string as it is.
            if (CurrentUserSession.HasModuleFinancials)
            {
                if(AssetGLAccount != null)
                    CurrentGLCode.AssetGLID = AssetGLAccount.AccountID.ToString();
                if (AccumGLAccount != null)
                    CurrentGLCode.AccumDepGLID = AccumGLAccount.AccountID.ToString();
                if (ExpenseGLAccount != null)
                    CurrentGLCode.ExpenseDepGLID = ExpenseGLAccount.AccountID.ToString();
                if (GainGLAccount != null)
                    CurrentGLCode.GainGLID = GainGLAccount.AccountID.ToString();
                if (LossGLAccount != null)
                    CurrentGLCode.LossGLID = LossGLAccount.AccountID.ToString();
                if (AdjustGLAccount != null)
                    CurrentGLCode.AdjustGLID = AdjustGLAccount.AccountID.ToString();
            }
            else
            {
                // Without financials, the raw strings are copied as typed, including null or empty
                // ones.
                CurrentGLCode.AssetGLID = AssetGLID.DataValue;
                CurrentGLCode.AccumDepGLID = AccumDepGLID.DataValue;
                CurrentGLCode.ExpenseDepGLID = ExpenseDepGLID.DataValue;
                CurrentGLCode.GainGLID = GainGLID.DataValue;
                CurrentGLCode.LossGLID = LossGLID.DataValue;
                CurrentGLCode.AdjustGLID = AdjustGLID.DataValue;
                
            }
            // Category is written in both modes. CurrentGLCode is the same object as the current
            // type or location, so it is set whenever either of them is.
            CurrentGLCode.Category = Category.DataValue;                             
        }

        /// <summary>
        /// This prunes a type's descendants from FixedAssetTypes depth first. For example, type 5
        /// has child 8, which has child 12. The call for 5 finds 8 in the list and recurses into
        /// the list's entry for 8, which finds and removes 12, and then 8 is removed.
        /// </summary>
        private void FindAndRemoveTypeChildren(DOFixedAssetType currentType)
        {
            foreach (var child in currentType.Children)
            {
                // The child is matched by ID in the list, and recursion continues from the list's
                // own entry, so grandchildren are read from the freshly loaded data.
                var found = FixedAssetTypes.FirstOrDefault(x => x.FixedAssetTypeID == child.FixedAssetTypeID);
                if (found != null)
                {
                    // Recursing before removal means the deepest descendants leave the list first,
                    // and `found` is still in the list while its own children are searched.
                    FindAndRemoveTypeChildren(found);
                    FixedAssetTypes.Remove(found);
                }
                // A second lookup by the same ID removes one more entry if the list still holds
                // one with that ID after the first removal.
                var found2 = FixedAssetTypes.FirstOrDefault(x => x.FixedAssetTypeID == child.FixedAssetTypeID);
                if (found2 != null)
                {
                    FixedAssetTypes.Remove(found2);
                }
                
            }
        }

        /// <summary>
        /// This prunes a location's descendants from FixedAssetLocations the same way: each child
        /// is matched by ID, its own subtree is removed from the list's entry downward, and then
        /// the child itself is removed.
        /// </summary>
        private void FindAndRemoveLocationChildren(DOFixedAssetLocation currentLocation)
        {
            foreach (var child in currentLocation.Children)
            {
                var found = FixedAssetLocations.FirstOrDefault(x => x.FixedAssetLocationID == child.FixedAssetLocationID);
                if (found != null)
                {
                    FindAndRemoveLocationChildren(found);
                    FixedAssetLocations.Remove(found);
                }
                // A second lookup by the same ID removes one more entry if the list still holds
                // one with that ID.
                var found2 = FixedAssetLocations.FirstOrDefault(x => x.FixedAssetLocationID == child.FixedAssetLocationID);
                if (found2 != null)
                {
                    FixedAssetLocations.Remove(found2);
                }
            }
        }
        /// <summary>
        /// Overridden version of IsValid property
        /// that enables the complex type to also validate
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Both the base rules and every cached wrapper must pass. This includes every rule
                // added by the type and location setters, so a broken rule on any cached wrapper
                // stops ExecuteSaveCommand from converting.
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

       
        //{BEGIN DATA}
        //This is a reference to the object or primative that is encapsulated in a DataWrapper on the VM
        //Cinch also provides IsEditable and IsChanged
        #region Data Fields
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        /// <summary>
        /// This is the backing field read and written only by the CurrentViewMode override.
        /// </summary>
        private ViewMode _currentViewMode;
        #endregion
        //{END DATA}

    }
}
