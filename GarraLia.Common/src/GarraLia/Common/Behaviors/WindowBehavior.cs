/*
 * Lets XAML hide or show a Window's close, minimize and maximize buttons by setting or clearing
 * bits of the native window style through user32 GetWindowLong and SetWindowLong. A change to one
 * of the three nullable properties is applied once the window is loaded: true sets the property's
 * style bit, false clears it, and null leaves the style alone. NonClientArea is a separate
 * inherited attached property naming a region of the window; nothing in this class reads it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using GarraLia.Common.Utils.Extensions;

namespace GarraLia.Common.Behaviors
{
    /// <summary>
    /// None is the default value of the NonClientArea property.
    /// </summary>
    public enum NonClientArea : int
    {
        None = 0,
        Caption = 2, // 0x00000002
        ResizeLeft = 10, // 0x0000000A
        ResizeTop = 12, // 0x0000000C
        ResizeRight = 11, // 0x0000000B
        ResizeBottom = 15, // 0x0000000F
        ResizeTopLeft = 13, // 0x0000000D
        ResizeTopRight = 14, // 0x0000000E
        ResizeBottomRight = 17, // 0x00000011
        ResizeBottomLeft = 16, // 0x00000010
    }

    public static class WindowBehavior
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read and write the window style; the
        /// three flags below are bits of that style, with WS_SYSMENU governing the close button.
        /// </summary>
        const int GWL_STYLE = -16;
        private const uint WS_SYSMENU = 0x00080000u;
        private const uint WS_MINIMIZEBOX = 0x00020000u;
        private const uint WS_MAXIMIZEBOX = 0x00010000u;


        /// <summary>
        /// All three button properties default to true, so the change callback first runs when a
        /// different value is set; until then the window style is not touched.
        /// </summary>
        public static readonly DependencyProperty ShowMinimizeButtonProperty = DependencyProperty.RegisterAttached(
            "ShowMinimizeButton",
            typeof(bool?),
            typeof(WindowBehavior),
            new UIPropertyMetadata(true, ShowWindowButtonChanged));

        public static readonly DependencyProperty ShowMaximizeButtonProperty = DependencyProperty.RegisterAttached(
            "ShowMaximizeButton",
            typeof(bool?),
            typeof(WindowBehavior),
            new UIPropertyMetadata(true, ShowWindowButtonChanged));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.RegisterAttached(
            "ShowCloseButton",
            typeof(bool?),
            typeof(WindowBehavior),
            new UIPropertyMetadata(true, ShowWindowButtonChanged));

        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static bool? GetShowMinimizeButton(Window obj)
        {
            return (bool?)obj.GetValue(ShowMinimizeButtonProperty);
        }

        public static void SetShowMinimizeButton(Window obj, bool? value)
        {
            obj.SetValue(ShowMinimizeButtonProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static bool? GetShowMaximizeButton(Window obj)
        {
            return (bool?)obj.GetValue(ShowMaximizeButtonProperty);
        }

        public static void SetShowMaximizeButton(Window obj, bool? value)
        {
            obj.SetValue(ShowMaximizeButtonProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static bool? GetShowCloseButton(Window obj)
        {
            return (bool?)obj.GetValue(ShowCloseButtonProperty);
        }

        public static void SetShowCloseButton(Window obj, bool? value)
        {
            obj.SetValue(ShowCloseButtonProperty, value);
        }

        // Using a DependencyProperty as the backing store for NonClientArea.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NonClientAreaProperty =
            DependencyProperty.RegisterAttached("NonClientArea", typeof(NonClientArea), typeof(WindowBehavior),
                new FrameworkPropertyMetadata(NonClientArea.None, FrameworkPropertyMetadataOptions.Inherits)
                );

        /// <summary>
        /// The property is registered with Inherits, so an element with no value of its own reports
        /// its nearest ancestor's value, and one setting covers a whole subtree.
        /// </summary>
        public static NonClientArea GetNonClientArea(DependencyObject obj)
        {
            return (NonClientArea)obj.GetValue(NonClientAreaProperty);
        }

        public static void SetNonClientArea(DependencyObject obj, NonClientArea value)
        {
            obj.SetValue(NonClientAreaProperty, value);
        }

        /// <summary>
        /// Shared change callback for the three button properties; e.Property tells SetStyleFlag
        /// which bit to change. The lifted == on bool? treats two nulls as equal.
        /// </summary>
        private static void ShowWindowButtonChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var window = o as Window;
            if (window == null)
            {
                return;
            }

            var oldValue = (bool?)e.OldValue;
            var newValue = (bool?)e.NewValue;

            if (oldValue == newValue)
            {
                return;
            }

            // A WPF window has no native handle until its source is created, so the style update
            // goes through DoWhenLoaded. The value is read again when the action runs, so each run
            // applies the value current at that moment.
            window.DoWhenLoaded(w =>
            {
                SetStyleFlag(w, e.Property);
            });
        }

        /// <summary>
        /// Maps the property to its style bit. Any other property, or a null value, leaves the
        /// style unchanged.
        /// </summary>
        private static void SetStyleFlag(Window window, DependencyProperty property)
        {
            uint flag;
            if (property == ShowCloseButtonProperty)
            {
                flag = WS_SYSMENU;
            }
            else if (property == ShowMinimizeButtonProperty)
            {
                flag = WS_MINIMIZEBOX;
            }
            else if (property == ShowMaximizeButtonProperty)
            {
                flag = WS_MAXIMIZEBOX;
            }
            else
            {
                return;
            }

            var value = (bool?)window.GetValue(property);
            if (!value.HasValue)
            {
                return;
            }

            SetStyleFlag(new WindowInteropHelper(window).Handle, flag, value.Value);
        }

        /// <summary>
        /// Read-modify-write of the style: OR sets the bit, AND with its complement clears it, and
        /// every other bit is kept. Example: clearing WS_MAXIMIZEBOX ANDs the style with
        /// ~0x00010000, so only that bit can change.
        /// </summary>
        private static void SetStyleFlag(IntPtr hWnd, uint flag, bool value)
        {
            var windowStyle = GetWindowLong(hWnd, GWL_STYLE);
            if (value)
            {
                windowStyle = windowStyle | flag;
            }
            else
            {
                windowStyle = windowStyle & ~flag;
            }
            SetWindowLong(hWnd, GWL_STYLE, windowStyle);
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
    }
}
