/*
 * Attached properties for WPF items controls. One scrolls the container of the default collection
 * view's current item into view whenever that position changes, and again on Loaded. The other
 * runs a command on each selection change of a Selector. Enabling auto-scroll builds a handler for
 * each control and stores it in a private attached property, so that disabling can unsubscribe
 * that same delegate from CurrentChanged. The view is looked up from ItemsSource when the property
 * changes, so if no default view is found then, nothing is wired.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
namespace GarraLia.Common.Behaviors
{
	public class ItemsControlBehavior
	{

        public static readonly DependencyProperty AutoScrollToCurrentItemProperty =
            DependencyProperty.RegisterAttached("AutoScrollToCurrentItem", typeof(bool), typeof(ItemsControlBehavior),
                new UIPropertyMetadata(false, OnAutoScrollToCurrentItemChanged));

        public static bool GetAutoScrollToCurrentItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToCurrentItemProperty);
        }

        public static void SetAutoScrollToCurrentItem(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToCurrentItemProperty, value);
        }

        private static void OnAutoScrollToCurrentItemChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {

            if (s is ItemsControl itemsControl)
            {
                ICollectionView items = CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
                if (items != null)
                {

                    // 当绑定的集合CurrentChanged事件触发的时候，如果AutoScrollToCurrentItem是true，则让滚动条自动滚动到CurrentItem可视
                    if ((bool)e.NewValue)
                    {
                        // The lambda captures this control and this view, and reads
                        // CurrentPosition when the event fires, not when it subscribes.
                        EventHandler changedHandler = (s1, e1) => AutoScrollToCurrentItem(itemsControl, items.CurrentPosition);
                        // Kept so the disabling branch can remove exactly this delegate; a newly
                        // built lambda would not match it and would stay subscribed.
                        SetChangedHandler(itemsControl, changedHandler);
                        items.CurrentChanged += changedHandler;

                        // 因为UI界面首次显示的时候，CurrentChanged事件已经触发过了（在绑定数据的时候），因此还需要在Loaded事件里执行一次
                        itemsControl.Loaded += ItemsControlLoaded;
                    }
                    else
                    {
                        // Null when auto-scroll was never enabled on this control; then only the
                        // Loaded handler is detached.
                        EventHandler changedHandler = GetChangedHandler(itemsControl);
                        if (changedHandler != null)
                        {
                            items.CurrentChanged -= changedHandler;
                        }
                        itemsControl.Loaded -= ItemsControlLoaded;
                    }
                }
            }
        }

        private static void ItemsControlLoaded(object sender, RoutedEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            // The view is fetched again from the current ItemsSource, not taken from the one
            // captured when auto-scroll was enabled.
            ICollectionView items = CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
            if (items != null)
            {
                AutoScrollToCurrentItem(itemsControl, items.CurrentPosition);
            }
        }

        private static void AutoScrollToCurrentItem(ItemsControl itemsControl, int index)
        {
            // CurrentPosition is -1 before the first item and equals the count after the last, so
            // with 5 items, positions -1 and 5 both return here.
            if (index < 0 || index >= itemsControl.Items.Count)
            {
                return;
            }
            // 获取要滚动的Item
            if (itemsControl.ItemContainerGenerator.ContainerFromIndex(index) is FrameworkElement item)
            {
                // 如果Item可视，这个函数什么都不会执行；如果Item不可视，它可以让Item出现在ScrollViewer中
                item.BringIntoView();
            }
        }

        /// <summary>
        /// Per-control storage for the CurrentChanged delegate; it has no change callback.
        /// </summary>
        private static readonly DependencyProperty ChangedHandlerProperty =
            DependencyProperty.RegisterAttached("ChangedHandler", typeof(EventHandler), typeof(ItemsControlBehavior),
                new UIPropertyMetadata((PropertyChangedCallback)null));

        private static EventHandler GetChangedHandler(DependencyObject obj)
        {
            return (EventHandler)obj.GetValue(ChangedHandlerProperty);
        }

        private static void SetChangedHandler(DependencyObject obj, EventHandler value)
        {
            obj.SetValue(ChangedHandlerProperty, value);
        }

        public static System.Windows.Input.ICommand GetSelectionChangedCommand(DependencyObject d)
        {
            return (System.Windows.Input.ICommand)d.GetValue(SelectionChangedCommandProperty);
        }

        public static void SetSelectionChangedCommand(DependencyObject d, System.Windows.Input.ICommand value)
        {
            d.SetValue(SelectionChangedCommandProperty, value);
        }

        public static readonly DependencyProperty SelectionChangedCommandProperty =
            DependencyProperty.RegisterAttached("SelectionChangedCommand", typeof(System.Windows.Input.ICommand),
                typeof(ItemsControlBehavior), new PropertyMetadata(null, OnSelectionChangedCommandChanged));

        private static void OnSelectionChangedCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is Selector selector)
            {
                // Removing first keeps at most one subscription when the command is replaced, and
                // leaves none when the new value is null or not a command.
                selector.SelectionChanged -= SelectorSelectionChanged;
                if (e.NewValue is System.Windows.Input.ICommand)
                {
                    selector.SelectionChanged += SelectorSelectionChanged;
                }
            }
        }

        private static void SelectorSelectionChanged(object sender, SelectionChangedEventArgs sel)
        {
            // The command is read again on each event and receives the SelectionChangedEventArgs
            // itself as its parameter; CanExecute is not checked.
            GetSelectionChangedCommand((DependencyObject)sender)?.Execute(sel);
        }
    }
}
