using System;
using System.Windows.Forms;
using System.Windows.Interop;

namespace VMS.Dialogs.InputBox
{
    /// <summary>
    /// Asks for one line of text in an InputBoxWindow, as a Windows Forms dialog.
    /// </summary>
    internal class InputBoxDialog : CommonDialog
    {
        private readonly string _defaultInput;

        /// <summary>
        /// The text entered, set when the dialog returns OK.
        /// </summary>
        public string Input { get; private set; }

        public InputBoxDialog(string defaultInput)
        {
            this._defaultInput = defaultInput;
        }

        public override void Reset()
        {
            Input = null;
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            var dialog = new InputBoxWindow(_defaultInput);
            // hwndOwner must belong to a WPF window, because FromHwnd returns null for other
            // handles.
            dialog.Owner = HwndSource.FromHwnd(hwndOwner).RootVisual as System.Windows.Window;
            if (dialog.ShowDialog() == true)
            {
                Input = dialog.Input;
                return true;
            }

            return false;
        }
    }
}
