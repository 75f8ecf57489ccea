/*
 * Attached properties for a TreeView and its items. SelectedItem, two-way by default, is written
 * from the tree whenever Enabled is true and the tree's selection changes, so a bound source
 * follows the selection; SelectedItem has no change callback, so setting it does not select
 * anything in the tree. FocusOnSelect gives keyboard focus to a TreeViewItem when it becomes
 * selected. IsPartiallyExpanded is a plain two-way bool with no behavior in this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarraLia.Common.Behaviors
{
    public static class TreeViewSelection
    {
        #region SelectedItem Property

        /// <summary>
        /// Stays null until Enabled is set and the tree's selection then changes.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(TreeViewSelection),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        public static object GetSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemProperty, value);
        }

        #endregion

        #region Enabled Property

        // Using a DependencyProperty as the backing store for Enabled.  This enables animation, styling, binding, 
        // etc...
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(TreeViewSelection),
                new UIPropertyMetadata(false, (o, e) =>
                {
                    var treeView = o as TreeView;
                    if (treeView == null) return;

                    var oldValue = (bool)e.OldValue;
                    var newValue = (bool)e.NewValue;

                    // Subscribes only on a false-to-true change and unsubscribes only on
                    // true-to-false, so a tree never listens twice.
                    if (oldValue && !newValue)
                    {
                        treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
                    }

                    if (newValue && !oldValue)
                    {
                        treeView.SelectedItemChanged += treeView_SelectedItemChanged;
                    }

                }));

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        #endregion

        #region SelectedItemChanged Event

        private static void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var treeView = sender as TreeView;
            if (treeView == null)
            {
                return;
            }

            // The == on object values compares references, so the write is skipped only when the
            // very same item is already stored.
            if (treeView.SelectedItem == GetSelectedItem(treeView))
            {
                return;
            }

            SetSelectedItem(treeView, treeView.SelectedItem);
        }

        #endregion

        #region FocusOnSelect

        public static readonly DependencyProperty FocusOnSelectProperty =
            DependencyProperty.RegisterAttached("FocusOnSelect", typeof(bool), typeof(TreeViewSelection),
                new UIPropertyMetadata(false, (o, e) =>
                {
                    var tvi = o as TreeViewItem;
                    if (tvi == null) return;

                    var oldValue = (bool)e.OldValue;
                    var newValue = (bool)e.NewValue;

                    if (oldValue && !newValue)
                    {
                        tvi.Selected -= tvi_Selected;
                    }
                    else if (newValue && !oldValue)
                    {
                        tvi.Selected += tvi_Selected;
                    }

                }));

        public static bool GetFocusOnSelect(TreeViewItem obj)
        {
            return (bool)obj.GetValue(FocusOnSelectProperty);
        }

        public static void SetFocusOnSelect(TreeViewItem obj, bool value)
        {
            obj.SetValue(FocusOnSelectProperty, value);
        }

        /// <summary>
        /// Selected is a bubbling routed event, so a handler on an ancestor item also runs when a
        /// descendant item is selected. The IsSelected check keeps focus from moving to that
        /// ancestor.
        /// </summary>
        private static void tvi_Selected(object sender, RoutedEventArgs e)
        {
            var tvi = sender as TreeViewItem;
            if (tvi == null)
            {
                return;
            }

            if (tvi.IsSelected)
            {
                tvi.Focus();
            }
        }

        #endregion

        #region IsPartiallyExpanded

        /// <summary>
        /// Only stored and bound; nothing in this class reads or sets it.
        /// </summary>
        public static readonly DependencyProperty IsPartiallyExpandedProperty =
            DependencyProperty.RegisterAttached("IsPartiallyExpanded", typeof(bool), typeof(TreeViewSelection),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        public static bool GetIsPartiallyExpanded(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPartiallyExpandedProperty);
        }

        public static void SetIsPartiallyExpanded(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPartiallyExpandedProperty, value);
        }



        #endregion

    }
}
