using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Cinch;
using Infusion.DataObjects.ImportExport;
using Infusion.ViewModels;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.Desktop
{
    /// <summary>
    /// The one view of every screen: each public property of its view model as a labelled field (a DataWrapper's
    /// value, a tick box, a list, a table, a data object's own values, or the nested screen itself) and each command
    /// as a button that hands its command what the lost view handed it (the item selected in the screen's lists, or
    /// a value the user gives beside the button). A view model that asks for the view-aware service gets it here.
    /// </summary>
    public class GenericView : UserControl
    {
        /// <summary>How deep a data object's own data objects are shown.</summary>
        private const int ObjectDepth = 2;

        private object _viewModel;
        private Window _window;

        // The item last selected in one of this screen's lists, and the buttons that hand a parameter.
        private object _selected;
        private readonly List<Action> _parameterButtons = new List<Action>();

        public GenericView()
        {
            // The old view model hears of its unload before the swap and the new one of its load
            // after the build. Both happen only while this view is loaded, since Loaded and
            // Unloaded tell the rest.
            DataContextChanged += (s, e) =>
            {
                // A view that shows one view model after another (a tab's content) tells each of its coming and going.
                if (IsLoaded)
                    Tell(_viewModel, (status, vm) => status.OnViewUnloaded(vm));
                // Asked before the build so a view model that wants the view-aware service holds
                // it before any of its properties are read. Only the first call for a view model
                // makes and hands one.
                ViewAwareJoin.StatusOf(e.NewValue);
                _viewModel = e.NewValue;
                // The pick and the parameter buttons belong to the screen being replaced; left in
                // place they would hand its item to the new screen's commands.
                _selected = null;
                _parameterButtons.Clear();
                Content = e.NewValue == null ? null : Build(e.NewValue);
                if (IsLoaded)
                    Tell(_viewModel, (status, vm) => status.OnViewLoaded(vm));
            };
            Loaded += (s, e) =>
            {
                // The window is hooked only once per load. GetWindow gives null while the view
                // sits in no window, and then no activation is heard.
                if (_window == null && (_window = Window.GetWindow(this)) != null)
                {
                    _window.Activated += WindowActivated;
                    _window.Deactivated += WindowDeactivated;
                }
                Tell(_viewModel, (status, vm) => status.OnViewLoaded(vm));
            };
            Unloaded += (s, e) =>
            {
                // Unhooking lets the next Loaded hook whichever window then holds the view, and
                // keeps a window this view has left from telling it of activation.
                Tell(_viewModel, (status, vm) => status.OnViewUnloaded(vm));
                if (_window != null)
                {
                    _window.Activated -= WindowActivated;
                    _window.Deactivated -= WindowDeactivated;
                    _window = null;
                }
            };
        }

        private void WindowActivated(object sender, EventArgs e)
        {
            Tell(_viewModel, (status, vm) => status.OnViewActivated(vm));
        }

        private void WindowDeactivated(object sender, EventArgs e)
        {
            Tell(_viewModel, (status, vm) => status.OnViewDeactivated(vm));
        }

        /// <summary>
        /// Tells the view model shown of its view: through its own view-aware service, else through the container's
        /// one it took from its base, where only its own handlers hear (a main or startup window tells its own view
        /// model itself).
        /// </summary>
        private void Tell(object viewModel, Action<ViewAwareStatus, object> news)
        {
            // A view model with its own service hears through it with no view model passed. The
            // shared service is handed the view model, since its handlers sort by it. A null view
            // model hears nothing.
            ViewAwareStatus own = ViewAwareJoin.StatusOf(viewModel);
            if (own != null)
                news(own, null);
            else if (viewModel != null && !(_window != null && _window.DataContext == viewModel && !(_window is GenericWindow)))
                news(ViewAwareJoin.Shared, viewModel);
        }

        private UIElement Build(object viewModel)
        {
            var fields = NewFieldGrid();
            var buttons = new WrapPanel { Margin = new Thickness(4) };
            // Every command becomes a button in the order found. Every other property becomes a
            // field only when an editor is made for it; a property with none is left out of the
            // screen.
            List<PropertyInfo> properties = ListSelection.Shown(viewModel.GetType());
            foreach (PropertyInfo property in properties)
            {
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    buttons.Children.Add(CommandButton(viewModel, property.Name));
                    continue;
                }
                UIElement editor = Editor(property, properties);
                if (editor != null)
                    AddField(fields, Words(property.Name), editor);
            }
            var screen = new StackPanel { Children = { fields, buttons } };
            // The relogin screen's lost view held the login form: the container's login screen, as the startup window shows it.
            if (viewModel is ReloginViewModel)
                screen.Children.Insert(0, new ContentControl { Content = ViewModelRepository.Instance.Resolver.Container.GetExportedValue<object>("LoginViewModel") });
            return screen;
        }

        /// <summary>A button for the command; one that reads a parameter hands the selected item or the value given beside it.</summary>
        private UIElement CommandButton(object viewModel, string commandName)
        {
            // "SaveCommand" reads "Save". Every "Command" in the name goes, not only a closing
            // one.
            var button = new Button { Content = Words(commandName.Replace("Command", string.Empty)), Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
            button.SetBinding(Button.CommandProperty, commandName);
            ParameterNeed need = CommandParameters.NeedOf(viewModel.GetType(), commandName);
            // No parameter need: a plain button bound to its command.
            if (need == null)
                return button;

            // With nothing typed, nothing is given, and the pick alone decides.
            Func<string> given = () => null;
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Children = { button } };
            if (need.CanBeGiven)
            {
                // Editable, so a value can be typed as well as chosen. The chosen item is used
                // before the typed text.
                if (need.Type.IsEnum || need.Type == typeof(bool))
                {
                    var words = new ComboBox { IsEditable = true, MinWidth = 90, Margin = new Thickness(0, 2, 4, 2),
                        ItemsSource = need.Type == typeof(bool) ? new[] { bool.FalseString, bool.TrueString } : Enum.GetNames(need.Type),
                        ToolTip = "The value " + button.Content + " takes" };
                    // An editable combo box's typing raises TextChanged from inside it, so it is
                    // caught as a routed event here.
                    words.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => RefreshParameters()));
                    words.SelectionChanged += (s, e) => RefreshParameters();
                    given = () => words.SelectedItem as string ?? words.Text;
                    panel.Children.Add(words);
                }
                else
                {
                    var text = new TextBox { MinWidth = 90, Margin = new Thickness(0, 2, 4, 2), ToolTip = "The value " + button.Content + " takes" };
                    text.TextChanged += (s, e) => RefreshParameters();
                    given = () => text.Text;
                    panel.Children.Add(text);
                }
            }
            // A paged list's page button stays shut while its word is no page number.
            Action<object> hand = selected => button.IsEnabled = CommandParameters.CanHand(need, button.CommandParameter = CommandParameters.Pick(need, selected, given()));
            // Reads _selected at each refresh, so the button follows the list picked last.
            _parameterButtons.Add(() => hand(_selected));
            // Starts with no pick, so a button that needs one is shut until there is one.
            hand(null);
            return panel;
        }

        private void RefreshParameters()
        {
            foreach (Action refresh in _parameterButtons)
                refresh();
        }

        private UIElement Editor(PropertyInfo property, IEnumerable<PropertyInfo> properties)
        {
            // An opening-balance grid takes the property before any other editor.
            if (OpeningBalanceGrid.For(property) is UIElement balances)
                return balances;
            Type type = property.PropertyType;
            string path = property.Name;
            if (typeof(DataWrapperBase).IsAssignableFrom(type))
            {
                // A DataWrapper is edited through its DataValue. A wrapper that is not generic is
                // typed as object, which gets no editor, so it shows nothing.
                path += ".DataValue";
                type = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
            }
            // A DataWrapper's value counts as writable even behind a get-only property, since the
            // wrapper itself takes the edit.
            bool writable = property.CanWrite && property.GetSetMethod() != null || path.EndsWith(".DataValue");
            var binding = new Binding(path) { Mode = writable ? BindingMode.TwoWay : BindingMode.OneWay, ValidatesOnDataErrors = true };
            // What every view model carries from its base (the main window's view model, the session, the company
            // settings) is not the screen's own: the main window's view model holds the screen itself.
            bool carried = property.DeclaringType.Name.EndsWith("ViewModelBase");
            if (typeof(ViewModelBase).IsAssignableFrom(type))
            {
                if (carried)
                    return null;
                // The nested screen is shown through the template found for its type.
                var nested = new ContentControl();
                nested.SetBinding(ContentControl.ContentProperty, binding);
                return nested;
            }
            if (type == typeof(DataTable))
            {
                // A table of rows (command mode's results): its columns as they come.
                var grid = new DataGrid { MaxHeight = 300, IsReadOnly = true, AutoGenerateColumns = true };
                // Bound to the table's DefaultView, whose rows the grid lists.
                grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path + ".DefaultView") { Mode = BindingMode.OneWay });
                return grid;
            }
            // A string is IEnumerable of its characters, so it is kept out of the lists.
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                // Kept in step with the collection's current item, so the list selects one by
                // itself as it shows; that is why a pick counts only while the list has focus.
                var list = new ListBox { MaxHeight = 200, IsSynchronizedWithCurrentItem = true, ItemTemplateSelector = new ItemText() };
                list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path) { Mode = BindingMode.OneWay });
                // The list's choice goes to the view model's property that belongs to it (AccountTypes -> SelectedAccountType).
                PropertyInfo selected = ListSelection.PropertyFor(property, properties);
                // ...and starts at the value the screen holds where it holds no pick yet (an account opened for edit at its type),
                // a list with no pick as it shows (a customer at its customer type).
                if (selected != null)
                {
                    // Starts before the binding, so the binding's first read already finds the
                    // starting pick.
                    ListSelection.Start(_viewModel, property, properties);
                    list.SetBinding(Selector.SelectedItemProperty, new Binding(selected.Name) { Mode = BindingMode.TwoWay });
                }
                else
                    list.Loaded += (s, e) => list.SelectedItem = ListSelection.Start(_viewModel, property, properties) ?? list.SelectedItem;
                // The import/export screen's data-type list writes the type chosen into its routine before its fields are fetched, as the lost view's binding did.
                if (property.ReflectedType.Name == "ImportExportViewModel" && path == "RoutineDataTypes")
                {
                    list.SelectedValuePath = "Member";
                    list.SetBinding(Selector.SelectedValueProperty, new Binding("CurrentRoutine.RoutineDataType") { Mode = BindingMode.TwoWay });
                }
                // The count import's field mapping: the source column picked goes into the field's made-up-of list, as the lost view's drag did.
                if (property.ReflectedType.Name == "CSVImportViewModel" && path == "MadeUpOfItems")
                {
                    var add = new Button { Content = "Add the column picked", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2) };
                    add.Click += (s, e) =>
                    {
                        // Nothing happens when the last pick is no mapping, the list cannot be
                        // added to, or the column is already there.
                        if (_selected is DOImportExportMapping column && list.ItemsSource is IList madeUpOf && !madeUpOf.Contains(column))
                            madeUpOf.Add(column);
                    };
                    return new StackPanel { Children = { list, add } };
                }
                // ...and is what the screen's buttons hand a command that takes the item picked.
                // (Only the user's own pick: a list also selects its current item by itself when it shows.)
                Action picked = () =>
                {
                    // A list emptied to no selection keeps the earlier pick.
                    if (list.SelectedItem != null)
                        _selected = list.SelectedItem;
                    RefreshParameters();
                };
                // The user's pick also goes to the value the screen saves (FinObjectTypes -> FinObjectType, Countries -> Country).
                list.SelectionChanged += (s, e) =>
                {
                    // A change made by a binding, by the start value or by the list's own current
                    // item is no pick of the user's.
                    if (!list.IsKeyboardFocusWithin)
                        return;
                    ListSelection.Picked(_viewModel, property, properties, list.SelectedItem);
                    picked();
                };
                // Focusing a list hands its current item again, so the buttons follow the list
                // used last even without a new choice.
                list.GotKeyboardFocus += (s, e) => picked();
                return list;
            }
            // A product that no list serves is found through the product lookup.
            if (ProductFind.Serves(property, properties))
            {
                var found = new TextBlock { VerticalAlignment = VerticalAlignment.Center, MinWidth = 120 };
                found.SetBinding(TextBlock.TextProperty, new Binding(path) { Mode = BindingMode.OneWay, Converter = new DisplayTextConverter() });
                var find = new Button { Content = "Find...", Margin = new Thickness(4, 2, 2, 2) };
                find.Click += (s, e) => ProductFind.Find(_viewModel, property);
                return new StackPanel { Orientation = Orientation.Horizontal, Children = { found, find } };
            }
            UIElement value = ValueEditor(type, binding, writable);
            // A value editor comes first. A carried property gets no data-object fields.
            if (value == null && !carried)
                value = ObjectEditor(DataObjectPath.ShownAs(type, property, _viewModel), path, writable, DataObjectPath.DepthOf(property, ObjectDepth));
            return value;
        }

        private static UIElement ValueEditor(Type type, Binding binding, bool writable)
        {
            if (type == typeof(bool) || type == typeof(bool?))
            {
                var box = new CheckBox { IsEnabled = writable, VerticalAlignment = VerticalAlignment.Center };
                box.SetBinding(CheckBox.IsCheckedProperty, binding);
                return box;
            }
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (plain.IsPrimitive || plain.IsEnum || plain == typeof(string) || plain == typeof(decimal) || plain == typeof(DateTime))
            {
                var text = new TextBox { IsReadOnly = !writable };
                text.SetBinding(TextBox.TextProperty, binding);
                return text;
            }
            return null;
        }

        /// <summary>
        /// A data object's own public values as fields (its data objects in turn, to a depth), bound through the
        /// property; where a data object holds none yet (a currency's gain/loss account), a button makes a new one to fill.
        /// </summary>
        private UIElement ObjectEditor(Type type, string path, bool writable, int depth)
        {
            // Depth 0 ends the nesting. Only classes of Infusion.DataObjects are opened; any other
            // type gets no editor.
            if (depth == 0 || !type.IsClass || type.Namespace == null || !type.Namespace.StartsWith("Infusion.DataObjects"))
                return null;
            var fields = NewFieldGrid();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead))
            {
                string subPath = path + "." + property.Name;
                // A value can only be edited when every object on its path is edited.
                bool subWritable = writable && property.CanWrite && property.GetSetMethod() != null;
                var binding = new Binding(subPath) { Mode = subWritable ? BindingMode.TwoWay : BindingMode.OneWay };
                UIElement editor = ValueEditor(property.PropertyType, binding, subWritable)
                    ?? ObjectEditor(property.PropertyType, subPath, subWritable, depth - 1);
                if (editor != null)
                    AddField(fields, Words(property.Name), editor);
            }
            // An object with nothing to show gives no empty frame, so its property is left out.
            if (fields.Children.Count == 0)
                return null;
            // (Only a data object's own: one the screen holds itself is its pick or made by it.)
            if (writable && depth < ObjectDepth)
            {
                var create = new Button { Content = "New", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2), ToolTip = "A new " + Words(type.Name) + " to fill" };
                // The button shows only while the path holds null.
                create.SetBinding(VisibilityProperty, new Binding(path) { Mode = BindingMode.OneWay, Converter = new NoneHeld() });
                create.Click += (s, e) =>
                {
                    if (DataObjectPath.CreateIfNone(DataContext, path))
                    {
                        // The old buttons are dropped first; the rebuild registers its own.
                        _parameterButtons.Clear();
                        Content = Build(DataContext);
                    }
                };
                AddField(fields, string.Empty, create);
            }
            return new Border { BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = fields };
        }

        private static Grid NewFieldGrid()
        {
            var fields = new Grid { Margin = new Thickness(4) };
            fields.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 200 });
            return fields;
        }

        private static void AddField(Grid fields, string name, UIElement editor)
        {
            // The new row's index is the row count before it is added, for example 0 for the first
            // field.
            int row = fields.RowDefinitions.Count;
            fields.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var label = new Label { Content = name };
            Grid.SetRow(label, row);
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            fields.Children.Add(label);
            fields.Children.Add(editor);
        }

        /// <summary>"CustomerCode" reads "Customer Code".</summary>
        private static string Words(string name)
        {
            // "CustomerID" reads "Customer ID", and "VATRate" stays "VATRate": a space goes only
            // where a capital follows a letter that is not one.
            return string.Concat(name.Select((c, i) => i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1]) ? " " + c : c.ToString()));
        }

        /// <summary>
        /// A list item that is a screen shows through the generic view (the template the program gives every view
        /// model); any other shows its name or description rather than its type name.
        /// </summary>
        private sealed class ItemText : DataTemplateSelector
        {
            /// <summary>
            /// One template, shared by every list.
            /// </summary>
            private static readonly DataTemplate Text = MakeText();

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                // Null leaves a screen to the template found by its type.
                return item is ViewModelBase ? null : Text;
            }

            private static DataTemplate MakeText()
            {
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new DisplayTextConverter() });
                return new DataTemplate { VisualTree = text };
            }
        }

        /// <summary>Shows what only matters while no value is held.</summary>
        private sealed class NoneHeld : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Any held value, even an empty one, hides the element.
                return value == null ? Visibility.Visible : Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        private sealed class DisplayTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return DisplayText.Of(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
