/*
 * Fills and lays out a printable software licence registration form built on the ActiveReports
 * library. The constructor builds the layout and hooks DataInitialize. When the report runs, the
 * handler copies company, contact and user-count details from Licence into the form's text boxes.
 * It then turns each licensed module code into a description through the Modules lookup and
 * spreads those descriptions across three columns. Modules is loaded lazily through
 * CurrentClientHelper on first use. Both Licence and CurrentClientHelper must therefore be
 * assigned before the report is run. A null Licence fails at the first field copy, and a null
 * helper fails when a module list has to be loaded.
 */
#region Using Directives

using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Document;
using Infusion.BFClient;
using Infusion.DataObjects;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Linq;
#endregion

namespace Infusion.ViewModels.Reports
{
    /// <summary>
    /// This class generates the license registration for the application
    /// </summary>
    public class System_Register : DataDynamics.ActiveReports.ActiveReport
    {
        #region Class fields

        /// <summary>
        /// Source of every licence field shown on the form; it is read only inside the
        /// DataInitialize handler, so it must be set before the report runs.
        /// </summary>
        private DOLicence _licence;

        /// <summary>
        /// Needed only by the Modules getter to fetch the module lookup list when none has been
        /// assigned.
        /// </summary>
        private IClientHelper _currentClientHelper;

        /// <summary>
        /// Cached module lookup entries used to turn a licence module code into a description; null
        /// until first loaded or assigned.
        /// </summary>
        private List<DOLookupInternal> _modules;
        #endregion

        #region Class constructor
        /// <summary>
        /// class constructor method
        /// </summary>
        public System_Register()
        {
            // The layout must exist before the handler is attached, because the handler writes
            // into controls that InitializeComponent creates.
            InitializeComponent();
            // Fields are filled at data-initialise time, not here, so properties set after
            // construction are still picked up.
            this.DataInitialize += new EventHandler(System_Register_DataInitialize);
        }

        /// <summary>
        /// Runs when the data is being initialised.
        /// </summary>
        void System_Register_DataInitialize(object sender, EventArgs e)
        {
            // The agreement text is set in code, not bound from data, so it prints the same for
            // every licence; it sits in the group header above the form.
            this.txtTerms.Value =
@"NOTICE TO USER:

THIS IS A CONTRACT.  BY REGISTERING THIS SOFTWARE YOU ACCEPT ALL THE TERMS AND CONDITIONS OF THIS AGREEMENT.
If you do not agree with the terms and conditions of this Agreement, do not sign the registration form.  Once licenced, the Software cannot be returned.

SOFTWARE LICENCE AGREEMENT made between:

KESTREL SYSTEMS LIMITED at Sampleton (""the Licensor"") and
The Party named on the registration form (""the Licensee"")

BACKGROUND

The Licensor has written software called Infusion (""Software"") and related explanatory written materials (""Documentation"").  The term ""Software"" shall also include any upgrades, modified versions, updates, additions, and copies of the Software licenced to you by the Licensor.

The Licensor has agreed to grant and the Licensee accepts a non-exclusive and non-transferable licence to use the software (the ""Licence""), provided that you agree to the following:

1.	Licence Fee.  This is the fee payable to the Licensor in respect of the use of the Software as defined by the attached Registration Form.

2.	Use of the Software.  You may install the Software in a single location on the hard disk of one computer.

Provided the Software is registered for more than one user (network use), you may install and use the Software on a single file server for use on a single local area network for the use of the software over such network, provided the number of concurrent users of the Software does not exceed the number of ""Users"" printed on the registration form.

3.	Transfer.  The Software Licence is non-transferable.  

4.	Copyright.  The Software is owned by the Licensor.  Its structure, organization, and code are valuable trade secrets of the Licensor.  The Software is protected by New Zealand copyright laws and international treaty provisions.  You agree not to copy, reproduce, translate, adapt, vary, decompile, disassemble, reassemble or modify the software nor to communicate it to any third party without the Licensor's prior written consent.

5.	Limitation of Liability.  The Licensor is not and shall not be liable to the Licensee or any third party for any loss or damage suffered by such Licensee or third party arising directly or indirectly in connection with this Licence, the software, its use, misuse or otherwise 

6.	Limited Warranty.  Kestrel Systems Limited and its suppliers and dealers do not and cannot warrant the performance or results you may obtain by using the Software or Documentation.  The Licensee agrees that it has acquired the Licence to use the software solely on reliance of the Licensee's own judgement and not with any representation or warranty made by the Licensor or any broker, dealer or agent acting either with or without the authority of the Licensor.

The Licensee has had the opportunity of testing the software and has satisfied itself that the software suits the purposes of the Licensee.

The software has been acquired for business purposes and that accordingly the provisions of the Consumer Guarantees Act 1993 do not apply to this Licence Agreement.

7.	Non Payment of License Fee.  Pursuant to the Fair Trading Act 1986, the Licensor, its suppliers or dealers reserves the right to pass on all or any costs, disbursements or charges for collection of an outstanding Licence Fee.

Without prejudice to any other remedy available to the Licensor, if the Licensee defaults in payment of the original licence fee, any instalment of the licence fee, or any renewal of the Licence fee and if such default continues for a period of not less than thirty days after the Licensor shall have given the Licensee written notice of such default then without further notice the Licensor shall be entitled after the expiration of such a notice period to discontinue use by the Licensee of the software and prevent the Licensee from accessing the Licensee's data either by electronic or other means and the Licensor shall not be liable to compensate the Licensee for any losses of revenue, profit or goodwill, damages, costs or other consequential losses which the Licensee may suffer from the Licensor's action as aforesaid.

Acknowledgement of Terms

By signing the registration form the Licensee expressly accepts the terms and conditions expressed in this Software Licence Agreement and unconditionally agrees to pay the Licence Fee for the Software.
";
            // The heading label and the Product field carry the same fixed product name, not a
            // value from the licence.
            this.lblProductName.Value = "Infusion 10";
            this.txtProduct.Value = "Infusion 10";
            // Each Licence member is copied straight into its box with no null or format handling,
            // so empty licence fields print as blank boxes.
            this.txtEmail.Value = Licence.CompanyEmail;
            this.txtName.Value = Licence.CompanyName;
            this.txtAddress1.Value = Licence.AddressLine1;
            this.txtAddress2.Value = Licence.AddressLine2;
            this.txtSuburb.Value = Licence.AddressSuburb;
            this.txtCity.Value = Licence.AddressCity;
            this.txtPhone.Value = Licence.CompanyPhone;
            this.txtFax.Value = Licence.CompanyFax;
            this.txtConName.Value = Licence.ContactName;
            this.txtConEmail.Value = Licence.ContactEmail;
            this.txtPosition.Value = Licence.ContactPosition;
            this.txtUsers.Value = Licence.ConcurrentUsers;
            this.txtPos.Value = Licence.POSTerminals;
            // The version shown comes from the running executable, not from the licence.
            Assembly assembly = Assembly.GetEntryAssembly();
            this.txtVersion.Value = assembly.GetName().Version.Major;

            // One builder per module column, matching txtModules, txtModules2 and txtModules3.
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb3 = new StringBuilder();
            // With no module array, all three columns stay empty and the Modules lookup is never
            // loaded.
            if (Licence.Modules != null)
            {
                DOLookupInternal module = null;
                // Columns are chosen by array position: indexes 0–2 go to the first column, 3–5 to
                // the second, and everything from 6 on to the third. With 8 modules the split is
                // 3, 3, 2, so the third column can grow without limit.
                for (int x = 0; x < Licence.Modules.Length; x++)
                {
                    if (x < 3)
                    {
                        module = SetupModules(sb1, module, Licence.Modules[x]);
                    }
                    else if (x < 6)
                    {
                        module = SetupModules(sb2, module, Licence.Modules[x]);
                    }
                    else
                    {
                        module = SetupModules(sb3, module, Licence.Modules[x]);
                    }
                }
            }
            
            // Each column holds one description per line; codes with no matching lookup entry are
            // left out, so a column can hold fewer lines than codes assigned to it.
            this.txtModules.Value = sb1.ToString();
            this.txtModules2.Value = sb2.ToString();
            this.txtModules3.Value = sb3.ToString();

        }

