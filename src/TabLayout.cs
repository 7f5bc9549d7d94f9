/*
 * Plain data holder for one window's position, size, WindowState, list of eTabName values and
 * selected index; the constructor creates an empty tab list.
 */
using System.Collections.Generic;
using System.Windows;

namespace VMS
{
    public class TabLayout
    {
        public double dTop;
        public double dLeft;

        public double dWidth;
        public double dHeight;

        public WindowState eWindowState;
        public List<ChromeTab.eTabName> TabList;
        public int nSelectIdx;

        public TabLayout()
        {
            this.TabList = new List<ChromeTab.eTabName>();
        }


    }

}
