/*
 * Lists three alignments: Left 0, Right 1, Center 2.
 */
namespace VMS.TabItems.Playback
{
    public enum AlignmentType
    {
        Left,
        Right,
        Center
    }
}
