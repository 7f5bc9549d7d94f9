/*
 * Attached drag-and-drop behavior for display grid panes (DisplayContent), site tree items and
 * channel entries. Setting IsDragSource or IsDropTarget subscribes or unsubscribes handlers of one
 * lazily created instance, so every element shares one drag state: the armed flag, the pressed
 * source, the start point, _canDrop and the floating adorner. A left press arms a drag, and a move
 * past the threshold packs the item into a DataObject under one of three private formats and runs
 * DoDragDrop. The target's preview handlers then decide, through _canDrop, whether a Move is
 * allowed. A drop either swaps two panes of the same grid or assigns cameras to panes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VMS.ChromeTab;
using System.Collections.ObjectModel;
using VMS.TextItems;
using VMS.TabItems.LiveView;
using VMS.TabItems.Playback;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;

namespace VMS
{
    /// <summary>
    /// This is the Attached behavior that implements the drag source and drop target logic
    /// for the display contents of a display grid, sites and channels.
    /// </summary>
    class DisplayGridDragDrop
    {
        #region Data members

        /// <summary>
        /// Defines a drag and drop format that can be used to mark the data being dragged.
        /// </summary>
        private static readonly DataFormat draggedDisplayContentFormat = DataFormats.GetDataFormat("DraggedDisplayContent");
        /// <summary>
        /// The payload is the TreeViewItem that holds the site's channel entries, not the text item
        /// that was pressed.
        /// </summary>
        private static readonly DataFormat draggedSiteFormat = DataFormats.GetDataFormat("DraggedSite");
        /// <summary>
        /// The payload is the pressed ImageTextBlock itself; a channel whose CamType is NULL is
        /// never packed.
        /// </summary>
        private static readonly DataFormat draggedChannelFormat = DataFormats.GetDataFormat("DraggedChannel");

        /// <summary>
        /// Property indicating if dropping sites and channels on the attached element adds them to the view.
        /// </summary>
        public static readonly DependencyProperty IsIntegrateWithViewProperty = DependencyProperty.RegisterAttached(
            "IsIntegrateWithView",
            typeof(bool),
            typeof(DisplayGridDragDrop),
            new UIPropertyMetadata(false, new PropertyChangedCallback(IsIntegrateWithViewChanged)));

        /// <summary>
        /// Property indicating if the attached element is a drag source.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource",
            typeof(bool),
            typeof(DisplayGridDragDrop),
            new UIPropertyMetadata(false, new PropertyChangedCallback(IsDragSourceChanged)));

        /// <summary>
        /// Property indicating if the attached element is a drop target.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget",
            typeof(bool),
            typeof(DisplayGridDragDrop),
            new UIPropertyMetadata(false, new PropertyChangedCallback(IsDropTargetChanged)));

        /// <summary>
        /// Property holding the DataTemplate used for providing the visuals for the item being dragged around.
        /// </summary>
        public static readonly DependencyProperty DraggedItemTemplateProperty = DependencyProperty.RegisterAttached(
            "DraggedItemTemplate",
            typeof(DataTemplate),
            typeof(DisplayGridDragDrop),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The help for the drag and drop logic.
        /// </summary>
        private static DisplayGridDragDrop _instance;

        /// <summary>
        /// Is the left mouse button currently down.
        /// </summary>
        private bool _isMouseLeftButtonDown;

        /// <summary>
        /// The element that the behavior considers being dragged.  This element will be
        /// passed in the DataObject.
        /// </summary>
        private object _draggedSource;

        /// <summary>
        /// The original source of the mouse event that started the drag.
        /// </summary>
        private object _draggedOriginalSource;

        /// <summary>
        /// Keeps track of where the drag started.  This is used to compute the
        /// distance moved to ensure it is big enough to enable dragging.
        /// </summary>
        private Point _dragStart;

        /// <summary>
        /// Indicates whether the dragged data can be dropped on the current target.
        /// </summary>
        private bool _canDrop;

        /// <summary>
        /// The draged adorner is displayed under the item being dragged while it is dragged around.
        /// </summary>
        private DraggedAdorner _draggedAdorner;

        #endregion
        
        /// <summary>
        /// Gets the DragDrop helper.  Creates it if necessary.
        /// </summary>
        private static DisplayGridDragDrop Instance
        {
            // Built on first access and never replaced. Handlers added in one change callback can
            // therefore be removed with -= in a later one, because they belong to the same
            // instance.
            get
            {
                if (_instance == null)
                {
                    _instance = new DisplayGridDragDrop();
                }

                return _instance;
            }
        }
        
        #region IsIntegrateWithView
        
        /// <summary>
        /// Returns false for a null object, or when reading the value throws; in that case the
        /// exception goes to the console instead of propagating. Site and channel drops are ignored
        /// unless this returns true for the pane's DisplayGrid.
        /// </summary>
        public static bool GetIsIntegrateWithView(DependencyObject obj)
        {
            if (obj != null)
                try {
                    return (bool)obj.GetValue(IsIntegrateWithViewProperty);
                } catch (Exception e) {
                    Console.WriteLine("GetIsIntegrateWithView Exception:{0}", e.ToString());
                }
            return false;
        }

        public static void SetIsIntegrateWithView(DependencyObject obj, bool value)
        {
            if (obj != null)
            obj.SetValue(IsIntegrateWithViewProperty, value);
        }

        private static void IsIntegrateWithViewChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        #region IsDragSource

        public static bool GetIsDragSource(DependencyObject obj)
        {
            if (obj == null) return false;
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            if (obj != null)
            obj.SetValue(IsDragSourceProperty, value);
        }

        /// <summary>
        /// Handlers are added only when the new value is boolean true, and any other value removes
        /// them. Change callbacks run only on an actual value change, so setting true again does
        /// not subscribe twice.
        /// </summary>
        private static void IsDragSourceChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            var newElement = obj as UIElement;

            if (newElement != null)
            {
                if (object.Equals(e.NewValue, true))
                {
                    newElement.PreviewGiveFeedback += Instance.DragSource_PreviewGiveFeedback;
                    newElement.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
                    newElement.PreviewMouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
                    newElement.PreviewMouseMove += Instance.DragSource_PreviewMouseMove;
                }
                else
                {
                    newElement.PreviewGiveFeedback -= Instance.DragSource_PreviewGiveFeedback;
                    newElement.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
                    newElement.PreviewMouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
                    newElement.PreviewMouseMove -= Instance.DragSource_PreviewMouseMove;
                }
            }
        }

        #endregion

        #region IsDropTarget

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            if (obj == null) return false;
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            if (obj != null)
            obj.SetValue(IsDropTargetProperty, value);
        }

        /// <summary>
        /// AllowDrop is switched together with the handlers, because an element without it receives
        /// no drag events.
        /// </summary>
        private static void IsDropTargetChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            var newElement = obj as UIElement;

            if (newElement != null)
            {
                if (object.Equals(e.NewValue, true))
                {
                    newElement.PreviewDragEnter += Instance.DropTarget_PreviewDragEnter;
                    newElement.PreviewDragOver += Instance.DropTarget_PreviewDragOver;
                    newElement.PreviewDragLeave += Instance.DropTarget_PreviewDragLeave;
                    newElement.PreviewDrop += Instance.DropTarget_PreviewDrop;
                    newElement.AllowDrop = true;
                }
                else
                {
                    newElement.AllowDrop = false;
                    newElement.PreviewDragEnter -= Instance.DropTarget_PreviewDragEnter;
                    newElement.PreviewDragOver -= Instance.DropTarget_PreviewDragOver;
                    newElement.PreviewDragLeave -= Instance.DropTarget_PreviewDragLeave;
                    newElement.PreviewDrop -= Instance.DropTarget_PreviewDrop;
                }
            }
        }

        #endregion

        #region DraggedItemTemplate

        /// <summary>
        /// obj must be non-null. The template is read from the Grid that raises GiveFeedback, so it
        /// has to be set on that element.
        /// </summary>
        public static DataTemplate GetDraggedItemTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(DraggedItemTemplateProperty);
        }

        public static void SetDraggedItemTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(DraggedItemTemplateProperty, value);
        }

        #endregion

        #region Event handling for Drag source

        /// <summary>
        /// Records which element was pressed and where, relative to the window root, so
        /// PreviewMouseMove can tell when a drag begins. A press on a DisplayContent whose play
        /// type is not VIEW_LIVE returns before arming, so such a pane cannot start a drag.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is DisplayContent)
            {
                DisplayContent dc = e.Source as DisplayContent;
                if (dc.GetCurrentType() != CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                    return;
            }
            _draggedSource = e.Source;
            _draggedOriginalSource = e.OriginalSource;

            // Remember the current point.  In the move event we need to see if we've moved 
            // enough so that it is a begin-drag.
            _isMouseLeftButtonDown = true;
            _dragStart = e.GetPosition(null);
        }

        /// <summary>
        /// Releasing the button before the threshold is crossed disarms the drag and forgets the
        /// pressed element.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseLeftButtonDown = false;
            _draggedSource = null;
            _draggedOriginalSource = null;
        }

        private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // if the mouse moved away, check whether we're starting a drag
            var position = e.GetPosition(null);

            // All three checks must hold: the drag is armed by a press here, the button is still
            // down, and DragDropUtilities.IsMovementBigEnough accepts the distance from
            // _dragStart.
            if (_isMouseLeftButtonDown
                && MouseButtonState.Pressed == e.LeftButton
                && DragDropUtilities.IsMovementBigEnough(_dragStart, position))
            {
                // Make it that we don't start another drag.
                _isMouseLeftButtonDown = false;
                DisplayContent displayContent = _draggedSource as DisplayContent;
                DependencyObject depObj = _draggedOriginalSource as DependencyObject;
                // A Run is a text element rather than a visual, so its Parent is taken first to
                // get an element FindVisualParent can walk up from.
                if (depObj is System.Windows.Documents.Run)
                    depObj = (depObj as System.Windows.Documents.Run).Parent;
                var site = UIFunctions.FindVisualParent<EditableTextItem>(depObj);
                var channel = UIFunctions.FindVisualParent<ImageTextBlock>(depObj);
                DataObject data = null;

                // The pressed element is tried as a pane first, then as a site, then as a channel;
                // only the first match is packed.
                if (displayContent != null)
                {
                    data = new DataObject(draggedDisplayContentFormat.Name, displayContent);
                    // If any dewarp menu item is currently pressed, data is cleared and no drag
                    // starts.
                    foreach (var item in displayContent.dewarpButton.Items)
                    {
                        MenuItem menuItem = item as MenuItem;
                        if (menuItem.IsPressed)
                        {
                            data = null;
                            break;
                        }
                    }
                }
                else if (site != null)
                {
                    data = new DataObject(draggedSiteFormat.Name, UIFunctions.FindVisualParent<TreeViewItem>(depObj));
                }
                else if (channel != null && channel.CamType != CMSSDK.CAMERA_TYPE.NULL)
                {
                    data = new DataObject(draggedChannelFormat.Name, channel);
                }

                // _canDrop starts false on each drag, so only a target's PreviewDragEnter can
                // allow a Move. DoDragDrop blocks until the user drops or cancels. Afterwards the
                // adorner is removed and the pane, which GiveFeedback collapsed, is shown again.
                if (data != null)
                {
                    _canDrop = false;
                    DragDrop.DoDragDrop(sender as DependencyObject, data, DragDropEffects.Move);
                    if (displayContent != null)
                    {
                        RemoveDraggedAdorner();
                        displayContent.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs repeatedly during a drag. While a pane is dragged over a Grid, the pane is
        /// collapsed and the floating adorner is shown at (5, 5) using that grid's
        /// DraggedItemTemplate.
        /// </summary>
        private void DragSource_PreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (e.OriginalSource is Grid 
                && _draggedSource is DisplayContent)
            {
                var grid = e.OriginalSource as Grid;
                var displayContent = _draggedSource as DisplayContent;
                displayContent.Visibility = Visibility.Collapsed;
                ShowDraggedAdorner(grid, new Point(5, 5));
            }

            // Marking the event handled while a Move is not allowed skips WPF's default cursor
            // feedback for that event.
            if (!_canDrop && e.Effects.HasFlag(DragDropEffects.Move))
            {
                e.Handled = true;
            }
        }

        #endregion

        #region Event handling for Drop target

        /// <summary>
        /// Only a DisplayContent can accept a drop. A pane dragged onto itself is refused, while a
        /// different pane, a site or a channel is accepted with Move. Data in other formats is
        /// refused but left unhandled.
        /// </summary>
        private void DropTarget_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (e.Source is DisplayContent 
                )
            {
                if (e.Data.GetDataPresent(draggedDisplayContentFormat.Name))
                {
                    var data = e.Data.GetData(draggedDisplayContentFormat.Name);

                    if (!data.Equals(e.Source))
                    {
                        _canDrop = true;
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;  // This prevents any other element from receiving this event, which in this case will be the window with a handler.
                    }
                    else
                    {
                        _canDrop = false;
                        e.Effects = DragDropEffects.None;
                    }

                    e.Handled = true;
                }
                else if(e.Data.GetDataPresent(draggedSiteFormat.Name) 
                    || e.Data.GetDataPresent(draggedChannelFormat.Name))
                {
                    _canDrop = true;
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;  // This prevents any other element from receiving this event, which in this case will be the window with a handler.
                }
                else {
                    _canDrop = false;
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                // Over anything that is not a pane, every drop is refused.
                _canDrop = false;
                e.Effects = DragDropEffects.None;
                // Mark our own drag data as handled so that parent elements don't see it.
                if (e.Data.GetDataPresent(draggedDisplayContentFormat.Name) || e.Data.GetDataPresent(draggedSiteFormat.Name) || e.Data.GetDataPresent(draggedChannelFormat.Name))
                {
                    e.Handled = true;
                }
            }

        }

        /// <summary>
        /// Leaving an accepting pane clears _canDrop, so DragOver refuses until the next pane's
        /// DragEnter accepts again.
        /// </summary>
        private void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (_canDrop)
            {
                e.Effects = DragDropEffects.None;
                _canDrop = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Re-applies the decision made in DragEnter on each DragOver, so the shown effect matches
        /// _canDrop.
        /// </summary>
        private void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (_canDrop)
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Acts only on a pane that DragEnter accepted. GetData returns null for a format that is
        /// absent, so only the local for the dragged kind is non-null.
        /// </summary>
        private void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            var item = e.Source as DisplayContent;

            if (_canDrop && item != null)
            {
                var previousDC = e.Data.GetData(draggedDisplayContentFormat.Name) as DisplayContent;
                var previousSite = e.Data.GetData(draggedSiteFormat.Name) as TreeViewItem;
                var previousChannel = e.Data.GetData(draggedChannelFormat.Name) as ImageTextBlock;
                if (previousDC != null)
                {
                    // Dropping a pane on itself changes nothing.
                    if (previousDC.Equals(e.Source))
                    {
                        return;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.Move;
                        SwapDisplayContent(previousDC, item);
                    }
                }
                else {
                    // Site and channel drops are ignored unless the pane's DisplayGrid has
                    // IsIntegrateWithView set to true.
                    DisplayGrid dg = UIFunctions.FindVisualParent<DisplayGrid>(item);
                    if (!GetIsIntegrateWithView(dg))
                        return;
                    ReadOnlyCollection<UIElement> displayContent = dg.splitToolbar.GetDisplayContentList();
                    if (previousSite != null && displayContent != null)
                    {
                        // Fills panes in view order, starting at the target pane. Example: with
                        // the target at order 2, four panes and a site with three cameras, panes 2
                        // and 3 get the first two cameras, and the loop stops when index reaches
                        // 4. It also stops at the first channel whose CamType is NULL.
                        int index = item.nViewOrder;
                        for (int i = 0; i < previousSite.Items.Count; i++)
                        {
                            var temp = previousSite.Items[i] as ImageTextBlock;
                            if (index < displayContent.Count && temp.CamType != CMSSDK.CAMERA_TYPE.NULL)
                            {
                                ViewConfig.Instance.AddCameraToView(temp, displayContent[index] as DisplayContent);
                            }
                            else
                                break;
                            index++;
                        }
                    }
                    else if (previousChannel != null && previousChannel.CamType != CMSSDK.CAMERA_TYPE.NULL)
                    {
                        ViewConfig.Instance.AddCameraToView(previousChannel, item);
                    }
                    else
                        return;
                    // After any camera assignment, the target pane becomes the selected camera and
                    // its selection visuals are refreshed.
                    ViewConfig.Instance.SetCurSelCamera(item.nViewOrder);
                    item.SetDisplayContentSelection();
                }
            }
        }

        #endregion

        /// <summary>
        /// Swaps only panes that belong to the same non-null DisplayGrid; otherwise it returns with
        /// nothing changed. In hybrid mode the camera-to-view mapping is swapped first, then the
        /// toolbar's panes, then ViewConfig's views.
        /// </summary>
        internal static void SwapDisplayContent(DisplayContent dc1, DisplayContent dc2)
        {
            DisplayGrid dg1 = dc1.GetDisplayGrid();
            DisplayGrid dg2 = dc2.GetDisplayGrid();
            if (dg1 == null || dg2 == null)
                return;
            if (dg1 != dg2)
                return;
            var dg = ViewConfig.Instance.pDisPlayGrid;
			
            if (ViewConfig.Instance.bIsHybrid)
                ViewConfig.Instance.GetViewManagement().DictCamViewIdx_DragDrop(dc1, dc2);
            
            dg1.splitToolbar.Swap(dc1, dc2);

            ViewConfig.Instance.SwapView(dc1.nViewOrder, dc2.nViewOrder);
            // In Browse layout mode, the current span records dc1's view order as its previous
            // display content.
            if (ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
            {
                var view = ViewConfig.Instance.ShowedView;
                var spans = view.GetLayoutSpans(view.CurrentLayout);
                var index = view.SpanPreviousIndex[view.ModeComboIdx];
                spans[index].PreviousDisplayContent = dc1.nViewOrder;
            }
            // Redraws the grid's edit mode. When both grids are in playback, the playback view
            // indexes are swapped as well.
            dg1.redrawEditMode();
            if (dg1.IsPlayback && dg2.IsPlayback)
            {
                TabItemPlayback.Instance.SwapViewIndex(dc1.nViewOrder, dc2.nViewOrder);
            }
        }

        #region Helper methods
        
        /// <summary>
        /// Shows the visual for indicating that the item is being dragged.
        /// </summary>
        /// <param name="source">The element holding the template for the dragged item.</param>
        /// <param name="location">The position of the adorner.</param>
        private void ShowDraggedAdorner(UIElement source, Point location)
        {
            // One adorner is built per drag, on the first feedback, and is only moved after that.
            // RemoveDraggedAdorner clears it so the next drag builds a new one with that drag's
            // source and template.
            if (_draggedAdorner == null)
            {
                _draggedAdorner = new DraggedAdorner(_draggedSource, GetDraggedItemTemplate(source));
            }
            
            _draggedAdorner.UpdateLocation(location);
        }

        /// <summary>
        /// Removes the dragged adorner from display.
        /// </summary>
        private void RemoveDraggedAdorner()
        {
            if (_draggedAdorner != null)
            {
                _draggedAdorner.Close();
                _draggedAdorner = null;
            }
        }

        #endregion
    }
}
