/*
 * Lists three record types: Off 0, EventOnly 1, NormalAndEvent 2.
 */
namespace VMS.TabItems.Record
{
    public enum RecordType
    {
        Off,
        EventOnly,
        NormalAndEvent
    }
}
