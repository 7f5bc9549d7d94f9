/*
 * Shows CPU, free disk, network throughput and memory figures as tooltip text on four elements of
 * the control. Each reader method formats one value into its element's tooltip. The constructor
 * calls all four readers once, so every tooltip has text before it is first opened. While a
 * tooltip is open, its reader is attached to one shared one-second DispatcherTimer; closing the
 * tooltip disables the timer and detaches the reader. The network reader keeps per-interface
 * counters in a list between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Threading;
using System.Diagnostics;

namespace VMS
{
    /// <summary>
    /// Interaction logic for SystemStatusControl.xaml
    /// </summary>
    public partial class SystemStatusControl : UserControl
    {
        /// <summary>
        /// Both counters read the aggregate "_Total" instance. They are created with the control
        /// and reused on every tick, because a rate counter's NextValue is computed against its
        /// previous sample.
        /// </summary>
        PerformanceCounter CpuPerformance = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        PerformanceCounter DiskPerformance = new PerformanceCounter("LogicalDisk", "% Free Space", "_Total");
        /// <summary>
        /// One timer is shared by all four tooltips, and only the Tick handlers attached by the
        /// opening handlers run on it.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// The list lives across calls so each interface's counter keeps its previous sample;
        /// GetNetWorkStatus fills and prunes it.
        /// </summary>
        private readonly List<PerformanceCounter> ltNetWordkPerformance = new List<PerformanceCounter>();  
        private const String Network = @"Network Interface";
        private const String Flow = "Bytes Total/sec";

        public SystemStatusControl()
        {
            this.InitializeComponent();
            timer.Interval = TimeSpan.FromSeconds(1);
            EventArgs args = new EventArgs();
            // These calls throw out of the constructor when GetNetWorkStatus finds no network
            // category, no counter or no interface. The timer is not started here.
            GetCpuUsage(null, args);
            GetDiskUsage(null, args);
            GetNetWorkStatus(null, args);
            GetMemoryUsagetatus(null, args);
        }

        private void GetCpuUsage(object sender, EventArgs e)
        {
            // {1:0} rounds the reading to a whole percent, so 37.6 shows as 38%.
            CpuUsageText.ToolTip = String.Format("{0} : {1:0}%",
                                                 this.FindResource("CPUUsageStr"), CpuPerformance.NextValue());
        }

        private void GetDiskUsage(object sender, EventArgs e)
        {
            DiskSize.ToolTip = String.Format("{0} : {1:0}%", this.FindResource("FreeSpaceStr"),
                                             DiskPerformance.NextValue());
        }

        /// <summary>
        /// Adds one counter per network interface the first time that interface is seen and drops
        /// counters for interfaces that are gone. It then sums the byte rate of all known
        /// interfaces and scales the total to the largest unit that fits.
        /// </summary>
        private void GetNetWorkStatus(object sender, EventArgs e)
        {
            if (!PerformanceCounterCategory.Exists(Network) || !PerformanceCounterCategory.CounterExists(Flow, Network))
            {
                throw new InvalidOperationException("Network monitor error!");
            }
            var category = new PerformanceCounterCategory(Network);
            var instanceNames = category.GetInstanceNames();
            if (instanceNames.Length == 0)
            {
                throw new InvalidOperationException("No Netcard");
            }
            Array.Sort(instanceNames);
            foreach (var name in instanceNames)
            {
                // Set to true when a counter for this interface is already in the list; only then
                // is no new counter added.
                bool bNeedNewInstance = false;
                foreach (var netItem in ltNetWordkPerformance)
                {
                    if (netItem.InstanceName.Equals(name))
                    {
                        bNeedNewInstance = true;
                        break;
                    }
                }
                if (!bNeedNewInstance)
                {
                    ltNetWordkPerformance.Add(new PerformanceCounter(Network, Flow, name));
                }

            }
            // Counters for interfaces missing from the current instance list are disposed and
            // removed, while counters for present interfaces stay.
            ltNetWordkPerformance.RemoveAll(counter =>
            {
                if (Array.IndexOf(instanceNames, counter.InstanceName) >= 0)
                {
                    return false;
                }
                counter.Dispose();
                return true;
            });
            double flow = 0;
            foreach (var item in ltNetWordkPerformance)
            {
                flow += item.NextValue();
            }
            // For example, a total of 3,500,000 bytes/s passes the first test and becomes 3417.97
            // KB/s, then passes the second and becomes about 3.34 MB/s. Totals up to 1024 stay in
            // B/s.
            String unit = "B/s";
            if (flow > 1024)
            {
                flow /= 1024;
                unit = "KB/s";
            }
            if (flow > 1024)
            {
                flow /= 1024;
                unit = "MB/s";
            }
            // {1,5:##0.##} right-aligns the number in five characters with at most two decimals.
            NetworkFlow.ToolTip = String.Format("{0} : {1,5:##0.##} {2}", this.FindResource("NetworkUsageStr"), flow, unit);
        }

        private void GetMemoryUsagetatus(object sender, EventArgs e)
        {
            MemorySize.ToolTip = this.FindResource("MemoryUsageStr") + " : " + Win32.GetMemoryUsageStatus();
        }

        private void CpuUsageText_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Each open attaches the reader and each close detaches it, so a reader is subscribed
            // only while its tooltip is open. Disabling on close stops the whole shared timer.
            this.timer.Tick += GetCpuUsage;
            timer.IsEnabled = true;
        }

        private void CpuUsageText_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            timer.IsEnabled = false;
            this.timer.Tick -= GetCpuUsage;
        }

        private void MemorySize_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            this.timer.Tick += GetMemoryUsagetatus;
            timer.IsEnabled = true;
        }

        private void MemorySize_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            timer.IsEnabled = false;
            this.timer.Tick -= GetMemoryUsagetatus;
        }

        private void DiskSize_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            this.timer.Tick += GetDiskUsage;
            timer.IsEnabled = true;
        }

        private void DiskSize_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            timer.IsEnabled = false;
            this.timer.Tick -= GetDiskUsage;
        }

        private void NetworkFlow_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            this.timer.Tick += GetNetWorkStatus;
            timer.IsEnabled = true;
        }

        private void NetworkFlow_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            timer.IsEnabled = false;
            this.timer.Tick -= GetNetWorkStatus;
        }
    }
}
