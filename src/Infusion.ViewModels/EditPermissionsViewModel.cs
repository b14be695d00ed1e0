/*
 * Loads the security rights of one group or one user when constructed, picking the group or user
 * call from the groupActive flag, and exposes them as an observable collection for binding. The
 * save command writes the same context object back through the matching group or user call, then
 * replaces the session's security context with a refreshed one. It then sends one favourite-report
 * refresh message per ReportType value and closes the popup. Failures are logged and shown as an
 * error, and the popup stays open.
 */
#region

using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Cinch;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels.Helpers;
using MEFedMVVM.ViewModelLocator;

#endregion

namespace Infusion.ViewModels {
	[ExportViewModel("EditPermissionsViewModel")]
	public class EditPermissionsViewModel : InfViewModelBase {
		private ObservableCollectionWrapper<DOSecurityRight> _securityRights;

		/// <summary>
		/// Loaded once in the constructor; the same instance is passed back on save.
		/// </summary>
		private DOSecurityRightContext _securityRightContext;

		/// <summary>
		/// The id used for both loading and saving the rights; the public GroupUserID property is
		/// separate and not read here.
		/// </summary>
		private int _groupUserID;

		private bool _groupPermissionsActive;

		public static readonly PropertyChangedEventArgs _groupPermissionsActiveEventArgs =
			ObservableHelper.CreateArgs<EditPermissionsViewModel>(x => x.GroupPermissionsActive);

		public static readonly PropertyChangedEventArgs _securityRightsEventArgs =
			ObservableHelper.CreateArgs<EditPermissionsViewModel>(x => x.SecurityRights);

		/// <summary>
		/// The flag is set through the property, so a change notification fires before the command
		/// and the rights exist.
		/// </summary>
		public EditPermissionsViewModel(int groupUserID, bool groupActive) {
			_groupUserID = groupUserID;
			GroupPermissionsActive = groupActive;
			// CanExecute always returns true, so the save command is always enabled.
			SavePermissionsCommand = new SimpleCommand<object, object>(x => CanExecuteSavePermissionsCommand,
			                                                           x => ExecuteSavePermissionsCommand());
			if (groupActive)
				_securityRightContext = CurrentClientHelper.ClientSecurity.GetGroupSecurityRights(groupUserID);
			else
				_securityRightContext = CurrentClientHelper.ClientSecurity.GetUserSecurityRights(groupUserID);

			SecurityRights = new ObservableCollectionWrapper<DOSecurityRight>(_securityRightContext.SecurityRights);
		}

		private bool CanExecuteSavePermissionsCommand {
			get { return true; }
		}

		public SimpleCommand<object, object> SavePermissionsCommand { get; private set; }

		private void ExecuteSavePermissionsCommand() {
			try {
				using (new WaitCursor()) {
					// The flag is read again at save time, so load and save use the same group or
					// user call only while it keeps its constructor value.
					if (_groupPermissionsActive)
						CurrentClientHelper.ClientSecurity.SetGroupSecurityRights(_groupUserID,
						                                                          _securityRightContext);
					else {
						// SelectedUser is not assigned in this class, so the caller sets it before
						// saving user rights; it is saved before the rights are written.
						CurrentClientHelper.ClientSecurity.SaveUser(SelectedUser);
						CurrentClientHelper.ClientSecurity.SetUserSecurityRights(_groupUserID,
						                                                         _securityRightContext);
					}


					// Replacing the session context makes the current user's permissions reflect
					// what was just saved.
					CurrentUserSession.SecurityRightContext =
						CurrentClientHelper.ClientSecurity.RefreshSecurityRightContext();

					//Refresh Favourites
					foreach (int value in Enum.GetValues(typeof (ReportType))) {
						Mediator.Instance.NotifyColleagues("Report.RefreshFavouriteReportsMessage",
						                                   (ReportType) value);
					}


					// Reached only when every earlier step succeeded; any exception skips it.
					CloseActivePopUpCommand.Execute(true);
				}
			}
			catch (Exception ex) {
				ExceptionHelper.CheckExceptionType(ex, typeof (GlobalException));
				CurrentClientHelper.ClientAudit.LogException(ex);
				_messageBoxService.ShowError("SavePermissionsCommand Error:" + ex.Message);
			}
		}

		public bool GroupPermissionsActive {
			get { return _groupPermissionsActive; }
			set {
				// An unchanged value returns early and raises no notification.
				if (_groupPermissionsActive == value)
					return;
				_groupPermissionsActive = value;
				NotifyPropertyChanged(_groupPermissionsActiveEventArgs);
			}
		}

		public int GroupUserID { get; set; }

		public DOSecurityGroup SelectedGroup { get; set; }

		public DOUser SelectedUser { get; set; }

		public ObservableCollectionWrapper<DOSecurityRight> SecurityRights {
			get { return _securityRights; }
			// There is no equality check here, so every assignment raises a notification.
			set {
				_securityRights = value;
				NotifyPropertyChanged(_securityRightsEventArgs);
			}
		}
	}
}
