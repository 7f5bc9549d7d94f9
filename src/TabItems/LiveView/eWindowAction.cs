/*
 * Lists four window actions, numbered from 0 with OpenWindow.
 */
namespace VMS.TabItems.LiveView
{
    public enum eWindowAction
    {
        OpenWindow,
        ExpandWindow,
        CollapseWindow,
        CloseWindow
    }
}
