/*
 * Holds the event pop-up settings: a list of per-channel entries that starts empty, plus pop-up
 * and audio switches that both start off.
 */
using System.Collections.Generic;

namespace VMS.TabItems.VMSConfig
{
    public class EventPopUpConfig
    {
        public List<EventPopUpData> EventDataList_config { get; set; }
        public bool EventPopUpEnabled { get; set; }
        public bool EventPopUpAudioEnabled { get; set; }

        public EventPopUpConfig()
        {
            EventDataList_config = new List<EventPopUpData>();
            EventPopUpEnabled = false;
            EventPopUpAudioEnabled = false;
        }
    }
}
