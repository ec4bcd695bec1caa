// Stand-in for DevExpress.Xpf.Grid and DevExpress.Xpf.Editors (DevExpress is licensed and not served here):
// only the members that UAClient calls. It holds values and draws nothing.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Xpf.Core.ConditionalFormatting;

namespace DevExpress.Xpf.Grid
{
    public class GridControl : Control
    {
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public TableView View { get; set; }
        public object ItemsSource { get; set; }
        public bool ShowLoadingPanel { get; set; }

        /// <summary>
        /// Never raised in this stub, whereas the real grid raises it as cells are displayed.
        /// </summary>
        public event EventHandler<CustomColumnDisplayTextEventArgs> CustomColumnDisplayText;

        /// <summary>
        /// Reads the item at that position of the source list by reflection. Real row handles
        /// follow the grid's sorting and grouping, which this stub ignores.
        /// </summary>
        public object GetCellValue(int rowHandle, string fieldName)
        {
            var rows = (ItemsSource is RealTimeSource source ? source.DataSource : ItemsSource) as IList;
            if (rows == null || rowHandle < 0 || rowHandle >= rows.Count)
            {
                return null;
            }
            return rows[rowHandle]?.GetType().GetProperty(fieldName)?.GetValue(rows[rowHandle]);
        }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(c => c.FieldName == fieldName); }
        }
    }

    public class GridColumn
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
        public bool Visible { get; set; } = true;
        public DataTemplate CellTemplate { get; set; }
    }

    public class TableView
    {
        public bool AutoWidth { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool AllowEditing { get; set; }
        public bool EnableSelectedRowAppearance { get; set; }
        public Style RowStyle { get; set; }
        public ObservableCollection<FormatConditionBase> FormatConditions { get; } = new ObservableCollection<FormatConditionBase>();
    }

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public GridColumn Column { get; set; }
        public int RowHandle { get; set; }
        public string DisplayText { get; set; }
    }
}

namespace DevExpress.Xpf.Editors
{
    public class HyperlinkEdit : Control
    {
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(HyperlinkEdit));

        public static readonly RoutedEvent RequestNavigationEvent =
            EventManager.RegisterRoutedEvent(nameof(RequestNavigation), RoutingStrategy.Bubble, typeof(EventHandler<HyperlinkEditRequestNavigationEventArgs>), typeof(HyperlinkEdit));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Never raised in this stub, whereas the real editor raises it when the link is clicked.
        /// </summary>
        public event EventHandler<HyperlinkEditRequestNavigationEventArgs> RequestNavigation
        {
            add { AddHandler(RequestNavigationEvent, value); }
            remove { RemoveHandler(RequestNavigationEvent, value); }
        }
    }

    public class HyperlinkEditRequestNavigationEventArgs : RoutedEventArgs
    {
    }
}
