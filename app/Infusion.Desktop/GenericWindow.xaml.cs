using System.ComponentModel;
using System.Windows;
using Cinch;

namespace Infusion.Desktop
{
    /// <summary>
    /// The popup the screens open by key: its content is the view model it is handed, shown through the generic
    /// view, with OK and Cancel that close it through the view model's close command (OK runs the screen's own accept
    /// command instead where it has one, so that its checks hold); the visualizer closes it with the dialog result the
    /// view model asks for.
    /// </summary>
    public partial class GenericWindow
    {
        public GenericWindow()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                string accept = e.NewValue == null ? null : CommandParameters.AcceptCommandOf(e.NewValue.GetType());
                if (accept != null)
                    OkButton.SetBinding(System.Windows.Controls.Primitives.ButtonBase.CommandProperty, accept);
            };
        }
    }

    /// <summary>The generic popup that only its view model can close: its own commands, no OK or Cancel.</summary>
    public class GenericWindowNonClosable : GenericWindow
    {
        public GenericWindowNonClosable()
        {
            DialogButtons.Visibility = Visibility.Collapsed;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = DialogResult == null;
            base.OnClosing(e);
        }
    }

    /// <summary>
    /// The keys the screens open popups by, each with the window it opens. They stand on this class rather than on
    /// the windows, as the popup resolver also reads a window's inherited keys (GenericWindowNonClosable would take
    /// GenericWindow's).
    /// </summary>
    [PopupNameToViewLookupKeyMetadata("Common.GenericWindow", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.AddEmailLinkView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.AddEditContactView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.AddEditDeliveryAddressView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.EntityLookupSearchView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.ReportViewerView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.ReportEditorView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.ToastNotificationWindow", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("FixedAsset.StartReconciliationView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("FixedAsset.MissingAssetRecView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Admin.ExportParametersView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Admin.ExportDataParametersView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.GenericWindowNonClosable", typeof(GenericWindowNonClosable))]
    public static class PopupKeys
    {
    }
}
