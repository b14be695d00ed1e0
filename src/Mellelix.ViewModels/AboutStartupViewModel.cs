using System.Reflection;
using Infusion.CommonUtilities;
using Cinch;

using System.ComponentModel;

namespace Infusion.ViewModels
{
    /// <summary>
    /// View model for the about screen
    /// </summary>
    public class AboutStartupViewModel : InfViewModelBase
    {
        private string _copyright = "© 2010 Contoso Corporation. All rights reserved.";

        private string _warning =
            "Warning: This computer program is protected by " +
            "copyright law and international treaties. " +
            "Unauthorized reproduction or distribution of this " +
            "program, or any portion of it, may result in severe " +
            "civil and criminal penalties, and will be prosecuted " +
            "to the maximum extent possible under the law.";

        /// <summary>
        /// Get / Set ClientVersion property.
        /// </summary>
        #region ClientVersion

        private string _clientVersion;

        /// <summary>
        /// PropertyChangedEventArgs for ClientVersion property
        /// </summary>
        public static readonly PropertyChangedEventArgs
            _clientVersionEventArgs = ObservableHelper.CreateArgs<AboutStartupViewModel>(x => x.ClientVersion);

        /// <summary>
        /// ClientVersion property
        /// </summary>
        public string ClientVersion
        {
            get
            {
                // A null, empty or whitespace-only value counts as unset, so a blank value
                // assigned through the setter is replaced by the computed one on the next read.
                if (string.IsNullOrWhiteSpace(_clientVersion))
                {
                    var assembly = Assembly.GetEntryAssembly();
                    var version = assembly.GetName().Version;

                    ClientVersion = string.Format(@"{0}.{1} (Build {2})",
                        version.Major,
                        version.Minor, version.Build.ToString().PadLeft(3, '0'));
                }
                return _clientVersion;
            }
            set
            {
                // Assigning an equal string returns early, so bindings receive no redundant change
                // event.
                if (_clientVersion == value)
                {
                    return;
                }
                _clientVersion = value;
                NotifyPropertyChanged(_clientVersionEventArgs);
            }
        }

        #endregion ClientVersion

        /// <summary>
        /// Get Copyright property.
        /// </summary>
        #region Copyright

        /// <summary>
        /// Copyright property
        /// </summary>
        public string Copyright
        {
            get { return _copyright; }
        }

        #endregion Copyright

        /// <summary>
        /// Get Warning property.
        /// </summary>
        #region Warning

        /// <summary>
        /// Warning property
        /// </summary>
        public string Warning
        {
            get { return _warning; }
        }

        #endregion Warning

        public AboutStartupViewModel()
        {
            // The format argument is a constant, so every instance gets the same title.
            DisplayName = string.Format("About {0}", "Mellelix 10");
        }
    }
}