        /// <summary>
        /// Finds the lookup entry whose Member equals the module enum's integer value and, if
        /// found, appends its description as a new line to the given column. It returns the match,
        /// or null when there is none.
        /// </summary>
        private DOLookupInternal SetupModules(StringBuilder modules, DOLookupInternal module, InfusionModules mod)
        {
            // Reading Modules here can trigger the lazy load through CurrentClientHelper;
            // FirstOrDefault takes the first entry if several share the same Member value.
            module = Modules.FirstOrDefault(x => x.Member == (int)mod);
            if (module != null)
            {
                modules.AppendLine(module.Description);
            }
            return module;
        }
        #endregion

        #region Changed Properties
        /// <summary>
        /// Gets or sets the Licence
        /// </summary>
        public DOLicence Licence
        {
            // Plain get/set; the setter only stores the new value when it differs from the current
            // one, with no notification.
            get { return _licence; }
            set
            {
                if (_licence == value)
                    return;

                _licence = value;
            }
        }

        /// <summary>
        /// Gets or sets the current clienthelper
        /// </summary>
        public IClientHelper CurrentClientHelper
        {
            get { return _currentClientHelper; }
            set
            {
                if (_currentClientHelper == value)
                    return;

                _currentClientHelper = value;
            }
        }

        /// <summary>
        /// Gets the modules.
        /// </summary>
        public List<DOLookupInternal> Modules
        {
            get
            {
                // Loads through the property setter on first read; if the lookup call returns
                // null, the load is repeated on every later read.
                if (_modules == null)
                {
                    // Throws if CurrentClientHelper has not been set, so a caller that supplies no
                    // list must assign the helper first.
                    Modules = this.CurrentClientHelper.ClientLookup.GetLookupInternals(LookupInternal.Modules);
                }

                return _modules;
            }
            set
            {
                // Assigning a list lets a caller supply the module lookup directly and skip the
                // helper call.
                if (_modules == value)
                {
                    return;
                }

                _modules = value;
            }
        }
        #endregion

