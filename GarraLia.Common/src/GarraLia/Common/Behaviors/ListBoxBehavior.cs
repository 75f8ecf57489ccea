/*
 * Adds two attached bool properties for ListBox. BringFirstItemIntoView watches ItemsSource
 * through a shared static DependencyPropertyDescriptor and scrolls to the first item whenever the
 * source is replaced. That hook is dropped on Unloaded and restored on the next Loaded if the
 * property is still true. NotUnselectable hooks SelectionChanged and reselects the last item when
 * a change would leave nothing selected.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GarraLia.Common.Behaviors
{
    public static class ListBoxBehavior
    {
        #region BringFirstItemIntoView Attached Property

        public static readonly DependencyProperty BringFirstItemIntoViewProperty =
            DependencyProperty.RegisterAttached("BringFirstItemIntoView", typeof (bool),
                typeof (ListBoxBehavior), new UIPropertyMetadata(false, BringFirstItemIntoViewChanged));

        public static bool GetBringFirstItemIntoView(DependencyObject obj)
        {
            return (bool) obj.GetValue(BringFirstItemIntoViewProperty);
        }

        public static void SetBringFirstItemIntoView(DependencyObject obj, bool value)
        {
            obj.SetValue(BringFirstItemIntoViewProperty, value);
        }

        /// <summary>
        /// One descriptor is shared by all list boxes, while handlers are registered per instance.
        /// Each AddValueChanged therefore has to be matched by a RemoveValueChanged so the list box
        /// is not left referenced.
        /// </summary>
        private static readonly DependencyPropertyDescriptor _itemsSourceDescriptor
            = DependencyPropertyDescriptor.FromProperty(
                ItemsControl.ItemsSourceProperty, typeof (ItemsControl));

        private static void BringFirstItemIntoViewChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            var listBox = o as ListBox;
            if (listBox == null) return;

            var oldValue = (bool) e.OldValue;
            var newValue = (bool) e.NewValue;

            listBox.Unloaded += OnUnloaded;

            if (oldValue && !newValue)
            {
                _itemsSourceDescriptor.RemoveValueChanged(listBox, ItemsSourceChanged);
            }
            else if (!oldValue && newValue)
            {
                _itemsSourceDescriptor.AddValueChanged(listBox, ItemsSourceChanged);
            }
        }

        /// <summary>
        /// Detaches the descriptor hook and this handler, then arms OnLoaded. Removing before
        /// adding keeps one Loaded subscription across repeated unloads.
        /// </summary>
        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox != null)
            {
                listBox.Unloaded -= OnUnloaded;
                _itemsSourceDescriptor.RemoveValueChanged(listBox, ItemsSourceChanged);
                listBox.Loaded -= OnLoaded;
                listBox.Loaded += OnLoaded;
            }
        }

        /// <summary>
        /// Runs once per load and unhooks itself. It re-registers only if the property is still
        /// true, removing first so that no handler is doubled.
        /// </summary>
        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null) return;

            listBox.Loaded -= OnLoaded;
            if (GetBringFirstItemIntoView(listBox))
            {
                _itemsSourceDescriptor.RemoveValueChanged(listBox, ItemsSourceChanged);
                _itemsSourceDescriptor.AddValueChanged(listBox, ItemsSourceChanged);
                listBox.Unloaded -= OnUnloaded;
                listBox.Unloaded += OnUnloaded;
            }
        }

        /// <summary>
        /// Runs when ItemsSource itself is replaced, not when items are added to the existing
        /// collection. For example, assigning a three-item list scrolls to Items[0], and an empty
        /// source scrolls nothing.
        /// </summary>
        private static void ItemsSourceChanged(object sender, EventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null) return;

            if (listBox.Items.Count > 0)
            {
                listBox.ScrollIntoView(listBox.Items[0]);
            }
        }

        #endregion BringFirstItemIntoView Attached Property


        #region NotUnselectable Attached Property

        public static readonly DependencyProperty NotUnselectableProperty =
            DependencyProperty.RegisterAttached("NotUnselectable", typeof (bool),
                typeof (ListBoxBehavior), new UIPropertyMetadata(false, OnNotUnselectableChanged));

        public static bool GetNotUnselectable(DependencyObject obj)
        {
            return (bool) obj.GetValue(NotUnselectableProperty);
        }

        public static void SetNotUnselectable(DependencyObject obj, bool value)
        {
            obj.SetValue(NotUnselectableProperty, value);
        }

        private static void OnNotUnselectableChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            if (o is ListBox listBox)
            {
                listBox.SelectionChanged += ListBox_SelectionChanged;
            }
        }

        /// <summary>
        /// Example: with A selected, a Ctrl+click on A leaves SelectedItem null and RemovedItems =
        /// [A]. A is still in Items, so A is selected again.
        /// </summary>
        private static void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = (ListBox) sender;
            if (listBox.SelectedItem == null && e.RemovedItems.Count > 0)
            {
                // at least one item must be selected.
                // Selecting the last removed one again
                object removed = e.RemovedItems[0];
                // If the selection cleared because the item left the collection, Contains is false
                // and the list stays without a selection.
                if (listBox.Items.Contains(removed))
                {
                    listBox.SelectedItem = removed;
                }
            }
        }

        #endregion
    }
}
