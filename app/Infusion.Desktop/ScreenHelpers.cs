using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Cinch;
using Infusion.CommonUtilities.Exceptions;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.Desktop
{
    /// <summary>The text a list shows for an item: its own text, else its name or description (with its code).</summary>
    public static class DisplayText
    {
        private static readonly string[] NameEndings = { "Title", "Description", "Name", "Text" };

        public static string Of(object item)
        {
            if (item == null)
                return string.Empty;
            Type type = item.GetType();
            if (type.IsPrimitive || type.IsEnum || item is string || item is decimal || item is DateTime
                || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
                return item.ToString();
            var texts = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0).ToList();
            PropertyInfo name = NameEndings.Select(ending => texts.FirstOrDefault(p => p.Name.EndsWith(ending))).FirstOrDefault(p => p != null);
            PropertyInfo code = texts.FirstOrDefault(p => p.Name.EndsWith("Code"));
            string nameText = name == null ? null : (string)name.GetValue(item, null);
            string codeText = code == null ? null : (string)code.GetValue(item, null);
            if (string.IsNullOrEmpty(nameText) && string.IsNullOrEmpty(codeText))
            {
                // An item that only holds a data object (a favourite report) reads as that object.
                PropertyInfo held = texts.Count > 0 ? null : type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => p.GetIndexParameters().Length == 0 && p.PropertyType.IsClass && p.PropertyType.Namespace != null
                        && p.PropertyType.Namespace.StartsWith("Infusion.DataObjects"));
                object inner = held == null ? null : held.GetValue(item, null);
                return inner == null || inner.GetType() == type ? type.Name : Of(inner);
            }
            if (string.IsNullOrEmpty(codeText) || codeText == nameText)
                return nameText;
            return string.IsNullOrEmpty(nameText) ? codeText : codeText + " - " + nameText;
        }
    }

    /// <summary>The view model's property that a list's pick goes to, as the lost views bound each list.</summary>
    public static class ListSelection
    {
        /// <summary>
        /// The writable property of a type the list's items fit that is paired with the list by name: the screen's lists
        /// and such properties sharing a word are paired once each, the nearest names first (AccountTypes ->
        /// SelectedAccountType before BankAccountTypes; CustomersPaged -> SelectedCustomerResult); an unpaired list takes
        /// the only property its items fit (Databases -> SelectedItem), else the one unpaired Selected... of them, else none.
        /// </summary>
        public static PropertyInfo PropertyFor(PropertyInfo list, IEnumerable<PropertyInfo> properties)
        {
            var picks = properties.Where(p => p.CanWrite && p.GetSetMethod() != null && p.PropertyType != typeof(object)
                && (p.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(p.PropertyType))).ToList();
            var lists = properties.Where(p => p.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType));
            // Nearest: most words shared, fewest words of either not in the other; on a tie a Selected... property first.
            var pairs = from l in lists
                        from p in picks
                        let shared = Words(l.Name).Intersect(Words(p.Name)).Count()
                        where shared > 0 && Fits(l, p.PropertyType)
                        orderby shared * 2 - Words(l.Name).Union(Words(p.Name)).Count() descending, p.Name.StartsWith("Selected") descending
                        select new { List = l, Pick = p };
            var paired = new Dictionary<string, PropertyInfo>();
            foreach (var pair in pairs)
                if (!paired.ContainsKey(pair.List.Name) && !paired.ContainsValue(pair.Pick))
                    paired[pair.List.Name] = pair.Pick;
            PropertyInfo named;
            if (paired.TryGetValue(list.Name, out named))
                return named;
            var free = picks.Where(p => Fits(list, p.PropertyType)).ToList();
            if (free.Count > 1)
                free = free.Where(p => p.Name.StartsWith("Selected") && !paired.ContainsValue(p)).ToList();
            return free.Count == 1 ? free[0] : null;
        }

        private static bool Fits(PropertyInfo list, Type type)
        {
            return list.PropertyType.IsGenericType && type.IsAssignableFrom(list.PropertyType.GetGenericArguments()[0]);
        }

        /// <summary>The words of a name, each in the singular ("ActiveCurrencies" -> Active, Currency), "Selected" left out.</summary>
        private static List<string> Words(string name)
        {
            return Regex.Matches(name, "[A-Z][a-z0-9]*").Cast<Match>().Select(m => m.Value)
                .Select(w => Regex.Replace(Regex.Replace(w, "ies$", "y"), "(ch|sh|x|ss)es$|(?<!s)s$", "$1"))
                .Where(w => w != "Selected").ToList();
        }
    }

    /// <summary>A data object reached by a binding's path from a view model (SelectedCurrency.RealisedGainLossAccount).</summary>
    public static class DataObjectPath
    {
        /// <summary>Makes a new data object at the path when its holder holds none; true when one was made.</summary>
        public static bool CreateIfNone(object viewModel, string path)
        {
            string[] names = path.Split('.');
            object holder = viewModel;
            for (int i = 0; i < names.Length - 1 && holder != null; i++)
                holder = holder.GetType().GetProperty(names[i]).GetValue(holder, null);
            PropertyInfo held = holder == null ? null : holder.GetType().GetProperty(names[names.Length - 1]);
            if (held == null || held.GetValue(holder, null) != null)
                return false;
            held.SetValue(holder, Activator.CreateInstance(held.PropertyType), null);
            return true;
        }
    }

    /// <summary>
    /// The view-aware service of each view model that asks its view for one (IViewStatusAwareInjectionAware): made
    /// and handed to the view model once, then told of the load, unload and activation of every view showing it.
    /// </summary>
    public static class ViewAwareJoin
    {
        private static readonly ConditionalWeakTable<object, ViewAwareStatus> Statuses = new ConditionalWeakTable<object, ViewAwareStatus>();

        /// <summary>The container's view-aware service, which a view model takes from its base (InfViewModelBase._viewAwareStatusService).</summary>
        public static ViewAwareStatus Shared
        {
            get { return ViewModelRepository.Instance.Resolver.Container.GetExportedValue<IViewAwareStatus>() as ViewAwareStatus ?? new ViewAwareStatus(); }
        }

        public static ViewAwareStatus StatusOf(object viewModel)
        {
            var aware = viewModel as IViewStatusAwareInjectionAware;
            if (aware == null)
                return null;
            ViewAwareStatus status;
            if (!Statuses.TryGetValue(viewModel, out status))
            {
                status = new ViewAwareStatus();
                Statuses.Add(viewModel, status);
                aware.InitialiseViewAwareService(status);
            }
            return status;
        }
    }

    /// <summary>
    /// Whether the start goes on to the main window: only once the startup view model itself asked to close with true,
    /// which it does when a user has logged in and the licence check has held. Closing the window is no pass.
    /// </summary>
    public sealed class StartupOutcome
    {
        public StartupOutcome(ViewModelBase startup)
        {
            if (startup != null)
                startup.CloseRequest += (s, e) => Passed = e.Result == true;
        }

        public bool Passed { get; private set; }
    }

    /// <summary>The messages the program sends of itself, which MainWindowViewModel sinks.</summary>
    public static class AppMessages
    {
        /// <summary>The program is ending: the main window's view model closes the screens and logs the user out.</summary>
        public static void Exit()
        {
            Mediator.Instance.NotifyColleagues<bool>("Admin.OnExit", true);
        }

        /// <summary>The main window is closing: a super user is offered to unlock a locked company.</summary>
        public static void MainWindowClosing()
        {
            Mediator.Instance.NotifyColleagues<bool>("Common.CheckLockedCompanyOnClosing", true);
        }

        /// <summary>
        /// An exception no screen caught: the server refusing the session (a SecurityException) asks the user to log
        /// in again; any other is logged. Returns true when the session was refused.
        /// </summary>
        public static bool Unhandled(Exception ex)
        {
            for (Exception inner = ex; inner != null; inner = inner.InnerException)
            {
                if (inner is SecurityException)
                {
                    Mediator.Instance.NotifyColleagues<bool>("Security.ReLoginMessage", true);
                    return true;
                }
            }
            Log(ex);
            return false;
        }

        /// <summary>An exception no screen caught, logged through the main window's view model.</summary>
        public static void Log(Exception ex)
        {
            Mediator.Instance.NotifyColleagues<Exception>("Admin.LogUnhandledException", ex);
        }
    }
}
