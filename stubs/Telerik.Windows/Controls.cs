// Stand-in for the control suite's WPF controls (namespace Telerik.Windows.Controls): plain controls
// derived from the WPF ones, with only the members the views and their code-behind use. The grid keeps
// its selection in SelectedItems, builds one row per item and one cell per column, filters on a
// column's distinct values and raises Deleting on the Delete key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows
{
    /// <summary>Routed event data of the suite's controls.</summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}

namespace Telerik.Windows.Controls
{
    /// <summary>Selection change of a data control: the items added to and removed from SelectedItems.</summary>
    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList<object> removedItems, IList<object> addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    /// <summary>Raised before the grid removes the selected rows; Cancel keeps them.</summary>
    public class GridViewDeletingEventArgs : EventArgs
    {
        public GridViewDeletingEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>Visibility change of a grid part such as the search panel.</summary>
    public class VisibilityChangedEventArgs : EventArgs
    {
        public VisibilityChangedEventArgs(Visibility newValue)
        {
            NewValue = newValue;
        }

        public Visibility NewValue { get; }
    }

    /// <summary>Items control whose selection is the SelectedItems collection; SelectedItem, bindable two-way,
    /// follows its first item.</summary>
    public class DataControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(DataControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DataControl)d).Select(e.NewValue)));

        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        private bool selecting;

        public DataControl()
        {
            selectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public ObservableCollection<object> SelectedItems => selectedItems;

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private void Select(object value)
        {
            if (selecting)
            {
                return;
            }
            selecting = true;
            try
            {
                if (!(selectedItems.Count == 1 && Equals(selectedItems[0], value)))
                {
                    selectedItems.Clear();
                    if (value != null)
                    {
                        selectedItems.Add(value);
                    }
                }
                SetCurrentValue(SelectedItemProperty, value);
            }
            finally
            {
                selecting = false;
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList<object> removed = e.Action == NotifyCollectionChangedAction.Reset
                ? new List<object>()
                : (e.OldItems?.Cast<object>().ToList() ?? new List<object>());
            IList<object> added = e.NewItems?.Cast<object>().ToList() ?? new List<object>();
            foreach (GridViewRow row in RowsOf(this))
            {
                row.RefreshSelection();
            }
            if (!selecting)
            {
                selecting = true;
                SetCurrentValue(SelectedItemProperty, selectedItems.Count > 0 ? selectedItems[0] : null);
                selecting = false;
            }
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(removed, added));
        }

        internal void SelectFromRow(object item)
        {
            bool extend = SelectionMode != SelectionMode.Single
                && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            if (!extend)
            {
                Select(item);
            }
            else if (selectedItems.Contains(item))
            {
                selectedItems.Remove(item);
            }
            else
            {
                selectedItems.Add(item);
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GridViewRow;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((GridViewRow)element).Attach(this, item);
        }

        internal virtual IEnumerable<GridViewColumn> VisibleColumns => Enumerable.Empty<GridViewColumn>();

        private static IEnumerable<GridViewRow> RowsOf(DataControl control)
        {
            foreach (object item in control.Items)
            {
                if (control.ItemContainerGenerator.ContainerFromItem(item) is GridViewRow row)
                {
                    yield return row;
                }
            }
        }
    }

    /// <summary>Grid of rows and columns.</summary>
    public class RadGridView : DataControl
    {
        private readonly ObservableCollection<GridViewColumn> columns = new ObservableCollection<GridViewColumn>();

        public RadGridView()
        {
            columns.CollectionChanged += (s, e) =>
            {
                foreach (GridViewColumn column in columns)
                {
                    column.Owner = this;
                }
            };
        }

        public event EventHandler<GridViewDeletingEventArgs> Deleting;

        /// <summary>
        /// This event is declared but never raised in this stub. The real RadGridView raises it
        /// when its search panel is shown or hidden.
        /// </summary>
        public event EventHandler<VisibilityChangedEventArgs> SearchPanelVisibilityChanged;

        public ObservableCollection<GridViewColumn> Columns => columns;

        /// <summary>
        /// This value is only stored, and the stub never creates columns. A grid here shows only
        /// the columns added to Columns, whereas the real RadGridView generates one column per item
        /// property when this is true.
        /// </summary>
        public bool AutoGenerateColumns { get; set; } = true;

        public bool IsReadOnly { get; set; }

        internal override IEnumerable<GridViewColumn> VisibleColumns => columns;

        /// <summary>Applies the distinct-value filters of every column to the shown items.</summary>
        internal void ApplyFilters()
        {
            List<GridViewDataColumn> filtered = columns.OfType<GridViewDataColumn>().Where(c => c.HasActiveFilter).ToList();
            Items.Filter = filtered.Count == 0 ? null : (Predicate<object>)(item => filtered.All(c => c.PassesFilter(item)));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key != Key.Delete || IsReadOnly || SelectedItems.Count == 0)
            {
                return;
            }
            List<object> items = SelectedItems.ToList();
            GridViewDeletingEventArgs args = new GridViewDeletingEventArgs(items);
            Deleting?.Invoke(this, args);
            if (args.Cancel || !(ItemsSource is IList list) || list.IsReadOnly || list.IsFixedSize)
            {
                return;
            }
            SelectedItems.Clear();
            foreach (object item in items)
            {
                list.Remove(item);
            }
            e.Handled = true;
        }
    }

    /// <summary>Grid column: header and cell template.</summary>
    public class GridViewColumn : DependencyObject
    {
        public object Header { get; set; }

        public DataTemplate CellTemplate { get; set; }

        internal RadGridView Owner { get; set; }

        internal virtual FrameworkElement CreateCellContent(object item)
        {
            return new ContentPresenter { Content = item, ContentTemplate = CellTemplate };
        }
    }

    /// <summary>Grid column showing one member of the row item, with an optional distinct-value filter.</summary>
    public class GridViewDataColumn : GridViewColumn
    {
        private ColumnFilterDescriptor filter;

        public Binding DataMemberBinding { get; set; }

        public IColumnFilterDescriptor ColumnFilterDescriptor => filter ?? (filter = new ColumnFilterDescriptor(this));

        internal bool HasActiveFilter => filter != null && filter.IsActive;

        internal object ReadValue(object item)
        {
            string path = DataMemberBinding?.Path?.Path;
            if (item == null || string.IsNullOrEmpty(path))
            {
                return item;
            }
            object value = item;
            foreach (string part in path.Split('.'))
            {
                if (value == null)
                {
                    return null;
                }
                value = value.GetType().GetProperty(part)?.GetValue(value);
            }
            return value;
        }

        internal bool PassesFilter(object item)
        {
            return filter.Accepts(ReadValue(item));
        }

        internal override FrameworkElement CreateCellContent(object item)
        {
            if (CellTemplate != null || DataMemberBinding == null)
            {
                return base.CreateCellContent(item);
            }
            TextBlock text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, new Binding(DataMemberBinding.Path.Path) { Source = item, Mode = BindingMode.OneWay });
            return text;
        }
    }

    /// <summary>Row of a data control; IsSelected reads and sets the owner's selection.</summary>
    public class RadRowItem : ContentControl
    {
        public object Item { get; internal set; }

        internal DataControl Owner { get; set; }

        public bool IsSelected
        {
            get { return Owner != null && Owner.SelectedItems.Contains(Item); }
            set
            {
                if (Owner == null || value == IsSelected)
                {
                    return;
                }
                if (value)
                {
                    Owner.SelectedItems.Add(Item);
                }
                else
                {
                    Owner.SelectedItems.Remove(Item);
                }
            }
        }

        internal void RefreshSelection()
        {
            Background = IsSelected ? SystemColors.HighlightBrush : Brushes.Transparent;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Owner?.SelectFromRow(Item);
        }
    }

    /// <summary>Tab control.</summary>
    public class RadTabControl : TabControl
    {
    }

    /// <summary>Tab of a tab control.</summary>
    public class RadTabItem : TabItem
    {
    }

    /// <summary>Combo box.</summary>
    public class RadComboBox : ComboBox
    {
    }

    /// <summary>Push button.</summary>
    public class RadButton : Button
    {
    }

    /// <summary>Toggle button.</summary>
    public class RadToggleButton : ToggleButton
    {
    }

    /// <summary>Shows its content, disabled while IsBusy is set.</summary>
    public class RadBusyIndicator : ContentControl
    {
        /// <summary>
        /// In this stub, IsBusy only disables the content. The real RadBusyIndicator also shows its
        /// busy indicator over the content.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", typeof(bool), typeof(RadBusyIndicator),
            new PropertyMetadata(false, (d, e) => ((RadBusyIndicator)d).IsEnabled = !(bool)e.NewValue));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }

    /// <summary>Context menu that remembers the element it was opened on.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        private DependencyObject clickedSource;

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && e.NewValue is RadContextMenu menu)
            {
                element.ContextMenu = menu;
                element.PreviewMouseRightButtonDown += (s, a) => menu.clickedSource = a.OriginalSource as DependencyObject;
            }
        }

        /// <summary>The element of type T that holds the element the menu was opened on, or null.</summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            return clickedSource as T ?? clickedSource?.ParentOfType<T>();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadMenuItem || base.IsItemItsOwnContainerOverride(item);
        }
    }

    /// <summary>Menu entry raising Click when pressed; closes the menu that holds it.</summary>
    public class RadMenuItem : HeaderedItemsControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(RadMenuItem));

        private static readonly ControlTemplate HeaderTemplate = CreateHeaderTemplate();

        public RadMenuItem()
        {
            Template = HeaderTemplate;
        }

        public event RadRoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
            ContextMenu menu = this.ParentOfType<ContextMenu>();
            if (menu != null)
            {
                menu.IsOpen = false;
            }
            e.Handled = true;
        }

        private static ControlTemplate CreateHeaderTemplate()
        {
            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            presenter.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 3, 6, 3));
            return new ControlTemplate(typeof(RadMenuItem)) { VisualTree = presenter };
        }
    }

    /// <summary>Walks up the visual (or logical) tree.</summary>
    public static class ParentOfTypeExtensions
    {
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element == null ? null : Parent(element);
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }
                current = Parent(current);
            }
            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }

    /// <summary>Command running a delegate, with an optional can-execute test.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public DelegateCommand(Action<object> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void InvalidateCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
