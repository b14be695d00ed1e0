/*
 * Manages the custom field list for one entity, letting the user add, edit, delete and reorder
 * fields through dialogs and the client custom field service. Assigning Entity picks how fields
 * are loaded. Most entities load their fields directly. Fixed assets load asset types, and moving
 * the current asset type reloads the fields for it. Customer, contact and sales entities build a
 * sub-type list, and selecting from it loads fields. Every path ends by replacing CustomFields,
 * whose SourceCollection the commands cast to IList<DOCustomField> and edit in place, so the grid
 * updates without a reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Data;
using Cinch;
using Infusion.BusinessUtilities;
using Infusion.BusinessUtilities.Events;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Helpers;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels {
	/// <summary>
	/// With the NonShared policy MEF creates a separate instance for each import, and the reorder
	/// message sink tells instances apart by GetHashCode.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[ExportViewModel("SetupCustomFieldsViewModel", true)]
	public class SetupCustomFieldsViewModel : InfViewModelBase {
		#region Fields
		//PropertyChangedEventArgs backing fields
		public static readonly PropertyChangedEventArgs _isSetupOnlyEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.IsSetupOnly);
		/// <summary>
		/// TypesVisible is derived from Entity, so the Entity setter raises these args by hand.
		/// </summary>
		public static readonly PropertyChangedEventArgs _typesVisibleEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.TypesVisible);
		private ObservableCollectionWrapper<DOFixedAssetType> _assetTypes;
		public static readonly PropertyChangedEventArgs _assetTypesEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.AssetTypes);
		/// <summary>
		/// Holds the view over an ObservableCollectionWrapper&lt;DOCustomField&gt;; the commands
		/// read its CurrentItem as the field being acted on.
		/// </summary>
		private ICollectionView _customFields;
		public static readonly PropertyChangedEventArgs _customFieldsEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.CustomFields);
		private DOCustomField _selectedCustomField;
		public static readonly PropertyChangedEventArgs _selectedCustomFieldEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.SelectedCustomField);

		//Event objects
		private readonly WeakEvent<EventHandler<DataObjectEventArgs>> _customFieldAddedEvent = new WeakEvent<EventHandler<DataObjectEventArgs>>();

		//Internal fields
		private bool _isSetupOnly = true;

		private InfusionEntity _entity;
		/// <summary>
		/// Raised when Entity changes.
		/// </summary>
		public static readonly PropertyChangedEventArgs _moduleEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.Entity);

		private string _exportFileName;
		public static readonly PropertyChangedEventArgs _exportFileNameEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.ExportFileName);

		/// <summary>
		/// Base for a new field's sequence, used only when no CustomFields view is loaded.
		/// </summary>
		private double _lastCustomFieldSequence;
		public static readonly PropertyChangedEventArgs _lastCustomFieldSequenceEventArgs = ObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.LastCustomFieldSequence);

		/// <summary>
		/// Built by the Entity setter for the Customer, Employer and Sales entities, one lookup per
		/// entity with Member holding the entity value.
		/// </summary>
		private ObservableCollection<DOLookupInternal> _subTypes;
		public static readonly PropertyChangedEventArgs _subTypesEventArgs = InfObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.SubTypes);

		private bool _isSubTypesVisible;
		public static readonly PropertyChangedEventArgs _isSubTypesVisibleEventArgs = InfObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.IsSubTypesVisible);

		private DOLookupInternal _selectedSubType;
		public static readonly PropertyChangedEventArgs _selectedSubTypeEventArgs = InfObservableHelper.CreateArgs<SetupCustomFieldsViewModel>(x => x.SelectedSubType);
		#endregion

		#region Constructor
		/// <summary>
		/// Assigning through the property runs the Entity setter, so the field collections are
		/// loaded before the commands are created.
		/// </summary>
		public SetupCustomFieldsViewModel(InfusionEntity entity) {
			Entity = entity;

			// Adding is always allowed, while editing and purging require a selected custom field,
			// read from _selectedCustomField.
			AddCustomFieldCommand = new SimpleCommand<object, object>(x => CanExecuteAddCustomFieldCommand, ExecuteAddCustomFieldCommand);
			EditCustomFieldCommand = new SimpleCommand<object, object>(x => CanExecuteEditCustomFieldCommand, ExecuteEditCustomFieldCommand);
			PurgeCustomFieldCommand = new SimpleCommand<object, object>(x => CanExecutePurgeCustomFieldCommand, ExecutePurgeCustomFieldCommand);
		}
		#endregion

		#region Events
		/// <summary>
		/// Handlers are stored in the WeakEvent field, and the event is raised only after a new
		/// field has been saved.
		/// </summary>
		public event EventHandler<DataObjectEventArgs> CustomFieldAdded {
			add { _customFieldAddedEvent.Add(value); }
			remove { _customFieldAddedEvent.Remove(value); }
		}
		#endregion

		#region Commands
		private bool CanExecuteAddCustomFieldCommand {
			get { return true; }
		}
		public SimpleCommand<object, object> AddCustomFieldCommand { get; private set; }
		private void ExecuteAddCustomFieldCommand(object args) {
			// A fixed asset custom field is tied to the current asset type's ID, so at least one
			// asset type must exist.
			if (Entity == InfusionEntity.FixedAsset && AssetTypes.Count == 0) {
				_messageBoxService.ShowInformation("Please create at least one Asset Type before trying to add a custom field.");
				return;
			}
			try {
				ManageCustomFieldViewModel viewModel = new ManageCustomFieldViewModel();
				// The dialog gets the current list, or null when no view is loaded.
				viewModel.CustomFields = (CustomFields != null ? CustomFields.SourceCollection as IList<DOCustomField> : null);
				//Model dependant
				if (_entity != InfusionEntity.FixedAsset) {
					// Entities other than fixed assets pass 0 as the second argument, matching the
					// GetCustomFields(entity, 0) calls elsewhere.
					viewModel.CustomField = CurrentClientHelper.ClientCustomField.CreateCustomField(_entity, 0);
				}
				else {
					// Uses the asset type that is current in the default view of the asset type
					// collection.
					viewModel.CustomField = CurrentClientHelper.ClientCustomField.CreateCustomField(_entity, ((DOFixedAssetType)CollectionViewSource.GetDefaultView(_assetTypes).CurrentItem).FixedAssetTypeID);
				}
				//Gets the custom fields highest sequence, and adds to determine where the new custom field should be ordered
				double sequence = 2;
				// The base comes from the last item in source order. For example, a last field
				// with Sequence 6 gives 8. An empty list leaves 2. With no view,
				// LastCustomFieldSequence 4 gives 6.
				if (CustomFields != null) {
					DOCustomField lastField = (CustomFields.SourceCollection as IList<DOCustomField>).LastOrDefault();
					if (lastField != null) {
						sequence = lastField.Sequence + 2;
					}
				}
				else {
					sequence = LastCustomFieldSequence + 2;
				}

				viewModel.CustomField.Sequence = sequence;
				viewModel.DisplayName = "Add Custom Field";
				// ShowDialog returns a nullable bool, so only an explicit true saves; false or
				// null takes the else branch.
				if (_uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel) == true) {
					viewModel.CloseActivePopUpCommand.Execute(true);

					try {
						// The saved object returned by the service, not the dialog's copy, is
						// raised to subscribers and appended to the grid's list.
						DOCustomField result = CurrentClientHelper.ClientCustomField.SaveCustomField(viewModel.CustomField);
						_customFieldAddedEvent.Raise(this, new DataObjectEventArgs(result));

						if (CustomFields != null) {
							IList<DOCustomField> collection = (IList<DOCustomField>)CustomFields.SourceCollection;
							collection.Add(result);
						}
						return;
					}
					catch (Exception ex) {
						ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
						CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unknown);
						// An inner save failure shows the full exception text, whereas the outer
						// handler shows only the message.
						_messageBoxService.ShowError("An error occurred while saving custom field." + Environment.NewLine + ex.ToString());
						return;
					}

				}
				else {
					viewModel.CloseActivePopUpCommand.Execute(false);
				}
			}
			catch (Exception ex) {
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unknown);
				_messageBoxService.ShowError(ex.Message);
			}			
		}

		private bool CanExecuteEditCustomFieldCommand {
			get { return _selectedCustomField != null; }
		}
		public SimpleCommand<object, object> EditCustomFieldCommand { get; private set; }
		/// <summary>
		/// Edits the current item of the custom field view in place. BeginEdit runs before the
		/// dialog opens, and EndEdit runs only when the dialog is accepted.
		/// </summary>
		private void ExecuteEditCustomFieldCommand(object args) {
			try {
				ManageCustomFieldViewModel viewModel = new ManageCustomFieldViewModel();
				ICollectionView itemCollection = CollectionViewSource.GetDefaultView(CustomFields);
				viewModel.CustomFields = (itemCollection.SourceCollection as IList<DOCustomField>);
				viewModel.CustomField = (DOCustomField)itemCollection.CurrentItem;
				viewModel.DisplayName = "Edit Custom Field";
				viewModel.BeginEdit();

				if (_uiVisualizerService.ShowDialog("Common.GenericWindow", viewModel) == true) {
					viewModel.EndEdit();
					viewModel.CloseActivePopUpCommand.Execute(true);

					try {
						DOCustomField result = CurrentClientHelper.ClientCustomField.SaveCustomField(viewModel.CustomField);
						IList<DOCustomField> collection = (IList<DOCustomField>)CustomFields.SourceCollection;
						// The saved object replaces the edited item at its position in the source
						// list and is then made the selected field.
						collection[collection.IndexOf((DOCustomField)itemCollection.CurrentItem)] = result;
						SelectedCustomField = result;
					}
					catch (Exception ex) {
						ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
						CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unknown);
						_messageBoxService.ShowError("An error occurred while saving custom field." + Environment.NewLine + ex.ToString());
					}
				}
			}
			catch (Exception ex) {
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unknown);
				_messageBoxService.ShowError(ex.Message);
			}
		}

		private bool CanExecutePurgeCustomFieldCommand {
			get { return _selectedCustomField != null; }
		}
		public SimpleCommand<object, object> PurgeCustomFieldCommand { get; private set; }
		private void ExecutePurgeCustomFieldCommand(object args) {
			try {
				// Only InfusionException is caught around the purge. Any other failure reaches the
				// outer handler, which logs it and shows its message.
				if (_messageBoxService.ShowYesNo("Are you sure you wish to delete the selected custom field?", CustomDialogIcons.Question) == CustomDialogResults.Yes) {
					try {
						// The service purge runs before the local removal, so a failed purge
						// leaves the field in the grid.
						CurrentClientHelper.ClientCustomField.PurgeCustomField((DOCustomField)CustomFields.CurrentItem);
						IList<DOCustomField> collection = (IList<DOCustomField>)CustomFields.SourceCollection;
						collection.Remove((DOCustomField)CustomFields.CurrentItem);
					}
					catch (InfusionException ex) {
						_messageBoxService.ShowError(ex.ToString());
					}
					
				}
			}
			catch (Exception ex) {
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Unknown);
				_messageBoxService.ShowError(ex.Message);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// When true, which is the default, assigning AssetTypes makes the first type current,
		/// which loads its fields.
		/// </summary>
		public bool IsSetupOnly {
			get { return _isSetupOnly; }
			set {
				if (_isSetupOnly == value) return;
				_isSetupOnly = value;
				NotifyPropertyChanged(_isSetupOnlyEventArgs);
			}
		}

		public virtual bool TypesVisible {
			get { return Entity == InfusionEntity.FixedAsset; }
		}

		/// <summary>
		/// Gets or sets the Asset Type collection.
		/// </summary>
		public ObservableCollectionWrapper<DOFixedAssetType> AssetTypes {
			get { return _assetTypes; }
			set {
				if (_assetTypes == value) return;
				_assetTypes = value;
				NotifyPropertyChanged(_assetTypesEventArgs);

				// The handler is removed before it is added so the view never holds two
				// subscriptions to it.
				ICollectionView itemCollection = CollectionViewSource.GetDefaultView(_assetTypes);
				itemCollection.CurrentChanged -= typeCol_CurrentChanged;
				itemCollection.CurrentChanged += typeCol_CurrentChanged;

				if (IsSetupOnly) {
					// Moving to -1 and then to 0 forces CurrentChanged even when the view is
					// already at position 0, so the first type's fields load.
					itemCollection.MoveCurrentToPosition(-1);
					itemCollection.MoveCurrentToPosition(0);
				}
			}
		}
		/// <summary>
		/// Reloads the custom fields for whichever asset type becomes current. It does nothing when
		/// no item is current or the entity is not FixedAsset.
		/// </summary>
		private void typeCol_CurrentChanged(object sender, EventArgs e) {
			ListCollectionView itemCollection = (ListCollectionView)sender;
			if (itemCollection.CurrentItem != null && Entity == InfusionEntity.FixedAsset) {
				CustomFields =
					CollectionViewSource.GetDefaultView(
					new ObservableCollectionWrapper<DOCustomField>(CurrentClientHelper.ClientCustomField.GetCustomFields(InfusionEntity.FixedAsset, ((DOFixedAssetType)itemCollection.CurrentItem).FixedAssetTypeID)));
			}
		}


		/// <summary>
		/// Gets or sets the custom fields to be displayed in the grid.
		/// </summary>
		public ICollectionView CustomFields {
			get { return _customFields; }
			set {
				if (_customFields == value) return;
				_customFields = value;
				NotifyPropertyChanged(_customFieldsEventArgs);

				//Move to first item
				if (_customFields != null) {
					_customFields.MoveCurrentToPosition(-1);
					_customFields.MoveCurrentToPosition(0);
				}
			}
		}

		/// <summary>
		/// Gets or sets the currently selected custom field.
		/// </summary>
		public DOCustomField SelectedCustomField {
			get { return _selectedCustomField; }
			set {
				if (_selectedCustomField == value) return;
				_selectedCustomField = value;
				NotifyPropertyChanged(_selectedCustomFieldEventArgs);
			}
		}

		/// <summary>
		/// Gets or sets the current entity being modified.
		/// </summary>
		public InfusionEntity Entity {
			get { return _entity; }
			set {
				if (_entity == value) return;
				_entity = value;
				NotifyPropertyChanged(_moduleEventArgs);
				NotifyPropertyChanged(_typesVisibleEventArgs);

				//Setup item collections
				switch (Entity) {
					case InfusionEntity.Staff:
					case InfusionEntity.Payroll:
					case InfusionEntity.Accounting:
					case InfusionEntity.Product:
						CustomFields = CollectionViewSource.GetDefaultView(new ObservableCollectionWrapper<DOCustomField>(CurrentClientHelper.ClientCustomField.GetCustomFields(Entity, 0)));
						break;
					case InfusionEntity.FixedAsset:
						AssetTypes = new ObservableCollectionWrapper<DOFixedAssetType>(CurrentClientHelper.ClientFixedAsset.GetFixedAssetTypes(false));
						break;
					case InfusionEntity.Sales:
					case InfusionEntity.Customer:
					case InfusionEntity.Employer:
						// The three lookups are rebuilt on each assignment, and the one whose
						// Member matches Entity is selected, which loads its fields through the
						// SelectedSubType setter.
						SubTypes = new ObservableCollection<DOLookupInternal>();
						SubTypes.Add(new DOLookupInternal { Description = "Customers", Member = (int)InfusionEntity.Customer });
						SubTypes.Add(new DOLookupInternal { Description = "Contacts", Member = (int)InfusionEntity.Employer });
						SubTypes.Add(new DOLookupInternal { Description = "Invoices/Quotes", Member = (int)InfusionEntity.Sales });
						SelectedSubType = SubTypes.SingleOrDefault(x => x.Member == (int)Entity);
						break;
				}
			}
		}

		/// <summary>
		/// The suggested export file name.
		/// </summary>
		public string ExportFileName {
			// The getter assigns through the setter, so reading it can raise a change
			// notification. Entities other than the three listed return whatever value was last
			// stored, null at first.
			get {
				//Setup export file name
				switch (Entity) {
					case InfusionEntity.Staff:
						ExportFileName = "Staff-Custom-Fields";
						break;
					case InfusionEntity.FixedAsset:
						ExportFileName = "Fixed Asset-Custom-Fields";
						break;
					case InfusionEntity.Accounting:
						ExportFileName = "Financial-Custom-Fields";
						break;
				}
				return _exportFileName;
			}
			set {
				if (_exportFileName == value) return;
				_exportFileName = value;
				NotifyPropertyChanged(_exportFileNameEventArgs);
			}
		}

		public virtual double LastCustomFieldSequence {
			get { return _lastCustomFieldSequence; }
			set {
				if (_lastCustomFieldSequence == value) return;
				_lastCustomFieldSequence = value;
				NotifyPropertyChanged(_lastCustomFieldSequenceEventArgs);
			}
		}

		public virtual ObservableCollection<DOLookupInternal> SubTypes {
			get { return _subTypes; }
			set {
				if (_subTypes == value) return;
				_subTypes = value;
				NotifyPropertyChanged(_subTypesEventArgs);
			}
		}

		public bool IsSubTypesVisible {
			// Switches to true once SubTypes has any item, raising the notification from inside
			// the getter.
			get {
				if (SubTypes != null && SubTypes.Count > 0)
					IsSubTypesVisible = true;
				return _isSubTypesVisible;
			}
			set {
				if (_isSubTypesVisible == value) return;
				_isSubTypesVisible = value;
				NotifyPropertyChanged(_isSubTypesVisibleEventArgs);
			}
		}

		public DOLookupInternal SelectedSubType {
			get { return _selectedSubType; }
			set {
				if (_selectedSubType == value) return;
				_selectedSubType = value;
				// A null selection is not guarded here; the cast of _selectedSubType.Member would
				// throw.
				CustomFields = CollectionViewSource.GetDefaultView(new ObservableCollectionWrapper<DOCustomField>(CurrentClientHelper.ClientCustomField.GetCustomFields((InfusionEntity)_selectedSubType.Member, 0)));
				// Writes the field directly instead of Entity so the Entity setter's switch does
				// not run again and rebuild SubTypes. As a result, no Entity change notification
				// is raised.
				_entity = (InfusionEntity)_selectedSubType.Member;
				NotifyPropertyChanged(_selectedSubTypeEventArgs);
			}
		}

		/// <summary>
		/// Copies the view's current item into the backing field without notification and ignores a
		/// null current item.
		/// </summary>
		private void CustomFieldsCollectionView_CurrentChanged(object sender, EventArgs e) {
			ListCollectionView itemCollection = (ListCollectionView)sender;
			if (itemCollection.CurrentItem != null) {
				_selectedCustomField = itemCollection.CurrentItem as DOCustomField;
			}
		}
		#endregion

		#region Message Sinks
		[MediatorMessageSink("Common.ReorderCustomFields")]
		private void Common_ReorderCustomFieldsMessageSink(object[] args) {
			// Expects args[0] to be the reordered field, args[1] its entity and args[2] the target
			// view model's hash code, and acts only when both match this instance.
			if ((int)args[2] == GetHashCode() && (InfusionEntity)args[1] == _entity) {
				DOCustomField newField = CurrentClientHelper.ClientCustomField.SaveCustomField((DOCustomField)args[0]);
				// Clearing first makes bindings see an empty grid while the list is reloaded with
				// the saved ordering.
				CustomFields = null;
				
				//Model dependant
				if (_entity == InfusionEntity.FixedAsset) {
					CustomFields = CollectionViewSource.GetDefaultView(
						new ObservableCollectionWrapper<DOCustomField>(
							CurrentClientHelper.ClientCustomField.GetCustomFields(
							InfusionEntity.FixedAsset,
							(CollectionViewSource.GetDefaultView(_assetTypes).CurrentItem as DOFixedAssetType).FixedAssetTypeID)));
				}
				else {
					CustomFields = CollectionViewSource.GetDefaultView(new ObservableCollectionWrapper<DOCustomField>(CurrentClientHelper.ClientCustomField.GetCustomFields(_entity, 0)));
				}

				// Makes the saved field current again after the reload by matching CustomFieldID,
				// since the reloaded list holds new objects.
				CustomFields.MoveCurrentTo(((ObservableCollectionWrapper<DOCustomField>)CustomFields.SourceCollection).FirstOrDefault(x => x.CustomFieldID == newField.CustomFieldID));
			}
		}
		#endregion

	}
}
