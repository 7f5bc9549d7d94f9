using System.Windows;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// The split buttons lay the grid out from UIFunctions.CreateSplitSpan.
    /// </summary>
    public class SplitLayoutTests
    {
        [Fact]
        public void SquareModeGivesOneCellPerPositionRowByRow()
        {
            SplitSpan span = UIFunctions.CreateSplitSpan(eSpiltMode.split_16);

            Assert.Equal(4, span.row);
            Assert.Equal(4, span.column);
            Assert.Equal(16, span.span.Count);
            Assert.Equal(new Rect(1, 0, 1, 1), span.span[1]);
            Assert.Equal(new Rect(0, 1, 1, 1), span.span[4]);
        }

        [Fact]
        public void Mode132IsElevenRowsOfTwelve()
        {
            SplitSpan span = UIFunctions.CreateSplitSpan(eSpiltMode.split_132, null);

            Assert.Equal(11, span.row);
            Assert.Equal(12, span.column);
            Assert.Equal(132, span.span.Count);
            Assert.Equal(new Rect(11, 10, 1, 1), span.span[131]);
            Assert.Equal("Auto", span.name);
        }
    }
}
