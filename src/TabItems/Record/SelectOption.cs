/*
 * Lists five selection options, numbered 0 to 4 from Drag.
 */
namespace VMS.TabItems.Record
{
    public enum SelectOption
    {
        Drag,
        All,
        Day,
        Night,
        Clear
    }
}
