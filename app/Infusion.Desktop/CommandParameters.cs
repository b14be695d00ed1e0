using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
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

        /// <summary>The accept commands a popup's OK looks at first, in this order, among those that close the screen; Add only on a screen that adds one thing.</summary>
        private static readonly string[] AcceptCommands = { "OKCommand", "SaveCommand", "AddCommand" };

        /// <summary>
        /// The command a popup's OK runs for the view model's type: the one whose body closes the screen, with true or
        /// its own result (its OK, Save or, on an Add... screen, Add first, else another such as Change Password, or a
        /// saved-transaction list's Edit), so that its checks hold; null where none does (a Save that leaves the screen
        /// open), and OK closes it with true. A list's Add, which starts a new item, stays a button.
        /// </summary>
        public static string AcceptCommandOf(Type viewModelType)
        {
            Dictionary<string, MethodBase> bodies = CommandBodies.Of(viewModelType);
            return bodies.Keys.Where(name => name != "AddCommand" || viewModelType.Name.StartsWith("Add")).OrderBy(name => Array.IndexOf(AcceptCommands, name) & int.MaxValue)
                .FirstOrDefault(name => CommandBodies.ClosesWithTrue(bodies[name], viewModelType, new HashSet<MethodBase>(), 4));
        }

        /// <summary>Whether the button may run with the parameter picked: a paged list's Page Changed only with a page number.</summary>
        public static bool CanHand(ParameterNeed need, object parameter)
        {
            return need == null || !need.Page || parameter != null;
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

    /// <summary>What a view model's commands run, read from its code (IL): the method each command is made with, and what it calls.</summary>
    public static class CommandBodies
    {
        private static readonly Dictionary<short, OpCode> Codes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(code => code.Value);

        /// <summary>Each command property of the type, with the method its command is made to run (the last delegate made before the command is set).</summary>
        public static Dictionary<string, MethodBase> Of(Type viewModelType)
        {
            var commands = viewModelType.GetProperties().Where(p => typeof(System.Windows.Input.ICommand).IsAssignableFrom(p.PropertyType)).Select(p => p.Name).ToList();
            var bodies = new Dictionary<string, MethodBase>();
            const BindingFlags declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            for (Type type = viewModelType; type != null && type.Module == viewModelType.Module; type = type.BaseType)
            {
                foreach (MethodBase method in type.GetConstructors(declared).Cast<MethodBase>().Concat(type.GetMethods(declared)))
                {
                    MethodBase delegated = null, made = null;
                    foreach (Step step in Steps(method))
                    {
                        if (step.Code == OpCodes.Ldftn || step.Code == OpCodes.Ldvirtftn)
                            delegated = step.Target as MethodBase;
                        else if (step.Code == OpCodes.Newobj)
                            made = delegated ?? made;
                        else if (step.Code == OpCodes.Stfld || step.Code == OpCodes.Call || step.Code == OpCodes.Callvirt)
                        {
                            string name = commands.FirstOrDefault(c => step.Target.Name == "set_" + c || string.Equals(step.Target.Name.TrimStart('_'), c, StringComparison.OrdinalIgnoreCase));
                            if (made != null && name != null && !bodies.ContainsKey(name))
                                bodies[name] = made;
                            made = delegated = null;
                        }
                    }
                }
            }
            return bodies;
        }

        /// <summary>
        /// Whether the method, or one of the view model's own it calls or makes a delegate of (to a depth), closes the
        /// screen with true or the result it worked out: CloseActivePopUpCommand.Execute(true) or RaiseCloseRequest(true), not (false).
        /// </summary>
        public static bool ClosesWithTrue(MethodBase method, Type viewModelType, HashSet<MethodBase> seen, int depth)
        {
            bool closing = false;
            foreach (Step step in Steps(method))
            {
                var called = step.Target as MethodBase;
                if (called == null)
                    continue;
                if (called.Name == "get_CloseActivePopUpCommand")
                    closing = step.OnThis;
                else if (called.Name == "RaiseCloseRequest" && step.OnThis || closing && called.Name == "Execute")
                {
                    if (step.Constant != 0)
                        return true;
                    closing = false;
                }
                else if (depth > 0 && Owns(viewModelType, called.DeclaringType) && seen.Add(called) && ClosesWithTrue(called, viewModelType, seen, depth - 1))
                    return true;
            }
            return false;
        }

        /// <summary>Whether the type is the view model's or one of its bases (or a class the compiler made inside one, for a lambda).</summary>
        private static bool Owns(Type viewModelType, Type type)
        {
            for (; type != null; type = type.DeclaringType)
                for (Type own = viewModelType; own != null && own.Module == viewModelType.Module; own = own.BaseType)
                    if (own == type)
                        return true;
            return false;
        }

        /// <summary>An instruction that names a method or field, with the number loaded just before it (kept across a box or a new bool?) and whether the view model itself was loaded before that.</summary>
        private sealed class Step
        {
            public OpCode Code;
            public MemberInfo Target;
            public int? Constant;
            public bool OnThis;
        }

        private static IEnumerable<Step> Steps(MethodBase method)
        {
            byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
            Type[] typeArguments = method.DeclaringType != null && method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
            Type[] methodArguments = method.IsGenericMethod ? method.GetGenericArguments() : null;
            int? constant = null;
            bool onThis = false;
            for (int i = 0; i < il.Length;)
            {
                OpCode code = Codes[il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i]];
                i += code.Size;
                int operand = OperandSize(code.OperandType, il, i);
                int token = operand == 4 ? BitConverter.ToInt32(il, i) : 0;
                i += operand;
                MemberInfo target = null;
                if (code.OperandType == OperandType.InlineMethod || code.OperandType == OperandType.InlineField)
                {
                    try { target = method.Module.ResolveMember(token, typeArguments, methodArguments); }
                    catch (ArgumentException) { }
                    if (target != null)
                        yield return new Step { Code = code, Target = target, Constant = constant, OnThis = onThis };
                    if (code == OpCodes.Newobj && target?.DeclaringType == typeof(bool?))
                        continue;
                }
                else if (code.Name.StartsWith("ldc.i4"))
                {
                    constant = code == OpCodes.Ldc_I4_S ? (sbyte)il[i - 1] : code == OpCodes.Ldc_I4 ? token : code.Value - OpCodes.Ldc_I4_0.Value;
                    continue;
                }
                else if (code == OpCodes.Box)
                    continue;
                constant = null;
                // The view model itself: its own this, or the one a lambda's class holds.
                onThis = code == OpCodes.Ldarg_0 && !method.IsStatic || code == OpCodes.Ldfld && target != null && target.Name.EndsWith("__this");
            }
        }

        private static int OperandSize(OperandType type, byte[] il, int at)
        {
            switch (type)
            {
                case OperandType.InlineNone: return 0;
                case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: return 1;
                case OperandType.InlineVar: return 2;
                case OperandType.InlineI8: case OperandType.InlineR: return 8;
                case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
                default: return 4;
            }
        }
    }
}
