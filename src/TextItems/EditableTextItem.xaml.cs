/*
 * A label that turns into an inline text box for renaming, in the style of a slow second click. A
 * single click on the read part starts a timer set 1 ms past the system double-click time. When it
 * fires, SingleClick enters rename mode, but only if the item was already selected at mouse-down,
 * DoDelay was not set, and SuppertEditMode is true. Return, Escape or losing keyboard focus leave
 * rename mode, push the edited text to its binding source, and raise the bubbling EditModeChanged
 * event when the text changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using VMS.ChromeTab;

namespace VMS.TextItems
{
    /// <summary>
    /// Interaction logic for EditableTextItem.xaml
    /// </summary>
    public partial class EditableTextItem : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextItem), new PropertyMetadata(null));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EditableTextItem), new PropertyMetadata(false));
        public static readonly DependencyProperty SuppertEditModeProperty = DependencyProperty.Register("SuppertEditMode", typeof(bool), typeof(EditableTextItem), new PropertyMetadata(true));
        /// <summary>
        /// Raised only by LeaveRename, and only when the edited text differs from the displayed
        /// text.
        /// </summary>
        public static readonly RoutedEvent EditModeChangedEvent = EventManager.RegisterRoutedEvent("EditModeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditableTextItem));
        private bool _isMouseLeftButtonDown;
        private Point _dragStart;
        private bool _isEditable;
        private DispatcherTimer _clickTimer;
        /// <summary>
        /// A one-shot flag cleared at the next mouse-down. While it is set, that click cannot make
        /// the item editable.
        /// </summary>
        public bool DoDelay { get; set; }
        /// <summary>
        /// Set by LeaveRename to the text that was displayed before a rename that changed it.
        /// </summary>
        public string PreviousText { get; set; }

        public EditableTextItem()
        {
            InitializeComponent();
            // The interval is 1 ms past the double-click time, so the tick comes only after a
            // second click could no longer count as a double click.
            _clickTimer = new DispatcherTimer(
                new TimeSpan(0, 0, 0, 0, Win32.DoubleClickTime + 1),
                DispatcherPriority.Background,
                new EventHandler(SingleClick),
                Dispatcher.CurrentDispatcher);
            // This constructor overload starts the timer, so it is stopped here until a click arms
            // it.
            _clickTimer.Stop();
            DoDelay = false;
            PreviousText = Text;
        }


        #region CLR Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public bool SuppertEditMode
        {
            get { return (bool)GetValue(SuppertEditModeProperty); }
            set { SetValue(SuppertEditModeProperty, value); }
        }
        public event RoutedEventHandler EditModeChanged
        {
            add { AddHandler(EditModeChangedEvent, value); }
            remove { RemoveHandler(EditModeChangedEvent, value); }
        }

        #endregion
        
        #region Overriden methods

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Selection is captured at mouse-down. A click that first selects the item cannot
            // rename it; only a click on an already selected item can.
            _isEditable = IsSelected && !DoDelay;
            DoDelay = false;
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape does not discard the edit: both keys call LeaveRename, which commits the
            // text.
            if (Key.Return.Equals(e.Key) || Key.Escape.Equals(e.Key))
            {
                LeaveRename();
            }
            if (this.Parent is TreeViewItem)
            {
                // Inside a TreeViewItem, + and - are inserted by hand and the key is marked
                // handled. For example, "abc" with "b" selected and the caret at 1 becomes "a-c"
                // with the caret at 2.
                if (e.Key == Key.Subtract || e.Key == Key.Add)
                {
                    TextBox tb = EditPart;
                    string key = e.Key == Key.Add ? "+" : "-";
                    int caretIndex = tb.CaretIndex;
                    tb.Text = tb.Text.Remove(caretIndex, tb.SelectionLength);
                    tb.Text = tb.Text.Insert(caretIndex, key);
                    tb.CaretIndex = caretIndex + 1;
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // After losing focus, the next tick only re-arms editing instead of renaming.
            _isEditable = false;
        }

        #endregion

        #region Handlers

        private void ReadPart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click arms drag tracking only when no timer is pending. A click while the
            // timer runs, or a double click, stops it and cancels the pending rename.
            if (1 == e.ClickCount)
            {
                if (!_clickTimer.IsEnabled)
                {
                    _isMouseLeftButtonDown = true;
                    _dragStart = e.GetPosition(null);
                }
                else
                {
                    _clickTimer.Stop();
                }
            }
            else if (2 == e.ClickCount)
            {
                _clickTimer.Stop();
            }
        }

        private void ReadPart_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving far enough counts as a drag, so the release will not start the timer.
            if (DragDropUtilities.IsMovementBigEnough(_dragStart, e.GetPosition(null)))
            {
                _isMouseLeftButtonDown = false;
            }
        }

        private void ReadPart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (1 == e.ClickCount)
            {
                // The timer starts only after a clean click: pressed here, not dragged, and with
                // no timer already running.
                if (!_clickTimer.IsEnabled && _isMouseLeftButtonDown)
                {
                    _clickTimer.Start();
                }
                else
                {
                    _clickTimer.Stop();
                }
            }
            else if (2 == e.ClickCount)
            {
                _clickTimer.Stop();
            }
            _isMouseLeftButtonDown = false;
        }

        /// <summary>
        /// Runs when the timer fires, so the timer is stopped first to make each armed click tick
        /// only once.
        /// </summary>
        private void SingleClick(object sender, EventArgs e)
        {
            _clickTimer.Stop();
            if (_isEditable && SuppertEditMode)
            {
                //wait for caming a little time in case of clicking twice to rename the name of pattern
                EnterRename();
            }
            else
            {
                _isEditable = true;
            }
        }

        private void Part_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _isEditable = false;
            // Losing keyboard focus commits the edit the same way Return does.
            LeaveRename();
        }

        #endregion

        #region Public interface

        public void EnterRename()
        {
            EditPart.Visibility = Visibility.Visible;
            ReadPart.Visibility = Visibility.Collapsed;
            EditPart.Focus();
            Keyboard.Focus(EditPart);
            // Focus and selecting all let typing replace the whole name at once.
            EditPart.SelectAll();
        }

        public void LeaveRename()
        {
            var bindingExpression = EditPart.GetBindingExpression(TextBox.TextProperty);
            // Checked before the source update, so PreviousText captures the text ReadPart showed
            // before this edit.
            bool canRaiseEvent = !EditPart.Text.Equals(ReadPart.Text);
            if (canRaiseEvent)
            {
                PreviousText = ReadPart.Text;
            }
            // The edit box's Text binding is pushed explicitly here, so its source changes only
            // when rename ends.
            bindingExpression.UpdateSource();

            ReadPart.Visibility = Visibility.Visible;
            EditPart.Visibility = Visibility.Collapsed;

            if (canRaiseEvent)
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs(EditModeChangedEvent);
                RaiseEvent(newEventArgs);
            }
        }

        #endregion
    }
}
