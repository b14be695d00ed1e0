using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;

namespace Infusion.Desktop
{
    /// <summary>What a command reads from its parameter: a value of a type, or one property of the item picked.</summary>
    public sealed class ParameterNeed
    {
        public ParameterNeed(Type type, string property = null, bool page = false)
        {
            Type = type;
            Property = property;
            Page = page;
        }

        /// <summary>Whether the value given is a page number (from 1), handed as the lost pager did: the page's index (from 0).</summary>
        public bool Page { get; private set; }

        public Type Type { get; private set; }

        /// <summary>The property of the picked item that the command takes (a report's FileName), if not the item itself.</summary>
        public string Property { get; private set; }

        /// <summary>Whether the user can give the value as a word beside the button (not only by picking an item).</summary>
        public bool CanBeGiven
        {
            get { return Type == typeof(string) || Type == typeof(bool) || Type == typeof(int) || Type.IsEnum || Type == typeof(EventToCommandArgs); }
        }
    }

    /// <summary>
    /// The parameter a button hands its command, as the lost views handed it: the item selected in the screen's list
    /// where the screen shows one, else the value the user gives beside the button. Which commands read their
    /// parameter, and as what, is read from each command's use of it.
    /// </summary>
    public static class CommandParameters
    {
        private static readonly Dictionary<string, ParameterNeed> Needs = new Dictionary<string, ParameterNeed>
        {
            // The ribbon's report and label lists: the report picked, its type or its file name.
            { "RibbonMenuViewModel.LoadReportParameterViewCommand", new ParameterNeed(typeof(DOReport)) },
            { "RibbonMenuViewModel.LoadReportViewCommand", new ParameterNeed(typeof(ReportType)) },
            { "RibbonMenuViewModel.LabelScheduleCommand", new ParameterNeed(typeof(ReportType)) },
            { "RibbonMenuViewModel.LabelPrintCommand", new ParameterNeed(typeof(ReportType)) },
            { "RibbonMenuViewModel.CustomerPrintAddressLabelsCommand", new ParameterNeed(typeof(ReportType)) },
            { "RibbonMenuViewModel.LoadLabelScheduleByNameCommand", new ParameterNeed(typeof(string), "FileName") },
            // The ribbon's search and manage buttons read a true/false word (run the search at once, allow a new one).
            { "RibbonMenuViewModel.SearchStaffCommand", new ParameterNeed(typeof(bool)) },
            { "RibbonMenuViewModel.SearchFixedAssetsCommand", new ParameterNeed(typeof(bool)) },
            { "RibbonMenuViewModel.FinAccountSearchSimple2Command", new ParameterNeed(typeof(bool)) },
            { "RibbonMenuViewModel.ManageCustomersCommand", new ParameterNeed(typeof(bool)) },
            { "RibbonMenuViewModel.ManageProductsCommand", new ParameterNeed(typeof(bool)) },
            { "RibbonMenuViewModel.StartProcessCommand", new ParameterNeed(typeof(string)) },
            // The ribbon tab's header that the lost ribbon's tab change handed (Staff, Fixed Assets, Financials, Customers, Products).
            { "RibbonMenuViewModel.LoadDefaultSearchCommand", new ParameterNeed(typeof(EventToCommandArgs)) },
            // Screens' own commands that read their parameter.
            { "AddEditProductLocationViewModel.SaveCommand", new ParameterNeed(typeof(bool)) },
            { "EntityLookupViewModel.OKCommand", new ParameterNeed(typeof(bool)) },
            { "FinAccountSearchSimple2ViewModel.ChartEditCommand", new ParameterNeed(typeof(ViewMode)) },
            { "ReportParameterViewModel.ExportCommand", new ParameterNeed(typeof(ReportExportType)) },
            { "EntityCustomFieldViewModel.ManageLookupValuesCommand", new ParameterNeed(typeof(DOCustomFieldValue)) },
            { "ProductLabelViewModel.SetQuantityCommand", new ParameterNeed(typeof(int)) },
            { "CustomerLabelViewModel.SetQuantityCommand", new ParameterNeed(typeof(int)) },
            { "AddEditFixedAssetViewModel.SetAsDefaultEnquiryCommand", new ParameterNeed(typeof(int)) },
            { "AddEditCustomerViewModel.SetAsDefaultEnquiryCommand", new ParameterNeed(typeof(int)) },
            { "FinAccountViewModel.SetAsDefaultEnquiryCommand", new ParameterNeed(typeof(int)) },
            // The paged lists' pager: the page the user asks for.
            { "ManageCustomersViewModel.PageChangedCommand", new ParameterNeed(typeof(EventToCommandArgs), page: true) },
            { "ManageProductsViewModel.PageChangedCommand", new ParameterNeed(typeof(EventToCommandArgs), page: true) },
            { "SearchProductBarcodesViewModel.PageChangedCommand", new ParameterNeed(typeof(EventToCommandArgs), page: true) },
            { "SerialHistoryProductsViewModel.PageChangedCommand", new ParameterNeed(typeof(EventToCommandArgs), page: true) },
            { "ManagePendingQuotesViewModel.PageChangedCommand", new ParameterNeed(typeof(EventToCommandArgs), page: true) },
        };

