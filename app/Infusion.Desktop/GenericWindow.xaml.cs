using System.ComponentModel;
using Cinch;

namespace Infusion.Desktop
{
    /// <summary>
    /// The popup the screens open by key: its content is the view model it is handed, shown through the generic
    /// view; the visualizer closes it with the dialog result the view model asks for.
    /// </summary>
    [PopupNameToViewLookupKeyMetadata("Common.GenericWindow", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.AddEmailLinkView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.AddEditContactView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.EntityLookupSearchView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.ReportViewerView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.ReportEditorView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Common.ToastNotificationWindow", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("FixedAsset.StartReconciliationView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("FixedAsset.MissingAssetRecView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Admin.ExportParametersView", typeof(GenericWindow))]
    [PopupNameToViewLookupKeyMetadata("Admin.ExportDataParametersView", typeof(GenericWindow))]
    public partial class GenericWindow
    {
        public GenericWindow()
        {
            InitializeComponent();
        }
    }

    /// <summary>The generic popup that only its view model can close.</summary>
    [PopupNameToViewLookupKeyMetadata("Common.GenericWindowNonClosable", typeof(GenericWindowNonClosable))]
    public class GenericWindowNonClosable : GenericWindow
    {
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = DialogResult == null;
            base.OnClosing(e);
        }
    }
}
