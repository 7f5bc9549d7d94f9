/*
 * Carries a device list and the name of the clicked button to event handlers; both values are set
 * once through the constructor.
 */
namespace VMS.TabItems.DeviceSetting
{
    using System;
    using System.Collections.ObjectModel;

    public class WindowEventArgs : EventArgs
    {
        public string clickButton;
        public ObservableCollection<NVRInfo> sendBackList;

        public WindowEventArgs(ObservableCollection<NVRInfo> sendBackList, string clickButton)
        {
            this.sendBackList = sendBackList;
            this.clickButton = clickButton;
        }
    }
}
