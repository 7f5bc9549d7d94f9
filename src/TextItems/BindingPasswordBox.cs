/*
 * Wraps a PasswordBox so its text can take part in data binding. A value set on Password, by code
 * or by a binding, reaches OnPasswordPropertyChanged, which copies it into the inner box and
 * raises TextChanged. Typing goes the other way: PasswordChanged writes the text to Password,
 * which runs the same callback, and then raises ChangedByUser. bSetting keeps the two directions
 * from feeding back into each other.
 */
using System.Windows;
using System.Windows.Controls;

namespace VMS.TextItems
{
    /// <summary>
    /// A PasswordBox whose Password can be bound. TextChanged is raised on every change, and
    /// ChangedByUser only when the user typed it; Text reads the same value as Password.
    /// </summary>
    public class BindingPasswordBox : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof(string), typeof(BindingPasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
            "TextChanged", RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(BindingPasswordBox));

        public static readonly RoutedEvent ChangedByUserEvent = EventManager.RegisterRoutedEvent(
            "ChangedByUser", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BindingPasswordBox));

        private readonly PasswordBox passwordBox = new PasswordBox();
        /// <summary>
        /// True only while the callback writes into the inner box, so the PasswordChanged echo of
        /// that write is not reported as typing.
        /// </summary>
        private bool bSetting;

        public BindingPasswordBox()
        {
            Content = passwordBox;
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public string Text
        {
            get { return Password; }
        }

        public event TextChangedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event RoutedEventHandler ChangedByUser
        {
            add { AddHandler(ChangedByUserEvent, value); }
            remove { RemoveHandler(ChangedByUserEvent, value); }
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingPasswordBox box = (BindingPasswordBox)d;
            // After typing, the inner box already holds the new value, so nothing is written back
            // to it.
            if (box.passwordBox.Password != (string)e.NewValue)
            {
                box.bSetting = true;
                // A null from the binding is shown as an empty box.
                box.passwordBox.Password = (string)e.NewValue ?? string.Empty;
                box.bSetting = false;
            }
            // For typed text this fires before ChangedByUser, because the Password assignment in
            // the handler runs this callback first.
            box.RaiseEvent(new TextChangedEventArgs(TextChangedEvent, UndoAction.None));
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (bSetting)
                return;
            // Writing Password sends the typed text through the two-way binding and re-enters
            // OnPasswordPropertyChanged.
            Password = passwordBox.Password;
            RaiseEvent(new RoutedEventArgs(ChangedByUserEvent));
        }
    }
}
