/*
 * Supplies the values shown in an About window. The entry assembly version and the company and
 * database name are set once in the constructor. Product key, service version, server address,
 * install path, database version and partner name are fetched on first read from
 * CurrentClientHelper, CurrentApplicationSettingContext or the licence. Each setter compares
 * before storing and raises PropertyChanged with a shared static event-args object, so bindings
 * refresh only on real changes. ProductKey and PartnerName both read CurrentLicence, which fetches
 * the licence once and keeps it, so whichever is read first makes the GetLicence call.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Security;
using Cinch;
using Infusion.BFClient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// About View
    /// </summary>
    [ExportViewModel("AboutViewModel", true)]
    public class AboutViewModel : InfViewModelBase
    {
        #region Constructor

        public AboutViewModel()
        {
            // The window title is fixed text and does not depend on any runtime value.
            DisplayName = String.Format("About {0}", "Contoso 10");

            var asm = Assembly.GetEntryAssembly();
            Version ver = asm.GetName().Version;

            ApplicationVersion = string.Format("Build {0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);
            // CurrentUserSession must already hold a licence and a current database when this view
            // model is built, because both are dereferenced here. For example, company X with
            // physical database Y gives "X (Y)".
            DatabaseName = string.Format("{0} ({1})", CurrentUserSession.Licence.CompanyName, CurrentUserSession.CurrentDatabase.PhysicalDatabaseName);

        }
        #endregion //Constructor

        #region Fields
        /// <summary>
        /// Each PropertyChangedEventArgs is built once per class from the property lambda and
        /// reused by the matching setter, so notifications carry the property name without a string
        /// literal.
        /// </summary>
        public static readonly PropertyChangedEventArgs _applicationVersionEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.ApplicationVersion);
        private string _applicationVersion;

        public static readonly PropertyChangedEventArgs _productKeyEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.ProductKey);
        private string _productKey;

        public static readonly PropertyChangedEventArgs _serviceVersionEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.ServiceVersion);
        private string _serviceVersion;

        public static readonly PropertyChangedEventArgs _serverAddressEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.ServerAddress);
        private string _serverAddress;

        public static readonly PropertyChangedEventArgs _serverInstallPathEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.ServerInstallPath);
        private string _serverInstallPath;

        public static readonly PropertyChangedEventArgs _databaseVersionEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.DatabaseVersion);
        private string _databaseVersion;

        public static readonly PropertyChangedEventArgs _databaseNameEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.DatabaseName);
        private string _databaseName;

        public static readonly PropertyChangedEventArgs _partnerNameEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.PartnerName);
        private string _partnerName;

        public static readonly PropertyChangedEventArgs _currentLicenceEventArgs = ObservableHelper.CreateArgs<AboutViewModel>(x => x.CurrentLicence);
        private DOLicence _currentLicence;

        private string _copyright = "© 2010 Contoso Ltd. All rights reserved.";
        private string _warning = "Warning: This computer program is protected by copyright law and international treaties. Unauthorized reproduction or distribution of this program, or any portion of it, may result in severe civil and criminal penalties, and will be prosecuted to the maximum extent possible under the law.";

        #endregion
      

        #region Properties
        public string Copyright
        {
            get { return _copyright; }
        }

        public string Warning
        {
            get { return _warning; }
        }

        /// <summary>
        /// Gets/Sets ApplicationVersion
        /// </summary>
        public string ApplicationVersion
        {
            get { return _applicationVersion; }
            set
            {
                if (_applicationVersion == value) return;
                _applicationVersion = value;
                NotifyPropertyChanged(_applicationVersionEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets ProductKey
        /// </summary>
        public string ProductKey
        {
            // An explicitly set key wins. Otherwise the licence's RegistrationCode is returned,
            // and with no licence the fixed "No Licence exists." text. Nothing is stored, so the
            // fallback is worked out again on every read, and reading CurrentLicence may trigger
            // its one-off fetch.
            get
            {
                if (string.IsNullOrWhiteSpace(_productKey))
                {
                    if (CurrentLicence != null)
                    {
                        return CurrentLicence.RegistrationCode;
                    }

                    return "No Licence exists.";
                }
                return _productKey;
            }
            set
            {
                if (_productKey == value) return;
                _productKey = value;
                NotifyPropertyChanged(_productKeyEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets ServiceVersion
        /// </summary>
        public string ServiceVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_serviceVersion))
                {
                    Version serviceningVersion = CurrentClientHelper.ClientAdmin.GetServiceVersion();
                    
                    return string.Format("Build {0}.{1}.{2}.{3}", serviceningVersion.Major, serviceningVersion.Minor, serviceningVersion.Build, serviceningVersion.Revision);
                }
                return _serviceVersion;
            }
            set
            {
                if (_serviceVersion == value) return;
                _serviceVersion = value;
                NotifyPropertyChanged(_serviceVersionEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets ServerAddress
        /// </summary>
        public string ServerAddress
        {
            get
            {
                // The first read writes the config service's Server for
                // CurrentClientHelper.ServiceKey straight into the field, bypassing the setter, so
                // this fill raises no PropertyChanged. Later reads return the stored value.
                if (string.IsNullOrWhiteSpace(_serverAddress))
                {
                    _serverAddress = CurrentClientHelper.GetConfigService(CurrentClientHelper.ServiceKey).Server;
                }
                return _serverAddress;
            }
            set
            {
                if (_serverAddress == value) return;
                _serverAddress = value;
                NotifyPropertyChanged(_serverAddressEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets ServerInstallPath
        /// </summary>
        public string ServerInstallPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_serverInstallPath))
                {
                    // Machine name and install path are combined as machine:"path", so machine SRV
                    // with path D:\App gives SRV:"D:\App". Both come from separate ClientAdmin
                    // calls made only on the first read.
                    _serverInstallPath = string.Format("{0}:\"{1}\"", CurrentClientHelper.ClientAdmin.GetServerMachineName(), CurrentClientHelper.ClientAdmin.GetServerInstallPath());
                }
                return _serverInstallPath;
            }
            set
            {
                if (_serverInstallPath == value) return;
                _serverInstallPath = value;
                NotifyPropertyChanged(_serverInstallPathEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets DatabaseVersion
        /// </summary>
        public string DatabaseVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_databaseVersion))
                {
                    // The stored setting is parsed by the Version(string) constructor, which
                    // throws on text that is not dotted numbers. The formatted value is assigned
                    // through the setter, so the first read also raises PropertyChanged, and later
                    // reads skip the parse.
                    var databaseVersion = new Version(CurrentApplicationSettingContext.System_DatabaseVersion);
                    DatabaseVersion = string.Format("Build {0}.{1}.{2}.{3}", databaseVersion.Major, databaseVersion.Minor, databaseVersion.Build, databaseVersion.Revision);
                }
                return _databaseVersion;
            }
            set
            {
                if (_databaseVersion == value) return;
                _databaseVersion = value;
                NotifyPropertyChanged(_databaseVersionEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets DatabaseName
        /// </summary>
        public string DatabaseName
        {
            get { return _databaseName; }
            set
            {
                if (_databaseName == value) return;
                _databaseName = value;
                NotifyPropertyChanged(_databaseNameEventArgs);
            }
        }

        /// <summary>
        /// Gets/Sets PartnerName
        /// </summary>
        public string PartnerName
        {
            get
            {
                // The name is filled from the licence only while the stored name is blank and a
                // licence exists. Assigning through the setter stores it and notifies. With no
                // licence, the getter returns whatever blank or null value is held.
                if (string.IsNullOrWhiteSpace(_partnerName) && CurrentLicence != null)
                {
                    PartnerName = CurrentLicence.PartnerName;
                }
                return _partnerName;
            }
            set
            {
                if (_partnerName == value) return;
                _partnerName = value;
                NotifyPropertyChanged(_partnerNameEventArgs);
            }
        }

        //The licence retrieved when About is opened
        public DOLicence CurrentLicence
        {
            get
            {
                // The licence is fetched from ClientSecurity on the first read and stored through
                // the setter. If GetLicence returns null, the next read asks again.
                if (_currentLicence == null)
                {
                    CurrentLicence = CurrentClientHelper.ClientSecurity.GetLicence();
                }
                return _currentLicence;
            }
            set
            {
                if (_currentLicence == value) return;
                _currentLicence = value;
                NotifyPropertyChanged(_currentLicenceEventArgs);
            }
        }

        #endregion
    }
}
