/*
 * Binds ICommand instances to the twelve WPF drag-and-drop routed events of a UIElement, so a drop
 * target or drag source can be driven by commands instead of event handlers. Each event uses the
 * same three parts. An attached ICommand property has a change callback that adds or removes one
 * shared static handler through the matching DragDrop helper. When the event fires, that handler
 * looks up the element's current command and runs it, passing the event args as the parameter. The
 * class keeps no state of its own beyond the attached values stored on each element.
 */
using System.Windows;
using System.Windows.Input;

namespace GarraLia.Common.Behaviors
{
    /// <summary>
    /// All members are static, and one handler delegate per event serves every element that sets
    /// the matching property.
    /// </summary>
    public static class DragDropBehavior
    {
        /// <summary>
        /// Holds the DragEnter command and defaults to null, meaning no handler is attached.
        /// Setting the value from SetDragEnter, XAML or a binding all goes through
        /// DragEnterChanged, which is the only place the subscription changes.
        /// </summary>
        public static readonly DependencyProperty DragEnterProperty =
            DependencyProperty.RegisterAttached("DragEnter", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, DragEnterChanged));

        /// <summary>
        /// The attribute limits designer and XAML tooling to UIElement targets, which matches the
        /// runtime check in DragEnterChanged. The getter itself accepts any DependencyObject.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetDragEnter(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragEnterProperty);
        }

        public static void SetDragEnter(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragEnterProperty, value);
        }

        static void DragEnterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // On a DependencyObject that is not a UIElement, the value is still stored but no
            // handler is attached, so the command never runs.
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            // Only a null to non-null change, or the reverse, touches the subscription. Trace:
            // null→A subscribes, A→B changes nothing because element_DragEnter reads B at event
            // time, and B→null unsubscribes. This keeps one subscription per element.
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemoveDragEnterHandler(element, element_DragEnter);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddDragEnterHandler(element, element_DragEnter);
            }
        }

        /// <summary>
        /// sender is the element the handler was added to. Because DragEnter bubbles, this also
        /// fires when the drag enters a descendant, and e.OriginalSource then differs from sender.
        /// </summary>
        static void element_DragEnter(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            // The command is read here rather than captured at subscription time, so a replaced
            // command takes effect without resubscribing.
            ICommand command = GetDragEnter(element);
            if (command != null)
            {
                // The same DragEventArgs is the parameter to both CanExecute and Execute, so the
                // command can inspect e.Data and set e.Effects or e.Handled. If CanExecute returns
                // false, the event passes on untouched.
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// This follows the DragEnter pattern. DragLeave fires when the drag leaves the element or
        /// one of its descendants, so a command here can reverse visual state set by a DragEnter
        /// command.
        /// </summary>
        public static readonly DependencyProperty DragLeaveProperty =
            DependencyProperty.RegisterAttached("DragLeave", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, DragLeaveChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetDragLeave(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragLeaveProperty);
        }

        public static void SetDragLeave(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragLeaveProperty, value);
        }

        static void DragLeaveChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            // Replacing one non-null DragLeave command with another leaves the existing
            // subscription in place.
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemoveDragLeaveHandler(element, element_DragLeave);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddDragLeaveHandler(element, element_DragLeave);
            }
        }

        static void element_DragLeave(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            // The value is read from the element at event time, so the handler always uses
            // whatever command is currently bound.
            ICommand command = GetDragLeave(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// DragOver is raised repeatedly while the pointer moves over the target, so both
        /// CanExecute and Execute run many times during one drag.
        /// </summary>
        public static readonly DependencyProperty DragOverProperty =
            DependencyProperty.RegisterAttached("DragOver", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, DragOverChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetDragOver(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragOverProperty);
        }

        public static void SetDragOver(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragOverProperty, value);
        }

        /// <summary>
        /// This has the same null-transition rule as DragEnterChanged, with only the helper methods
        /// and handler swapped.
        /// </summary>
        static void DragOverChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemoveDragOverHandler(element, element_DragOver);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddDragOverHandler(element, element_DragOver);
            }
        }

        static void element_DragOver(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetDragOver(element);
            if (command != null)
            {
                // Setting e.Effects inside the command is how the target reports which drop effect
                // is allowed at the current position.
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// Drop delivers the dragged data to the target. The command receives DragEventArgs and can
        /// read e.Data or call e.GetPosition.
        /// </summary>
        public static readonly DependencyProperty DropProperty =
            DependencyProperty.RegisterAttached("Drop", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, DropChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetDrop(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DropProperty);
        }

        public static void SetDrop(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DropProperty, value);
        }

        static void DropChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            // Clearing the Drop command to null detaches element_Drop, after which drops on this
            // element no longer reach any command from this class.
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemoveDropHandler(element, element_Drop);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddDropHandler(element, element_Drop);
            }
        }

        static void element_Drop(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetDrop(element);
            if (command != null)
            {
                // When CanExecute returns false, this behavior ignores the drop.
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// GiveFeedback is raised on the drag source, not the target, so this property belongs on
        /// the element that started the drag.
        /// </summary>
        public static readonly DependencyProperty GiveFeedbackProperty =
            DependencyProperty.RegisterAttached("GiveFeedback", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, GiveFeedbackChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetGiveFeedback(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(GiveFeedbackProperty);
        }

        public static void SetGiveFeedback(DependencyObject obj, ICommand value)
        {
            obj.SetValue(GiveFeedbackProperty, value);
        }

        /// <summary>
        /// Subscription follows the same rule as the target-side events: only null to non-null
        /// changes, or the reverse, add or remove element_GiveFeedback.
        /// </summary>
        static void GiveFeedbackChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemoveGiveFeedbackHandler(element, element_GiveFeedback);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddGiveFeedbackHandler(element, element_GiveFeedback);
            }
        }

        /// <summary>
        /// This handler takes GiveFeedbackEventArgs because AddGiveFeedbackHandler requires a
        /// GiveFeedbackEventHandler. The command can set e.UseDefaultCursors or e.Handled through
        /// these args.
        /// </summary>
        static void element_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetGiveFeedback(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// The Preview properties bind the tunnelling versions of the same events. These reach an
        /// ancestor before the bubbling events reach the element, so a command here on a container
        /// runs before DragEnter commands set on its children.
        /// </summary>
        public static readonly DependencyProperty PreviewDragEnterProperty =
            DependencyProperty.RegisterAttached("PreviewDragEnter", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, PreviewDragEnterChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetPreviewDragEnter(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewDragEnterProperty);
        }

        public static void SetPreviewDragEnter(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewDragEnterProperty, value);
        }

        /// <summary>
        /// This property and handler are separate from DragEnter, so one element can carry both a
        /// preview command and a bubbling command, each subscribed on its own.
        /// </summary>
        static void PreviewDragEnterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemovePreviewDragEnterHandler(element, element_PreviewDragEnter);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddPreviewDragEnterHandler(element, element_PreviewDragEnter);
            }
        }

        static void element_PreviewDragEnter(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetPreviewDragEnter(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// PreviewDragLeave tunnels from the root toward the element the drag is leaving.
        /// </summary>
        public static readonly DependencyProperty PreviewDragLeaveProperty =
            DependencyProperty.RegisterAttached("PreviewDragLeave", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, PreviewDragLeaveChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetPreviewDragLeave(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewDragLeaveProperty);
        }

        public static void SetPreviewDragLeave(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewDragLeaveProperty, value);
        }

        /// <summary>
        /// This uses the same add and remove rule as the other callbacks, applied to
        /// PreviewDragLeave.
        /// </summary>
        static void PreviewDragLeaveChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemovePreviewDragLeaveHandler(element, element_PreviewDragLeave);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddPreviewDragLeaveHandler(element, element_PreviewDragLeave);
            }
        }

        static void element_PreviewDragLeave(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetPreviewDragLeave(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// PreviewDragOver repeats as often as DragOver does, so a command bound here also runs
        /// many times per drag.
        /// </summary>
        public static readonly DependencyProperty PreviewDragOverProperty =
            DependencyProperty.RegisterAttached("PreviewDragOver", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, PreviewDragOverChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetPreviewDragOver(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewDragOverProperty);
        }

        public static void SetPreviewDragOver(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewDragOverProperty, value);
        }

        static void PreviewDragOverChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemovePreviewDragOverHandler(element, element_PreviewDragOver);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddPreviewDragOverHandler(element, element_PreviewDragOver);
            }
        }

        /// <summary>
        /// Setting e.Effects here comes before any bubbling DragOver command, which can still
        /// overwrite it later on the same route.
        /// </summary>
        static void element_PreviewDragOver(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetPreviewDragOver(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// PreviewDrop runs before Drop along the route, so a command here sees the data before any
        /// Drop command.
        /// </summary>
        public static readonly DependencyProperty PreviewDropProperty =
            DependencyProperty.RegisterAttached("PreviewDrop", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, PreviewDropChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetPreviewDrop(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewDropProperty);
        }

        public static void SetPreviewDrop(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewDropProperty, value);
        }

        static void PreviewDropChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemovePreviewDropHandler(element, element_PreviewDrop);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddPreviewDropHandler(element, element_PreviewDrop);
            }
        }

        static void element_PreviewDrop(object sender, DragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetPreviewDrop(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    // If this command sets e.Handled, the bubbling Drop does not reach handlers
                    // registered without handledEventsToo, and that includes element_Drop.
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// This is the tunnelling counterpart of GiveFeedback and is also raised on the drag
        /// source.
        /// </summary>
        public static readonly DependencyProperty PreviewGiveFeedbackProperty =
            DependencyProperty.RegisterAttached("PreviewGiveFeedback", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, PreviewGiveFeedbackChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetPreviewGiveFeedback(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewGiveFeedbackProperty);
        }

        public static void SetPreviewGiveFeedback(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewGiveFeedbackProperty, value);
        }

        static void PreviewGiveFeedbackChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemovePreviewGiveFeedbackHandler(element, element_PreviewGiveFeedback);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddPreviewGiveFeedbackHandler(element, element_PreviewGiveFeedback);
            }
        }

        /// <summary>
        /// As with element_GiveFeedback, the args are GiveFeedbackEventArgs and are handed to the
        /// command unchanged.
        /// </summary>
        static void element_PreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetPreviewGiveFeedback(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// PreviewQueryContinueDrag tunnels on the drag source whenever keyboard or mouse-button
        /// state changes during a drag.
        /// </summary>
        public static readonly DependencyProperty PreviewQueryContinueDragProperty =
            DependencyProperty.RegisterAttached("PreviewQueryContinueDrag", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, PreviewQueryContinueDragChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetPreviewQueryContinueDrag(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(PreviewQueryContinueDragProperty);
        }

        public static void SetPreviewQueryContinueDrag(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewQueryContinueDragProperty, value);
        }

        static void PreviewQueryContinueDragChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemovePreviewQueryContinueDragHandler(element, element_PreviewQueryContinueDrag);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddPreviewQueryContinueDragHandler(element, element_PreviewQueryContinueDrag);
            }
        }

        /// <summary>
        /// The command can set e.Action to Continue, Drop or Cancel to steer the drag before the
        /// bubbling QueryContinueDrag runs.
        /// </summary>
        static void element_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetPreviewQueryContinueDrag(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// QueryContinueDrag is the bubbling counterpart and is also raised on the drag source.
        /// </summary>
        public static readonly DependencyProperty QueryContinueDragProperty =
            DependencyProperty.RegisterAttached("QueryContinueDrag", typeof(ICommand), typeof(DragDropBehavior),
                                                new UIPropertyMetadata(null, QueryContinueDragChanged));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ICommand GetQueryContinueDrag(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(QueryContinueDragProperty);
        }

        public static void SetQueryContinueDrag(DependencyObject obj, ICommand value)
        {
            obj.SetValue(QueryContinueDragProperty, value);
        }

        /// <summary>
        /// A command set on a non-UIElement is stored but never subscribed, as with every other
        /// property in this class.
        /// </summary>
        static void QueryContinueDragChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            if (oldCommand != null && newCommand == null)
            {
                DragDrop.RemoveQueryContinueDragHandler(element, element_QueryContinueDrag);
            }
            if (newCommand != null && oldCommand == null)
            {
                DragDrop.AddQueryContinueDragHandler(element, element_QueryContinueDrag);
            }
        }

        /// <summary>
        /// The command reads the current e.Action through the args and may change it.
        /// </summary>
        static void element_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetQueryContinueDrag(element);
            if (command != null)
            {
                if (command.CanExecute(e))
                {
                    command.Execute(e);
                }
            }
        }
    }
}
