/*
 * Two licence dialog view models are exported through MEFedMVVM under string names. The first
 * serves a fixed agreement text through one read-only property. The second shows demo status. It
 * loads the current licence from the client security helper on first read and works out the whole
 * days left before its expiry date. Continue is enabled only while that count is above zero.
 * Register opens a registration dialog in a generic window and closes the active pop-up with that
 * dialog's result. Both command handlers pass any exception to a type check, show its message in
 * an error box and log it through the client audit helper.
 */
using Cinch;
using MEFedMVVM.ViewModelLocator;
using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using Infusion.ViewModels.Helpers;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Contains the terms and conditions text for the Licence Agreement
    /// 
    /// It inherits from InfViewModelBase so it can include all base VM functionality.
    /// 
    /// The MEFedMVVM attribute exports the ViewModel under its name
    /// </summary>
    [ExportViewModel("LicenceAgreementViewModel", true)]
    public class LicenceAgreementViewModel : InfViewModelBase
    {
        public LicenceAgreementViewModel()
            : base()
        {
        }

        public string LicenceAgreement
        {
            get
            {
                // The verbatim literal keeps its line breaks and tab characters as written, and
                // each doubled quote becomes a single quote mark in the returned text; the same
                // text comes back on every read and no change notification is ever raised for this
                // property.
                return @"NOTICE TO USER:

THIS IS A CONTRACT.  BY REGISTERING THIS SOFTWARE YOU ACCEPT ALL THE TERMS AND CONDITIONS OF THIS AGREEMENT.
If you do not agree with the terms and conditions of this Agreement, do not sign the registration form.  Once licenced, the Software cannot be returned.

SOFTWARE LICENCE AGREEMENT made between:

MELLELIX SOFTWARE LTD at Christchurch (""the Licensor"") and
The Party named on the registration form (""the Licensee"")

BACKGROUND

The Licensor has written software called Mellelix (""Software"") and related explanatory written materials (""Documentation"").  The term ""Software"" shall also include any upgrades, modified versions, updates, additions, and copies of the Software licenced to you by the Licensor.

The Licensor has agreed to grant and the Licensee accepts a non-exclusive and non-transferable licence to use the software (the ""Licence""), provided that you agree to the following:

1.	Licence Fee.  This is the fee payable to the Licensor in respect of the use of the Software as defined by the attached Registration Form.

2.	Use of the Software.  You may install the Software in a single location on the hard disk of one computer.

Provided the Software is registered for more than one user (network use), you may install and use the Software on a single file server for use on a single local area network for the use of the software over such network, provided the number of concurrent users of the Software does not exceed the number of ""Users"" printed on the registration form.

3.	Transfer.  The Software Licence is non-transferable.  

4.   Maintenance and Hosting Charges.  The compulsory Maintenance and Hosting charges as detailed in the Mellelix Software Retail Price List on the Mellelix Software Website
      (www.softwarevendor.example)

5.	Copyright.  The Software is owned by the Licensor.  Its structure, organization, and code are valuable trade secrets of the Licensor.  The Software is protected by New Zealand copyright laws and international treaty provisions.  You agree not to copy, reproduce, translate, adapt, vary, decompile, disassemble, reassemble or modify the software nor to communicate it to any third party without the Licensor's prior written consent.

6.	Limitation of Liability.  The Licensor is not and shall not be liable to the Licensee or any third party for any loss or damage suffered by such Licensee or third party arising directly or indirectly in connection with this Licence, the software, its use, misuse or otherwise 

7.	Limited Warranty.  Mellelix Software Ltd and its suppliers and dealers do not and cannot warrant the performance or results you may obtain by using the Software or Documentation.  The Licensee agrees that it has acquired the Licence to use the software solely on reliance of the Licensee's own judgement and not with any representation or warranty made by the Licensor or any broker, dealer or agent acting either with or without the authority of the Licensor.

The Licensee has had the opportunity of testing the software and has satisfied itself that the software suits the purposes of the Licensee.

The software has been acquired for business purposes and that accordingly the provisions of the Consumer Guarantees Act 1993 do not apply to this Licence Agreement.

8.	Non Payment of License Fee.  Pursuant to the Fair Trading Act 1986, the Licensor, its suppliers or dealers reserves the right to pass on all or any costs, disbursements or charges for collection of an outstanding Licence Fee.

Without prejudice to any other remedy available to the Licensor, if the Licensee defaults in payment of the original licence fee, any instalment of the licence fee, or any renewal of the Licence fee and if such default continues for a period of not less than thirty days after the Licensor shall have given the Licensee written notice of such default then without further notice the Licensor shall be entitled after the expiration of such a notice period to discontinue use by the Licensee of the software and prevent the Licensee from accessing the Licensee's data either by electronic or other means and the Licensor shall not be liable to compensate the Licensee for any losses of revenue, profit or goodwill, damages, costs or other consequential losses which the Licensee may suffer from the Licensor's action as aforesaid.

Acknowledgement of Terms

By signing the registration form the Licensee expressly accepts the terms and conditions expressed in this Software Licence Agreement and unconditionally agrees to pay the Licence Fee for the Software.
";
            }
        }
    }

    [ExportViewModel("LicenceDemoViewModel", true)]
    public class LicenceDemoViewModel : InfViewModelBase
    {
        private DOLicence _currentLicence;

        /// <summary>
        /// Built once and shared by every instance, so each CurrentLicence change raises the same
        /// event argument object instead of allocating a new one.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentLicenceEventArgs = ObservableHelper.CreateArgs<LicenceDemoViewModel>(x => x.CurrentLicence);

        /// <summary>
        /// Overwritten on every DemoDays read, so it only holds the last computed value and is
        /// never read on its own.
        /// </summary>
        int _demoDays = 0;

        public LicenceDemoViewModel()
            : base()
        {
            // Each command's first lambda is its can-execute check and the second is its action;
            // the command parameter is ignored by both.
            ContinueCommand = new SimpleCommand<object, object>(x => CanExecuteContinueCommand, x => ExecuteContinueCommand());
            RegisterCommand = new SimpleCommand<object, object>(x => CanExecuteRegisterCommand, x => ExecuteRegisterCommand());
        }

        private bool CanExecuteContinueCommand
        {
            get
            {
                // Reading DemoDays here loads the licence on the first check and measures against
                // the current clock each time the check runs, so Continue turns off once the
                // expiry date passes.
                return this.DemoDays > 0;
            }
        }

        /// <summary>
        /// Gets the Continue Command.
        /// </summary>
        public SimpleCommand<object, object> ContinueCommand { get; private set; }

        /// <summary>
        /// closes the pop up
        /// </summary>
        private void ExecuteContinueCommand()
        {
            try
            {
                // Passes true to the pop-up close command, where Register passes the dialog's
                // nullable result instead.
                this.CloseActivePopUpCommand.Execute(true);
            }
            catch (Exception ex)
            {
                // The exception goes through the type check first, then the error box, then the
                // audit log; the same three steps follow in the same order in the Register
                // handler.
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(string.Format("ContinueCommand Error:{0}", ex.Message));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        private bool CanExecuteRegisterCommand
        {
            get
            {
                // Register stays enabled at all times, including after the demo has run out, which
                // is the only way forward once Continue is disabled.
                return true;
            }
        }

        /// <summary>
        /// Gets the Register Command.
        /// </summary>
        public SimpleCommand<object, object> RegisterCommand { get; private set; }

        /// <summary>
        /// shows the licence registration window, then closes the pop up
        /// </summary>
        private void ExecuteRegisterCommand()
        {
            try
            {
                // A new registration view model is created on every click; ShowDialog returns a
                // nullable bool, so a window closed without a result gives null rather than false.
                bool? result = _uiVisualizerService.ShowDialog("Common.GenericWindow", new LicenceExpiredViewModel());

                // Whatever the registration dialog returned, true, false or null, is handed
                // unchanged to the pop-up close command.
                this.CloseActivePopUpCommand.Execute(result);
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));
                _messageBoxService.ShowError(string.Format("RegisterCommand Error:{0}", ex.Message));
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Client);
            }
        }

        public DOLicence CurrentLicence
        {
            get
            {
                // Assigns through the setter, so the first read raises a CurrentLicence change; if
                // GetLicence returns null the field stays null and the fetch is tried again on the
                // next read.
                if (_currentLicence == null) { CurrentLicence = CurrentClientHelper.ClientSecurity.GetLicence(); }
                return _currentLicence;
            }
            set
            {
                // Assigning the value already held does nothing, so no notification is raised for
                // it.
                if (_currentLicence == value) { return; }
                _currentLicence = value;
                NotifyPropertyChanged(LicenceDemoViewModel._currentLicenceEventArgs);
            }
        }

        public int DemoDays
        {
            get
            {
                // TimeSpan.Days truncates toward zero: an expiry 3 days 20 hours ahead gives 3,
                // one 10 hours ahead gives 0, and one 2 days past gives -2. DemoDays raises no
                // change notification of its own, so a bound view sees a new count only when it
                // reads the property again.
                _demoDays = this.CurrentLicence.ExpiryDate.Subtract(DateTime.Now).Days;

                // Clamping makes an expired licence read as 0 rather than a negative count, which
                // also keeps Continue disabled.
                if (_demoDays < 0)
                {
                    _demoDays = 0;
                }

                return _demoDays;
            }
        }
    }

}
