/*
 * WPF user control that edits an IPv4 address as four separate text parts. Setting IPAddress
 * splits the string into the four IPdomain properties through a change callback. GetIPAddress
 * joins the current parts back together with dots. Editing a part does not write back to
 * IPAddress, so such edits appear only through GetIPAddress.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VMS.TextItems
{
    /// <summary>
    /// Interaction logic for IPaddressTextBox.xaml
    /// </summary>
    public partial class IPaddressTextBox : UserControl
    {
        public static readonly DependencyProperty IPAddressProperty =
        DependencyProperty.Register("IPAddress", typeof(string), typeof(IPaddressTextBox),
        new PropertyMetadata("0", new PropertyChangedCallback(OnIPAddressChanged)));

        public string IPAddress
        {
            get { return (string)GetValue(IPAddressProperty); }
            set { SetValue(IPAddressProperty, value); }
        }

        /// <summary>
        /// Runs on every change to IPAddress, including changes made by bindings, and forwards the
        /// new string to SetIPAddress.
        /// </summary>
        private static void OnIPAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IPaddressTextBox control = d as IPaddressTextBox;
            control.SetIPAddress((string)e.NewValue);
        }

        public static readonly DependencyProperty IPdomainAProperty =
        DependencyProperty.Register("IPdomainA", typeof(string), typeof(IPaddressTextBox),
        new PropertyMetadata("0"));

        public string IPdomainA
        {
            get { return (string)GetValue(IPdomainAProperty); }
            set { SetValue(IPdomainAProperty, value); }
        }

        public static readonly DependencyProperty IPdomainBProperty =
        DependencyProperty.Register("IPdomainB", typeof(string), typeof(IPaddressTextBox),
        new PropertyMetadata("0"));

        public string IPdomainB
        {
            get { return (string)GetValue(IPdomainBProperty); }
            set { SetValue(IPdomainBProperty, value); }
        }

        public static readonly DependencyProperty IPdomainCProperty =
        DependencyProperty.Register("IPdomainC", typeof(string), typeof(IPaddressTextBox),
        new PropertyMetadata("0"));

        public string IPdomainC
        {
            get { return (string)GetValue(IPdomainCProperty); }
            set { SetValue(IPdomainCProperty, value); }
        }

        public static readonly DependencyProperty IPdomainDProperty =
        DependencyProperty.Register("IPdomainD", typeof(string), typeof(IPaddressTextBox),
        new PropertyMetadata("0"));

        public string IPdomainD
        {
            get { return (string)GetValue(IPdomainDProperty); }
            set { SetValue(IPdomainDProperty, value); }
        }


        public IPaddressTextBox()
        {
            IPdomainA = IPdomainB = IPdomainC = IPdomainD = "0";
            InitializeComponent();
        }

        public void SetIPAddress(string sIP)
        {
            // A null address clears all four parts to empty strings, after which GetIPAddress
            // returns "...".
            if (sIP == null)
            {
                IPdomainA = IPdomainB = IPdomainC = IPdomainD = "";
                return;
            }
            string[] sIPDomain = sIP.Split('.');
            // Any string that does not split into exactly four dot-separated parts, such as
            // "10.0.1", is ignored and the previous parts remain. The parts are not checked to be
            // numbers or to lie within 0 to 255.
            if (sIPDomain.Length != 4)
            {
                return;
            }
            IPdomainA = sIPDomain[0];
            IPdomainB = sIPDomain[1];
            IPdomainC = sIPDomain[2];
            IPdomainD = sIPDomain[3];
        }
        public string GetIPAddress()
        {
            return string.Format("{0}.{1}.{2}.{3}", this.IPdomainA, this.IPdomainB, this.IPdomainC, this.IPdomainD);
        }

    }
}
