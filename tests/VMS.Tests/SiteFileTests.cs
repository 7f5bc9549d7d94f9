using System.Collections.ObjectModel;
using CMSSDK;
using VMS;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// A site is saved as "&lt;UID&gt;.json" with fastJSON and read back by SiteManager with
    /// JSON.ToObject&lt;SiteInfo&gt;.
    /// </summary>
    public class SiteFileTests
    {
        [Fact]
        public void SavedSiteReadsBackWithItsChannels()
        {
            var site = new SiteInfo { UID = 3, SiteName = "Lobby", eType = DeviceType.NVR, sIP = "127.0.0.2", nPort = 80, nvrType = NVRType.NEW_NVR };
            site.sSelectedListNVR = new ObservableCollection<int> { 2, 5 };
            site.ChannelList.Add(new ChannelInfo { ChannelName = "Door", CamType = CAMERA_TYPE.FishEye, IndStreamServer = 7 });
            site.ChannelList.Add(new ChannelInfo { ChannelName = "Hall" });

            string json = fastJSON.JSON.ToJSON(site);
            SiteInfo read = fastJSON.JSON.ToObject<SiteInfo>(json);

            Assert.Equal(3, read.UID);
            Assert.Equal("Lobby", read.SiteName);
            Assert.Equal(DeviceType.NVR, read.eType);
            Assert.Equal(NVRType.NEW_NVR, read.nvrType);
            Assert.Equal(new[] { 2, 5 }, read.sSelectedListNVR);
            Assert.Equal(2, read.ChannelList.Count);
            Assert.Equal("Door", read.ChannelList[0].ChannelName);
            Assert.Equal(CAMERA_TYPE.FishEye, read.ChannelList[0].CamType);
            Assert.Equal(7, read.ChannelList[0].IndStreamServer);
            Assert.Equal(-1, read.ChannelList[1].IndStreamServer);
        }
    }
}