        /// <summary>A screen's own accept command, in the order a popup's OK looks for it; Add only on a screen that adds one thing.</summary>
        private static readonly string[] AcceptCommands = { "OKCommand", "SaveCommand", "AddCommand" };

        /// <summary>
        /// The command a popup's OK runs for the view model's type: its own OK, Save or (on an Add... screen) Add, which
        /// keep the screen's checks and close it themselves; null where it has none, and OK closes it with true.
        /// </summary>
        public static string AcceptCommandOf(Type viewModelType)
        {
            return AcceptCommands.FirstOrDefault(name => typeof(System.Windows.Input.ICommand).IsAssignableFrom(viewModelType.GetProperty(name)?.PropertyType ?? typeof(object))
                && (name != "AddCommand" || viewModelType.Name.StartsWith("Add")));
        }

        /// <summary>What the named command of the view model's type reads from its parameter; null when it reads none.</summary>
        public static ParameterNeed NeedOf(Type viewModelType, string commandName)
        {
            for (Type type = viewModelType; type != null; type = type.BaseType)
            {
                ParameterNeed need;
                if (Needs.TryGetValue(type.Name + "." + commandName, out need))
                    return need;
            }
            return null;
        }

        /// <summary>
        /// The parameter for a command that reads one: the selected item (or its property the command takes) when it
        /// fits, else the value given as a word; null when neither gives one.
        /// </summary>
        public static object Pick(ParameterNeed need, object selected, string given)
        {
            if (need == null)
                return null;
            if (need.Page)
            {
                int page;
                return int.TryParse(given, out page) && page > 0 ? new EventToCommandArgs(null, page - 1, EventArgs.Empty) : null;
            }
            object fromSelected = FromItem(need, selected);
            if (fromSelected != null)
                return fromSelected;
            return FromWord(need.Type, given);
        }

        private static object FromItem(ParameterNeed need, object item)
        {
            if (item == null)
                return null;
            if (need.Property == null && need.Type.IsInstanceOfType(item))
                return item;
            // A true/false word, a number or a text is the user's to give, not a field of whatever is selected.
            if (need.Property == null && !need.Type.IsEnum && need.CanBeGiven)
                return null;
            PropertyInfo property = need.Property != null
                ? item.GetType().GetProperty(need.Property, BindingFlags.Public | BindingFlags.Instance)
                : item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => p.PropertyType == need.Type && p.GetIndexParameters().Length == 0);
            if (property == null || !need.Type.IsAssignableFrom(property.PropertyType))
                return null;
            object value = property.GetValue(item, null);
            return value as string == string.Empty ? null : value;
        }

        private static object FromWord(Type type, string word)
        {
            word = (word ?? string.Empty).Trim();
            if (type == typeof(bool))
            {
                // Any word but "true" means false, as the commands read it (bool.TryParse).
                bool flag;
                bool.TryParse(word, out flag);
                return flag;
            }
            if (type == typeof(EventToCommandArgs))
                return new EventToCommandArgs(null, word.Length == 0 ? null : word, EventArgs.Empty);
            if (word.Length == 0)
                return null;
            if (type == typeof(string))
                return word;
            if (type == typeof(int))
            {
                int number;
                return int.TryParse(word, out number) ? (object)number : null;
            }
            if (type.IsEnum)
            {
                string name = Enum.GetNames(type).FirstOrDefault(n => string.Equals(n, word, StringComparison.OrdinalIgnoreCase));
                return name == null ? null : Enum.Parse(type, name);
            }
            return null;
        }
    }
}
