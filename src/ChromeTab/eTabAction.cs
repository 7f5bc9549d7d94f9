/*
 * Lists the two tab actions; OpenTab is 0 and CloseTab is 1.
 */
namespace VMS.ChromeTab
{
    public enum eTabAction
    {
        OpenTab,
        CloseTab,
    }
}
