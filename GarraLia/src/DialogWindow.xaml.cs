/*
 * Dialog host window that follows the current culture. When its DataContext is an
 * IDialogWindowController, it binds the visibility of its close, minimize and maximize buttons to
 * that controller's CanClose, CanMinimize and CanMaximize.
 */
using System.Windows;
using System.Windows.Data;
using GarraLia.Common.Service;

namespace ElreLin
{
    using System.Windows.Markup;
    using System.Threading;
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : GarraLia.Common.Templates.DialogWindow
    {
        public DialogWindow()
        {
            // Set before InitializeComponent so the elements built from XAML inherit the current
            // culture's language.
            Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.IetfLanguageTag);
            InitializeComponent();
            DataContextChanged += DialogWindow_DataContextChanged;
        }

        private void DialogWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IDialogWindowController vm = e.NewValue as IDialogWindowController;
            if (vm != null)
            {
                // The bindings have no source, so they read from the new DataContext. For any
                // other DataContext they are cleared, and the properties return to their own
                // values.
                BindingOperations.SetBinding(this, ShowCloseButtonProperty, new Binding("CanClose"));
                BindingOperations.SetBinding(this, ShowMinimizeButtonProperty, new Binding("CanMinimize"));
                BindingOperations.SetBinding(this, ShowMaximizeButtonProperty, new Binding("CanMaximize"));
            }
            else
            {
                BindingOperations.ClearBinding(this, ShowCloseButtonProperty);
                BindingOperations.ClearBinding(this, ShowMinimizeButtonProperty);
                BindingOperations.ClearBinding(this, ShowMaximizeButtonProperty);
            }
        }
    }
}
