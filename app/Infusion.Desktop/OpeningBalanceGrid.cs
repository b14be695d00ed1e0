using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Infusion.DataObjects.Financials;

namespace Infusion.Desktop
{
    /// <summary>
    /// The balance grid of the opening-balance screens (EnterOpeningYearBalances, EnterOpeningConversionBalances): each
    /// account's new balance (AdjustedOpeningBalance) is edited in place and, as the lost grid did, once the edit is
    /// committed the screen's CreateOpenBalanceJournal / CreateOpenConversionJournal is called with the row, the new
    /// value and the old one.
    /// </summary>
    internal static class OpeningBalanceGrid
    {
        private static readonly string[] JournalMethods = { "CreateOpenBalanceJournal", "CreateOpenConversionJournal" };

        /// <summary>The grid for a list of accounts on a screen that journals their balances; null for any other property.</summary>
        public static UIElement For(PropertyInfo property)
        {
            Type[] parameters = { typeof(DOFinAccountGLResult), typeof(double), typeof(double) };
            MethodInfo journal = JournalMethods.Select(name => property.ReflectedType.GetMethod(name, parameters)).FirstOrDefault(m => m != null);
            if (journal == null || !typeof(IEnumerable<DOFinAccountGLResult>).IsAssignableFrom(property.PropertyType))
                return null;

            var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, MaxHeight = 400 };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
            if (property.ReflectedType.GetProperty("SelectedAccount") != null)
                grid.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("SelectedAccount") { Mode = BindingMode.TwoWay });
            if (property.ReflectedType.GetProperty("IsReadOnly") != null)
                grid.SetBinding(DataGrid.IsReadOnlyProperty, new Binding("IsReadOnly") { Mode = BindingMode.OneWay });
            grid.Columns.Add(new DataGridTextColumn { Header = "Code", Binding = new Binding("AccountCode"), IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding("Name"), IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = "Balance", Binding = new Binding("OpeningBalance") { StringFormat = "N2" }, IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = "New Balance", Binding = new Binding("AdjustedOpeningBalance") { Mode = BindingMode.TwoWay, StringFormat = "N2" } });

            double oldValue = 0;
            grid.BeginningEdit += (s, e) => oldValue = ((DOFinAccountGLResult)e.Row.Item).AdjustedOpeningBalance;
            grid.CellEditEnding += (s, e) =>
            {
                if (e.EditAction != DataGridEditAction.Commit)
                    return;
                var row = (DOFinAccountGLResult)e.Row.Item;
                double old = oldValue;
                // The cell's binding writes the new value after this event: the journal is made once it has.
                grid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (row.AdjustedOpeningBalance != old)
                        journal.Invoke(grid.DataContext, new object[] { row, row.AdjustedOpeningBalance, old });
                }), DispatcherPriority.Background);
            };
            return grid;
        }
    }
}
