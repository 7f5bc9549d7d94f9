/*
 * An Expander that shrinks to a TitleSize strip along its expansion axis when it collapses, and
 * restores its saved size and limits when it expands again. OnCollapsed records the current Width
 * or Height, with the matching Min and Max values, before it overwrites them. OnExpanded puts them
 * back only once such a record exists.
 */
using System.Windows;
using System.Windows.Controls;

namespace VMS.CustomizeUtility
{
    public class CustomizeExpander : Expander
    {
        public double TitleSize
        {
            get { return (double)GetValue(TitleSizeProperty); }
            set { SetValue(TitleSizeProperty, value); }
        }
        public static readonly DependencyProperty TitleSizeProperty =
         DependencyProperty.Register("TitleSize", typeof(double), typeof(CustomizeExpander), new PropertyMetadata(22.0));

        private double dOriginalHeight;
        private double dOriginalMinHeight;
        private double dOriginalMaxHeight;

        private double dOriginalWidth;
        private double dOriginalMinWidth;
        private double dOriginalMaxWidth;

        private bool bInitalVariable = false;

        public CustomizeExpander() : base()
        {
        }

        private bool bIsVeritical()
        {
            // True for Left and Right, where width is the dimension that changes.
            return ExpandDirection == ExpandDirection.Left || ExpandDirection == ExpandDirection.Right;
        }

        protected override void OnExpanded()
        {
            // Stays false until the first collapse, so an expander that starts expanded keeps its
            // initial size instead of receiving the zero-valued fields.
            if (bInitalVariable)
            {
                if (bIsVeritical())
                {
                    MinWidth = dOriginalMinWidth;
                    MaxWidth = dOriginalMaxWidth;
                    Width = dOriginalWidth;
                }
                else
                {
                    MinHeight = dOriginalMinHeight;
                    MaxHeight = dOriginalMaxHeight;
                    Height = dOriginalHeight;
                }
            }

            base.OnExpanded();
        }

        protected override void OnCollapsed()
        {
            if (bIsVeritical())
            {
                dOriginalMinWidth = MinWidth;
                dOriginalMaxWidth = MaxWidth;
                dOriginalWidth = Width;

                // Setting all three to TitleSize fixes the width; e.g. with TitleSize 22 and Width
                // 300, the strip is 22 wide and 300 comes back on expand.
                Width = MinWidth = MaxWidth = TitleSize;
            }
            else
            {
                dOriginalMinHeight = MinHeight;
                dOriginalMaxHeight = MaxHeight;
                dOriginalHeight = Height;

                Height = MinHeight = MaxHeight = TitleSize;
            }

            base.OnCollapsed();

            bInitalVariable = true;
        }
    }
}
