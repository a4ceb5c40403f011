// Stand-in for the control suite's grid parts (namespace Telerik.Windows.Controls.GridView): the row
// and cell containers a grid builds for its items, and the column's distinct-value filter.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>Row container: one cell per column of its grid, or one cell holding the item.</summary>
    public class GridViewRow : RadRowItem
    {
        internal void Attach(DataControl owner, object item)
        {
            Owner = owner;
            Item = item;
            DataContext = item;
            StackPanel cells = new StackPanel { Orientation = Orientation.Horizontal };
            List<GridViewColumn> columns = owner.VisibleColumns.ToList();
            if (columns.Count == 0)
            {
                cells.Children.Add(new GridViewCell(this, null) { Content = item });
            }
            foreach (GridViewColumn column in columns)
            {
                cells.Children.Add(new GridViewCell(this, column) { Content = column.CreateCellContent(item) });
            }
            Content = cells;
            RefreshSelection();
        }
    }

    /// <summary>Cell of a grid row.</summary>
    public class GridViewCell : ContentControl
    {
        public GridViewCell()
        {
        }

        internal GridViewCell(GridViewRow row, GridViewColumn column)
        {
            ParentRow = row;
            Column = column;
            Padding = new Thickness(4, 1, 4, 1);
        }

        public GridViewRow ParentRow { get; private set; }

        public GridViewColumn Column { get; private set; }
    }

    /// <summary>Filter of a grid column.</summary>
    public interface IColumnFilterDescriptor
    {
        IDistinctValuesFilterDescriptor DistinctFilter { get; }

        void Clear();
    }

    /// <summary>Keeps the rows whose column value is one of the distinct values added.</summary>
    public interface IDistinctValuesFilterDescriptor
    {
        void AddDistinctValue(object value);
    }

    internal class ColumnFilterDescriptor : IColumnFilterDescriptor, IDistinctValuesFilterDescriptor
    {
        private readonly GridViewDataColumn column;
        private readonly List<object> values = new List<object>();

        public ColumnFilterDescriptor(GridViewDataColumn column)
        {
            this.column = column;
        }

        public IDistinctValuesFilterDescriptor DistinctFilter => this;

        internal bool IsActive => values.Count > 0;

        public void AddDistinctValue(object value)
        {
            if (!values.Contains(value))
            {
                values.Add(value);
                column.Owner?.ApplyFilters();
            }
        }

        public void Clear()
        {
            values.Clear();
            column.Owner?.ApplyFilters();
        }

        internal bool Accepts(object value)
        {
            return values.Any(v => Equals(v, value));
        }
    }
}
