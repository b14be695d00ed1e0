/*
 * A popup view model for choosing a new payment method for one daily banking transaction. The
 * first read of PaymentMethods loads the cached payment-method lookups, drops the "** Direct to
 * Bank **" entry, sorts by description and preselects "Cheque", or else the first entry. Choosing
 * a method whose ID differs from the transaction's current one turns OkEnabled on. The OK command
 * writes the choice onto the transaction, broadcasts a save message through the mediator and
 * closes the popup. SelectedTransaction must be set before PaymentMethods, SelectedPaymentMethod
 * or OriginalMethod is used, since each of them reads it.
 */
using System.Linq;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Helpers;
using System;
using System.Collections.ObjectModel;

namespace Infusion.ViewModels
{
    public class CbBankDepositChangeTypeViewModel : InfViewModelBase
    {
		public CbBankDepositChangeTypeViewModel()
		{
			this.DisplayName = "Change Payment Method";
			// The command can always run, so OkEnabled is the only flag here that tracks whether a
			// new method was picked.
			this.OKCommand = new SimpleCommand<object, object>((x) => CanExecuteOKCommand, (x) => ExecuteOKCommand());
		}

		private bool CanExecuteOKCommand { get { return true; } }

		public SimpleCommand<object, object> OKCommand { get; private set; }

		private void ExecuteOKCommand()
		{
			try
			{
				// The transaction takes the lookup's own ID as its method and the lookup's parent
				// ID as its payment group.
				SelectedTransaction.PaymentMethod = SelectedPaymentMethod.LookupID;
				SelectedTransaction.PaymentGroupID = SelectedPaymentMethod.ParentID;

				// The save is left to whichever colleague handles this message. The popup closes
				// only if the notify call returns without throwing.
				Mediator.Instance.NotifyColleagues("Cashbook.SaveBankDeposit", true);
				CloseActivePopUpCommand.Execute(true);
			}
			catch (Exception ex)
			{
				// The type check runs first; the error is then shown to the user and written to
				// the client audit log.
				ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
				_messageBoxService.ShowError(ex.Message);
				CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Exception);
			}
		}

		#region Notifiable

		#region SelectedTransaction Notification

		private Infusion.DataObjects.Financials.DOFinDailyBanking _selectedTransaction;
		public Infusion.DataObjects.Financials.DOFinDailyBanking SelectedTransaction
		{
			get { return _selectedTransaction; }
			set
			{
				if (_selectedTransaction == value)
					return;

				_selectedTransaction = value;
				this.NotifyPropertyChanged(_selectedTransactionEventArgs);
			}
		}
		/// <summary>
		/// These shared event args are built once per type from the property expression and reused
		/// on every change.
		/// </summary>
		public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedTransactionEventArgs = InfObservableHelper.CreateArgs<CbBankDepositChangeTypeViewModel>(x => x.SelectedTransaction);

		#endregion

		#region SelectedPaymentMethod Notification

		private DOLookupExternal _selectedPaymentMethod;
		public DOLookupExternal SelectedPaymentMethod
		{
			get { return _selectedPaymentMethod; }
			set
			{
				if (_selectedPaymentMethod == value)
					return;

				_selectedPaymentMethod = value;
				this.NotifyPropertyChanged(_selectedPaymentMethodEventArgs);
				// OkEnabled is only ever set to true here. If the user picks the original method
				// again, it stays on.
				if (SelectedTransaction.PaymentMethod != _selectedPaymentMethod.LookupID)
					OkEnabled = true;
			}
		}
		public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedPaymentMethodEventArgs = InfObservableHelper.CreateArgs<CbBankDepositChangeTypeViewModel>(x => x.SelectedPaymentMethod);

		#endregion

		#region PaymentMethods Notification

		private ObservableCollection<DOLookupExternal> _paymentMethods;
		public ObservableCollection<DOLookupExternal> PaymentMethods
		{
			get
			{
				if (_paymentMethods == null)
				{
					_paymentMethods = new ObservableCollection<DOLookupExternal>(CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.AccountListPaymentMethods, false)
						.Where(x => x.Description != "** Direct to Bank **").OrderBy(x => x.Description));

					// Set default payment method.
					var _default = _paymentMethods.SingleOrDefault(x => x.Description == "Cheque") ?? _paymentMethods.FirstOrDefault();
					// This assignment goes through the property, so it raises the change notice
					// and may enable OK. If no methods remain, _default is null, and with no
					// earlier selection the equality check leaves everything as it is.
					SelectedPaymentMethod = _default;
				}
				return _paymentMethods;
			}
			set
			{
				if (_paymentMethods == value)
					return;

				_paymentMethods = value;
				this.NotifyPropertyChanged(_paymentMethodsEventArgs);
			}
		}
		public static readonly System.ComponentModel.PropertyChangedEventArgs _paymentMethodsEventArgs = InfObservableHelper.CreateArgs<CbBankDepositChangeTypeViewModel>(x => x.PaymentMethods);

		#endregion

		#region OriginalMethod Notification

		private string _originalMethod;
		public string OriginalMethod
		{
			get
			{
				if (_originalMethod == null)
				{
					// This searches the full, unfiltered lookup list, so a "** Direct to Bank **"
					// original can still be described. The result is cached after the first read.
					var _method = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(LookupExternal.AccountListPaymentMethods, false).SingleOrDefault(x => x.LookupID == SelectedTransaction.PaymentMethod);
					_originalMethod = _method.Description;
				}
				return _originalMethod;
			}
			set
			{
				if (_originalMethod == value)
					return;

				_originalMethod = value;
				this.NotifyPropertyChanged(_originalMethodEventArgs);
			}
		}
		public static readonly System.ComponentModel.PropertyChangedEventArgs _originalMethodEventArgs = InfObservableHelper.CreateArgs<CbBankDepositChangeTypeViewModel>(x => x.OriginalMethod);

		#endregion

		#region OkEnabled Notification

		private bool _OkEnabled;
		public bool OkEnabled
		{
			get { return _OkEnabled; }
			set
			{
				if (_OkEnabled == value)
					return;

				_OkEnabled = value;
				this.NotifyPropertyChanged(_OkEnabledEventArgs);
			}
		}
		public static readonly System.ComponentModel.PropertyChangedEventArgs _OkEnabledEventArgs = ObservableHelper.CreateArgs<CbBankDepositChangeTypeViewModel>(x => x.OkEnabled);

		#endregion

		#endregion
	}
}
