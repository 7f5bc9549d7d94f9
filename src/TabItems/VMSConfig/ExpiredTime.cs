/*
 * Expiry choices, each with a display label in its Description attribute and an explicit integer
 * value.
 */
using System.ComponentModel;

namespace VMS.TabItems.VMSConfig
{
    public enum ExpiredTime
    {
        [Description("One week")]
        A_Week = 7,
        [Description("Two weeks")]
        Half_Month = 15,
        [Description("One month")]
        A_Month = 30,
    }
}
