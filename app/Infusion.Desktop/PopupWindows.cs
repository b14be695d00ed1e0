/*
 * Builds two popups in code that the screens open by key, through the lookup attribute on each
 * class. The first is a notice whose OK only closes the window. The second is a progress window
 * whose text and bar are bound by name to Status, Progress, Minimum, Maximum and IsIndeterminate
 * on whatever DataContext it is handed, so it shows nothing until one is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cinch;

namespace Infusion.Desktop
{
    /// <summary>Tells the user that the company's licence has lapsed and Infusion runs read-only.</summary>
    [PopupNameToViewLookupKeyMetadata("LicenceReadOnlyView", typeof(LicenceReadOnlyView))]
    public class LicenceReadOnlyView : Window
    {
        public LicenceReadOnlyView()
        {
            Title = "Licence";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // IsDefault lets Enter press OK as well as a click.
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(8) };
            ok.Click += (s, e) => Close();
            Content = new StackPanel
            {
                Margin = new Thickness(8),
                Children = { new TextBlock { Text = "Infusion's licence has lapsed: it runs in read-only mode. Changes will not be saved." }, ok }
            };
        }
    }

    /// <summary>The progress window: it shows the status and progress of the job of the ProgressContext it is handed.</summary>
    [PopupNameToViewLookupKeyMetadata("Common.ProgressDialog", typeof(ProgressDialog))]
    public class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            Title = "Infusion";
            Width = 360;
            // The width is fixed at 360 and only the height follows the content, so a long status
            // wraps onto more lines instead of widening the window.
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var status = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
            status.SetBinding(TextBlock.TextProperty, "Status");
            var bar = new ProgressBar { Height = 18, Margin = new Thickness(8) };
            bar.SetBinding(ProgressBar.ValueProperty, "Progress");
            bar.SetBinding(ProgressBar.MinimumProperty, "Minimum");
            bar.SetBinding(ProgressBar.MaximumProperty, "Maximum");
            bar.SetBinding(ProgressBar.IsIndeterminateProperty, "IsIndeterminate");
            Content = new StackPanel { Children = { status, bar } };
        }
    }
}
