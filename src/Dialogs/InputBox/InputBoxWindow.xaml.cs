/*
 * A modal text prompt that opens with a default value already selected. It reports acceptance
 * through DialogResult when OK is clicked or Return is pressed in the box, and callers then read
 * Input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VMS.Dialogs.InputBox
{
    /// <summary>
    /// Interaction logic for InputBoxWindow.xaml
    /// </summary>
    public partial class InputBoxWindow : Window
    {
        public string Input
        {
            get { return InputText.Text; }
        }

        public InputBoxWindow()
            : this("")
        {
        }

        public InputBoxWindow(string defaultInput)
        {
            InitializeComponent();
            InputText.Text = defaultInput;
            InputText.Focus();
            // With the whole default selected, the first keystroke replaces it.
            InputText.SelectAll();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void InputText_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Return.Equals(e.Key))
            {
                this.DialogResult = true;
            }
        }
    }
}
