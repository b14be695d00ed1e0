/*
 * Lets a user pick an entity from a lookup grid and then broadcasts a mediator message that opens
 * that entity in the current view mode. EntityType and Parameters select an IEntityLookup
 * strategy, which the EntityFactory property creates lazily through EntityLookupFactory and
 * discards whenever either value changes. When the grid closes, the mediator delivers the chosen
 * entity to LookupClosedMessageSink. That method stores the entity and its code and runs
 * OKCommand. OKCommand asks the strategy to send a message based on CurrentViewMode and then
 * closes the popup. The view model stops receiving mediator messages once its view unloads.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Products;
using DOProductResult = Infusion.DataObjects.Products.DOProduct;
using Infusion.DataObjects.Staff;
using MEFedMVVM.ViewModelLocator;
using System.Linq.Expressions;
using Infusion.BFClient;
// ReSharper disable RedundantDelegateCreation

namespace Infusion.ViewModels
{
    /// <summary>
    /// SelectEntityViewModel class implementation.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("SelectEntityViewModel")]
    public class SelectEntityViewModel : InfViewModelBase, IViewStatusAwareInjectionAware
    {
        #region Constructor

        public SelectEntityViewModel()
        {
            // The command is always enabled and ignores its parameter, delegating straight to
            // ExecuteOKCommand.
            OKCommand = new SimpleCommand<object, object>(x => CanExecuteOKCommand, x => ExecuteOKCommand());
        }

        #endregion

        /// <summary>
        /// Called with the view-status service. Subscribing to ViewUnloaded is what lets this
        /// shared instance detach from the mediator when its view goes away.
        /// </summary>
        public void InitialiseViewAwareService(IViewAwareStatus viewAwareStatusService)
        {
            _viewAwareStatusService = viewAwareStatusService;
            _viewAwareStatusService.ViewUnloaded += _viewAwareStatusService_ViewUnloaded;
        }

        void _viewAwareStatusService_ViewUnloaded()
        {
            // Stops the mediator from routing messages such as Common.LookupGridClosedMessage to
            // this instance after its view is unloaded.
            Mediator.Instance.Unregister(this);
        }

        #region OKCommand

        private bool CanExecuteOKCommand
        {
            get { return true; }
        }
        public SimpleCommand<object, object> OKCommand { get; private set; }

        private void ExecuteOKCommand()
        {
            try
            {
                // Passes the field that both EntityCode and LookupClosedMessageSink write. The
                // staff, fixed-asset and product lookups use Entity's own code when Entity is
                // non-null and fall back to this string when it is null.
                EntityFactory.RunCommand(CurrentViewMode, Entity, _entityCode);
                // Runs only when RunCommand succeeds. On an exception this call is skipped, so the
                // popup stays open.
                CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // we need to check if the exception is of a type that we can handle in another way (like GlobalException for example)
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                // log the exception only if its an unexpected exception
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);

                // The exception is not rethrown, so the command returns normally after the user
                // sees the message.
                _messageBoxService.ShowError(ex.Message);
            }
        }

        #endregion

        #region CurrentViewMode

        // We are overriding this from base class so that we can customize the handling
        // when the view mode of this view changes.
        static PropertyChangedEventArgs currentViewModeChangeArgs = ObservableHelper.CreateArgs<AddEditStaffViewModel>(x => x.CurrentViewMode);

        private ViewMode _currentViewMode;
        /// <summary>
        /// Uses its own backing field instead of the base implementation and raises the change
        /// notification on every set, even when the value is unchanged. The value decides which
        /// message the lookup strategy sends.
        /// </summary>
        public override ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                _currentViewMode = value;
                NotifyPropertyChanged(currentViewModeChangeArgs);
            }
        }

        #endregion

        #region EntityType

        private LookupGridType _entityType;
        public static readonly PropertyChangedEventArgs _entityLookupTypeEventArgs = ObservableHelper.CreateArgs<SelectEntityViewModel>(x => x.EntityType);

        public LookupGridType EntityType
        {
            get { return _entityType; }
            set
            {
                // An unchanged value returns early and keeps the cached lookup. A different type
                // clears _entityFactory, so the next read of EntityFactory builds a lookup for the
                // new type.
                if (_entityType == value)
                    return;
                _entityType = value;
                _entityFactory = null;
                NotifyPropertyChanged(_entityLookupTypeEventArgs);
            }
        }

        #endregion

        #region Parameters

        private object[] _parameters;
        public static readonly PropertyChangedEventArgs _parametersEventArgs = ObservableHelper.CreateArgs<SelectEntityViewModel>(x => x.Parameters);

        /// <summary>
        /// Gets or sets the Parameters
        /// </summary>
        /// <value>The parameters</value>
        public object[] Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                // Arrays are compared by reference. Assigning a new array with identical contents
                // still counts as a change and discards the cached lookup.
                if (_parameters == value)
                    return;
                _parameters = value;
                _entityFactory = null;
                NotifyPropertyChanged(_parametersEventArgs);
            }
        }
        #endregion

        #region EntityFactory
        private IEntityLookup _entityFactory;

        public IEntityLookup EntityFactory
        {
            get
            {
                // The lookup is created on first use from the current type and parameters, with
                // this instance passed as its view model. An unsupported EntityType therefore
                // throws NotImplementedException here rather than in the EntityType setter.
                if (_entityFactory == null)
                    _entityFactory = EntityLookupFactory.CreateEntityLookupFactory(CurrentClientHelper, _entityType, this, Parameters);
                return _entityFactory;
            }
        }
        #endregion

        #region EntityCode

        private string _entityCode;
        public static readonly PropertyChangedEventArgs _entityCodeEventArgs = ObservableHelper.CreateArgs<SelectEntityViewModel>(x => x.EntityCode);
        /// <summary>
        /// Writes the same field that ExecuteOKCommand passes to RunCommand. When Entity is null,
        /// this code is the only thing that identifies the record.
        /// </summary>
        public string EntityCode
        {
            get { return _entityCode; }
            set
            {
                if (_entityCode == value)
                    return;
                _entityCode = value;
                NotifyPropertyChanged(_entityCodeEventArgs);
            }
        }
        #endregion


        #region Entity

        private DOBase _entity;
        public static readonly PropertyChangedEventArgs _entityEventArgs = ObservableHelper.CreateArgs<SelectEntityViewModel>(x => x.Entity);
        /// <summary>
        /// Reference-equality guard: setting the same object again raises no notification.
        /// </summary>
        public DOBase Entity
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


        #region Event Handlers
        /// <summary>
        /// Also, used for multi selection mode
        /// </summary>
        /// <param name="entity"></param>
        [MediatorMessageSink("Common.LookupGridClosedMessage")]
        private void LookupClosedMessageSink(DOBase entity)
        {
            // Called by the mediator with the entity picked in the grid, and a null entity is
            // ignored. The code is written to the field directly, so EntityCode raises no
            // notification. Entity is then set, which does notify, and OKCommand runs, so a
            // selection at once sends the mode-specific message and closes the popup.
            if (entity != null)
            {
                // GetEntityIdentifier casts the entity to the lookup's data type, and this call
                // sits outside the OK command's try block. An entity of another type, or an
                // unsupported EntityType, throws from the message sink itself.
                _entityCode = EntityFactory.GetEntityIdentifier(entity);
                Entity = entity;
                OKCommand.Execute(true);
            }
        }
        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();
        }


        /// <summary>
        /// Factory for IEntityLookup
        /// </summary>
        public sealed class EntityLookupFactory
        {
            /// <summary>
            /// The constructor is private, so the class is used only through its static factory
            /// method.
            /// </summary>
            private EntityLookupFactory()
            {
            }
            /// <summary>
            /// Factory method
            /// </summary>
            /// <param name="currentClientHelper"></param>
            /// <param name="_entityLookupType"></param>
            /// <param name="_vm"></param>
            /// <param name="parameters">array of objects to support mulitple parameters for the entity lookup</param>
            /// <returns></returns>
            public static IEntityLookup CreateEntityLookupFactory(IClientHelper currentClientHelper, LookupGridType _entityLookupType, ViewModelBase _vm, object[] parameters)
            {
                // Maps the grid type to a lookup strategy. The plain and ForDuplicate variants of
                // the fixed-asset and product grids share one strategy. Reconciliation transfer
                // gets its own fixed-asset strategy. Any other value throws
                // NotImplementedException.
                switch (_entityLookupType)
                {
                    case LookupGridType.StaffLookupGrid:
                        return new StaffLookupProduct(currentClientHelper, _vm, parameters);
                    case LookupGridType.FixedAssetLookupGrid:
                    case LookupGridType.FixedAssetLookupGridForDuplicate:
                        return new FixedAssetLookupProduct(currentClientHelper, _vm, parameters);
                    case LookupGridType.FixedAssetReconciliationTransferLookupGrid:
                        return new FixedAssetRecLookupProduct(currentClientHelper, _vm, parameters);
                    case LookupGridType.ProductLookupGrid:
                    case LookupGridType.ProductLookupGridForDuplicate:
                        return new ProductLookupProduct(currentClientHelper, _vm, parameters);
                    case LookupGridType.CustomerLookupGrid:
                        return new CustomerLookupProduct(currentClientHelper, _vm, parameters);
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Abstract class
        /// </summary>
        public abstract class AbstractLookupProduct : IEntityLookup
        {
            /// <summary>
            /// The client helper and owning view model are filled in by each subclass constructor
            /// through the property setters. The base class itself supplies no behaviour beyond
            /// holding them.
            /// </summary>
            private IClientHelper _currentClientHelper;
            private ViewModelBase _vm;

            public ViewModelBase VM
            {
                get
                {
                    return _vm;
                }
                set
                {
                    if (_vm == value)
                        return;
                    _vm = value;
                }
            }

            protected IClientHelper CurrentClientHelper { get => _currentClientHelper; set => _currentClientHelper = value; }

            public abstract void RunCommand(ViewMode viewMode, DOBase entity, string entityCode);

            public abstract string GetEntityIdentifier(DOBase entity);
        }

        /// <summary>
        /// Staff case
        /// </summary>
        public class StaffLookupProduct : AbstractLookupProduct, IEntityLookup
        {
            public StaffLookupProduct(IClientHelper _currentClientHelper, ViewModelBase _vm, object[] parameters)
            {
                this.VM = _vm;
                this.CurrentClientHelper = _currentClientHelper;
            }

            public override string GetEntityIdentifier(DOBase entity)
            {
                // The cast throws InvalidCastException if the entity is not a DOStaffResult.
                return ((DOStaffResult)entity).StaffCode;
            }

            public override void RunCommand(ViewMode _viewMode, DOBase entity, string entityCode)
            {
                // Any mode other than Edit, View or Duplicate returns without sending a message.
                // Listing default first does not change how cases are matched.
                switch (_viewMode)
                {
                    default:
                        return;
                    case ViewMode.Edit:
                        // Edit and View fetch the full staff member by code and send that object.
                        // For example, with a null entity and entityCode "S1", the message carries
                        // GetStaffMemberByCode("S1").
                        Mediator.Instance.NotifyColleagues(@"Staff.EditMessage",
                  CurrentClientHelper.ClientStaff.GetStaffMemberByCode(entity == null ? entityCode : ((DOStaffResult)entity).StaffCode));
                        break;
                    case ViewMode.View:
                        Mediator.Instance.NotifyColleagues(@"Staff.ViewMessage",
                 CurrentClientHelper.ClientStaff.GetStaffMemberByCode(entity == null ? entityCode : ((DOStaffResult)entity).StaffCode));
                        break;
                    case ViewMode.Duplicate:
                        // Duplicate sends only the fetched member's StaffMemberID, not the whole
                        // record.
                        Mediator.Instance.NotifyColleagues(@"Staff.DuplicateMessage",
                 CurrentClientHelper.ClientStaff.GetStaffMemberByCode(entity == null ? entityCode : ((DOStaffResult)entity).StaffCode).StaffMemberID);
                        break;
                }
            }
        }

        /// <summary>
        /// FixedAsset case
        /// </summary>
        public class FixedAssetLookupProduct : AbstractLookupProduct, IEntityLookup
        {
            public FixedAssetLookupProduct(IClientHelper _currentClientHelper, ViewModelBase _vm, object[] parameters)
            {
                this.VM = _vm;
                this.CurrentClientHelper = _currentClientHelper;
            }

            public override string GetEntityIdentifier(DOBase entity)
            {
                return ((DOFixedAssetResult)entity).AssetCode;
            }

            public override void RunCommand(ViewMode _viewMode, DOBase entity, string entityCode)
            {
                // Unlike staff, fixed-asset messages carry just the asset code string with no
                // service lookup. Modes other than Edit, Duplicate and View send nothing.
                switch (_viewMode)
                {
                    default:
                        return;
                    case ViewMode.Edit:
                        Mediator.Instance.NotifyColleagues(@"FixedAsset.EditMessage", (entity != null) ? ((DOFixedAssetResult)entity).AssetCode : entityCode);
                        break;
                    case ViewMode.Duplicate:
                        Mediator.Instance.NotifyColleagues(@"FixedAsset.DuplicateMessage", (entity != null) ? ((DOFixedAssetResult)entity).AssetCode : entityCode);
                        break;
                    case ViewMode.View:
                        Mediator.Instance.NotifyColleagues(@"FixedAsset.ViewMessage", (entity != null) ? ((DOFixedAssetResult)entity).AssetCode : entityCode);
                        break;
                }
            }
        }

        /// <summary>
        /// FixedAsset reconciliation transfer case
        /// </summary>
        public class FixedAssetRecLookupProduct : AbstractLookupProduct, IEntityLookup
        {
            public FixedAssetRecLookupProduct(IClientHelper _currentClientHelper, ViewModelBase _vm, object[] parameters)
            {
                this.VM = _vm;
                this.CurrentClientHelper = _currentClientHelper;
            }

            public override string GetEntityIdentifier(DOBase entity)
            {
                return ((DOFixedAssetResult)entity).AssetCode;
            }

            public override void RunCommand(ViewMode _viewMode, DOBase entity, string entityCode)
            {
                // Sends the same transfer message for every view mode, with no switch on the mode.
                // The asset code comes from the entity when one is given, otherwise from
                // entityCode.
                Mediator.Instance.NotifyColleagues(@"FixedAsset.ReconciliationTransferAssetMessage", (entity != null) ? ((DOFixedAssetResult)entity).AssetCode : entityCode);
            }
        }

        /// <summary>
        /// Product case
        /// </summary>
        public class ProductLookupProduct : AbstractLookupProduct, IEntityLookup
        {
            public ProductLookupProduct(IClientHelper _currentClientHelper, ViewModelBase _vm, object[] parameters)
            {
                this.VM = _vm;
                this.CurrentClientHelper = _currentClientHelper;
            }

            public override string GetEntityIdentifier(DOBase entity)
            {
                // DOProductResult is an alias for DOProduct, so the entity must be a DOProduct for
                // this cast to succeed.
                return ((DOProductResult)entity).ProductCode;
            }

            public override void RunCommand(ViewMode _viewMode, DOBase entity, string entityCode)
            {
                // Follows the fixed-asset pattern: the product code string goes out under a
                // mode-specific Products message, and any other mode sends nothing.
                switch (_viewMode)
                {
                    default:
                        return;
                    case ViewMode.Edit:
                        Mediator.Instance.NotifyColleagues(@"Products.EditProductMessage",
                            (entity != null) ? ((DOProductResult)entity).ProductCode : entityCode);
                        break;
                    case ViewMode.Duplicate:
                        Mediator.Instance.NotifyColleagues(@"Products.DuplicateProductMessage",
                            (entity != null) ? ((DOProductResult)entity).ProductCode : entityCode);
                        break;
                    case ViewMode.View:
                        Mediator.Instance.NotifyColleagues(@"Products.ViewProductMessage",
                          (entity != null) ? ((DOProductResult)entity).ProductCode : entityCode);
                        break;
                }
            }
        }

        /// <summary>
        /// Customer case
        /// </summary>
        public class CustomerLookupProduct : AbstractLookupProduct, IEntityLookup
        {
            public CustomerLookupProduct(IClientHelper _currentClientHelper, ViewModelBase _vm, object[] parameters)
            {
                this.VM = _vm;
                this.CurrentClientHelper = _currentClientHelper;
            }

            public override string GetEntityIdentifier(DOBase entity)
            {
                // The cast requires a DOCustomerBase. The returned code becomes the view model's
                // _entityCode.
                return ((DOCustomerBase)entity).CustomerCode;
            }

            public override void RunCommand(ViewMode _viewMode, DOBase entity, string entityCode)
            {
            }
        }

        /// <summary>
        /// Interface of entity classes
        /// </summary>
        public interface IEntityLookup
        {
            /// <summary>
            /// Implementations publish a mediator message for the chosen entity. The entity is
            /// given either as an object or, when that is null, as a code string.
            /// </summary>
            void RunCommand(ViewMode viewMode, DOBase entity, string entityCode);
            /// <summary>
            /// Returns the code that LookupClosedMessageSink stores as the entity code before
            /// running OKCommand.
            /// </summary>
            string GetEntityIdentifier(DOBase entity);
        }
    }
}
