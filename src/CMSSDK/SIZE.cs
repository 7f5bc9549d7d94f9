using System.Runtime.InteropServices;

namespace CMSSDK
{
    /// <summary>
    /// A width and height in pixels for the decoder and preview calls. It is a class, so the SDK
    /// gets a pointer to {cx, cy} and an [Out] call fills in the caller's object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SIZE
    {
        public int cx;
        public int cy;

        public SIZE(int cx, int cy)
        {
            this.cx = cx;
            this.cy = cy;
        }

        /// <summary>
        /// Fractions of a WPF size are cut off.
        /// </summary>
        public SIZE(System.Windows.Size size)
            : this((int)size.Width, (int)size.Height)
        {
        }
    }
}
