using Cinch;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System;
using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    /// <summary>
	/// View model for Add/Edit Sms Template view
	/// </summary>
	public class AddEditSmsTemplateViewModel : InfViewModelBase
	{
		#region Properties

		#region CanExecute

		/// <summary>
		/// Returns true if OKCommand can be executed
		/// </summary>
		private bool CanExecuteOKCommand
		{
			// Re-evaluated each time the command is queried. Because IsValid reads
			// CurrentTemplate, this can lazily create the template.
			get { return IsValid(); }
		}

		#endregion

		#region Commands

		#region OKCommand

		/// <summary>
		/// Ok command
		/// </summary>
		public SimpleCommand<Object, Object> OKCommand { get; private set; }

		#endregion

		#endregion

		#region TempalateType

		/// <summary>
		/// Set this before CurrentTemplate or TemplateFields is first read. Both getters use it
		/// once and cache the result, so a later change does not reload them.
		/// </summary>
		private TemplateTypes _templateType;

		public static readonly System.ComponentModel.PropertyChangedEventArgs _templateTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<AddEditSmsTemplateViewModel>(x => x.TemplateType);

		/// <summary>
		/// Gets or sets the template type.
		/// </summary>
		/// <value>The template type.</value>
		public TemplateTypes TemplateType
		{
			get { return this._templateType; }
			set
			{
				if (this._templateType == value)
				{
					return;
				}
				this._templateType = value;
				this.NotifyPropertyChanged(_templateTypeEventArgs);
			}
		}

		#endregion

		#region CurrentTemplate

		private DOLookupExternal _currentTemplate;

		public static readonly System.ComponentModel.PropertyChangedEventArgs _currentTemplateEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<AddEditSmsTemplateViewModel>(x => x.CurrentTemplate);

		/// <summary>
		/// Gets or sets the current template.
		/// </summary>
		/// <value>
		/// The current template.
		/// </value>
		public DOLookupExternal CurrentTemplate
		{
			get
			{
				if (_currentTemplate == null)
				{
					// Assigned through the setter so that the first lazy creation also raises a
					// change notification.
					CurrentTemplate = CurrentClientHelper.ClientLookup.CreateLookupExternal(TemplateType);
				}

				return _currentTemplate;
			}
			set
			{
				if (this._currentTemplate == value)
				{
					return;
				}
				this._currentTemplate = value;
				this.NotifyPropertyChanged(_currentTemplateEventArgs);
			}
		}

		#endregion

		#region TemplateFields

		private ObservableCollection<DOTemplateField> _templateFields;

		public static readonly System.ComponentModel.PropertyChangedEventArgs _templateFieldsEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<AddEditSmsTemplateViewModel>(x => x.TemplateFields);

		/// <summary>
		/// Gets or sets the template fields.
		/// </summary>
		/// <value>The template fields.</value>
		public ObservableCollection<DOTemplateField> TemplateFields
		{
			get
			{
				if (_templateFields == null)
				{
					// Loaded once for the TemplateType current at first read. The backing field is
					// set directly, so no change notification is raised for this load.
					_templateFields = new ObservableCollection<DOTemplateField>
						(CurrentClientHelper.ClientCommon.GetTemplateFieldsByTemplateType(TemplateType));
				}

				return this._templateFields;
			}
			set
			{
				if (this._templateFields == value)
				{
					return;
				}
				this._templateFields = value;
				this.NotifyPropertyChanged(_templateFieldsEventArgs);
			}
		}

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AddEditSmsTemplateViewModel"/> class.
		/// </summary>
		public AddEditSmsTemplateViewModel()
		{
			#region Commands

			#region OKCommand

			OKCommand = new SimpleCommand<Object, Object>
				(x => CanExecuteOKCommand, x => ExecuteOKCommand());

			#endregion

			#endregion
		}

		#endregion

		#region Command Methods

		#region OKCommand

		/// <summary>
		/// Executes the command to add or edit Sms message template.
	    /// </summary>
		private void ExecuteOKCommand()
		{
			try
			{
				// If nothing was assigned, reading CurrentTemplate here saves a newly created
				// lookup for TemplateType.
				CurrentClientHelper.ClientLookup.SaveLookupExternal(CurrentTemplate, TemplateType);
			}
			catch (Exception ex)
			{
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				// After the type check, the message is shown and then logged. Nothing is rethrown
				// from this method.
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ApplicationLogicErrors);
			}
		}

		#endregion

		#endregion

		#region Helper Methods

		/// <summary>
		/// Returns true if all of the required properties have values.
		/// </summary>
		private bool IsValid()
		{
			bool isValid = true;

			// Null, empty or whitespace-only descriptions all disable OK.
			if (string.IsNullOrWhiteSpace(CurrentTemplate.Description))
			{
				isValid = false;
			}

			return isValid;
		}

		#endregion
	}
}
