/*
 * Fills the video format combo boxes from option strings in the device configuration, paired with
 * the value the device currently holds. SetIPconfig_UIElement reads each option string in one of
 * five forms: empty, which disables the control; an integer range "a-b"; keyed groups
 * "key,opt,opt;key,opt", where additionValue picks the group; a list split on ',' or '&'; or a
 * single value. Both resolution boxes show display names, not the stored ones. A stored resolution
 * is mapped to the display name at the same index of DeviceContent.displayResolutionPAL or
 * displayResolutionNTSC, and isPAL picks which of the two. The two SelectionChanged handlers
 * rebuild the dependent boxes when the user changes a choice. Changing the stream mode reloads the
 * main resolution list and, for "H264+H264", the second one. Changing the main resolution reloads
 * the second list from the group keyed by that resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using fastJSON;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// VideoFormat.xaml 
    /// </summary>
    public partial class VideoFormat : UserControl
    {
        public VideoFormat()
        {
            InitializeComponent();
        }

        /// <summary>
        /// LValue is the option string and Value is the current value. isPAL picks the display name
        /// table, and additionValue is the group key used only by the grouped form.
        /// </summary>
        private void SetIPconfig_UIElement(UIElement uelement, string LValue, string Value, bool isPAL = false, string additionValue = null)
        {
            // The element is re-enabled first because an earlier call may have disabled it. Each
            // branch below starts from an enabled control.
            uelement.IsEnabled = true;

            // If either string is empty, the element is disabled and its items and text are left
            // as they were.
            if (LValue == "" || Value == "")
            {
                uelement.IsEnabled = false;
                return;
            }

            // This test comes first, so any LValue that contains '-' is read as a range. Both
            // sides of the first '-' must then be integers, or Convert.ToInt32 throws.
            if (LValue.Contains("-"))//如果區間
            {
                List<string> rangeList = new List<string>();
                int index = LValue.IndexOf("-");
                int rangeMin = Convert.ToInt32(LValue.Substring(0, index));
                int rangeMax = Convert.ToInt32(LValue.Substring(index + 1, LValue.Length - index - 1));
                int i = rangeMin;
                // The bounds are inclusive, so "1-10" gives the ten items "1" to "10". If the
                // minimum is above the maximum, the list stays empty.
                while (i <= rangeMax)//把區間的字符串轉換為列表並且添加到列表中
                {
                    rangeList.Add(i.ToString());
                    i++;
                }
                if (uelement is ComboBox)
                {
                    ComboBox cb = uelement as ComboBox;
                    cb.ItemsSource = rangeList;
                    // The selection is the offset from the lower bound. With "5-30" and Value "10"
                    // the index is 5. A Value outside the range, or not a number, selects
                    // nothing.
                    int cur;
                    cb.SelectedIndex = int.TryParse(Value, out cur) && cur >= rangeMin && cur <= rangeMax ? cur - rangeMin : -1;
                }
                if (uelement is TextBox)
                {
                    TextBox tb = uelement as TextBox;
                    // A TextBox only shows Value; the range itself is not checked against it.
                    tb.Text = Value;
                }
                return;
            }
            bool isNotInGroup = true;
            // The grouped form needs both separators. Example: LValue
            // "1920x1080,720x480,352x240;1280x720,352x240" with additionValue "1280x720" and Value
            // "352x240". The first group's key does not match, so the second group is used:
            // options ["352x240"], selectedIndex 0.
            if (LValue.Contains(",") && LValue.Contains(";"))
            {
                int selectedIndex = 0;
                int groupCount = 0;
                int nonMatchCount = 0;
                List<string> groupList = new List<string>();
                List<string> optionList = new List<string>();
                char groupSeparator = ';';
                char optionSeparator = ',';
                // Split keeps empty pieces, such as the one after a trailing ';'. The filter below
                // drops them before they are counted in groupCount.
                string[] rawGroups = LValue.Split(groupSeparator);

                foreach(string groupStr in rawGroups)
                {
                    if(groupStr != null && groupStr != "")
                    {
                        groupList.Add(groupStr);
                        groupCount++;
                    }
                }

                for (int j = 0; j < groupCount; j++)
                {
                    int tokenIndex = 0;
                    string[] groupTokens = groupList[j].Split(optionSeparator);
                    foreach(string token in groupTokens)
                    {
                        // The first token must equal additionValue, otherwise the group is
                        // skipped. Each option after the key is collected, and nonMatchCount counts the
                        // non-matching options before the match.
                        if(token == null || token == "" || tokenIndex == 0 && token != additionValue)
                        {
                            break;
                        }
                        // Token 0 is the key. It picks the group and is never added as an option.
                        if (tokenIndex != 0)
                        {
                            optionList.Add(token);
                            if (Value == token)
                            {
                                // Each option before the match has raised nonMatchCount, so the
                                // count at the match is the match's position in optionList.
                                selectedIndex = nonMatchCount;
                                isNotInGroup = false;
                            }
                            else
                            {
                                nonMatchCount++;
                            }
                        }
                        tokenIndex++;
                    }
                    // Only the first group with a matching key is used. A skipped group breaks on
                    // its first token and leaves tokenIndex at 0, so the scan moves on to the next
                    // group.
                    if (tokenIndex > 0)
                    {
                        break;
                    }
                }
                // "Not Supported" is appended and selected when Value is not offered. If no group
                // key matches, optionList is empty and this becomes the only entry.
                if (isNotInGroup)
                {
                    optionList.Add("Not Supported");
                    selectedIndex = optionList.Count - 1;
                }
                if (uelement is ComboBox)
                {
                    ComboBox cb2 = uelement as ComboBox;
                    // In this form only the second resolution box is shown with display names. The
                    // mapping replaces entries in place, so selectedIndex still points at the same
                    // option. "Not Supported" and any entry not in realResolution are left as they
                    // are.
                    if (cb2 == H264_2_ResolutionCBox)
                    {
                        for (int k = 0; k < optionList.Count; k++)
                        {
                            for (int l = 0; l < DeviceContent.realResolution.Count(); l++)
                            {
                                if (optionList[k] == DeviceContent.realResolution[l])
                                {
                                    if (isPAL)
                                    {
                                        optionList[k] = DeviceContent.displayResolutionPAL[l];
                                        break;
                                    }
                                    else
                                    {
                                        optionList[k] = DeviceContent.displayResolutionNTSC[l];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    cb2.ItemsSource = optionList;
                    cb2.SelectedIndex = selectedIndex;
                }
                if (uelement is TextBox)
                {
                    TextBox tb2 = uelement as TextBox;
                    tb2.Text = Value;
                }
                return;
            }
            // The list form applies when no range or grouped form matched.
            bool isNotInList = true;
            if (LValue.Contains(",") || LValue.Contains("&"))
            {
                int selectedIndex = 0;
                int nonMatchCount = 0;
                List<string> optionList = new List<string>();
                char separator;
                // When both ',' and '&' are present, '&' wins and the commas stay inside each
                // option. "a,b&c,d" gives the options "a,b" and "c,d".
                if (LValue.Contains(",") && LValue.Contains("&"))
                {
                    separator = '&';
                }
                else
                {
                    separator = LValue.Contains(",") ? ',' : '&';
                }
                string[] rawOptions = LValue.Split(separator);

                foreach(string option in rawOptions)
                {
                    if (option != null && option != "")
                    {
                        optionList.Add(option);
                        // selectedIndex is set the same way as in the grouped branch: the count of
                        // earlier non-matching options. Example: "H264,H264+H264" with Value
                        // "H264+H264" gives index 1.
                        if (Value == option)
                        {
                            selectedIndex = nonMatchCount;
                            isNotInList = false;
                        }
                        else
                        {
                            nonMatchCount++;
                        }
                    }
                }
                if (isNotInList)
                {
                    optionList.Add("Not Supported");
                    selectedIndex = optionList.Count - 1;
                }
                if (uelement is ComboBox)
                {
                    ComboBox cb3 = uelement as ComboBox;
                    if (cb3 == StreamModeCBox)
                    {
                        // Visibility follows the box's current SelectedItem, which is read before
                        // ItemsSource is replaced below, and not the new Value. A selection other
                        // than "H264" and "H264+H264" leaves visibility unchanged.
                        if (cb3.SelectedItem != null)
                        {
                            string selectedstr = cb3.SelectedItem.ToString();
                            if (selectedstr == "H264")
                            {
                                H264_2_ResolutionCBox.Visibility = Visibility.Collapsed;
                                H264_2_ResolutionText.Visibility = Visibility.Collapsed;
                            }
                            else if (selectedstr == "H264+H264")
                            {
                                H264_2_ResolutionCBox.Visibility = Visibility.Visible;
                                H264_2_ResolutionText.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    // Both resolution boxes take display names here, through the same table lookup
                    // by index as the grouped branch.
                    if (cb3 == H264_1_ResolutionCBox || cb3 == H264_2_ResolutionCBox)
                    {
                        for (int m = 0; m < optionList.Count; m++)
                        {
                            for (int n = 0; n < DeviceContent.realResolution.Count(); n++)
                            {
                                if (optionList[m] == DeviceContent.realResolution[n])
                                {
                                    if (isPAL)
                                    {
                                        optionList[m] = DeviceContent.displayResolutionPAL[n];
                                        break;
                                    }
                                    else
                                    {
                                        optionList[m] = DeviceContent.displayResolutionNTSC[n];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // ItemsSource is set before SelectedIndex so that the index refers to the new
                    // list.
                    cb3.ItemsSource = optionList;
                    cb3.SelectedIndex = selectedIndex;
                }
                if (uelement is TextBox)
                {
                    TextBox tb3 = uelement as TextBox;
                    tb3.Text = Value;
                }
                return;
            }
            // A value with no separator gives a one-item list, and the element is used as a
            // ComboBox.
            List<string> singleValueList = new List<string>();
            singleValueList.Add(LValue);
            ComboBox combobox = uelement as ComboBox;
            if(combobox == H264_1_ResolutionCBox || combobox == H264_2_ResolutionCBox)
            {
                for(int i = 0; i < DeviceContent.realResolution.Count(); i++)
                {
                    if (singleValueList[0] == DeviceContent.realResolution[i])
                    {
                        if (isPAL)
                        {
                            singleValueList[0] = DeviceContent.displayResolutionPAL[i];
                            break;
                        }
                        else
                        {
                            singleValueList[0] = DeviceContent.displayResolutionNTSC[i];
                            break;
                        }
                    }
                }
            }
            (uelement as ComboBox).ItemsSource = singleValueList;
            // The comparison is with the raw LValue, so a resolution that was mapped to a display
            // name above still matches its stored value.
            if (Value == LValue)
            {
                (uelement as ComboBox).SelectedIndex = 0;
            }
            else if(uelement as ComboBox == H264_1_ResolutionCBox)
            {
                singleValueList.Add("Not Supported");
                (uelement as ComboBox).SelectedIndex = 1;
                uelement.IsEnabled = true;
            }
            else
            {
                (uelement as ComboBox).SelectedIndex = -1;
                uelement.IsEnabled = false;
            }
        }

        /// <summary>
        /// Rebuilds the stream mode list around the mode the user just picked, then reloads the
        /// resolution boxes that depend on it.
        /// </summary>
        private void StreamModeCBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens without a selected camera or when its site UID is not found.
            if (ViewConfig.Instance.SelectedCamera != null)
            {
				var site = SiteManager.GetSitefromUID(ViewConfig.Instance.SelectedCamera.nSiteUID);
				if (site == null)
				{
					return;
				}
				UIElement uelement = StreamModeCBox;
                // Unlike the other option strings, the stream mode list comes from the static
                // DeviceContent.StreamMode.
                string value = DeviceContent.StreamMode;
                // SelectedItem can be null, for example while the list is being replaced. There is
                // then no chosen mode to rebuild around.
                if(StreamModeCBox.SelectedItem == null)
                {
                    return;
                }
                string selectedItemStr = StreamModeCBox.SelectedItem.ToString();
                bool isPAL = false;
                // PAL is detected by a case-sensitive search for "pal" in the detected video type.
                // Any other type uses the NTSC names.
                if (DeviceContent.Instance.DeviceConfig.Video_DetectedType.Contains("pal"))
                {
                    isPAL = true;
                }

                bool isNotInList = true;
                // Only the list form is handled. A single mode or an empty string leaves every box
                // untouched.
                if (value.Contains(",") || value.Contains("&"))
                {
                    int intIndex = 0;
                    int nonMatchCount = 0;
                    List<string> modeList = new List<string>();
                    char separator;
                    if (value.Contains(",") && value.Contains("&"))
                    {
                        separator = '&';
                    }
                    else
                    {
                        separator = value.Contains(",") ? ',' : '&';
                    }
                    string[] rawModes = value.Split(separator);

                    foreach (string mode in rawModes)
                    {
                        if (mode != null && mode != "")
                        {
                            modeList.Add(mode);
                            // The match is against the user's selection, not the stored mode, so
                            // the new list keeps what was just chosen selected.
                            if (selectedItemStr == mode)
                            {
                                intIndex = nonMatchCount;
                                isNotInList = false;
                            }
                            else
                            {
                                nonMatchCount++;
                            }
                        }
                    }
                    if (isNotInList)
                    {
                        modeList.Add("Not Supported");
                        intIndex = modeList.Count - 1;
                    }
                    if (uelement is ComboBox)
                    {
                        ComboBox cb3 = uelement as ComboBox;
                        if (cb3 == StreamModeCBox)
                        {
                            if (cb3.SelectedItem != null)
                            {
                                string selectedstr = cb3.SelectedItem.ToString();
                                if (selectedstr == "H264")
                                {
                                    H264_2_ResolutionCBox.Visibility = Visibility.Collapsed;
                                    H264_2_ResolutionText.Visibility = Visibility.Collapsed;
                                    // Single-stream mode hides the second resolution and loads the
                                    // main box from L_OnlyMainResolution.
                                    SetIPconfig_UIElement(H264_1_ResolutionCBox, DeviceContent.Instance.DeviceConfig.L_OnlyMainResolution, DeviceContent.Instance.DeviceConfig.MainResolution, isPAL);
                                }
                                else if (selectedstr == "H264+H264")
                                {
                                    H264_2_ResolutionCBox.Visibility = Visibility.Visible;
                                    H264_2_ResolutionText.Visibility = Visibility.Visible;
                                    // The main box is filled first, from L_MainResolution. The
                                    // second box then takes the group in L_MainDualResolution
                                    // keyed by the stored MainResolution.
                                    SetIPconfig_UIElement(H264_1_ResolutionCBox, DeviceContent.Instance.DeviceConfig.L_MainResolution, DeviceContent.Instance.DeviceConfig.MainResolution, isPAL);
                                    SetIPconfig_UIElement(H264_2_ResolutionCBox, DeviceContent.Instance.DeviceConfig.L_MainDualResolution, DeviceContent.Instance.DeviceConfig.DualResolution, isPAL, DeviceContent.Instance.DeviceConfig.MainResolution);
                                }
                            }
                        }
                        // SelectedIndex is set after the new list, so it points at the chosen
                        // mode, or at "Not Supported" if that mode is not in the list.
                        cb3.ItemsSource = modeList;
                        cb3.SelectedIndex = intIndex;
                    }
                    if (uelement is TextBox)
                    {
                        TextBox tb3 = uelement as TextBox;
                        tb3.Text = selectedItemStr;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the second resolution list when the main resolution changes, using the group in
        /// L_MainDualResolution whose key is the newly chosen main resolution.
        /// </summary>
        private void H264_1_ResolutionCBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewConfig.Instance.SelectedCamera != null)
            {
				var site = SiteManager.GetSitefromUID(ViewConfig.Instance.SelectedCamera.nSiteUID);
				if (site == null)
				{
					return;
				}
				UIElement uelement = H264_2_ResolutionCBox;

				string value = DeviceContent.Instance.DeviceConfig.L_MainDualResolution;
                string dualResolution = DeviceContent.Instance.DeviceConfig.DualResolution;

                if(H264_1_ResolutionCBox.SelectedItem == null)
                {
                    return;
                }

                // In single-stream mode there is no second resolution to rebuild.
                if(StreamModeCBox.SelectedItem.ToString() == "H264")
                {
                    return;
                }

                // The selected item is a display name because the main box was filled with mapped
                // names. The key check below first converts it back to the stored form.
                string selectedItemStr = H264_1_ResolutionCBox.SelectedItem.ToString();

                bool isPAL = false;
                if (DeviceContent.Instance.DeviceConfig.Video_DetectedType.Contains("pal"))
                {
                    isPAL = true;
                }

                if (value.Contains(",") && value.Contains(";"))
                {
                    int selectedIndex = 0;
                    int groupCount = 0;
                    int nonMatchCount = 0;
                    List<string> groupList = new List<string>();
                    List<string> optionList = new List<string>();
                    char groupSeparator = ';';
                    char optionSeparator = ',';
                    string[] rawGroups = value.Split(groupSeparator);
                    foreach (string groupStr in rawGroups)
                    {
                        if (groupStr != null && groupStr != "")
                        {
                            groupList.Add(groupStr);
                            groupCount++;
                        }
                    }
                    for (int j = 0; j < groupCount; j++)
                    {
                        int tokenIndex = 0;
                        string[] groupTokens = groupList[j].Split(optionSeparator);
                        foreach (string token in groupTokens)
                        {
                            if (token == null || token == "")
                            {
                                break;
                            }
                            if (tokenIndex == 0)
                            {
                                // The display name is looked up in the PAL or NTSC table, and
                                // realResolution at the same index takes its place. A name found
                                // in neither table is compared unchanged.
                                string temp = selectedItemStr;
                                if (isPAL)
                                {
                                    for (int k = 0; k < DeviceContent.displayResolutionPAL.Count(); k++)
                                    {
                                        if (temp == DeviceContent.displayResolutionPAL[k])
                                        {
                                            temp = DeviceContent.realResolution[k];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    for (int k = 0; k < DeviceContent.displayResolutionNTSC.Count(); k++)
                                    {
                                        if (temp == DeviceContent.displayResolutionNTSC[k])
                                        {
                                            temp = DeviceContent.realResolution[k];
                                            break;
                                        }
                                    }
                                }

                                // A key mismatch ends the group with tokenIndex still 0, so the
                                // outer loop goes on to the next group.
                                if (token != temp)
                                {
                                    break;
                                }
                            }
                            if (tokenIndex != 0)
                            {
                                optionList.Add(token);
                                if (dualResolution == token)
                                {
                                    // Unlike SetIPconfig_UIElement, no "Not Supported" entry is
                                    // added here. When the current sub resolution is missing, selectedIndex
                                    // stays 0 and the first option is selected.
                                    selectedIndex = nonMatchCount;
                                }
                                else
                                {
                                    nonMatchCount++;
                                }
                            }
                            tokenIndex++;
                        }
                        // Only the first group whose key matches is used. If no group matches,
                        // optionList stays empty and the second box gets an empty list.
                        if (tokenIndex > 0)
                        {
                            break;
                        }
                    }
                    if (uelement is ComboBox)
                    {
                        ComboBox cb2 = uelement as ComboBox;
                        if (cb2 == H264_2_ResolutionCBox)
                        {
                            // The options are turned back into display names in place for the
                            // current standard before the box is filled, so selectedIndex is still
                            // correct.
                            for (int m = 0; m < optionList.Count; m++)
                            {
                                if (isPAL)
                                {
                                    for (int n = 0; n < DeviceContent.realResolution.Count(); n++)
                                    {
                                        if (optionList[m] == DeviceContent.realResolution[n])
                                        {
                                            optionList[m] = DeviceContent.displayResolutionPAL[n];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    for (int n = 0; n < DeviceContent.realResolution.Count(); n++)
                                    {
                                        if (optionList[m] == DeviceContent.realResolution[n])
                                        {
                                            optionList[m] = DeviceContent.displayResolutionNTSC[n];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        cb2.ItemsSource = optionList;
                        cb2.SelectedIndex = selectedIndex;
                    }
                    if (uelement is TextBox)
                    {
                        TextBox tb2 = uelement as TextBox;
                        tb2.Text = dualResolution;
                    }
                }
            }
        }
    }
}
