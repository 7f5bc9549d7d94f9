/*
 * Each role carries display text in a Description attribute, which is read through reflection; the
 * values run 0 to 2.
 */
using System.ComponentModel;

namespace VMS.TabItems.UserSetting
{
    public enum UserType
    {
        [Description("Senior Administrator")]
        SuperAdmin,
        [Description("Administrator")]
        Admin,
        [Description("Common User")]
        User
    }
}
