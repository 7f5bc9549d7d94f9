/*
 * Lists four date/time picker formats, valued 0 to 3 from Long.
 */
namespace VMS.CustomizeUtility
{
    public enum DateTimePickerFormat
    {
        Long,
    Short,
    Time,
    Custom
    }
}
