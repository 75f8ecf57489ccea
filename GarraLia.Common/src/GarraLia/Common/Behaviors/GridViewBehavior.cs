/*
 * Attached properties that change how a ListView showing a GridView treats its columns.
 * PreventAutoResizeColumns swallows double-clicks that land on a header gripper.
 * EnableColumnStarSizeProperty gives each column whose StarWidth is a star length a Width driven
 * by a MultiBinding over that StarWidth, the ListView's ActualWidth and its ScrollMarginWidth. A
 * per-ListView ColumnsWatcher refreshes those bindings when a non-star column's ActualWidth
 * changes, and the Loaded and Unloaded handlers rebuild or tear down the watcher and the bindings
 * together. CollapseableColumn, set on a GridViewColumnHeader, makes the column's width follow the
 * header's visibility.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GarraLia.Common.Utils;
using GarraLia.Common.Utils.Extensions;

namespace GarraLia.Common.Behaviors
{
    public static class GridViewBehavior
    {
        #region PreventAutoResizeColumns property

        /// <summary>
        /// Set on a ListView; while true, a preview double-click handler on the ListView marks
        /// double-clicks on a header gripper as handled.
        /// </summary>
        public static readonly DependencyProperty PreventAutoResizeColumnsProperty = DependencyProperty.RegisterAttached("PreventAutoResizeColumns",
                typeof(bool), typeof(GridViewBehavior), new UIPropertyMetadata(false, PreventAutoResizeColumnsChanged));

        [AttachedPropertyBrowsableForType(typeof(ListView))]
        public static bool GetPreventAutoResizeColumns(ListView obj)
        {
            return (bool)obj.GetValue(PreventAutoResizeColumnsProperty);
        }

        public static void SetPreventAutoResizeColumns(ListView obj, bool value)
        {
            obj.SetValue(PreventAutoResizeColumnsProperty, value);
        }

        /// <summary>
        /// Adds the handler only on a false-to-true change and removes it only on true-to-false, so
        /// each ListView holds it once. Removal finds the handler because two delegates for the
        /// same static method compare equal.
        /// </summary>
        private static void PreventAutoResizeColumnsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var listView = o as ListView;
            if (listView == null) return;

            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;

            if (oldValue && !newValue)
            {
                listView.RemoveHandler(Control.PreviewMouseDoubleClickEvent, (MouseButtonEventHandler)OnPreviewMouseDoubleClick);
            }
            else if (newValue && !oldValue)
            {
                listView.AddHandler(Control.PreviewMouseDoubleClickEvent, (MouseButtonEventHandler)OnPreviewMouseDoubleClick);
            }
        }

        private const string GripperPartName = "PART_HeaderGripper";

        /// <summary>
        /// Only double-clicks that start on a gripper, or on an element inside one, are marked
        /// handled; double-clicks anywhere else in the ListView pass through untouched.
        /// </summary>
        private static void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element != null && IsChildOfGripper(element))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element looking for a Thumb with the gripper
        /// part name. The walk ends with false at the root, or at the first ancestor that is not a
        /// FrameworkElement.
        /// </summary>
        private static bool IsChildOfGripper(FrameworkElement element)
        {
            while (element != null)
            {
                if ((element is Thumb) && (element.Name == GripperPartName))
                {
                    return true;
                }
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return false;
        }

        #endregion // PreventAutoResizeColumns

        #region EnableColumnStarSizeProperty property

        /// <summary>
        /// Set on a ListView to switch star sizing on or off for its GridView columns; individual
        /// columns opt in through StarWidth.
        /// </summary>
        public static readonly DependencyProperty EnableColumnStarSizePropertyProperty = DependencyProperty.RegisterAttached("EnableColumnStarSizeProperty",
                typeof(bool), typeof(GridViewBehavior), new UIPropertyMetadata(false, EnableColumnStarSizePropertyChanged));

        [AttachedPropertyBrowsableForType(typeof(ListView))]
        public static bool GetEnableColumnStarSizeProperty(ListView obj)
        {
            return (bool)obj.GetValue(EnableColumnStarSizePropertyProperty);
        }

        public static void SetEnableColumnStarSizeProperty(ListView obj, bool value)
        {
            obj.SetValue(EnableColumnStarSizePropertyProperty, value);
        }

        /// <summary>
        /// Requested size of a GridViewColumn under star sizing. Only columns whose value is a star
        /// length when the bindings are built get a Width binding; the default Auto leaves a column
        /// out.
        /// </summary>
        public static readonly DependencyProperty StarWidthProperty = DependencyProperty.RegisterAttached("StarWidth",
            typeof(GridLength), typeof(GridViewBehavior), new UIPropertyMetadata(GridLength.Auto));

        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static GridLength GetStarWidth(GridViewColumn obj)
        {
            return (GridLength)obj.GetValue(StarWidthProperty);
        }

        public static void SetStarWidth(GridViewColumn obj, GridLength value)
        {
            obj.SetValue(StarWidthProperty, value);
        }

        /// <summary>
        /// Pixels subtracted from every star column's computed width, defaulting to 0. It is one of
        /// the three binding sources, so changing it resizes the star columns at once.
        /// </summary>
        public static readonly DependencyProperty ScrollMarginWidthProperty = DependencyProperty.RegisterAttached("ScrollMarginWidth",
            typeof(double), typeof(GridViewBehavior), new UIPropertyMetadata(0.0));

        [AttachedPropertyBrowsableForType(typeof(ListView))]
        public static double GetScrollMarginWidth(ListView obj)
        {
            return (double)obj.GetValue(ScrollMarginWidthProperty);
        }

        public static void SetScrollMarginWidth(ListView obj, double value)
        {
            obj.SetValue(ScrollMarginWidthProperty, value);
        }

        /// <summary>
        /// Meant for a GridViewColumnHeader; the change callback ignores every other element type.
        /// </summary>
        public static readonly DependencyProperty CollapseableColumnProperty = DependencyProperty.RegisterAttached("CollapseableColumn",
            typeof(bool), typeof(GridViewBehavior), new UIPropertyMetadata(false, OnCollapseableColumnChanged));

        public static bool GetCollapseableColumn(DependencyObject d)
        {
            return (bool)d.GetValue(CollapseableColumnProperty);
        }

        public static void SetCollapseableColumn(DependencyObject d, bool value)
        {
            d.SetValue(CollapseableColumnProperty, value);
        }

        private static ColumnsWatcher GetColumnsWatcher(DependencyObject obj)
        {
            return (ColumnsWatcher)obj.GetValue(ColumnsWatcherProperty);
        }

        private static void SetColumnsWatcher(DependencyObject obj, ColumnsWatcher value)
        {
            obj.SetValue(ColumnsWatcherProperty, value);
        }

        /// <summary>
        /// Private per-ListView slot for the ColumnsWatcher. Null means star bindings are not set
        /// up, which is how listView_Loaded decides whether to rebind.
        /// </summary>
        private static readonly DependencyProperty ColumnsWatcherProperty = DependencyProperty.RegisterAttached("ColumnsWatcher",
            typeof(ColumnsWatcher), typeof(GridViewBehavior), new UIPropertyMetadata(null));

        /// <summary>
        /// Provides a solution for columns with star width sizes.
        /// 
        /// Features:
        /// - When resizing columns star sizes are taken into account as appropriate.
        /// - Automatically works with programmatically modified columns.
        /// - No special syntax needed in existing code.
        /// - Star columns are resized when ListView is resized.
        /// </summary>
        private static void EnableColumnStarSizePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var listView = o as ListView;
            if (listView == null) return;

            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;

            // Disabling also drops the Loaded and Unloaded handlers.
            if (oldValue && !newValue)
            {
                // Detach columns width bidning.
                listView.DoWhenLoaded(UnbindColumnsWidth);
                listView.Unloaded -= listView_Unloaded;
                listView.Loaded -= listView_Loaded;

            }
            else if (newValue && !oldValue)
            {
                // Attach columns width binding.
                listView.DoWhenLoaded(BindColumnsWidth);
                // Unloading removes the watcher and the star bindings; a later load restores them.
                listView.Unloaded += listView_Unloaded;
                listView.Loaded += listView_Loaded;
            }
        }

        /// <summary>
        /// Runs on every load. The null check skips rebinding when the first BindColumnsWidth
        /// already created a watcher, and rebinds after an unload removed it, so a second watcher
        /// is not stacked on the first.
        /// </summary>
        private static void listView_Loaded(object sender, RoutedEventArgs e)
        {
            var listView = (ListView)sender;
            if (GetColumnsWatcher(listView) == null)
            {
                BindColumnsWidth(listView);
            }
        }

        private static void listView_Unloaded(object sender, RoutedEventArgs e)
        {
            UnbindColumnsWidth((ListView)sender);
        }

        /// <summary>
        /// Reverses BindColumnsWidth: the watcher is disposed first, then the Width binding of each
        /// column that is currently a star column is cleared. Does nothing when the view is not a
        /// GridView.
        /// </summary>
        private static void UnbindColumnsWidth(ListView listView)
        {
            var gridView = listView.View as GridView;
            if (gridView == null)
            {
                return;
            }

            RemoveColumnsWatcher(listView);

            // remove all star length columns bindings
            foreach (var col in gridView.Columns.Where(c => GetStarWidth(c).IsStar))
            {
                ClearWidthBinding(col);
            }
        }

        /// <summary>
        /// Creates the watcher, then binds each column whose StarWidth is a star length at this
        /// moment. Does nothing when the view is not a GridView.
        /// </summary>
        private static void BindColumnsWidth(ListView listView)
        {
            var gridView = listView.View as GridView;
            if (gridView == null)
            {
                return;
            }

            SetColumnsWatcher(listView);

            // Add valid star length columns bindings
            foreach (var col in gridView.Columns.Where(c => GetStarWidth(c).IsStar))
            {
                SetWidthBinding(col, listView);
            }
        }

        private static void SetColumnsWatcher(ListView listView)
        {
            var watcher = new ColumnsWatcher(((GridView)listView.View).Columns);
            SetColumnsWatcher(listView, watcher);
        }

        private static void RemoveColumnsWatcher(ListView listView)
        {
            var watcher = GetColumnsWatcher(listView);
            if (watcher == null)
            {
                return;
            }

            watcher.Dispose();
            SetColumnsWatcher(listView, null);
        }

        /// <summary>
        /// Computes one star column's Width from the three bound values. The ListView is kept so
        /// the converter can reach the GridView's current columns, which are not binding sources.
        /// </summary>
        private class ColumnStarSizeConverter : IMultiValueConverter
        {
            private readonly ListView _listView;

            public ColumnStarSizeConverter(ListView listView)
            {
                _listView = listView;
            }

            #region IMultiValueConverter Members

            /// <summary>
            /// Returns Binding.DoNothing, keeping the column's current width, when the values have
            /// unexpected types, the view is no longer a GridView, the non-star columns already
            /// take more than the ListView's width, or the star values sum to zero.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
            {
                // values[0] is StarWidth(GridLength)
                // values[1] is ListView's ActualWidth
                // values[2] is ScrollMarginWidth

                if (values.Length == 3 &&
                    values[0] is GridLength &&
                    values[1] is double && values[2] is double &&
                    _listView.View is GridView)
                {
                    var gridView = (GridView)_listView.View;
                    var starWidth = (GridLength)values[0];
                    var listViewWidth = (double)values[1];
                    var scrollMarginWidth = (double)values[2];

                    // Handle Auto - fill as needed.
                    if (starWidth.IsAuto)
                    {
                        // NaN lets the column size itself, since GridViewColumn treats a NaN Width
                        // as automatic.
                        return double.NaN;
                    }

                    // Handle absolute widths.
                    if (starWidth.IsAbsolute)
                    {
                        // Reached when a bound column's StarWidth has since become a pixel length;
                        // StarWidth is itself a binding source, so such a change arrives here.
                        return starWidth.Value;
                    }

                    // Handle star widths
                    double totalWidth = gridView.Columns.Where(c => !GetStarWidth(c).IsStar)
                                                        .Sum(c => c.ActualWidth);

                    // Sums the star values of every star column, this one included, so each
                    // column's share is its own value divided by this total.
                    var allLengths = gridView.Columns.Select(c => GetStarWidth(c)).Where(len => len.IsStar);
                    var totalStarPortion = allLengths.Sum(len => len.Value);

                    var remainWidth = listViewWidth - totalWidth;

                    if (remainWidth >= 0 && totalStarPortion != 0)
                    {
                        // Example: ListView 500 wide, non-star columns of 100 and 50, star columns
                        // 1* and 2*, margin 20. remainWidth is 350 and totalStarPortion 3, so the
                        // 2* column gets 350 × 2/3 − 20 ≈ 213.3 and the 1* column 350 × 1/3 − 20 ≈
                        // 96.7. The margin is taken from each star column, not split among them.
                        return (remainWidth * (starWidth.Value / totalStarPortion)) - scrollMarginWidth;
                    }
                }

                return Binding.DoNothing;
            }

            public object[] ConvertBack(object value, Type[] targetTypes,
                                        object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            #endregion
        }

        /// <summary>
        /// The MultiBinding's values arrive in the order the converter indexes them: StarWidth,
        /// ListView ActualWidth, ScrollMarginWidth. A change to any of the three recomputes the
        /// width; other columns' widths are not sources, which is why ColumnsWatcher refreshes
        /// these bindings by hand.
        /// </summary>
        private static void SetWidthBinding(GridViewColumn column, ListView listView)
        {
            var widthPropertyBinding = new Binding
            {
                Source = column,
                Path = new PropertyPath(StarWidthProperty)
            };

            var actualWidthPropertyBinding = new Binding
            {
                Source = listView,
                Path = new PropertyPath(ListView.ActualWidthProperty)
            };

            var scrollMarginWidthPropertyBinding = new Binding
            {
                Source = listView,
                Path = new PropertyPath(ScrollMarginWidthProperty)
            };

            var multiBinding = new MultiBinding();
            multiBinding.Bindings.Add(widthPropertyBinding);
            multiBinding.Bindings.Add(actualWidthPropertyBinding);
            multiBinding.Bindings.Add(scrollMarginWidthPropertyBinding);

            multiBinding.Converter = new ColumnStarSizeConverter(listView);

            BindingOperations.SetBinding(column, GridViewColumn.WidthProperty, multiBinding);
        }

        private static void ClearWidthBinding(GridViewColumn column)
        {
            BindingOperations.ClearBinding(column, GridViewColumn.WidthProperty);
        }

        /// <summary>
        /// Subscribes to property changes of the columns through ObservableCollectionItemWatcher
        /// and, when a non-star column's ActualWidth changes, makes every star column's Width
        /// binding recompute. Dispose detaches it from the columns.
        /// </summary>
        private class ColumnsWatcher : IDisposable
        {
            readonly GridViewColumnCollection _columns;
            readonly ObservableCollectionItemWatcher _watcher;

            public ColumnsWatcher(GridViewColumnCollection columns)
            {
                _columns = columns;
                _watcher = new ObservableCollectionItemWatcher(columns);
                _watcher.PropertyChanged += _watcher_PropertyChanged;
            }

            void _watcher_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                var column = sender as GridViewColumn;
                // Star columns are skipped: their widths come from the bindings, and reacting to
                // them would only refresh the bindings that just produced them.
                if (column == null || GetStarWidth(column).IsStar)
                {
                    return;
                }

                if (e.PropertyName == "ActualWidth")
                {
                    UpdateStarWidthBindings();
                }
            }

            private void UpdateStarWidthBindings()
            {
                foreach (var col in _columns.Where(c => GetStarWidth(c).IsStar))
                {
                    // Star columns without a Width binding return null here and are skipped.
                    var bindingExpr = BindingOperations.GetBindingExpressionBase(col, GridViewColumn.WidthProperty);
                    if (bindingExpr != null)
                    {
                        bindingExpr.UpdateTarget();
                    }
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                _watcher.PropertyChanged -= _watcher_PropertyChanged;
                _watcher.Dispose();
            }

            #endregion
        }

        #endregion // EnableColumnStarSizeProperty

        #region Collapseable columns

        /// <summary>
        /// Hooks IsVisibleChanged on the header so its column's width follows the header's
        /// visibility.
        /// </summary>
        private static void OnCollapseableColumnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var header = sender as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }
            header.IsVisibleChanged += AdjustWidth;
        }

        private static void AdjustWidth(object sender, DependencyPropertyChangedEventArgs e)
        {
            var header = sender as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }

            // Collapsed gives the column width 0; Visible and Hidden both give NaN, which returns
            // the column to automatic sizing.
            if (header.Visibility == Visibility.Collapsed)
            {
                header.Column.Width = 0;
            }
            else
            {
                header.Column.Width = double.NaN;
            }
        }

        #endregion
    }
}
