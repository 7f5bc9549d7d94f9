/*
 * Implements tab drag-and-drop for ChromeTabControl through attached properties. Setting
 * IsDragSource or IsDropTarget to true on a ChromeTabControl hooks its preview mouse and drag
 * events to one shared ChromeTabDragDrop instance, and setting it to false unhooks them. A left
 * press records the source control, the pressed tab and the start point, and a large enough move
 * starts a blocking DragDrop.DoDragDrop that carries the tab under the "DraggedItem" format. While
 * that call runs, the drop-target handlers compute an insertion index and draw an
 * InsertionAdorner, a drop on a tab moves the tab there, and drags ending outside any tab set
 * _doNewWindow so the tab can be moved into a new SubWindow after DoDragDrop returns. All drag
 * state lives in private fields of the single instance, so only one drag is tracked at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace VMS.ChromeTab
{
    /// <summary>
    /// This class catches several events from the ChromeTabControl and ChromeTabItem and handles the logic of dragging, dropping
    /// and rearranging the ChromeTabItems in the ChromeTabControl.
    /// </summary>
    internal class ChromeTabDragDrop
    {
        #region Attached DependencyProperty

        #region DependencyProperty: IsDragSource
        /// <summary>
        /// Attached bool with default false. Its change callback adds or removes the drag-source
        /// handlers, and it has effect only when set on a ChromeTabControl.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(ChromeTabDragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }
        #endregion

        #region DependencyProperty: IsDropTarget
        /// <summary>
        /// Attached bool with default false. Its change callback adds or removes the drop-target
        /// handlers and switches the control's AllowDrop to match.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(ChromeTabDragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }
        #endregion

        #region DependencyProperty: DraggedItemTemplate
        /// <summary>
        /// Template read from the source ChromeTabControl by ShowDraggedAdorner to render the
        /// dragged tab inside the DraggedAdorner window; when it is null, the ContentPresenter has
        /// no template.
        /// </summary>
        public static readonly DependencyProperty DraggedItemTemplateProperty =
            DependencyProperty.RegisterAttached("DraggedItemTemplate", typeof(DataTemplate), typeof(ChromeTabDragDrop), new UIPropertyMetadata(null));

        public static DataTemplate GetDraggedItemTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(DraggedItemTemplateProperty);
        }

        public static void SetDraggedItemTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(DraggedItemTemplateProperty, value);
        }
        #endregion

        #region Event registering
        /// <summary>
        /// Is executed when the IsDragSource attached property of the ChromeTabControl is set.
        /// Here we register all neccessary events on which we react further inside this class.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on anything that is not a ChromeTabControl is ignored, because
            // the cast gives null.
            ChromeTabControl tabControl = obj as ChromeTabControl;
            if (tabControl != null)
            {
                // object.Equals compares the boxed new value, so only true subscribes and false
                // takes the unsubscribe branch. All handlers belong to the single Instance, so the
                // removals below detach the same delegates that were added here.
                if (object.Equals(e.NewValue, true))
                {
                    // Events for dragging the adorner
                    tabControl.PreviewGiveFeedback += Instance.PreviewGiveFeedback;

                    // Events for drag source initiation
                    tabControl.PreviewMouseLeftButtonDown += Instance.DragSourcePreviewMouseLeftButtonDown;
                    tabControl.PreviewMouseMove += Instance.DragSourcePreviewMouseMove;
                    tabControl.PreviewMouseLeftButtonUp += Instance.DragSourcePreviewMouseLeftButtonUp;
                }
                else
                {
                    // Removing a handler that was never added does nothing, so clearing the
                    // property on a control that never had it set leaves the control unchanged.
                    tabControl.PreviewGiveFeedback -= Instance.PreviewGiveFeedback;
                    tabControl.PreviewMouseLeftButtonDown -= Instance.DragSourcePreviewMouseLeftButtonDown;
                    tabControl.PreviewMouseMove -= Instance.DragSourcePreviewMouseMove;
                    tabControl.PreviewMouseLeftButtonUp -= Instance.DragSourcePreviewMouseLeftButtonUp;
                }
            }
        }

        /// <summary>
        /// Is executed when the IsDropTarget attached property of the ChromeTabControl is set.
        /// Here we register all neccessary events on which we react further inside this class.
        /// </summary>
        private static void IsDropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ChromeTabControl tabControl = obj as ChromeTabControl;
            if (tabControl != null)
            {
                if (object.Equals(e.NewValue, true))
                {
                    // Events for drag target
                    tabControl.PreviewDragEnter += Instance.DropTargetPreviewDragEnter;
                    tabControl.PreviewDragOver += Instance.DropTargetPreviewDragOver;
                    tabControl.PreviewDragLeave += Instance.DropTargetPreviewDragLeave;
                    tabControl.PreviewDrop += Instance.DropTargetPreviewDrop;
                    // WPF raises drag and drop events on an element only while its AllowDrop is
                    // true, so the handlers above would not run without this.
                    tabControl.AllowDrop = true;
                }
                else
                {
                    tabControl.AllowDrop = false;
                    tabControl.PreviewDragEnter -= Instance.DropTargetPreviewDragEnter;
                    tabControl.PreviewDragOver -= Instance.DropTargetPreviewDragOver;
                    tabControl.PreviewDragLeave -= Instance.DropTargetPreviewDragLeave;
                    tabControl.PreviewDrop -= Instance.DropTargetPreviewDrop;
                }
            }
        }
        #endregion // End event registering

        #endregion // End Attached DependencyProperty

        #region Event reaction

        #region Preview give feedback
        /// <summary>
        /// WPF raises GiveFeedback on the drag source repeatedly while DoDragDrop runs. Each time,
        /// this creates the floating DraggedAdorner if it is missing and moves it next to the
        /// cursor. It reacts only when the original source is the tab control itself.
        /// </summary>
        private void PreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (e.OriginalSource is ChromeTabControl)
            {
                ShowDraggedAdorner();
                e.Handled = true;
            }
        }
        #endregion

        #region Drag source
        /// <summary>
        /// Runs on every left press, not only on tabs. It records the sending control, the pressed
        /// tab (null when the routed Source is not a ChromeTabItem), the control's window and the
        /// press point in that window's coordinates. DragSourcePreviewMouseMove reads these fields
        /// as its starting state.
        /// </summary>
        private void DragSourcePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set the source of the drag event and the dragged item
            _sourceTabControl = sender as ChromeTabControl;
            _draggedItem = e.Source as ChromeTabItem;

            // Get the topmost parent of the dragged item for the adorner
            _topWindow = Window.GetWindow(_sourceTabControl);

            // Get the mouse position and check if the drag operation should begin (only when moving at least a few pixels in some direction)
            _initialMousePosition = e.GetPosition(_topWindow);
        }

        /// <summary>
        /// Turns a press-and-move into a drag. It returns early unless the left button is held, the
        /// move did not start on a Button, a tab was pressed and
        /// DragDropUtilities.IsMovementBigEnough accepts the distance. DoDragDrop blocks until the
        /// drop or cancel, and the drop-target and window handlers run during that call, so the
        /// code after it sees their results in _doNewWindow and in the item counts.
        /// </summary>
        private void DragSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
            // If mouse button is not pressed, we're not dragging.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // A Button under the pointer, such as one inside a tab, never starts a drag.
            if (e.OriginalSource is System.Windows.Controls.Button)
                return;

            // If the DraggedItem is null (no ChromeTabItem is dragged) we don't need to go further.
            if (_draggedItem == null)
                return;

            if (!DragDropUtilities.IsMovementBigEnough(_initialMousePosition, e.GetPosition(_topWindow)))
                return;

            // The last tab of the application's main window cannot be dragged, so the main window
            // is never emptied; in other windows a single tab may be dragged away, which empties
            // and closes that window below.
            if (Application.Current.MainWindow == Window.GetWindow(_sourceTabControl) &&
                _sourceTabControl.Items.Count <= 1)
            {
                return;
            }

            // Set values for the DraggedAdorner
            _mouseOffset = _initialMousePosition - _sourceTabControl.TranslatePoint(new Point(0, 0), _topWindow);

            // Create our custom data format and a DataObject that stores the custom format and data
            DataFormat format = _format;
            // The tab container itself is the payload, stored under the "DraggedItem" name; every
            // drop handler looks the payload up by that same name and does nothing when it is
            // absent.
            DataObject dataObject = new DataObject(format.Name, _draggedItem);

            // Prepares everything to drop the dragged item into blank area(New Window)
            _topWindow.DragEnter += TopWindowDragEnter;
            _topWindow.DragOver += TopWindowDragOver;
            _topWindow.DragLeave += TopWindowDragLeave;
            _topWindow.Drop += TopWindowDrop;
            // The window's own AllowDrop value is kept and restored after the drag, because the
            // window only raises its drop events while AllowDrop is true.
            bool originalTopWindowAllowDrop = _topWindow.AllowDrop;
            _topWindow.AllowDrop = true;

            // Only Move is offered as an effect; the call returns after the drop or a cancel.
            DragDrop.DoDragDrop(
                sender as DependencyObject,
                dataObject,
                DragDropEffects.Move);

            // Removed before any window is closed or created below, so the floating preview does
            // not outlive the drag.
            RemoveDraggedAdorner();

            _topWindow.AllowDrop = originalTopWindowAllowDrop;

            _topWindow.DragEnter -= TopWindowDragEnter;
            _topWindow.DragOver -= TopWindowDragOver;
            _topWindow.DragLeave -= TopWindowDragLeave;
            _topWindow.Drop -= TopWindowDrop;

            // A drop into another control that took the only tab empties this control, so its
            // window is closed and the moved tab is selected and focused in its new place.
            if (_sourceTabControl.Items.Count == 0)
            {
                Window.GetWindow(_sourceTabControl).Close();
                _draggedItem.IsSelected = true;
                _draggedItem.Focus();

                Keyboard.Focus(_draggedItem);
            }


            // When the drag ended outside every tab and the source still holds more than one tab,
            // the tab moves into a new SubWindow at the cursor. With exactly one tab left in the
            // source, nothing is split, so the source window is not emptied this way; with two
            // tabs, one stays behind.
            if (_doNewWindow && 1 < _sourceTabControl.Items.Count)
            {

                Point p = Win32.GetCursorPosition();


                SubWindow subWindow = new SubWindow();
                subWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                subWindow.Left = p.X;
                subWindow.Top = p.Y;

                // The new window's tab control is found by the name "ChromeTabControl"; if the
                // lookup fails, the new window is never shown and the tab stays where it was.
                ChromeTabControl tabControl = subWindow.FindName("ChromeTabControl") as ChromeTabControl;

                if (tabControl != null)
                {
                    // The tab is removed from its old control before it is inserted, because an
                    // element can belong to only one items control; it becomes the first tab of
                    // the new window.
                    DragDropUtilities.RemoveItemFromItemsControl(_sourceTabControl, _draggedItem);
                    DragDropUtilities.InsertItemInItemsControl(tabControl, _draggedItem, 0);

                    if (_draggedItem != null)
                    {
                        _draggedItem.IsSelected = true;
                        _draggedItem.Focus();
                        Keyboard.Focus(_draggedItem);
                    }

                    subWindow.Show();
                }
            }

            // Clearing the pressed tab ends the gesture, so further moves with the button still
            // held do not start a second drag.
            _draggedItem = null;
        }

        /// <summary>
        /// A release without a drag clears the pressed tab, so a later move does not start a drag
        /// from stale state.
        /// </summary>
        private void DragSourcePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _draggedItem = null;
        }
        #endregion

        #region Drop target
        /// <summary>
        /// The entered control becomes _targetTabControl, the drop position is computed, and an
        /// insertion marker is created when the data carries a dragged tab. _doNewWindow is cleared
        /// after DecideDropTarget runs, so entering resets it even when the pointer is not over a
        /// tab yet; a later DragOver outside a tab sets it again.
        /// </summary>
        private void DropTargetPreviewDragEnter(object sender, DragEventArgs e)
        {
            _targetTabControl = (ChromeTabControl)sender;

            // Update variables concerning placement of dragged item in ChromeTabControl.
            DecideDropTarget(e);

            // Update position of insertion adorner.
            object data = e.Data.GetData(_format.Name);
            if (data != null)
            {
                CreateInsertionAdorner();

                e.Handled = true;
            }

            _doNewWindow = false;
        }

        /// <summary>
        /// Repeats the placement on every move, then refreshes which half of the tab the existing
        /// marker shows.
        /// </summary>
        private void DropTargetPreviewDragOver(object sender, DragEventArgs e)
        {
            // Update variables concerning placement of dragged item in ChromeTabControl.
            DecideDropTarget(e);

            // Update position of insertion adorner.
            object data = e.Data.GetData(_format.Name);
            if (data != null)
            {
                UpdateInsertionAdornerPosition();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Leaving the control removes the marker and sets _doNewWindow, so a drag that ends
        /// outside every tab control splits the tab into a new window.
        /// </summary>
        private void DropTargetPreviewDragLeave(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(_format.Name);
            if (data != null)
            {
                RemoveInsertionAdorner();

                e.Handled = true;
            }

            _doNewWindow = true;
        }

        private void DropTargetPreviewDrop(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(_format.Name);

            // -1 means nothing was removed, which also turns off the index correction below.
            int oldItemIndex = -1;

            if (data != null && !_doNewWindow)
            {
                // Remove the drag source from its present location.
                if ((e.Effects & DragDropEffects.Move) != 0)
                {
                    // RemoveItemFromItemsControl gives back the tab's old index, which the next
                    // step uses to correct the insertion index.
                    oldItemIndex = DragDropUtilities.RemoveItemFromItemsControl(_sourceTabControl, data);
                }

                // Within one control, removing a tab that sits before the insertion point shifts
                // the later tabs left by one. Example: with tabs A,B,C,D, dropping A on the second
                // half of C gives index 3; after removal the list is B,C,D, and inserting at 2
                // gives B,C,A,D.
                if (oldItemIndex != -1 && (_sourceTabControl == _targetTabControl) && oldItemIndex < _insertionIndex)
                    _insertionIndex--;

                // Insert the drag source into its new location.
                DragDropUtilities.InsertItemInItemsControl(_targetTabControl, data, _insertionIndex);

                RemoveInsertionAdorner();

                // The moved tab is selected and given keyboard focus in its new position.
                if (data is ChromeTabItem)
                {
                    (data as ChromeTabItem).IsSelected = true;
                    (data as ChromeTabItem).Focus();

                    Keyboard.Focus((data as ChromeTabItem));


                }





                e.Handled = true;
            }
        }
        #endregion

        #region Custom Drop Window

        /// <summary>
        /// The window-level handlers only mark the drag events handled, so the drag is not passed
        /// on to other handlers.
        /// </summary>
        private void TopWindowDragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void TopWindowDragOver(object sender, DragEventArgs e)
        {
            Point p = e.GetPosition(_topWindow);

            e.Handled = true;
        }

        private void TopWindowDragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void TopWindowDrop(object sender, DragEventArgs e)
        {
            // Checked by DragSourcePreviewMouseMove after DoDragDrop returns to decide on opening
            // a new window.
            _doNewWindow = true;
            e.Handled = true;
        }

        #endregion

        #endregion // End event reaction

        #region Private methods

        /// <summary>
        /// Decide where the dragged ChromeTabItem should be placed in the ChromeTabControl (i.e. target location).
        /// </summary>
        private void DecideDropTarget(DragEventArgs e)
        {
            // The item count doubles as the empty-control test: a control with no tabs always
            // inserts at index 0.
            int newTabIndex = _targetTabControl.Items.Count;
            object data = e.Data.GetData(_format.Name);

            // A payload that is missing or does not fit the target's ItemsSource clears the
            // target, sets the index to -1 and sets the effect to None, which marks the drop as
            // refused.
            if (IsDropDataTypeAllowed(data))
            {
                if (0 < newTabIndex)
                {
                    // The first tab container decides the orientation used for every tab in the
                    // control.
                    _hasVerticalOrientation = DragDropUtilities.HasVerticalOrientation(_targetTabControl.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement);
                    // ContainerFromElement goes from the element under the pointer to its tab
                    // container; over the control but outside any tab it gives null, and the drop
                    // is then treated as a new-window drop.
                    _targetItem = _targetTabControl.ContainerFromElement(e.OriginalSource as DependencyObject) as ChromeTabItem;
                    if (_targetItem != null)
                    {
                        Point targetItemContainerPosition = e.GetPosition(_targetItem);
                        _isInFirstHalf = DragDropUtilities.IsInFirstHalf(_targetItem, targetItemContainerPosition, _hasVerticalOrientation);
                        // A pointer in the first half of a tab inserts before it, otherwise after
                        // it: over the second half of the tab at index 2 the index becomes 3.
                        _insertionIndex = _targetTabControl.ItemContainerGenerator.IndexFromContainer(_targetItem);
                        if (!_isInFirstHalf)
                        {
                            _insertionIndex++;
                        }
                    }
                    else
                    {
                        _doNewWindow = true;
                    }
                }
                else
                {
                    _insertionIndex = 0;
                }
            }
            else
            {
                _targetItem = null;
                _insertionIndex = -1;
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Check whether the item can be dropped in its new position.
        /// </summary>
        private bool IsDropDataTypeAllowed(object draggedItem)
        {
            // A null payload is always refused, and a control without an ItemsSource always
            // accepts. With an ItemsSource, a generic IList<T> accepts only payloads assignable to
            // T, and any other collection accepts only when it implements the non-generic IList.
            bool isDropDataTypeAllowed;
            System.Collections.IEnumerable itemsSource = _targetTabControl.ItemsSource;

            if (draggedItem != null)
            {
                if (itemsSource != null)
                {
                    Type draggedItemType = draggedItem.GetType();
                    Type collectionType = itemsSource.GetType();
                    // The interface is found by its name IList`1, and ?. gives null when the
                    // collection implements none. Example: an ObservableCollection<ChromeTabItem>
                    // gives T = ChromeTabItem, so a dragged ChromeTabItem passes.
                    Type[] genericArgTypes = collectionType.GetInterface("IList`1")?.GetGenericArguments();

                    if (null != genericArgTypes)
                    {
                        isDropDataTypeAllowed = genericArgTypes[0].IsAssignableFrom(draggedItemType);
                    }
                    else
                    {
                        isDropDataTypeAllowed = typeof(System.Collections.IList).IsAssignableFrom(collectionType);
                    }
                }
                else
                {
                    isDropDataTypeAllowed = true;
                }
            }
            else
            {
                isDropDataTypeAllowed = false;
            }

            return (isDropDataTypeAllowed);
        }

        /// <summary>
        /// Shows the DraggedAdorner
        /// </summary>
        private void ShowDraggedAdorner()
        {
            // Created on the first feedback event of a drag and reused afterwards, since
            // GiveFeedback fires repeatedly; RemoveDraggedAdorner sets the field back to null for
            // the next drag.
            if (_draggedAdorner == null)
            {
                _draggedAdorner = new DraggedAdorner(_draggedItem, GetDraggedItemTemplate(_sourceTabControl));
            }
            // Places the preview 5 to the right of and 5 below the cursor position.
            _draggedAdorner.UpdateLocation(new Point(5, 5));
        }

        /// <summary>
        /// Removes the DraggedAdorner from the AdornerLayer.
        /// </summary>
        private void RemoveDraggedAdorner()
        {
            if (_draggedAdorner != null)
            {
                // The window is closed and the field cleared, so the next drag builds a new one.
                _draggedAdorner.Close();
                _draggedAdorner = null;
            }
        }

        /// <summary>
        /// Creates the InsertionAdorner based on the tab orientation.
        /// </summary>
        private void CreateInsertionAdorner()
        {
            // No marker is made when the pointer is not over a tab, so DragOver then has nothing
            // to update.
            if (_targetItem != null)
            {
                // Here, I need to get adorner layer from target tab item not target tab control.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_targetItem);

                // Add insertion adorner
                _insertionAdorner = new InsertionAdorner(_hasVerticalOrientation, _isInFirstHalf, _targetItem, layer);
            }
        }

        /// <summary>
        /// Updates the location of the InsertionAdorner.
        /// </summary>
        private void UpdateInsertionAdornerPosition()
        {
            if (_insertionAdorner != null)
            {
                // Only the half is refreshed; InvalidateVisual makes the marker redraw on its new
                // side.
                _insertionAdorner.IsInFirstHalf = _isInFirstHalf;
                _insertionAdorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// Removes the InsertionAdorner from the AdornerLayer.
        /// </summary>
        private void RemoveInsertionAdorner()
        {
            if (_insertionAdorner != null)
            {
                // After detaching, the field is cleared, so later update and remove calls do
                // nothing.
                _insertionAdorner.Detach();
                _insertionAdorner = null;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// DataFormats.GetDataFormat registers the name if needed; the same name packs the payload
        /// for DoDragDrop and reads it in every drop handler.
        /// </summary>
        private DataFormat _format = DataFormats.GetDataFormat("DraggedItem");
        #region Singelton

        private static ChromeTabDragDrop _instance;

        /// <summary>
        /// Lazily created single instance. Every attached control subscribes this same object, so
        /// all tab controls share one set of drag fields, which lets a tab move between controls in
        /// different windows.
        /// </summary>
        private static ChromeTabDragDrop Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ChromeTabDragDrop();
                }

                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Press point in _topWindow coordinates, compared with later move points to decide when a
        /// drag starts.
        /// </summary>
        private Point _initialMousePosition;
        private Vector _mouseOffset;
        private Window _topWindow;

        // Dragging
        private ChromeTabItem _draggedItem;
        private DraggedAdorner _draggedAdorner;
        private InsertionAdorner _insertionAdorner;
        /// <summary>
        /// True when the drag is over no tab: set by leaving a drop target, by dropping on the
        /// window, or by hovering the control outside every tab; cleared on entering a drop target.
        /// </summary>
        private bool _doNewWindow;

        // Drag operation source
        private ChromeTabControl _sourceTabControl;

        // Drop operation target
        private ChromeTabControl _targetTabControl;
        private ChromeTabItem _targetItem;

        // Properties to store some facts about dragged item in drop target
        private bool _hasVerticalOrientation;
        /// <summary>
        /// Position in _targetTabControl where the tab is inserted; -1 when the payload is refused.
        /// </summary>
        private int _insertionIndex;
        private bool _isInFirstHalf;
        #endregion

    }

    #region DraggedAdorner

    /// <summary>
    /// This adorner controls how the dragged item is rendered.
    /// It is rendered semi-transparent and moves with mouse cursor.
    /// </summary>
    internal class DraggedAdorner : Window
    {
        #region Constructor
        /// <summary>
        /// Builds a borderless, transparent, topmost window that is not hit-test visible and stays
        /// out of the taskbar, showing the dragged data through the given template at 0.7 opacity.
        /// The presenter is not set as the window's Content; the overrides below expose it as the
        /// only visual child and size the window to it. The window is shown at once.
        /// </summary>
        public DraggedAdorner(object dragDropData, DataTemplate dragDropTemplate)
        {
            _contentPresenter = new ContentPresenter();
            _contentPresenter.Content = dragDropData;
            _contentPresenter.ContentTemplate = dragDropTemplate;
            _contentPresenter.Opacity = 0.7;

            this.ShowInTaskbar = false;
            this.Topmost = true;
            this.IsHitTestVisible = false;

            this.AllowsTransparency = true;
            this.WindowStyle = WindowStyle.None;
            this.Background = Brushes.Transparent;

            this.SizeToContent = SizeToContent.WidthAndHeight;

            this.WindowStartupLocation = WindowStartupLocation.Manual;

            this.Show();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Moves the window so its top-left corner is the cursor position plus offset; a cursor
        /// position of (-1,-1) leaves the window where it is.
        /// </summary>
        public void UpdateLocation(Point offset)
        {


            var p = Win32.GetCursorPosition();

            if (p.X == -1 && p.Y == -1)
            {
                return;
            }

            this.Left = p.X + offset.X;
            this.Top = p.Y + offset.Y;
        }
        #endregion


        #region WPF overrides
        /// <summary>
        /// The window's desired size is the presenter's desired size, which with SizeToContent
        /// makes the window as large as the rendered tab.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _contentPresenter.Measure(availableSize);
            return _contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _contentPresenter.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>
        /// Index 0 gives the presenter and any other index gives null, matching the child count of
        /// one.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return (_contentPresenter);
            }

            return (null);
        }

        protected override int VisualChildrenCount => 1;

        #endregion

        #region privateMembers

        private ContentPresenter _contentPresenter;

        #endregion

    }
    #endregion

}
