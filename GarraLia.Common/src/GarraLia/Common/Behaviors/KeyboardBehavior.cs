/*
 * Lets XAML bind an ICommand to a control's KeyDown, KeyUp, PreviewKeyDown or PreviewKeyUp event
 * through four attached properties. Setting a property runs its change callback, which subscribes
 * one shared static handler to the matching event when the value goes from null to a command, and
 * unsubscribes it when the value goes back to null. On each key event the handler reads the
 * command currently stored on the sender. If CanExecute accepts the event's KeyEventArgs, it runs
 * Execute with those same args.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarraLia.Common.Behaviors
{
    public static class KeyboardBehavior
    {
        #region KeyDown Attached Property

        /// <summary>
        /// The default is null. KeyDownChanged runs on every value change and does the event
        /// wiring, so setting the value in XAML, through SetValue or through a binding is enough.
        /// </summary>
        public static readonly DependencyProperty KeyDownProperty =
            DependencyProperty.RegisterAttached("KeyDown", typeof(ICommand), typeof(KeyboardBehavior),
                                                new UIPropertyMetadata(null, KeyDownChanged));

        /// <summary>
        /// Tells designers to offer the property only on Control, matching the cast in the change
        /// callback.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Control))]
        public static ICommand GetKeyDown(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(KeyDownProperty);
        }

        public static void SetKeyDown(DependencyObject obj, ICommand value)
        {
            obj.SetValue(KeyDownProperty, value);
        }

        /// <summary>
        /// Only null transitions change the subscription. Swapping one command for another leaves
        /// the handler in place, which works because the handler looks the command up on each key
        /// press instead of capturing it.
        /// </summary>
        private static void KeyDownChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // On a target that is not a Control, the value is stored but no event is hooked.
            var uie = o as Control;
            if (uie == null) return;
            var oldValue = (ICommand) e.OldValue;
            var newValue = (ICommand) e.NewValue;
            if (oldValue != null && newValue == null)
            {
                uie.KeyDown -= control_KeyDown;
            }
            // Comparing old against new adds the handler once per control, so repeated sets of
            // non-null commands never stack subscriptions.
            if (newValue != null && oldValue == null)
            {
                uie.KeyDown += control_KeyDown;
            }
        }

        /// <summary>
        /// Every control using the property shares this one handler, and sender identifies whose
        /// command to read.
        /// </summary>
        private static void control_KeyDown(object sender, KeyEventArgs e)
        {
            var uie = sender as Control;
            if (uie == null) return;
            ICommand cmd = GetKeyDown(uie);
            // The KeyEventArgs is the command parameter, so a command can inspect e.Key and
            // decline in CanExecute. The handler does not set e.Handled, so the event keeps
            // routing unless the command sets it.
            if (cmd != null && cmd.CanExecute(e))
            {
                cmd.Execute(e);
            }
        }

        #endregion
        
        #region KeyUp Attached Property

        /// <summary>
        /// Uses the same wiring as KeyDown, applied to the bubbling KeyUp event.
        /// </summary>
        public static readonly DependencyProperty KeyUpProperty =
            DependencyProperty.RegisterAttached("KeyUp", typeof(ICommand), typeof(KeyboardBehavior),
                                                new UIPropertyMetadata(null, KeyUpChanged));

        [AttachedPropertyBrowsableForType(typeof(Control))]
        public static ICommand GetKeyUp(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(KeyUpProperty);
        }

        public static void SetKeyUp(DependencyObject obj, ICommand value)
        {
            obj.SetValue(KeyUpProperty, value);
        }

        private static void KeyUpChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var uie = o as Control;
            if (uie == null) return;
            var oldValue = (ICommand) e.OldValue;
            var newValue = (ICommand) e.NewValue;
            if (oldValue != null && newValue == null)
            {
                uie.KeyUp -= control_KeyUp;
            }
            if (newValue != null && oldValue == null)
            {
                uie.KeyUp += control_KeyUp;
            }
        }

        /// <summary>
        /// Reads the KeyUp command fresh at each key release, so a rebinding takes effect on the
        /// next key up.
        /// </summary>
        private static void control_KeyUp(object sender, KeyEventArgs e)
        {
            var uie = sender as Control;
            if (uie == null) return;
            ICommand cmd = GetKeyUp(uie);
            if (cmd != null && cmd.CanExecute(e))
            {
                cmd.Execute(e);
            }
        }

        #endregion

        #region PreviewKeyDown Attached Property

        /// <summary>
        /// PreviewKeyDown tunnels toward the focused element before KeyDown bubbles back. A command
        /// here therefore runs ahead of KeyDown handlers and can set e.Handled to stop them.
        /// </summary>
        public static readonly DependencyProperty PreviewKeyDownProperty =
            DependencyProperty.RegisterAttached("PreviewKeyDown", typeof(ICommand), typeof(KeyboardBehavior),
                                                new UIPropertyMetadata(null, PreviewKeyDownChanged));

        [AttachedPropertyBrowsableForType(typeof(Control))]
        public static ICommand GetPreviewKeyDown(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(PreviewKeyDownProperty);
        }

        public static void SetPreviewKeyDown(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewKeyDownProperty, value);
        }

        private static void PreviewKeyDownChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var uie = o as Control;
            if (uie == null) return;
            var oldValue = (ICommand) e.OldValue;
            var newValue = (ICommand) e.NewValue;
            if (oldValue != null && newValue == null)
            {
                uie.PreviewKeyDown -= control_PreviewKeyDown;
            }
            if (newValue != null && oldValue == null)
            {
                uie.PreviewKeyDown += control_PreviewKeyDown;
            }
        }

        /// <summary>
        /// Applies the same lookup and CanExecute gate as the KeyDown handler, using the
        /// preview-phase args.
        /// </summary>
        private static void control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var uie = sender as Control;
            if (uie == null) return;
            ICommand cmd = GetPreviewKeyDown(uie);
            if (cmd != null && cmd.CanExecute(e))
            {
                cmd.Execute(e);
            }
        }

        #endregion
        
        #region PreviewKeyUp Attached Property

        /// <summary>
        /// This is the preview counterpart of KeyUp, raised in the tunnelling phase before KeyUp.
        /// </summary>
        public static readonly DependencyProperty PreviewKeyUpProperty =
            DependencyProperty.RegisterAttached("PreviewKeyUp", typeof(ICommand), typeof(KeyboardBehavior),
                                                new UIPropertyMetadata(null, PreviewKeyUpChanged));

        [AttachedPropertyBrowsableForType(typeof(Control))]
        public static ICommand GetPreviewKeyUp(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(PreviewKeyUpProperty);
        }

        public static void SetPreviewKeyUp(DependencyObject obj, ICommand value)
        {
            obj.SetValue(PreviewKeyUpProperty, value);
        }

        private static void PreviewKeyUpChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var uie = o as Control;
            if (uie == null) return;
            var oldValue = (ICommand) e.OldValue;
            var newValue = (ICommand) e.NewValue;
            if (oldValue != null && newValue == null)
            {
                uie.PreviewKeyUp -= control_PreviewKeyUp;
            }
            if (newValue != null && oldValue == null)
            {
                uie.PreviewKeyUp += control_PreviewKeyUp;
            }
        }

        private static void control_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var uie = sender as Control;
            if (uie == null) return;
            ICommand cmd = GetPreviewKeyUp(uie);
            if (cmd != null && cmd.CanExecute(e))
            {
                cmd.Execute(e);
            }
        }

        #endregion
    }
}
