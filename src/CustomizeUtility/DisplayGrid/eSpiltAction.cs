/*
 * Lists five grid split actions; the enum is internal to this assembly.
 */
namespace VMS.CustomizeUtility.DisplayGrid
{
    enum eSpiltAction
    {
        split_FullScreen,
        split_LastMode,
        split_PageUp,
        split_PageDown,
        split_Resort
    }
}
