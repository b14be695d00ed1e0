using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Products;
using Infusion.ViewModels;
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
            // A type with its own ToString reads as it says; the rest are read through their text
            // properties.
            if (type.IsPrimitive || type.IsEnum || item is string || item is decimal || item is DateTime
                || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
                return item.ToString();
            var texts = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0).ToList();
            // A data object's display name named for its own class (DOCustomerBase.CustomerDisplayName) goes before the others.
            PropertyInfo name = texts.FirstOrDefault(p => p.Name.EndsWith("DisplayName") && p.Name != "DisplayName" && p.DeclaringType.Name.StartsWith("DO" + p.Name.Replace("DisplayName", "")))
                ?? NameEndings.Select(ending => texts.FirstOrDefault(p => p.Name.EndsWith(ending))).FirstOrDefault(p => p != null);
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
                // An item holding one of its own type reads as its type name rather than being
                // followed.
                return inner == null || inner.GetType() == type ? type.Name : Of(inner);
            }
            // A code "C01" with a name "Acme" reads "C01 - Acme". An empty code, or one equal to
            // the name, gives the name alone; a name that is empty gives the code alone.
            if (string.IsNullOrEmpty(codeText) || codeText == nameText)
                return nameText;
            return string.IsNullOrEmpty(nameText) ? codeText : codeText + " - " + nameText;
        }
    }

    /// <summary>The view model's property that a list's pick goes to, as the lost views bound each list.</summary>
    public static class ListSelection
    {
        /// <summary>
        /// Lists whose pick the screen reads where their names alone do not lead: the bank deposit's groups go to its
        /// SelectedPaymentMethod, read as the group; the backorder lists' to SelectedBackorder, not SelectedBackorders' (the rows ticked).
        /// </summary>
        private static readonly Dictionary<string, string> Named = new Dictionary<string, string>
        {
            { "CbDailyBankingViewModel.PaymentGroups", "SelectedPaymentMethod" },
            { "ManageBackordersViewModel.PendingBackorders", "SelectedBackorder" },
            { "CustomerPendingBackorderInvoiceViewModel.PendingBackorders", "SelectedBackorder" },
        };

        private static readonly string[] Hidden = { "DisplayName", "CloseActivePopUpCommand", "CloseWorkSpaceCommand" };

        /// <summary>The properties the generic view shows of a view model: all but the window's title and close commands.</summary>
        public static List<PropertyInfo> Shown(Type viewModelType)
        {
            // Indexers and names beginning with "_" are never shown.
            return viewModelType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && !Hidden.Contains(p.Name) && !p.Name.StartsWith("_")).ToList();
        }

        /// <summary>
        /// The writable property of a type the list's items fit that is paired with the list by name: the screen's lists
        /// and such properties sharing a word are paired once each, the nearest names first (AccountTypes ->
        /// SelectedAccountType before BankAccountTypes; CustomersPaged -> SelectedCustomerResult), a property only with a
        /// list no other is nearer to (CurrentBankAccount is BankAccounts', not Accounts'), and one that is no Selected...
        /// or Current... one only when its name begins with a word of the list's (BankAccountsFrom -> AccountFrom, not
        /// Accounts -> TaxAccount). An unpaired list takes the only property its items fit (Databases -> SelectedItem),
        /// else the one Selected... of them, else none; but not a property paired with another list (PaymentMethods is
        /// not SelectedBankingMethod's), nor a text or a date that is no Selected... one and that no word of its name
        /// joins to the list.
        /// </summary>
        public static PropertyInfo PropertyFor(PropertyInfo list, IEnumerable<PropertyInfo> properties)
        {
            // A pick can take one item. That means a writable property with a public setter, not
            // of type object, and no collection, though a string counts.
            var picks = properties.Where(p => p.CanWrite && p.GetSetMethod() != null && p.PropertyType != typeof(object)
                && (p.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(p.PropertyType))).ToList();
            var lists = properties.Where(IsList).ToList();
            // Nearest: most words shared, fewest words of either not in the other; on a tie a Selected... property first.
            Func<PropertyInfo, PropertyInfo, int> nearness = (l, p) => Words(l.Name).Intersect(Words(p.Name)).Count() * 2 - Words(l.Name).Union(Words(p.Name)).Count();
            var pairs = from l in lists
                        from p in picks
                        where Words(l.Name).Intersect(Words(p.Name)).Any() && Fits(l, p.PropertyType)
                            && (Regex.IsMatch(p.Name, "^(Selected|Current)") || Words(l.Name).Contains(Words(p.Name)[0]))
                            && !lists.Any(other => Fits(other, p.PropertyType) && nearness(other, p) > nearness(l, p))
                        orderby nearness(l, p) descending, p.Name.StartsWith("Selected") descending
                        select new { List = l, Pick = p };
            // Named pairs of the screen come first; the key's part after the dot is the list's
            // name.
            var paired = Named.Where(n => n.Key.StartsWith(list.ReflectedType.Name + "."))
                .ToDictionary(n => n.Key.Substring(n.Key.IndexOf('.') + 1), n => picks.FirstOrDefault(p => p.Name == n.Value));
            // Taken nearest first, each list keeps its first pick and each pick its first list.
            foreach (var pair in pairs)
                if (!paired.ContainsKey(pair.List.Name) && !paired.ContainsValue(pair.Pick))
                    paired[pair.List.Name] = pair.Pick;
            PropertyInfo named;
            if (paired.TryGetValue(list.Name, out named))
                return named;
            var free = picks.Where(p => Fits(list, p.PropertyType)
                && !paired.ContainsValue(p)
                && (p.PropertyType != typeof(string) && p.PropertyType != typeof(DateTime) || p.Name.StartsWith("Selected") || Words(list.Name).Intersect(Words(p.Name)).Any())).ToList();
            // Several fitting properties: only the Selected... ones stay, and it must then be
            // exactly one.
            if (free.Count > 1)
                free = free.Where(p => p.Name.StartsWith("Selected")).ToList();
            return free.Count == 1 ? free[0] : null;
        }

        /// <summary>
        /// The screen's value named for the list's item (FinObjectTypes -> FinObjectType, Countries -> Country), a number
        /// (or a kind kept as one, or a DataWrapper of one) that the screen saves, else the ID named for it on the data object the
        /// screen edits (CustomerTypes -> CurrentCustomer.CustomerTypeID), and the item's Member, ID or a lookup's LookupID that goes there.
        /// </summary>
        private static ListValue ValueFor(PropertyInfo list, IEnumerable<PropertyInfo> properties)
        {
            // Words are compared after singularising, so Countries matches Country. The value must
            // be an int, or a type made from an int by an implicit conversion.
            PropertyInfo value = properties.FirstOrDefault(p => p.Name != list.Name && Words(p.Name).SequenceEqual(Words(list.Name))
                && (ValueType(p) == typeof(int) || ValueType(p).GetMethod("op_Implicit", new[] { typeof(int) }) != null)
                && (p.CanWrite || typeof(DataWrapperBase).IsAssignableFrom(p.PropertyType)));
            // CustomerTypes gives "CustomerTypeID".
            string id = string.Concat(Words(list.Name)) + "ID";
            PropertyInfo holder = value != null ? null : properties.FirstOrDefault(p => p.Name.StartsWith("Current") && p.PropertyType.GetProperty(id)?.PropertyType == typeof(int));
            value = value ?? holder?.PropertyType.GetProperty(id);
            Type item = list.PropertyType.IsGenericType ? list.PropertyType.GetGenericArguments()[0] : typeof(object);
            // Candidates are tried in order: Member, then an ID name, then LookupID; the first the
            // item type has is used. A list that is not generic has item type object, which has
            // none of them, so it has no saved value.
            string held = value == null ? null : new[] { "Member", holder == null ? value.Name + "ID" : item.IsAssignableFrom(holder.PropertyType) ? "Member" : id, "LookupID" }.FirstOrDefault(name => item.GetProperty(name) != null);
            return held == null ? null : new ListValue { Holder = holder, Property = value, Member = held };
        }

        /// <summary>Where a list's pick is saved: the value, on the screen or on the data object it holds, and the item's member that goes there.</summary>
        private sealed class ListValue
        {
            public PropertyInfo Holder, Property;
            public string Member;

            public object HolderIn(object viewModel)
            {
                // A Holder that holds nothing gives null, and then nothing is read or written.
                return Holder == null ? viewModel : Holder.GetValue(viewModel, null);
            }
        }

        private static Type ValueType(PropertyInfo property)
        {
            Type type = property.PropertyType;
            // DataWrapper<int> gives int; any other type stays as it is.
            return typeof(DataWrapperBase).IsAssignableFrom(type) && type.IsGenericType ? type.GetGenericArguments()[0] : type;
        }

        /// <summary>A number as the value's type: itself, or the kind it makes (FinancialObjectType); a kind as its number.</summary>
        private static object AsType(object value, Type type)
        {
            // The value must be non-null, and one implicit conversion from its type to the target
            // must exist on either type; First throws when none does.
            return value.GetType() == type ? value : type.GetMethods().Concat(value.GetType().GetMethods())
                .First(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == value.GetType()).Invoke(null, new[] { value });
        }

        /// <summary>The user's pick of an item also writes its Member or ID to the screen's value named for it, which the screen saves.</summary>
        public static void Picked(object viewModel, PropertyInfo list, IEnumerable<PropertyInfo> properties, object item)
        {
            ListValue value = ValueFor(list, properties);
            object holder = value?.HolderIn(viewModel);
            if (holder == null || item == null)
                return;
            object held = AsType(item.GetType().GetProperty(value.Member).GetValue(item, null), ValueType(value.Property));
            // A DataWrapper is written through its DataValue; the wrapper itself stays in place.
            if (typeof(DataWrapperBase).IsAssignableFrom(value.Property.PropertyType))
                value.Property.PropertyType.GetProperty("DataValue").SetValue(value.Property.GetValue(holder, null), held, null);
            else
                value.Property.SetValue(holder, held, null);
        }

        /// <summary>
        /// A list whose pick holds nothing starts at the item of the screen's value (an account opened for edit at its stored
        /// type, a customer at its customer type): the item, also put in the list's pick where it has one.
        /// </summary>
        public static object Start(object viewModel, PropertyInfo list, IEnumerable<PropertyInfo> properties)
        {
            PropertyInfo pick = PropertyFor(list, properties);
            ListValue value = ValueFor(list, properties);
            object holder = value?.HolderIn(viewModel);
            // Nothing starts where the pick already holds an item or no holder is found.
            if (holder == null || pick != null && pick.GetValue(viewModel, null) != null)
                return null;
            object held = value.Property.GetValue(holder, null);
            if (held is DataWrapperBase)
                held = held.GetType().GetProperty("DataValue").GetValue(held, null);
            // Made an int so Equals compares like with like against the items' boxed members.
            held = AsType(held, typeof(int));
            var items = list.GetValue(viewModel, null) as IEnumerable;
            object start = items?.Cast<object>().FirstOrDefault(item => held.Equals(item.GetType().GetProperty(value.Member).GetValue(item, null)));
            // The first item whose member equals the saved value also goes into the pick.
            if (start != null && pick != null)
                pick.SetValue(viewModel, start, null);
            return start;
        }

        /// <summary>Whether the property is a list the screen shows (any collection but a text).</summary>
        public static bool IsList(PropertyInfo property)
        {
            return property.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(property.PropertyType);
        }

        private static bool Fits(PropertyInfo list, Type type)
        {
            // A list that is not generic fits no type.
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
            // Walks every name but the last; a null on the way means nothing is made.
            for (int i = 0; i < names.Length - 1 && holder != null; i++)
                holder = holder.GetType().GetProperty(names[i]).GetValue(holder, null);
            PropertyInfo held = holder == null ? null : holder.GetType().GetProperty(names[names.Length - 1]);
            if (held == null || held.GetValue(holder, null) != null)
                return false;
            // The property's type needs a public parameterless constructor.
            held.SetValue(holder, Activator.CreateInstance(held.PropertyType), null);
            return true;
        }

        /// <summary>
        /// The type a data object is shown as: one held under a data object's interface (a kitset item's IDOProductComponent)
        /// as the class it holds; no other property is read as the view is built (a lookup's EntityLookup builds its search).
        /// </summary>
        public static Type ShownAs(Type type, PropertyInfo property, object viewModel)
        {
            // Only an interface-typed property's value is read. Reading any other would run
            // getters that do work while the view is built.
            object held = HeldUnderInterface(property) ? property.GetValue(viewModel, null) : null;
            return held == null ? type : held.GetType();
        }

        /// <summary>How deep a data object's own data objects are shown: one held under an interface only its own values (not the kitset item's product).</summary>
        public static int DepthOf(PropertyInfo property, int depth)
        {
            return HeldUnderInterface(property) ? 1 : depth;
        }

        private static bool HeldUnderInterface(PropertyInfo property)
        {
            // Only interfaces of Infusion.DataObjects count.
            return property.PropertyType.IsInterface && property.PropertyType.Namespace?.StartsWith("Infusion.DataObjects") == true;
        }
    }

    /// <summary>
    /// A product the screen picks (Selected...) that neither its lists nor a Select... command of its own serve (the kitset
    /// item's SelectedComponent): the user finds it through the product lookup, as the assemble screen's Select Product
    /// finds its kitset, and the product found goes to the property.
    /// </summary>
    public static class ProductFind
    {
        public static bool Serves(PropertyInfo property, IEnumerable<PropertyInfo> properties)
        {
            // A screen with any Select...Command, or with a list paired with this property, keeps
            // its own way of picking.
            return property.PropertyType == typeof(DOProduct) && property.Name.StartsWith("Selected") && property.CanWrite && property.GetSetMethod() != null
                && !properties.Any(p => p.Name.StartsWith("Select") && p.Name.EndsWith("Command"))
                && !properties.Where(ListSelection.IsList).Any(list => ListSelection.PropertyFor(list, properties) == property);
        }

        /// <summary>Opens the product lookup's search ("Common.EntityLookupSearchView"); the product found there goes to the property.</summary>
        public static void Find(object viewModel, PropertyInfo property)
        {
            var lookup = new EntityLookupViewModel { EntityLookupType = LookupGridType.Product };
            lookup.LookupEntityCommand.Execute(null);
            // With no product found, the property keeps its value.
            if (lookup.Entity != null)
                property.SetValue(viewModel, lookup.Entity, null);
        }
    }

    /// <summary>
    /// The view-aware service of each view model that asks its view for one (IViewStatusAwareInjectionAware): made
    /// and handed to the view model once, then told of the load, unload and activation of every view showing it.
    /// </summary>
    public static class ViewAwareJoin
    {
        /// <summary>
        /// Entries do not keep a view model alive, and each view model has at most one status.
        /// </summary>
        private static readonly ConditionalWeakTable<object, ViewAwareStatus> Statuses = new ConditionalWeakTable<object, ViewAwareStatus>();

        /// <summary>The container's view-aware service, which a view model takes from its base (InfViewModelBase._viewAwareStatusService).</summary>
        public static ViewAwareStatus Shared
        {
            // Where the container gives no ViewAwareStatus, a fresh one is made that no handler
            // listens to.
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
                // Added before the view model is handed the status, so a StatusOf call made while
                // it takes it finds this one.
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
            // A SecurityException anywhere down the chain of inner exceptions counts, however
            // deeply it is wrapped.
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
