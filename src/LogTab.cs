/*
 * Lists four log tabs, numbered implicitly from 0 with OperatorLog.
 */
namespace VMS
{
    public enum LogTab
    {
        OperatorLog,
        EventLog,
        AlertLog,
        NvrEventLog,
    }
}
