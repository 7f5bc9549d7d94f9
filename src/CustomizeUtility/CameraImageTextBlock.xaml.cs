/*
 * Shows a camera's text and a type-dependent icon, and marks the icon when that camera is in the
 * currently shown view. Setting CamType hides the icon for the enum's default value; otherwise it
 * builds the ImageSource path from the type name. When pParent is set and the type is not
 * NoConnectCamera, it adds a "_View" suffix if ViewConfig.Instance.ShowedView lists a camera with
 * the same site UID and channel index. The tooltip is bound to the inner ReadPart's Text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using VMS.TabItems.LiveView;
namespace VMS.CustomizeUtility
{
    /// <summary>
    /// CameraImageTextBlock.xaml 的互動邏輯
    /// </summary>
    public partial class ImageTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
           "Text", typeof(string), typeof(ImageTextBlock), new PropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// Default icon path, which resolves to "\Images\Icon_NoConnectCamera.png", the same path
        /// the CamType setter would build for NoConnectCamera without the view suffix.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(string), typeof(ImageTextBlock), new PropertyMetadata(@"\Images\Icon_" + CMSSDK.CAMERA_TYPE.NoConnectCamera + ".png"));

        public static readonly DependencyProperty CamTypeProperty = DependencyProperty.Register(
                   "CamType", typeof(CMSSDK.CAMERA_TYPE), typeof(ImageTextBlock), new PropertyMetadata(CMSSDK.CAMERA_TYPE.NoConnectCamera, OnCameraTypeChanged));

        /// <summary>
        /// Channel index within pParent's site. Together with pParent.UID it identifies this camera
        /// in the shown view, so both must be set before CamType for the "_View" icon to be chosen.
        /// </summary>
        public int nChIdx;

        public SiteInfo pParent;

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ImageTextBlock).Text = (string)e.NewValue;
        } 

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Routes changes made through the dependency property system, such as bindings or styles,
        /// into the CamType setter so that its icon logic runs for them too.
        /// </summary>
        private static void OnCameraTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ImageTextBlock).CamType = (CMSSDK.CAMERA_TYPE)e.NewValue;
        }

        public CMSSDK.CAMERA_TYPE CamType
        {
            get { return (CMSSDK.CAMERA_TYPE)GetValue(CamTypeProperty); }
            set
            {
                SetValue(CamTypeProperty, value);
                // The enum's default value hides the icon entirely, and no image path is built for
                // it.
                if (value == default(CMSSDK.CAMERA_TYPE))
                {
                    this.Icon.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.Icon.Visibility = System.Windows.Visibility.Visible;
                    string viewStapIcon = "";
                    // NoConnectCamera and a missing parent skip the view lookup, so they always
                    // get the plain icon.
                    if (this.pParent != null && value != CMSSDK.CAMERA_TYPE.NoConnectCamera)
                    {
                        List<CameraData> viewCameraDataList = ViewConfig.Instance.ShowedView.CameraList.ToList<CameraData>();
                        foreach (CameraData nowViewCameraData in viewCameraDataList)
                        {
                            // Any matching entry in the shown view sets the suffix; later entries
                            // cannot clear it.
                            if (pParent.UID == nowViewCameraData.nSiteUID && nChIdx == nowViewCameraData.nChannelIdxInSite)
                            {
                                viewStapIcon = "_View";
                            }
                        }
                    }
                    // For example, a camera type named Foo that is in the shown view gives
                    // "\Images\Icon_Foo_View.png". The enum's name is used, not its number.
                    ImageSource = @"\Images\Icon_" + value + viewStapIcon + ".png";
                }
            }
        }

        public ImageTextBlock()
        {
            InitializeComponent();
            // The tooltip follows ReadPart's Text and updates on every change of it, so it always
            // shows the same text as the control.
            Binding binding = new Binding("Text");
            binding.Source = this.ReadPart;
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.SetBinding(FrameworkElement.ToolTipProperty, binding);
        }
    }
}
