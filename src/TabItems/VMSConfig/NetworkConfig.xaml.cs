/*
 * Shows and edits the IPv4 settings of one Ethernet adapter and applies them through netsh.
 * NetcardInfo_Loaded fills a caller's list with one NetworkInfo per adapter. SetNetWorkInfo copies
 * one entry into the radio buttons and address boxes. The apply button turns those boxes back into
 * netsh commands that run one after another. The adapter name is not kept in the control; it is
 * read from the first TextBlock of the StackPanel hosting it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Diagnostics;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// Interaction logic for NetworkConfig.xaml
    /// </summary>
    public partial class NetworkConfig : UserControl
    {
        private NetworkInfo netInfo;
        private static NetworkConfig _instance;

        /// <summary>
        /// A control is created here only when none has been built yet. The constructor overwrites
        /// _instance, so this always returns the most recently constructed control.
        /// </summary>
        public static NetworkConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = _instance ?? new NetworkConfig(null);
                }
                return _instance;
            }
        }

        public NetworkConfig(int? groupIdx)
        {
            InitializeComponent();
            // With an index, the four radio buttons get group names ending in the character whose
            // code is groupIdx, so 65 gives IPgroupA and DNSgroupA. This keeps the IP and DNS
            // choices of several controls on one page apart. Without an index, the names set in
            // markup stay.
            if (groupIdx != null)
            {
                EnableDHCPCheckBox.GroupName = "IPgroup" + (char)groupIdx;
                UseFollowingIPCheckBox.GroupName = "IPgroup" + (char)groupIdx;
                EnableAutoDNSCheckBox.GroupName = "DNSgroup" + (char)groupIdx;
                UseFollowingDNSCheckBox.GroupName = "DNSgroup" + (char)groupIdx;
            }
            _instance = this;
        }

        public void NetcardInfo_Loaded(System.ComponentModel.BindingList<NetworkInfo> NetworkList)
        {
            // Emptied first, so each call rebuilds the list from the adapters present now.
            NetworkList.Clear();
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in fNetworkInterfaces)
            {
                // Only Ethernet-type adapters are listed, and one whose description contains
                // VMware is skipped.
                if (adapter.NetworkInterfaceType.Equals(NetworkInterfaceType.Ethernet) && !adapter.Description.Contains("VMware"))
                {
                    IPInterfaceProperties AdapterProperties = adapter.GetIPProperties();
                    NetworkInfo tmpInfo = new NetworkInfo
                    {
                        Name = adapter.Name,
                        EnableDHCP = AdapterProperties.GetIPv4Properties().IsDhcpEnabled,
                        EnableAutoDNS = AdapterProperties.IsDynamicDnsEnabled
                    };
                    // Takes the first IPv4 unicast address and passes over IPv6 entries. Subnet
                    // stays unset when that address has no IPv4 mask.
                    foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            tmpInfo.IP = unicast.Address.ToString();
                            if (unicast.IPv4Mask == null) break;
                            tmpInfo.Subnet = unicast.IPv4Mask.ToString();
                            break;
                        }
                    }

                    GatewayIPAddressInformationCollection gateways = AdapterProperties.GatewayAddresses;
                    if (gateways.Count > 0)
                    {
                        // With several gateways, the last one in the collection is shown.
                        tmpInfo.Gateway = gateways[gateways.Count - 1].Address.ToString();
                    }

                    IPAddressCollection dnsAddresses = AdapterProperties.DnsAddresses;
                    // Each DNS slot is filled only from its own position and only if that entry is
                    // IPv4. So an IPv6 first entry leaves MainDNS unset even when the second entry
                    // is IPv4.
                    if (dnsAddresses.Count > 0 && dnsAddresses[0].AddressFamily == AddressFamily.InterNetwork)
                    {
                        tmpInfo.MainDNS = dnsAddresses[0].ToString();
                    }
                    if (dnsAddresses.Count > 1 && dnsAddresses[1].AddressFamily == AddressFamily.InterNetwork)
                    {
                        tmpInfo.SecondDNS = dnsAddresses[1].ToString();
                    }
                    NetworkList.Add(tmpInfo);
                }
            }
        }

        private void SetNetCard_DHCP()
        {
        }

        public void SetNetWorkInfo(NetworkInfo networkInfo)
        {
            // A null entry leaves the form untouched. The DNS radios follow EnableAutoDNS alone,
            // so manual DNS is chosen exactly when auto DNS is off.
            if (networkInfo == null) return;
            netInfo = networkInfo;
            EnableDHCPCheckBox.IsChecked = networkInfo.EnableDHCP;
            if (!networkInfo.EnableDHCP)
            {
                EnableAutoDNSCheckBox.IsChecked = false; //不開啟 DHCP 就無法使用 AUTO DNS
                UseFollowingIPCheckBox.IsChecked = true;
            }
            else
            {
                EnableDHCPCheckBox.IsChecked = true;
            }
            EnableAutoDNSCheckBox.IsChecked = networkInfo.EnableAutoDNS;
            if (EnableAutoDNSCheckBox.IsChecked == true)
            {
                UseFollowingDNSCheckBox.IsChecked = false;
            }
            else
            {
                UseFollowingDNSCheckBox.IsChecked = true;
            }

            IPAddressTextBox.IPAddress = networkInfo.IP;
            SubnetMaskTextBox.IPAddress = networkInfo.Subnet;

            DefaultGatewayTextBox.IPAddress = networkInfo.Gateway;
            MainDNSTextBox.IPAddress = networkInfo.MainDNS;
            SecondDNSTextBox.IPAddress = networkInfo.SecondDNS;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Climbs the fixed chain Button, Grid, Border, NetworkConfig, StackPanel, and any
            // change to that nesting in the markup makes these casts throw. The StackPanel's first
            // child must be a TextBlock holding the adapter name.
            DependencyObject Grid = ((Button)sender).Parent;
            DependencyObject Border = ((Grid)Grid).Parent;
            DependencyObject parentGroupBox = ((Border)Border).Parent;
            StackPanel parent = ((NetworkConfig)parentGroupBox).Parent as StackPanel;
            string NameArg = ((parent.Children[0]) as TextBlock).Text;
            // Quotes are stripped because each netsh command wraps the name in quotes.
            if (NameArg != null) NameArg = NameArg.Replace("\"", string.Empty);
            string fIPArg;
            string DNS1Arg = null;
            string DNS2Arg = null;
            if (IPAddressTextBox.IPAddress != null || SubnetMaskTextBox.IPAddress != null || DefaultGatewayTextBox.IPAddress != null)
            {
                string argument = "interface ip set address name=\"{0}\" {1} {2} {3} {4} 1";
                object[] parameters = new object[5];
                parameters[0] = NameArg;  // network card name
                parameters[1] = (EnableDHCPCheckBox.IsChecked == true) ? "dhcp" : "static";  // static or dhcp
                parameters[2] = IPAddressTextBox.GetIPAddress();                       // IP
                parameters[3] = SubnetMaskTextBox.GetIPAddress();                      // subnet mask
                parameters[4] = DefaultGatewayTextBox.GetIPAddress();                  // gateway address

                fIPArg = string.Format(argument, parameters);
                SetNetworkProcessStart(fIPArg);
            }

            if (MainDNSTextBox.GetIPAddress() != "0.0.0.0")
            {
                DNS1Arg = string.Format("interface ipv4 set dnsserver \"{0}\" static {1}", NameArg, MainDNSTextBox.GetIPAddress());
                SetNetworkProcessStart(DNS1Arg);
            }

            if (SecondDNSTextBox.GetIPAddress() != "0.0.0.0")
            {
                DNS2Arg = string.Format("interface ipv4 add dnsserver \"{0}\" {1} index=2", NameArg, SecondDNSTextBox.GetIPAddress());
                SetNetworkProcessStart(DNS2Arg);
            }
        }

        /// <summary>
        /// Starts netsh hidden with the "runas" verb so Windows asks for elevation. Each command is
        /// waited on, so the commands from one click run in order; their results are never
        /// checked. A refused elevation or failed start is swallowed.
        /// </summary>
        private void SetNetworkProcessStart(string argument)
        {
            try
            {
                using (Process process = new Process())
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("netsh", argument);
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.Verb = "runas";
                    process.StartInfo = startInfo;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Choosing a static address forces manual DNS and disables the automatic DNS option.
        /// EnableDHCP_Checked enables that option again but does not change the DNS choice.
        /// </summary>
        private void UseFollowingIPAddress_checked(object sender, RoutedEventArgs e)
        {
            UseFollowingDNSCheckBox.IsChecked = true;
            EnableAutoDNSCheckBox.IsEnabled = false;
        }

        private void EnableDHCP_Checked(object sender, RoutedEventArgs e)
        {
            EnableAutoDNSCheckBox.IsEnabled = true;
        }
    }
}
