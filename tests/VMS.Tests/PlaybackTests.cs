using CMSSDK;
using VMS.TabItems.Playback;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// Remote events: the device numbers event types as CMSSDK.EVENT_TYPE (0 alarm), the list
    /// and bookmarks hold Playback.EventType (alarm 3).
    /// </summary>
    public class PlaybackTests
    {
        [Fact]
        public void RemoteAlarmEventKeepsItsTypeThroughTheListAndBackToTheDevice()
        {
            var item = new RemoteEventItem(new stEvent { type = (int)EVENT_TYPE.EVENT_TYPE_ALARM, channel = 2 });

            Assert.Equal(EventType.Alarm, item.Type);
            Assert.Equal((int)EVENT_TYPE.EVENT_TYPE_ALARM, RemoteEventItem.ToDeviceEventType(item.Type));
            Assert.Equal(EventType.Motion, new RemoteEventItem(new stEvent { type = (int)EVENT_TYPE.EVENT_TYPE_MOTION }).Type);
        }
    }
}
