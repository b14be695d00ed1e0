using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Cinch;

namespace Infusion.Desktop
{
    /// <summary>
    /// The one view of every screen: each public property of its view model as a labelled field (a DataWrapper's
    /// value, a tick box, a list, or the nested screen itself) and each command as a button.
    /// </summary>
    public class GenericView : UserControl
    {
        private static readonly string[] Hidden = { "DisplayName", "CloseActivePopUpCommand", "CloseWorkSpaceCommand" };

        public GenericView()
        {
            DataContextChanged += (s, e) => Content = e.NewValue == null ? null : Build(e.NewValue);
        }

        private static UIElement Build(object viewModel)
        {
            var fields = new Grid { Margin = new Thickness(4) };
            fields.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 200 });
            var buttons = new WrapPanel { Margin = new Thickness(4) };
            var properties = viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && !Hidden.Contains(p.Name) && !p.Name.StartsWith("_")).ToList();
            foreach (PropertyInfo property in properties)
            {
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    var button = new Button { Content = Words(property.Name.Replace("Command", string.Empty)), Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
                    button.SetBinding(Button.CommandProperty, property.Name);
                    buttons.Children.Add(button);
                    continue;
                }
                UIElement editor = Editor(property, properties);
                if (editor == null)
                    continue;
                int row = fields.RowDefinitions.Count;
                fields.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new Label { Content = Words(property.Name) };
                Grid.SetRow(label, row);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                fields.Children.Add(label);
                fields.Children.Add(editor);
            }
            return new StackPanel { Children = { fields, buttons } };
        }

        private static UIElement Editor(PropertyInfo property, IEnumerable<PropertyInfo> properties)
        {
            if (OpeningBalanceGrid.For(property) is UIElement balances)
                return balances;
            System.Type type = property.PropertyType;
            string path = property.Name;
            if (typeof(DataWrapperBase).IsAssignableFrom(type))
            {
                path += ".DataValue";
                type = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
            }
            bool writable = property.CanWrite && property.GetSetMethod() != null || path.EndsWith(".DataValue");
            var binding = new Binding(path) { Mode = writable ? BindingMode.TwoWay : BindingMode.OneWay, ValidatesOnDataErrors = true };
            if (typeof(ViewModelBase).IsAssignableFrom(type))
            {
                var nested = new ContentControl();
                nested.SetBinding(ContentControl.ContentProperty, binding);
                return nested;
            }
            if (type == typeof(bool) || type == typeof(bool?))
            {
                var box = new CheckBox { IsEnabled = writable, VerticalAlignment = VerticalAlignment.Center };
                box.SetBinding(CheckBox.IsCheckedProperty, binding);
                return box;
            }
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                var list = new ListBox { MaxHeight = 200, IsSynchronizedWithCurrentItem = true };
                list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path) { Mode = BindingMode.OneWay });
                // The list's choice goes to the view model's property of the item type (Databases -> SelectedItem).
                System.Type itemType = type.IsGenericType ? type.GetGenericArguments()[0] : null;
                PropertyInfo selected = properties.FirstOrDefault(p => p.PropertyType == itemType && p.CanWrite);
                if (selected != null)
                    list.SetBinding(Selector.SelectedItemProperty, new Binding(selected.Name) { Mode = BindingMode.TwoWay });
                return list;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(System.DateTime))
            {
                var text = new TextBox { IsReadOnly = !writable };
                text.SetBinding(TextBox.TextProperty, binding);
                return text;
            }
            return null;
        }

        /// <summary>"CustomerCode" reads "Customer Code".</summary>
        private static string Words(string name)
        {
            return string.Concat(name.Select((c, i) => i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1]) ? " " + c : c.ToString()));
        }
    }
}