        #region ActiveReport Implementation
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Nothing is released here beyond what the base report disposes.
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary>
        /// Creates every control and wraps their setup in BeginInit/EndInit. It places the terms
        /// text in the group header, which forces a page break after itself, so the registration
        /// form in the report footer starts on a fresh page. The title, date, page count and
        /// picture go in the page header. Sizes are in inches on 8.5 by 11 paper with half-inch
        /// side margins, leaving 7.5 inches, which the 7.26-inch print width fits within.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(System_Register));
            Detail1 = new DataDynamics.ActiveReports.Detail();
            this.txtTerms = new DataDynamics.ActiveReports.TextBox();
            this.Line1 = new DataDynamics.ActiveReports.Line();
            this.ReportHeader1 = new DataDynamics.ActiveReports.ReportHeader();
            this.ReportFooter1 = new DataDynamics.ActiveReports.ReportFooter();
            this.Shape2 = new DataDynamics.ActiveReports.Shape();
            this.Shape1 = new DataDynamics.ActiveReports.Shape();
            this.lblLicenceDetails = new DataDynamics.ActiveReports.Label();
            this.lblName = new DataDynamics.ActiveReports.Label();
            this.lblAddress1 = new DataDynamics.ActiveReports.Label();
            this.lblAddress2 = new DataDynamics.ActiveReports.Label();
            this.lblSuburb = new DataDynamics.ActiveReports.Label();
            this.lblCity = new DataDynamics.ActiveReports.Label();
            this.lblPhone = new DataDynamics.ActiveReports.Label();
            this.lblFax = new DataDynamics.ActiveReports.Label();
            this.lblEmail = new DataDynamics.ActiveReports.Label();
            this.txtName = new DataDynamics.ActiveReports.TextBox();
            this.txtAddress1 = new DataDynamics.ActiveReports.TextBox();
            this.txtAddress2 = new DataDynamics.ActiveReports.TextBox();
            this.txtSuburb = new DataDynamics.ActiveReports.TextBox();
            this.txtCity = new DataDynamics.ActiveReports.TextBox();
            this.txtPhone = new DataDynamics.ActiveReports.TextBox();
            this.txtFax = new DataDynamics.ActiveReports.TextBox();
            this.txtEmail = new DataDynamics.ActiveReports.TextBox();
            this.lblUsers = new DataDynamics.ActiveReports.Label();
            this.lblPos = new DataDynamics.ActiveReports.Label();
            this.txtUsers = new DataDynamics.ActiveReports.TextBox();
            this.txtPos = new DataDynamics.ActiveReports.TextBox();
            this.lblVersion = new DataDynamics.ActiveReports.Label();
            this.txtVersion = new DataDynamics.ActiveReports.TextBox();
            this.lblContactDetails = new DataDynamics.ActiveReports.Label();
            this.lblConName = new DataDynamics.ActiveReports.Label();
            this.txtConName = new DataDynamics.ActiveReports.TextBox();
            this.lblConEmail = new DataDynamics.ActiveReports.Label();
            this.txtConEmail = new DataDynamics.ActiveReports.TextBox();
            this.lblPosition = new DataDynamics.ActiveReports.Label();
            this.txtPosition = new DataDynamics.ActiveReports.TextBox();
            this.lblAgree = new DataDynamics.ActiveReports.Label();
            this.lblSignedLicensee = new DataDynamics.ActiveReports.Label();
            this.lblLicenseeName = new DataDynamics.ActiveReports.Label();
            this.lblPartnerPurchase = new DataDynamics.ActiveReports.Label();
            this.lblSignedPartner = new DataDynamics.ActiveReports.Label();
            this.lblPartnerOrder = new DataDynamics.ActiveReports.Label();
            this.lblFaxTo = new DataDynamics.ActiveReports.Label();
            this.lblEmailTo = new DataDynamics.ActiveReports.Label();
            this.Line4 = new DataDynamics.ActiveReports.Line();
            this.Line5 = new DataDynamics.ActiveReports.Line();
            this.Line6 = new DataDynamics.ActiveReports.Line();
            this.Line7 = new DataDynamics.ActiveReports.Line();
            this.Line8 = new DataDynamics.ActiveReports.Line();
            this.Line9 = new DataDynamics.ActiveReports.Line();
            this.Line10 = new DataDynamics.ActiveReports.Line();
            this.lblLicenceFor = new DataDynamics.ActiveReports.Label();
            this.chkNew = new DataDynamics.ActiveReports.CheckBox();
            this.chkAddComp = new DataDynamics.ActiveReports.CheckBox();
            this.chkUpgrade = new DataDynamics.ActiveReports.CheckBox();
            this.chkAddUser = new DataDynamics.ActiveReports.CheckBox();
            this.chkCopy = new DataDynamics.ActiveReports.CheckBox();
            this.Line11 = new DataDynamics.ActiveReports.Line();
            this.lblOffice = new DataDynamics.ActiveReports.Label();
            this.lvlReceived = new DataDynamics.ActiveReports.Label();
            this.lblProcessed = new DataDynamics.ActiveReports.Label();
            this.lblInvoice = new DataDynamics.ActiveReports.Label();
            this.Line13 = new DataDynamics.ActiveReports.Line();
            this.Line12 = new DataDynamics.ActiveReports.Line();
            this.Line14 = new DataDynamics.ActiveReports.Line();
            this.Line2 = new DataDynamics.ActiveReports.Line();
            this.lblProduct = new DataDynamics.ActiveReports.Label();
            this.txtProduct = new DataDynamics.ActiveReports.TextBox();
            this.lblModules = new DataDynamics.ActiveReports.Label();
            this.txtModules = new DataDynamics.ActiveReports.TextBox();
            this.txtModules2 = new DataDynamics.ActiveReports.TextBox();
            this.txtModules3 = new DataDynamics.ActiveReports.TextBox();
            this.PageHeader1 = new DataDynamics.ActiveReports.PageHeader();
            this.lblTitle1 = new DataDynamics.ActiveReports.Label();
            this.txtDate = new DataDynamics.ActiveReports.TextBox();
            this.ReportInfo1 = new DataDynamics.ActiveReports.ReportInfo();
            this.TextBox1 = new DataDynamics.ActiveReports.TextBox();
            this.lblProductName = new DataDynamics.ActiveReports.Label();
            this.Picture2 = new DataDynamics.ActiveReports.Picture();
            this.PageFooter1 = new DataDynamics.ActiveReports.PageFooter();
            this.groupHeader1 = new DataDynamics.ActiveReports.GroupHeader();
            this.groupFooter1 = new DataDynamics.ActiveReports.GroupFooter();
            ((System.ComponentModel.ISupportInitialize)(this.txtTerms)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLicenceDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAddress1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAddress2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblSuburb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblCity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPhone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblFax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAddress1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAddress2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSuburb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPhone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblUsers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUsers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblVersion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtVersion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblContactDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblConName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtConName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblConEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtConEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAgree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblSignedLicensee)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLicenseeName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPartnerPurchase)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblSignedPartner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPartnerOrder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblFaxTo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblEmailTo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLicenceFor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkNew)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAddComp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkUpgrade)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAddUser)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCopy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblOffice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lvlReceived)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProcessed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblInvoice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProduct)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtProduct)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblModules)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtModules)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtModules2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtModules3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblTitle1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReportInfo1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TextBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProductName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Picture2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // Detail1
            // 
            this.Detail1.ColumnSpacing = 0F;
            this.Detail1.Height = 0F;
            this.Detail1.Name = "Detail1";
            // 
            // txtTerms
            // 
            this.txtTerms.DataField = "Terms";
            this.txtTerms.Height = 0.1875F;
            this.txtTerms.Left = 0.062F;
            this.txtTerms.Name = "txtTerms";
            this.txtTerms.Style = "font-size: 9.5pt";
            this.txtTerms.Text = "Terms";
            this.txtTerms.Top = 0.027F;
            this.txtTerms.Width = 7.1225F;
            // 
            // Line1
            // 
            this.Line1.Height = 0F;
            this.Line1.Left = 0.003F;
            this.Line1.LineWeight = 1F;
            this.Line1.Name = "Line1";
            this.Line1.Top = 0F;
            this.Line1.Width = 7.185F;
            this.Line1.X1 = 0.003F;
            this.Line1.X2 = 7.188F;
            this.Line1.Y1 = 0F;
            this.Line1.Y2 = 0F;
            // 
            // ReportHeader1
            // 
            this.ReportHeader1.Height = 0F;
            this.ReportHeader1.Name = "ReportHeader1";
            // 
            // ReportFooter1
            // 
            this.ReportFooter1.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.Shape2,
            this.Shape1,
            this.lblLicenceDetails,
            this.lblName,
            this.lblAddress1,
            this.lblAddress2,
            this.lblSuburb,
            this.lblCity,
            this.lblPhone,
            this.lblFax,
            this.lblEmail,
            this.txtName,
            this.txtAddress1,
            this.txtAddress2,
            this.txtSuburb,
            this.txtCity,
            this.txtPhone,
            this.txtFax,
            this.txtEmail,
            this.lblUsers,
            this.lblPos,
            this.txtUsers,
            this.txtPos,
            this.lblVersion,
            this.txtVersion,
            this.lblContactDetails,
            this.lblConName,
            this.txtConName,
            this.lblConEmail,
            this.txtConEmail,
            this.lblPosition,
            this.txtPosition,
            this.lblAgree,
            this.lblSignedLicensee,
            this.lblLicenseeName,
            this.lblPartnerPurchase,
            this.lblSignedPartner,
            this.lblPartnerOrder,
            this.lblFaxTo,
            this.lblEmailTo,
            this.Line4,
            this.Line5,
            this.Line6,
            this.Line7,
            this.Line8,
            this.Line9,
            this.Line10,
            this.lblLicenceFor,
            this.chkNew,
            this.chkAddComp,
            this.chkUpgrade,
            this.chkAddUser,
            this.chkCopy,
            this.Line11,
            this.lblOffice,
            this.lvlReceived,
            this.lblProcessed,
            this.lblInvoice,
            this.Line13,
            this.Line12,
            this.Line14,
            this.Line2,
            this.lblProduct,
            this.txtProduct,
            this.lblModules,
            this.txtModules,
            this.txtModules2,
            this.txtModules3});
            this.ReportFooter1.Height = 8.854167F;
            this.ReportFooter1.Name = "ReportFooter1";
            // 
            // Shape2
            // 
            this.Shape2.Height = 0.625F;
            this.Shape2.Left = 0.25F;
            this.Shape2.Name = "Shape2";
            this.Shape2.RoundingRadius = 9.999999F;
            this.Shape2.Top = 8.1875F;
            this.Shape2.Width = 6.937F;
            // 
            // Shape1
            // 
            this.Shape1.Height = 1.3125F;
            this.Shape1.Left = 0.25F;
            this.Shape1.Name = "Shape1";
            this.Shape1.RoundingRadius = 9.999999F;
            this.Shape1.Top = 6.8125F;
            this.Shape1.Width = 6.935F;
            // 
            // lblLicenceDetails
            // 
            this.lblLicenceDetails.Height = 0.1875F;
            this.lblLicenceDetails.HyperLink = null;
            this.lblLicenceDetails.Left = 0F;
            this.lblLicenceDetails.Name = "lblLicenceDetails";
            this.lblLicenceDetails.Style = "font-size: 12pt; font-weight: bold; text-decoration: underline";
            this.lblLicenceDetails.Text = "Licence Details :";
            this.lblLicenceDetails.Top = 0.0625F;
            this.lblLicenceDetails.Width = 1.5625F;
            // 
            // lblName
            // 
            this.lblName.Height = 0.1875F;
            this.lblName.HyperLink = null;
            this.lblName.Left = 0.3125F;
            this.lblName.Name = "lblName";
            this.lblName.Style = "font-weight: bold";
            this.lblName.Text = "Name";
            this.lblName.Top = 0.5625F;
            this.lblName.Width = 0.6875F;
            // 
            // lblAddress1
            // 
            this.lblAddress1.Height = 0.1875F;
            this.lblAddress1.HyperLink = null;
            this.lblAddress1.Left = 0.3125F;
            this.lblAddress1.Name = "lblAddress1";
            this.lblAddress1.Style = "font-weight: bold";
            this.lblAddress1.Text = "Address1";
            this.lblAddress1.Top = 0.8125F;
            this.lblAddress1.Width = 0.6875F;
            // 
            // lblAddress2
            // 
            this.lblAddress2.Height = 0.1875F;
            this.lblAddress2.HyperLink = null;
            this.lblAddress2.Left = 0.3125F;
            this.lblAddress2.Name = "lblAddress2";
            this.lblAddress2.Style = "font-weight: bold";
            this.lblAddress2.Text = "Address2";
            this.lblAddress2.Top = 1.0625F;
            this.lblAddress2.Width = 0.6875F;
            // 
            // lblSuburb
            // 
            this.lblSuburb.Height = 0.1875F;
            this.lblSuburb.HyperLink = null;
            this.lblSuburb.Left = 0.3125F;
            this.lblSuburb.Name = "lblSuburb";
            this.lblSuburb.Style = "font-weight: bold";
            this.lblSuburb.Text = "Suburb";
            this.lblSuburb.Top = 1.3125F;
            this.lblSuburb.Width = 0.6875F;
            // 
            // lblCity
            // 
            this.lblCity.Height = 0.1875F;
            this.lblCity.HyperLink = null;
            this.lblCity.Left = 0.3125F;
            this.lblCity.Name = "lblCity";
            this.lblCity.Style = "font-weight: bold";
            this.lblCity.Text = "City";
            this.lblCity.Top = 1.5625F;
            this.lblCity.Width = 0.6875F;
            // 
            // lblPhone
            // 
            this.lblPhone.Height = 0.1875F;
            this.lblPhone.HyperLink = null;
            this.lblPhone.Left = 4.125F;
            this.lblPhone.Name = "lblPhone";
            this.lblPhone.Style = "font-weight: bold";
            this.lblPhone.Text = "Phone";
            this.lblPhone.Top = 0.5625F;
            this.lblPhone.Width = 0.6875F;
            // 
            // lblFax
            // 
            this.lblFax.Height = 0.1875F;
            this.lblFax.HyperLink = null;
            this.lblFax.Left = 4.125F;
            this.lblFax.Name = "lblFax";
            this.lblFax.Style = "font-weight: bold";
            this.lblFax.Text = "Fax";
            this.lblFax.Top = 0.8125F;
            this.lblFax.Width = 0.6875F;
            // 
            // lblEmail
            // 
            this.lblEmail.Height = 0.1875F;
            this.lblEmail.HyperLink = null;
            this.lblEmail.Left = 4.125F;
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Style = "font-weight: bold";
            this.lblEmail.Text = "Email";
            this.lblEmail.Top = 1.0625F;
            this.lblEmail.Width = 0.6875F;
            // 
            // txtName
            // 
            this.txtName.DataField = "txtName";
            this.txtName.Height = 0.1875F;
            this.txtName.Left = 1.0625F;
            this.txtName.Name = "txtName";
            this.txtName.Text = "Name";
            this.txtName.Top = 0.5625F;
            this.txtName.Width = 2.4375F;
            // 
            // txtAddress1
            // 
            this.txtAddress1.DataField = "txtAddress1";
            this.txtAddress1.Height = 0.1875F;
            this.txtAddress1.Left = 1.0625F;
            this.txtAddress1.Name = "txtAddress1";
            this.txtAddress1.Text = "Address1";
            this.txtAddress1.Top = 0.8125F;
            this.txtAddress1.Width = 2.4375F;
            // 
            // txtAddress2
            // 
            this.txtAddress2.DataField = "txtAddress2";
            this.txtAddress2.Height = 0.1875F;
            this.txtAddress2.Left = 1.0625F;
            this.txtAddress2.Name = "txtAddress2";
            this.txtAddress2.Text = "Address2";
            this.txtAddress2.Top = 1.0625F;
            this.txtAddress2.Width = 2.4375F;
            // 
            // txtSuburb
            // 
            this.txtSuburb.DataField = "txtSuburb";
            this.txtSuburb.Height = 0.1875F;
            this.txtSuburb.Left = 1.0625F;
            this.txtSuburb.Name = "txtSuburb";
            this.txtSuburb.Text = "Suburb";
            this.txtSuburb.Top = 1.3125F;
            this.txtSuburb.Width = 2.4375F;
            // 
            // txtCity
            // 
            this.txtCity.DataField = "txtCity";
            this.txtCity.Height = 0.1875F;
            this.txtCity.Left = 1.0625F;
            this.txtCity.Name = "txtCity";
            this.txtCity.Text = "City";
            this.txtCity.Top = 1.5625F;
            this.txtCity.Width = 2.4375F;
            // 
            // txtPhone
            // 
            this.txtPhone.DataField = "mtbPhone1";
            this.txtPhone.Height = 0.1875F;
            this.txtPhone.Left = 4.875F;
            this.txtPhone.Name = "txtPhone";
            this.txtPhone.Text = "Phone";
            this.txtPhone.Top = 0.5625F;
            this.txtPhone.Width = 2.3125F;
            // 
            // txtFax
            // 
            this.txtFax.DataField = "mtbFax";
            this.txtFax.Height = 0.1875F;
            this.txtFax.Left = 4.875F;
            this.txtFax.Name = "txtFax";
            this.txtFax.Text = "Fax";
            this.txtFax.Top = 0.8125F;
            this.txtFax.Width = 2.3125F;
            // 
            // txtEmail
            // 
            this.txtEmail.DataField = "txtEmail";
            this.txtEmail.Height = 0.1875F;
            this.txtEmail.Left = 4.875F;
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Text = "Email";
            this.txtEmail.Top = 1.0625F;
            this.txtEmail.Width = 2.3125F;
            // 
            // lblUsers
            // 
            this.lblUsers.Height = 0.1875F;
            this.lblUsers.HyperLink = null;
            this.lblUsers.Left = 0.3125F;
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Style = "font-weight: bold";
            this.lblUsers.Text = "Number of users";
            this.lblUsers.Top = 1.8125F;
            this.lblUsers.Width = 1.1875F;
            // 
            // lblPos
            // 
            this.lblPos.Height = 0.1875F;
            this.lblPos.HyperLink = null;
            this.lblPos.Left = 2.6875F;
            this.lblPos.Name = "lblPos";
            this.lblPos.Style = "font-weight: bold";
            this.lblPos.Text = "POS Users";
            this.lblPos.Top = 1.8125F;
            this.lblPos.Width = 1.1875F;
            // 
            // txtUsers
            // 
            this.txtUsers.DataField = "numtxtUsers";
            this.txtUsers.Height = 0.1875F;
            this.txtUsers.Left = 1.5625F;
            this.txtUsers.Name = "txtUsers";
            this.txtUsers.Text = "Users";
            this.txtUsers.Top = 1.8125F;
            this.txtUsers.Width = 1.0625F;
            // 
            // txtPos
            // 
            this.txtPos.DataField = "numtxtPos";
            this.txtPos.Height = 0.1875F;
            this.txtPos.Left = 3.9375F;
            this.txtPos.Name = "txtPos";
            this.txtPos.Text = "POS Users";
            this.txtPos.Top = 1.8125F;
            this.txtPos.Width = 1.0625F;
            // 
            // lblVersion
            // 
            this.lblVersion.Height = 0.1875F;
            this.lblVersion.HyperLink = null;
            this.lblVersion.Left = 0.3125F;
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Style = "font-weight: bold";
            this.lblVersion.Text = "Version";
            this.lblVersion.Top = 2.3125F;
            this.lblVersion.Width = 1.1875F;
            // 
            // txtVersion
            // 
            this.txtVersion.DataField = "txtVersion";
            this.txtVersion.Height = 0.1875F;
            this.txtVersion.Left = 1.5625F;
            this.txtVersion.Name = "txtVersion";
            this.txtVersion.Text = "Version";
            this.txtVersion.Top = 2.3125F;
            this.txtVersion.Width = 1.0625F;
            // 
            // lblContactDetails
            // 
            this.lblContactDetails.Height = 0.1875F;
            this.lblContactDetails.HyperLink = null;
            this.lblContactDetails.Left = 0F;
            this.lblContactDetails.Name = "lblContactDetails";
            this.lblContactDetails.Style = "font-size: 12pt; font-weight: bold; text-decoration: underline";
            this.lblContactDetails.Text = "Contact Details :";
            this.lblContactDetails.Top = 2.875F;
            this.lblContactDetails.Width = 1.5625F;
            // 
            // lblConName
            // 
            this.lblConName.Height = 0.1875F;
            this.lblConName.HyperLink = null;
            this.lblConName.Left = 0.3125F;
            this.lblConName.Name = "lblConName";
            this.lblConName.Style = "font-weight: bold";
            this.lblConName.Text = "Name";
            this.lblConName.Top = 3.25F;
            this.lblConName.Width = 0.6875F;
            // 
            // txtConName
            // 
            this.txtConName.DataField = "txtContactName";
            this.txtConName.Height = 0.1875F;
            this.txtConName.Left = 1.0625F;
            this.txtConName.Name = "txtConName";
            this.txtConName.Text = "Name";
            this.txtConName.Top = 3.25F;
            this.txtConName.Width = 2.4375F;
            // 
            // lblConEmail
            // 
            this.lblConEmail.Height = 0.1875F;
            this.lblConEmail.HyperLink = null;
            this.lblConEmail.Left = 0.3125F;
            this.lblConEmail.Name = "lblConEmail";
            this.lblConEmail.Style = "font-weight: bold";
            this.lblConEmail.Text = "Email";
            this.lblConEmail.Top = 3.75F;
            this.lblConEmail.Width = 0.6875F;
            // 
            // txtConEmail
            // 
            this.txtConEmail.DataField = "txtContactEmail";
            this.txtConEmail.Height = 0.1875F;
            this.txtConEmail.Left = 1.0625F;
            this.txtConEmail.Name = "txtConEmail";
            this.txtConEmail.Text = "Email";
            this.txtConEmail.Top = 3.75F;
            this.txtConEmail.Width = 2.3125F;
            // 
            // lblPosition
            // 
            this.lblPosition.Height = 0.1875F;
            this.lblPosition.HyperLink = null;
            this.lblPosition.Left = 0.3125F;
            this.lblPosition.Name = "lblPosition";
            this.lblPosition.Style = "font-weight: bold";
            this.lblPosition.Text = "Position";
            this.lblPosition.Top = 3.5F;
            this.lblPosition.Width = 0.6875F;
            // 
            // txtPosition
            // 
            this.txtPosition.DataField = "txtPosition";
            this.txtPosition.Height = 0.1875F;
            this.txtPosition.Left = 1.0625F;
            this.txtPosition.Name = "txtPosition";
            this.txtPosition.Text = "Position";
            this.txtPosition.Top = 3.5F;
            this.txtPosition.Width = 2.3125F;
            // 
            // lblAgree
            // 
            this.lblAgree.Height = 0.375F;
            this.lblAgree.HyperLink = null;
            this.lblAgree.Left = 0.3125F;
            this.lblAgree.Name = "lblAgree";
            this.lblAgree.Style = "";
            this.lblAgree.Text = resources.GetString("lblAgree.Text");
            this.lblAgree.Top = 4.0625F;
            this.lblAgree.Width = 7F;
            // 
            // lblSignedLicensee
            // 
            this.lblSignedLicensee.Height = 0.1875F;
            this.lblSignedLicensee.HyperLink = null;
            this.lblSignedLicensee.Left = 0.3125F;
            this.lblSignedLicensee.Name = "lblSignedLicensee";
            this.lblSignedLicensee.Style = "font-weight: bold";
            this.lblSignedLicensee.Text = "Signed by Licensee";
            this.lblSignedLicensee.Top = 4.5F;
            this.lblSignedLicensee.Width = 1.625F;
            // 
            // lblLicenseeName
            // 
            this.lblLicenseeName.Height = 0.1875F;
            this.lblLicenseeName.HyperLink = null;
            this.lblLicenseeName.Left = 0.3125F;
            this.lblLicenseeName.Name = "lblLicenseeName";
            this.lblLicenseeName.Style = "font-weight: bold";
            this.lblLicenseeName.Text = "Name and Position";
            this.lblLicenseeName.Top = 4.75F;
            this.lblLicenseeName.Width = 1.625F;
            // 
            // lblPartnerPurchase
            // 
            this.lblPartnerPurchase.Height = 0.1875F;
            this.lblPartnerPurchase.HyperLink = null;
            this.lblPartnerPurchase.Left = 0.3125F;
            this.lblPartnerPurchase.Name = "lblPartnerPurchase";
            this.lblPartnerPurchase.Style = "font-weight: bold";
            this.lblPartnerPurchase.Text = "Partner purchased from";
            this.lblPartnerPurchase.Top = 5F;
            this.lblPartnerPurchase.Width = 1.625F;
            // 
            // lblSignedPartner
            // 
            this.lblSignedPartner.Height = 0.1875F;
            this.lblSignedPartner.HyperLink = null;
            this.lblSignedPartner.Left = 0.3125F;
            this.lblSignedPartner.Name = "lblSignedPartner";
            this.lblSignedPartner.Style = "font-weight: bold";
            this.lblSignedPartner.Text = "Signed by Partner";
            this.lblSignedPartner.Top = 5.25F;
            this.lblSignedPartner.Width = 1.625F;
            // 
            // lblPartnerOrder
            // 
            this.lblPartnerOrder.Height = 0.1875F;
            this.lblPartnerOrder.HyperLink = null;
            this.lblPartnerOrder.Left = 0.3125F;
            this.lblPartnerOrder.Name = "lblPartnerOrder";
            this.lblPartnerOrder.Style = "font-weight: bold";
            this.lblPartnerOrder.Text = "Partner\'s Order Number";
            this.lblPartnerOrder.Top = 5.5F;
            this.lblPartnerOrder.Width = 1.625F;
            // 
            // lblFaxTo
            // 
            this.lblFaxTo.Height = 0.1875F;
            this.lblFaxTo.HyperLink = null;
            this.lblFaxTo.Left = 0.3125F;
            this.lblFaxTo.Name = "lblFaxTo";
            this.lblFaxTo.Style = "font-weight: bold";
            this.lblFaxTo.Text = "Fax Licence to";
            this.lblFaxTo.Top = 5.75F;
            this.lblFaxTo.Width = 1.625F;
            // 
            // lblEmailTo
            // 
            this.lblEmailTo.Height = 0.1875F;
            this.lblEmailTo.HyperLink = null;
            this.lblEmailTo.Left = 0.3125F;
            this.lblEmailTo.Name = "lblEmailTo";
            this.lblEmailTo.Style = "font-weight: bold";
            this.lblEmailTo.Text = "Email Licence to";
            this.lblEmailTo.Top = 6F;
            this.lblEmailTo.Width = 1.625F;
            // 
            // Line4
            // 
            this.Line4.Height = 0F;
            this.Line4.Left = 2F;
            this.Line4.LineWeight = 1F;
            this.Line4.Name = "Line4";
            this.Line4.Top = 4.6875F;
            this.Line4.Width = 5.185F;
            this.Line4.X1 = 2F;
            this.Line4.X2 = 7.185F;
            this.Line4.Y1 = 4.6875F;
            this.Line4.Y2 = 4.6875F;
            // 
            // Line5
            // 
            this.Line5.Height = 0F;
            this.Line5.Left = 2F;
            this.Line5.LineWeight = 1F;
            this.Line5.Name = "Line5";
            this.Line5.Top = 4.9375F;
            this.Line5.Width = 5.185F;
            this.Line5.X1 = 2F;
            this.Line5.X2 = 7.185F;
            this.Line5.Y1 = 4.9375F;
            this.Line5.Y2 = 4.9375F;
            // 
            // Line6
            // 
            this.Line6.Height = 0F;
            this.Line6.Left = 2F;
            this.Line6.LineWeight = 1F;
            this.Line6.Name = "Line6";
            this.Line6.Top = 5.1875F;
            this.Line6.Width = 5.185F;
            this.Line6.X1 = 2F;
            this.Line6.X2 = 7.185F;
            this.Line6.Y1 = 5.1875F;
            this.Line6.Y2 = 5.1875F;
            // 
            // Line7
            // 
            this.Line7.Height = 0F;
            this.Line7.Left = 2F;
            this.Line7.LineWeight = 1F;
            this.Line7.Name = "Line7";
            this.Line7.Top = 5.4375F;
            this.Line7.Width = 5.185F;
            this.Line7.X1 = 2F;
            this.Line7.X2 = 7.185F;
            this.Line7.Y1 = 5.4375F;
            this.Line7.Y2 = 5.4375F;
            // 
            // Line8
            // 
            this.Line8.Height = 0F;
            this.Line8.Left = 2F;
            this.Line8.LineWeight = 1F;
            this.Line8.Name = "Line8";
            this.Line8.Top = 5.6875F;
            this.Line8.Width = 5.185F;
            this.Line8.X1 = 2F;
            this.Line8.X2 = 7.185F;
            this.Line8.Y1 = 5.6875F;
            this.Line8.Y2 = 5.6875F;
            // 
            // Line9
            // 
            this.Line9.Height = 0F;
            this.Line9.Left = 2F;
            this.Line9.LineWeight = 1F;
            this.Line9.Name = "Line9";
            this.Line9.Top = 5.9375F;
            this.Line9.Width = 5.185F;
            this.Line9.X1 = 2F;
            this.Line9.X2 = 7.185F;
            this.Line9.Y1 = 5.9375F;
            this.Line9.Y2 = 5.9375F;
            // 
            // Line10
            // 
            this.Line10.Height = 0F;
            this.Line10.Left = 2F;
            this.Line10.LineWeight = 1F;
            this.Line10.Name = "Line10";
            this.Line10.Top = 6.1875F;
            this.Line10.Width = 5.185F;
            this.Line10.X1 = 2F;
            this.Line10.X2 = 7.185F;
            this.Line10.Y1 = 6.1875F;
            this.Line10.Y2 = 6.1875F;
            // 
            // lblLicenceFor
            // 
            this.lblLicenceFor.Height = 0.1875F;
            this.lblLicenceFor.HyperLink = null;
            this.lblLicenceFor.Left = 0.3125F;
            this.lblLicenceFor.Name = "lblLicenceFor";
            this.lblLicenceFor.Style = "font-weight: bold; text-decoration: underline";
            this.lblLicenceFor.Text = "This licence is for : (Please tick all that apply)";
            this.lblLicenceFor.Top = 6.875F;
            this.lblLicenceFor.Width = 3.125F;
            // 
            // chkNew
            // 
            this.chkNew.Height = 0.1875F;
            this.chkNew.Left = 0.3125F;
            this.chkNew.Name = "chkNew";
            this.chkNew.Style = "";
            this.chkNew.Text = " A New Company";
            this.chkNew.Top = 7.125F;
            this.chkNew.Width = 1.5F;
            // 
            // chkAddComp
            // 
            this.chkAddComp.Height = 0.1875F;
            this.chkAddComp.Left = 0.3125F;
            this.chkAddComp.Name = "chkAddComp";
            this.chkAddComp.Style = "";
            this.chkAddComp.Text = " An Additional Company Licence (Name of primary licence)";
            this.chkAddComp.Top = 7.3125F;
            this.chkAddComp.Width = 3.875F;
            // 
            // chkUpgrade
            // 
            this.chkUpgrade.Height = 0.1875F;
            this.chkUpgrade.Left = 0.3125F;
            this.chkUpgrade.Name = "chkUpgrade";
            this.chkUpgrade.Style = "";
            this.chkUpgrade.Text = " Upgrade from earlier version of Infusion";
            this.chkUpgrade.Top = 7.5F;
            this.chkUpgrade.Width = 2.9375F;
            // 
            // chkAddUser
            // 
            this.chkAddUser.Height = 0.1875F;
            this.chkAddUser.Left = 0.3125F;
            this.chkAddUser.Name = "chkAddUser";
            this.chkAddUser.Style = "";
            this.chkAddUser.Text = " Addition User(s)";
            this.chkAddUser.Top = 7.6875F;
            this.chkAddUser.Width = 2.9375F;
            // 
            // chkCopy
            // 
            this.chkCopy.Height = 0.1875F;
            this.chkCopy.Left = 0.3125F;
            this.chkCopy.Name = "chkCopy";
            this.chkCopy.Style = "";
            this.chkCopy.Text = " Copy of an existing Licence";
            this.chkCopy.Top = 7.875F;
            this.chkCopy.Width = 2.9375F;
            // 
            // Line11
            // 
            this.Line11.Height = 0F;
            this.Line11.Left = 4.1875F;
            this.Line11.LineWeight = 1F;
            this.Line11.Name = "Line11";
            this.Line11.Top = 7.5F;
            this.Line11.Width = 2.8745F;
            this.Line11.X1 = 4.1875F;
            this.Line11.X2 = 7.062F;
            this.Line11.Y1 = 7.5F;
            this.Line11.Y2 = 7.5F;
            // 
            // lblOffice
            // 
            this.lblOffice.Height = 0.1875F;
            this.lblOffice.HyperLink = null;
            this.lblOffice.Left = 0.3125F;
            this.lblOffice.Name = "lblOffice";
            this.lblOffice.Style = "font-weight: bold";
            this.lblOffice.Text = "Office Use :";
            this.lblOffice.Top = 8.25F;
            this.lblOffice.Width = 0.875F;
            // 
            // lvlReceived
            // 
            this.lvlReceived.Height = 0.1875F;
            this.lvlReceived.HyperLink = null;
            this.lvlReceived.Left = 0.3125F;
            this.lvlReceived.Name = "lvlReceived";
            this.lvlReceived.Style = "";
            this.lvlReceived.Text = "Received By";
            this.lvlReceived.Top = 8.5F;
            this.lvlReceived.Width = 0.8125F;
            // 
            // lblProcessed
            // 
            this.lblProcessed.Height = 0.1875F;
            this.lblProcessed.HyperLink = null;
            this.lblProcessed.Left = 2.57F;
            this.lblProcessed.Name = "lblProcessed";
            this.lblProcessed.Style = "vertical-align: bottom";
            this.lblProcessed.Text = "Processed By";
            this.lblProcessed.Top = 8.4995F;
            this.lblProcessed.Width = 0.9375F;
            // 
            // lblInvoice
            // 
            this.lblInvoice.Height = 0.1875F;
            this.lblInvoice.HyperLink = null;
            this.lblInvoice.Left = 5.1325F;
            this.lblInvoice.Name = "lblInvoice";
            this.lblInvoice.Style = "";
            this.lblInvoice.Text = "Invoice No.";
            this.lblInvoice.Top = 8.4995F;
            this.lblInvoice.Width = 0.75F;
            // 
            // Line13
            // 
            this.Line13.Height = 0.0004997253F;
            this.Line13.Left = 3.6325F;
            this.Line13.LineWeight = 1F;
            this.Line13.Name = "Line13";
            this.Line13.Top = 8.686501F;
            this.Line13.Width = 1.1875F;
            this.Line13.X1 = 3.6325F;
            this.Line13.X2 = 4.82F;
            this.Line13.Y1 = 8.687F;
            this.Line13.Y2 = 8.686501F;
            // 
            // Line12
            // 
            this.Line12.Height = 0.0004997253F;
            this.Line12.Left = 1.1875F;
            this.Line12.LineWeight = 1F;
            this.Line12.Name = "Line12";
            this.Line12.Top = 8.687F;
            this.Line12.Width = 1.125F;
            this.Line12.X1 = 1.1875F;
            this.Line12.X2 = 2.3125F;
            this.Line12.Y1 = 8.6875F;
            this.Line12.Y2 = 8.687F;
            // 
            // Line14
            // 
            this.Line14.Height = 0.0004997253F;
            this.Line14.Left = 5.945F;
            this.Line14.LineWeight = 1F;
            this.Line14.Name = "Line14";
            this.Line14.Top = 8.686501F;
            this.Line14.Width = 1.1875F;
            this.Line14.X1 = 5.945F;
            this.Line14.X2 = 7.1325F;
            this.Line14.Y1 = 8.687F;
            this.Line14.Y2 = 8.686501F;
            // 
            // Line2
            // 
            this.Line2.Height = 0.01041667F;
            this.Line2.Left = 0F;
            this.Line2.LineWeight = 1F;
            this.Line2.Name = "Line2";
            this.Line2.Top = 0F;
            this.Line2.Width = 7.185F;
            this.Line2.X1 = 0F;
            this.Line2.X2 = 7.185F;
            this.Line2.Y1 = 0.01041667F;
            this.Line2.Y2 = 0F;
            // 
            // lblProduct
            // 
            this.lblProduct.Height = 0.1875F;
            this.lblProduct.HyperLink = null;
            this.lblProduct.Left = 0.3125F;
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Style = "font-weight: bold";
            this.lblProduct.Text = "Product";
            this.lblProduct.Top = 2.0625F;
            this.lblProduct.Width = 1.1875F;
            // 
            // txtProduct
            // 
            this.txtProduct.DataField = "ProductName";
            this.txtProduct.Height = 0.1875F;
            this.txtProduct.Left = 1.5625F;
            this.txtProduct.Name = "txtProduct";
            this.txtProduct.Text = "ProductName";
            this.txtProduct.Top = 2.0625F;
            this.txtProduct.Width = 2.3125F;
            // 
            // lblModules
            // 
            this.lblModules.Height = 0.1875F;
            this.lblModules.HyperLink = null;
            this.lblModules.Left = 0.3125F;
            this.lblModules.Name = "lblModules";
            this.lblModules.Style = "font-weight: bold";
            this.lblModules.Text = "Modules";
            this.lblModules.Top = 2.5625F;
            this.lblModules.Width = 1.1875F;
            // 
            // txtModules
            // 
            this.txtModules.DataField = "strModules1";
            this.txtModules.Height = 0.1875F;
            this.txtModules.Left = 1.5625F;
            this.txtModules.Name = "txtModules";
            this.txtModules.Text = "Modules";
            this.txtModules.Top = 2.5625F;
            this.txtModules.Width = 1.4375F;
            // 
            // txtModules2
            // 
            this.txtModules2.DataField = "strModules2";
            this.txtModules2.Height = 0.1875F;
            this.txtModules2.Left = 3.4375F;
            this.txtModules2.Name = "txtModules2";
            this.txtModules2.Text = "Modules";
            this.txtModules2.Top = 2.5625F;
            this.txtModules2.Width = 1.4375F;
            // 
            // txtModules3
            // 
            this.txtModules3.DataField = "strModules3";
            this.txtModules3.Height = 0.1875F;
            this.txtModules3.Left = 5.3125F;
            this.txtModules3.Name = "txtModules3";
            this.txtModules3.Text = "Modules";
            this.txtModules3.Top = 2.5625F;
            this.txtModules3.Width = 1.4375F;
            // 
            // PageHeader1
            // 
            this.PageHeader1.CanGrow = false;
            this.PageHeader1.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.lblTitle1,
            this.txtDate,
            this.ReportInfo1,
            this.TextBox1,
            this.lblProductName,
            this.Picture2});
            this.PageHeader1.Height = 0.78125F;
            this.PageHeader1.Name = "PageHeader1";
            // 
            // lblTitle1
            // 
            this.lblTitle1.Height = 0.25F;
            this.lblTitle1.HyperLink = null;
            this.lblTitle1.Left = 2.625F;
            this.lblTitle1.Name = "lblTitle1";
            this.lblTitle1.Style = "font-size: 12pt; font-weight: bold; text-align: center";
            this.lblTitle1.Text = "Software Licence Agreement";
            this.lblTitle1.Top = 0F;
            this.lblTitle1.Width = 2.929F;
            // 
            // txtDate
            // 
            this.txtDate.CanGrow = false;
            this.txtDate.DataField = "=System.DateTime.Now.ToString()";
            this.txtDate.Height = 0.1875F;
            this.txtDate.Left = 6.184F;
            this.txtDate.Name = "txtDate";
            this.txtDate.Style = "font-size: 12pt; font-weight: bold";
            this.txtDate.Text = "Date";
            this.txtDate.Top = 0F;
            this.txtDate.Width = 1.0625F;
            // 
            // ReportInfo1
            // 
            this.ReportInfo1.FormatString = "Page {PageNumber} of {PageCount}";
            this.ReportInfo1.Height = 0.1875F;
            this.ReportInfo1.Left = 6.309F;
            this.ReportInfo1.Name = "ReportInfo1";
            this.ReportInfo1.Style = "";
            this.ReportInfo1.Top = 0.437F;
            this.ReportInfo1.Width = 0.9375F;
            // 
            // TextBox1
            // 
            this.TextBox1.Height = 0.1875F;
            this.TextBox1.Left = 5.613F;
            this.TextBox1.Name = "TextBox1";
            this.TextBox1.Style = "font-size: 12pt; font-weight: bold";
            this.TextBox1.Text = "Fax to 03 555 0100";
            this.TextBox1.Top = 0.25F;
            this.TextBox1.Width = 1.634F;
            // 
            // lblProductName
            // 
            this.lblProductName.DataField = "ProductName";
            this.lblProductName.Height = 0.25F;
            this.lblProductName.HyperLink = null;
            this.lblProductName.Left = 2.625F;
            this.lblProductName.Name = "lblProductName";
            this.lblProductName.Style = "font-size: 12pt; font-weight: bold; text-align: center";
            this.lblProductName.Text = "ProductName";
            this.lblProductName.Top = 0.25F;
            this.lblProductName.Width = 2.929F;
            // 
            // Picture2
            // 
            this.Picture2.Height = 0.6499999F;
            this.Picture2.HyperLink = null;
            this.Picture2.ImageData = ((System.IO.Stream)(resources.GetObject("Picture2.ImageData")));
            this.Picture2.Left = 0.0625F;
            this.Picture2.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.Picture2.Name = "Picture2";
            this.Picture2.SizeMode = DataDynamics.ActiveReports.SizeModes.Zoom;
            this.Picture2.Top = 0F;
            this.Picture2.Width = 2.51F;
            // 
            // PageFooter1
            // 
            this.PageFooter1.Height = 0F;
            this.PageFooter1.Name = "PageFooter1";
            // 
            // groupHeader1
            // 
            this.groupHeader1.Controls.AddRange(new DataDynamics.ActiveReports.ARControl[] {
            this.txtTerms,
            this.Line1});
            this.groupHeader1.Height = 0.25F;
            this.groupHeader1.Name = "groupHeader1";
            this.groupHeader1.NewPage = DataDynamics.ActiveReports.NewPage.After;
            // 
            // groupFooter1
            // 
            this.groupFooter1.Height = 0F;
            this.groupFooter1.Name = "groupFooter1";
            // 
            // System_Register
            // 
            this.MasterReport = false;
            this.PageSettings.Margins.Bottom = 0.2F;
            this.PageSettings.Margins.Left = 0.5F;
            this.PageSettings.Margins.Right = 0.5F;
            this.PageSettings.Margins.Top = 0.2F;
            this.PageSettings.PaperHeight = 11F;
            this.PageSettings.PaperWidth = 8.5F;
            this.PrintWidth = 7.26483F;
            this.Script = "\r\n";
            this.Sections.Add(this.ReportHeader1);
            this.Sections.Add(this.PageHeader1);
            this.Sections.Add(this.groupHeader1);
            this.Sections.Add(this.Detail1);
            this.Sections.Add(this.groupFooter1);
            this.Sections.Add(this.PageFooter1);
            this.Sections.Add(this.ReportFooter1);
            this.ShowParameterUI = false;
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-family: Arial; font-style: normal; text-decoration: none; font-weight: normal; font-" +
                        "size: 10pt; color: Black", "Normal"));
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-size: 16pt; font-weight: bold", "Heading1", "Normal"));
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-family: Times New Roman; font-size: 14pt; font-weight: bold; font-style: italic" +
                        "", "Heading2", "Normal"));
            this.StyleSheet.Add(new DDCssLib.StyleSheetRule("font-size: 13pt; font-weight: bold", "Heading3", "Normal"));
            ((System.ComponentModel.ISupportInitialize)(this.txtTerms)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLicenceDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAddress1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAddress2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblSuburb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblCity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPhone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblFax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAddress1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAddress2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSuburb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPhone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblUsers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUsers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblVersion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtVersion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblContactDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblConName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtConName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblConEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtConEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPosition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPosition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAgree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblSignedLicensee)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLicenseeName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPartnerPurchase)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblSignedPartner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblPartnerOrder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblFaxTo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblEmailTo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLicenceFor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkNew)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAddComp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkUpgrade)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAddUser)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCopy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblOffice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lvlReceived)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProcessed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblInvoice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProduct)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtProduct)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblModules)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtModules)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtModules2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtModules3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblTitle1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReportInfo1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TextBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblProductName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Picture2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }
        #endregion
        
        // Detail section
        private DataDynamics.ActiveReports.Detail Detail1;
        // Line Line1 
        private DataDynamics.ActiveReports.Line Line1;

        // ReportHeader section
        private DataDynamics.ActiveReports.ReportHeader ReportHeader1;

        // ReportFooter section
        private DataDynamics.ActiveReports.ReportFooter ReportFooter1;

        // PageHeader section
        private DataDynamics.ActiveReports.PageHeader PageHeader1;

        // PageFooter section
        private DataDynamics.ActiveReports.PageFooter PageFooter1;

        // GroupHeader section
        private DataDynamics.ActiveReports.GroupHeader groupHeader1;
        // TextBox txtTerms 
        private DataDynamics.ActiveReports.TextBox txtTerms;

        // GroupFooter section
        private DataDynamics.ActiveReports.GroupFooter groupFooter1;

        private DataDynamics.ActiveReports.Line Line2;
        private DataDynamics.ActiveReports.Label lblProduct;
        private DataDynamics.ActiveReports.TextBox txtProduct;
        private DataDynamics.ActiveReports.Label lblModules;
        /// <summary>
        /// The three module columns sit side by side at 1.5625, 3.4375 and 5.3125 inches, each
        /// 1.4375 inches wide.
        /// </summary>
        private DataDynamics.ActiveReports.TextBox txtModules;
        private DataDynamics.ActiveReports.TextBox txtModules2;
        private DataDynamics.ActiveReports.TextBox txtModules3;
        private DataDynamics.ActiveReports.Shape Shape2;
        private DataDynamics.ActiveReports.Shape Shape1;
        private DataDynamics.ActiveReports.Label lblLicenceDetails;
        private DataDynamics.ActiveReports.Label lblName;
        private DataDynamics.ActiveReports.Label lblAddress1;
        private DataDynamics.ActiveReports.Label lblAddress2;
        private DataDynamics.ActiveReports.Label lblSuburb;
        private DataDynamics.ActiveReports.Label lblCity;
        private DataDynamics.ActiveReports.Label lblPhone;
        private DataDynamics.ActiveReports.Label lblFax;
        private DataDynamics.ActiveReports.Label lblEmail;
        private DataDynamics.ActiveReports.TextBox txtName;
        private DataDynamics.ActiveReports.TextBox txtAddress1;
        private DataDynamics.ActiveReports.TextBox txtAddress2;
        private DataDynamics.ActiveReports.TextBox txtSuburb;
        private DataDynamics.ActiveReports.TextBox txtCity;
        private DataDynamics.ActiveReports.TextBox txtPhone;
        private DataDynamics.ActiveReports.TextBox txtFax;
        private DataDynamics.ActiveReports.TextBox txtEmail;
        private DataDynamics.ActiveReports.Label lblUsers;
        private DataDynamics.ActiveReports.Label lblPos;
        private DataDynamics.ActiveReports.TextBox txtUsers;
        private DataDynamics.ActiveReports.TextBox txtPos;
        private DataDynamics.ActiveReports.Label lblVersion;
        private DataDynamics.ActiveReports.TextBox txtVersion;
        private DataDynamics.ActiveReports.Label lblContactDetails;
        private DataDynamics.ActiveReports.Label lblConName;
        private DataDynamics.ActiveReports.TextBox txtConName;
        private DataDynamics.ActiveReports.Label lblConEmail;
        private DataDynamics.ActiveReports.TextBox txtConEmail;
        private DataDynamics.ActiveReports.Label lblPosition;
        private DataDynamics.ActiveReports.TextBox txtPosition;
        private DataDynamics.ActiveReports.Label lblAgree;
        private DataDynamics.ActiveReports.Label lblSignedLicensee;
        private DataDynamics.ActiveReports.Label lblLicenseeName;
        private DataDynamics.ActiveReports.Label lblPartnerPurchase;
        private DataDynamics.ActiveReports.Label lblSignedPartner;
        private DataDynamics.ActiveReports.Label lblPartnerOrder;
        private DataDynamics.ActiveReports.Label lblFaxTo;
        private DataDynamics.ActiveReports.Label lblEmailTo;
        private DataDynamics.ActiveReports.Line Line4;
        private DataDynamics.ActiveReports.Line Line5;
        private DataDynamics.ActiveReports.Line Line6;
        private DataDynamics.ActiveReports.Line Line7;
        private DataDynamics.ActiveReports.Line Line8;
        private DataDynamics.ActiveReports.Line Line9;
        private DataDynamics.ActiveReports.Line Line10;
        private DataDynamics.ActiveReports.Label lblLicenceFor;
        /// <summary>
        /// The five licence-type checkboxes are given only text and position; nothing in the data
        /// handler sets their state, so they print as they are designed.
        /// </summary>
        private DataDynamics.ActiveReports.CheckBox chkNew;
        private DataDynamics.ActiveReports.CheckBox chkAddComp;
        private DataDynamics.ActiveReports.CheckBox chkUpgrade;
        private DataDynamics.ActiveReports.CheckBox chkAddUser;
        private DataDynamics.ActiveReports.CheckBox chkCopy;
        private DataDynamics.ActiveReports.Line Line11;
        private DataDynamics.ActiveReports.Label lblOffice;
        private DataDynamics.ActiveReports.Label lvlReceived;
        private DataDynamics.ActiveReports.Label lblProcessed;
        private DataDynamics.ActiveReports.Label lblInvoice;
        private DataDynamics.ActiveReports.Line Line13;
        private DataDynamics.ActiveReports.Line Line12;
        private DataDynamics.ActiveReports.Line Line14;
        private DataDynamics.ActiveReports.Label lblTitle1;
        /// <summary>
        /// Its DataField is an expression that prints the current date and time when the report
        /// runs.
        /// </summary>
        private DataDynamics.ActiveReports.TextBox txtDate;
        private DataDynamics.ActiveReports.ReportInfo ReportInfo1;
        private DataDynamics.ActiveReports.TextBox TextBox1;
        private DataDynamics.ActiveReports.Label lblProductName;
        /// <summary>
        /// Its image is read from the report's resources in InitializeComponent and zoomed to fit
        /// its box.
        /// </summary>
        private DataDynamics.ActiveReports.Picture Picture2;

        #endregion
    }
}
