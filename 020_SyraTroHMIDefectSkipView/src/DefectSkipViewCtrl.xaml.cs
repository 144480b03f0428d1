/*
 * Shows up to three defect slots, each with a main image canvas, two thumbnail canvases and a
 * position bar, and feeds them from a dictionary that maps a defect visual id to its images,
 * positions and group range. Assigning NextPlacementDefectsInfo unpacks that dictionary into three
 * derived collections and redraws every slot through UpdateDisplay, which hands the slot's images
 * to DrawSkipImages. A short left click on a canvas moves that slot to its next image. Holding the
 * button for the timer interval instead raises DefectSkippedEvent with the canvas Tag. The Sync
 * button reports the selected position of the first slot through SyncDefectEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using SyraTro.HMI.Utilities;
using System.Windows.Input;
using System.Windows.Threading;
using SyraTro.HMI.DefectSkipView.EventArguments;

namespace SyraTro.HMI.DefectSkipView
{
    public partial class DefectSkipViewCtrl : UserControl
    {
        /// <summary>
        /// Raised once per completed hold, from the timer tick through SkipDefect, with the defect
        /// visual id that DrawSkipImages stored in the pressed canvas's Tag.
        /// </summary>
        public event EventHandler<DefectSkippedEventArgs> DefectSkippedEvent;
        /// <summary>
        /// Raised by the Sync button with the Left edge of the first slot's currently selected
        /// position.
        /// </summary>
        public event EventHandler<SyncDefectEventArgs> SyncDefectEvent;

        /// <summary>
        /// Raw input keyed by defect visual id; each entry is used only if it holds exactly three
        /// items: an image list, a position list and a group Rect.
        /// </summary>
        private Dictionary<string, List<object>> _nextPlacementDefectsInfo;
        /// <summary>
        /// Slot n shows the n-th entry in this dictionary's enumeration order, so the order of the
        /// source dictionary decides which defect lands in which slot.
        /// </summary>
        private Dictionary<string, List<BitmapImage>> _nextPlacementDefects;
        private Dictionary<string, List<Rect>> _nextPlacementPositions;
        /// <summary>
        /// Indexed by slot number rather than by key, filled in the same loop as the two
        /// dictionaries above.
        /// </summary>
        private List<Rect> _nextDefectGroupStartEnd;
        /// <summary>
        /// Measures how long the left button is held; if it ticks before the button is released,
        /// the press counts as a skip rather than a click.
        /// </summary>
        private DispatcherTimer _skipDelayTimer;
        /// <summary>
        /// Index of the centre image in slot 1; clicks increment it without a bound and
        /// DrawSkipImages wraps it back to 0 once it reaches the image count.
        /// </summary>
        private int _selectedImage1;
        private int _selectedImage2;
        private int _selectedImage3;
        /// <summary>
        /// Set by the timer tick so the following MouseLeftButtonUp knows the press was a skip and
        /// must not also advance the image.
        /// </summary>
        private bool _defectSkipped;
        /// <summary>
        /// Used for images that are null in the list.
        /// </summary>
        private Brush _noImageBackground;

        public DefectSkipViewCtrl()
        {
            InitializeComponent();
            // Read before any UpdateDisplay call, because UpdateDisplay sets every canvas
            // background to null and the design-time brush would otherwise be lost.
            _noImageBackground = CanvasImage1.Background;
            _skipDelayTimer = new System.Windows.Threading.DispatcherTimer();
            _skipDelayTimer.Tick += new EventHandler(_skipDelayTimer_Tick);
            _skipDelayTimer.IsEnabled = false;
            // A press must last 500 ms before it becomes a skip.
            _skipDelayTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
        }

        /// <summary>
        /// Setting this, NextPlacementPositions or NextDefectGroupStartEnd directly does not
        /// redraw; only the NextPlacementDefectsInfo setter calls UpdateDisplay.
        /// </summary>
        public Dictionary<string, List<BitmapImage>> NextPlacementDefects
        {
            get { return _nextPlacementDefects; }
            set { _nextPlacementDefects = value; }
        }

        public Dictionary<string, List<Rect>> NextPlacementPositions
        {
            get { return _nextPlacementPositions; }
            set { _nextPlacementPositions = value; }
        }

        public List<Rect> NextDefectGroupStartEnd
        {
            get { return _nextDefectGroupStartEnd; }
            set { _nextDefectGroupStartEnd = value; }
        }

        public Dictionary<string, List<object>> NextPlacementDefectsInfo
        {
            get { return _nextPlacementDefectsInfo; }
            // Rebuilds all three derived collections from scratch and then redraws the three
            // slots, so each assignment fully replaces what is shown.
            set
            {
                _nextPlacementDefectsInfo = value;

                // The type test uses exact GetType equality, so a value of a type derived from
                // this dictionary is stored but not unpacked.
                if (_nextPlacementDefectsInfo != null &&
                    value.GetType() == typeof(Dictionary<string, List<object>>))
                {
                    _nextPlacementDefects = new Dictionary<string, List<BitmapImage>>();
                    _nextPlacementPositions = new Dictionary<string, List<Rect>>();
                    _nextDefectGroupStartEnd = new List<Rect>();

                    foreach (string defectVisId in _nextPlacementDefectsInfo.Keys)
                    {
                        // Entries with any count other than three are skipped entirely, leaving
                        // their key out of all three derived collections.
                        if (value[defectVisId].GetType() == typeof(List<object>) &&
                            _nextPlacementDefectsInfo[defectVisId].Count == 3)
                        {
                            // Each item is checked on its own, so a wrongly typed item drops only
                            // that part of the entry.
                            if (value[defectVisId][0].GetType() == typeof(List<BitmapImage>))
                            {
                                _nextPlacementDefects.Add(defectVisId, (List<BitmapImage>)_nextPlacementDefectsInfo[defectVisId][0]);
                            }

                            if (value[defectVisId][1].GetType() == typeof(List<Rect>))
                            {
                                _nextPlacementPositions.Add(defectVisId, (List<Rect>)_nextPlacementDefectsInfo[defectVisId][1]);
                            }

                            if (value[defectVisId][2].GetType() == typeof(Rect))
                            {
                                _nextDefectGroupStartEnd.Add((Rect)_nextPlacementDefectsInfo[defectVisId][2]);
                            }
                        }
                    }
                }

                // All three slots are redrawn; a slot with no matching entry is cleared and its
                // position bar reset to 0.
                UpdateDisplay(0);
                UpdateDisplay(1);
                UpdateDisplay(2);
            }
        }

        /// <summary>
        /// When false, presses still cycle images but never start the skip timer, and the cursor
        /// shows No instead of Hand.
        /// </summary>
        public bool EnableSkip
        {
            get;
            set;
        }

        /// <summary>
        /// All three position bars share one unit; the getter reads only the first bar and returns
        /// an empty string if it is absent.
        /// </summary>
        public string Unit
        {
            get { if (DefectImagePosCtrl1 != null) { return DefectImagePosCtrl1.Unit; } else { return ""; } }
            set 
            {
                if (DefectImagePosCtrl1 != null) { DefectImagePosCtrl1.Unit = value; } 
                if (DefectImagePosCtrl2 != null) { DefectImagePosCtrl2.Unit = value; } 
                if (DefectImagePosCtrl3 != null) { DefectImagePosCtrl3.Unit = value; } }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The cursor tells the operator whether a hold will skip the defect under the pointer.
        /// </summary>
        private void CanvasImage_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Canvas img = (Canvas)sender;
                if (EnableSkip)
                { this.Cursor = Cursors.Hand; }
                else
                { this.Cursor = Cursors.No; }
            }
            catch { }
        }

        private void CanvasImage_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Leaving the canvas stops a pending hold, so dragging off before 500 ms cancels
                // the skip.
                _skipDelayTimer.IsEnabled = false;
                Canvas img = (Canvas)sender;
                this.Cursor = Cursors.Arrow;
            }
            catch { }
        }

        /// <summary>
        /// Starts a hold; the flag is cleared first so a skip from an earlier press cannot block
        /// this press's click.
        /// </summary>
        private void CanvasImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Canvas img = (Canvas)sender;
                _defectSkipped = false;
                if (EnableSkip)
                {
                    // The timer carries the pressed canvas's Tag, the defect visual id set in
                    // DrawSkipImages, so the tick knows which defect to skip.
                    _skipDelayTimer.Tag = img.Tag;
                    _skipDelayTimer.IsEnabled = true;
                    this.Cursor = Cursors.Wait;
                }
            }
            catch { }
        }

        /// <summary>
        /// Ends a press: stopping the timer first prevents a late tick from skipping after release.
        /// </summary>
        private void CanvasImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Canvas img = (Canvas)sender;
                _skipDelayTimer.IsEnabled = false;
                // Only a short press advances the image.
                if (!_defectSkipped)
                {
                    string selected = img.Name;
                    switch(selected)
                    {
                        // The counter may run past the list; with 3 images and index 2, a click
                        // makes it 3 and DrawSkipImages resets it to 0.
                        case "CanvasImage1": _selectedImage1 += 1; UpdateDisplay(0); break;
                        case "CanvasImage2": _selectedImage2 += 1; UpdateDisplay(1); break;
                        case "CanvasImage3": _selectedImage3 += 1; UpdateDisplay(2); break;
                    }
                }
                if (EnableSkip)
                { this.Cursor = Cursors.Hand; }
                else
                { this.Cursor = Cursors.No; }
            }
            catch { }
        }

        /// <summary>
        /// Fires at most once per press because it disables the timer it runs on.
        /// </summary>
        private void _skipDelayTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer dt = (DispatcherTimer)sender;
            // Must be set before the button is released so MouseLeftButtonUp does not also advance
            // the image.
            _defectSkipped = true;
            _skipDelayTimer.IsEnabled = false;
            if (dt.Tag != null) { SkipDefect(dt.Tag.ToString()); }
            if (EnableSkip)
            { this.Cursor = Cursors.Hand; }
            else
            { this.Cursor = Cursors.No; }
        }

        /// <summary>
        /// Uses the first entry of the positions dictionary, which is the one drawn in slot 1,
        /// together with that slot's selected index.
        /// </summary>
        private void ButtonSync_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when the selected index is not a valid position in that list.
            if (_nextPlacementPositions.Values.ElementAt(0).Count > _selectedImage1)
            {
                if (SyncDefectEvent != null)
                {
                    SyncDefectEvent(this, new SyncDefectEventArgs(_nextPlacementPositions.Values.ElementAt(0)[_selectedImage1].Left));
                }
            }
        }

        /// <summary>
        /// Clears the given slot, redraws it when the slot index is within every derived
        /// collection, and refreshes its position bar; any exception is swallowed and the slot
        /// stays as far as it got.
        /// </summary>
        private void UpdateDisplay(int posToUpdate)
        {
            try
            {
                switch (posToUpdate)
                {
                    case 0:
                        // Hidden on every redraw of slot 1; only DrawSkipImages shows it again,
                        // when that slot has more than five images.
                        ButtonSync.Visibility = Visibility.Hidden;
                        CanvasImage1.Background = null;
                        CanvasImage1Thumb1.Background = null;
                        CanvasImage1Thumb2.Background = null;
                        CanvasImage1.Visibility = Visibility.Visible;
                        CanvasImage1Thumb1.Visibility = Visibility.Visible;
                        CanvasImage1Thumb2.Visibility = Visibility.Visible;
                        DefectImagePosCtrl1.Start = 0;
                        DefectImagePosCtrl1.End = 0;
                        DefectImagePosCtrl1.Pos = 0;
                        // Without data the slot is left visible but blank, with the bar at 0.
                        if (NextPlacementDefects != null)
                        {
                            // All three collections must reach this slot index, since the
                            // dictionaries and the list are indexed independently.
                            if (NextPlacementDefects.Count > posToUpdate &&
                                NextPlacementPositions.Count > posToUpdate &&
                                NextDefectGroupStartEnd.Count > posToUpdate)
                            {
                                DrawSkipImages(posToUpdate,
                                                NextPlacementDefects.Values.ElementAt(posToUpdate),
                                                NextPlacementPositions.Values.ElementAt(posToUpdate),
                                                NextDefectGroupStartEnd[posToUpdate],
                                                _selectedImage1,
                                                NextPlacementDefects.Keys.ElementAt(posToUpdate));
                            }
                        }
                        // Refreshes the bar even when nothing was drawn, so the zeroed Start, End
                        // and Pos are shown.
                        DefectImagePosCtrl1.UpdateDisplay();
                        break;
                    // Same steps as slot 1, without the Sync button.
                    case 1:
                        CanvasImage2.Background = null;
                        CanvasImage2Thumb1.Background = null;
                        CanvasImage2Thumb2.Background = null;
                        CanvasImage2.Visibility = Visibility.Visible;
                        CanvasImage2Thumb1.Visibility = Visibility.Visible;
                        CanvasImage2Thumb2.Visibility = Visibility.Visible;
                        DefectImagePosCtrl2.Start = 0;
                        DefectImagePosCtrl2.End = 0;
                        DefectImagePosCtrl2.Pos = 0;
                        if (NextPlacementDefects != null)
                        {
                            if (NextPlacementDefects.Count > posToUpdate &&
                                NextPlacementPositions.Count > posToUpdate &&
                                NextDefectGroupStartEnd.Count > posToUpdate)
                            {
                                DrawSkipImages(posToUpdate,
                                                NextPlacementDefects.Values.ElementAt(posToUpdate),
                                                NextPlacementPositions.Values.ElementAt(posToUpdate),
                                                NextDefectGroupStartEnd[posToUpdate],
                                                _selectedImage2,
                                                NextPlacementDefects.Keys.ElementAt(posToUpdate));
                            }
                        }
                        DefectImagePosCtrl2.UpdateDisplay();
                        break;
                    case 2:
                        CanvasImage3.Background = null;
                        CanvasImage3Thumb1.Background = null;
                        CanvasImage3Thumb2.Background = null;
                        CanvasImage3.Visibility = Visibility.Visible;
                        CanvasImage3Thumb1.Visibility = Visibility.Visible;
                        CanvasImage3Thumb2.Visibility = Visibility.Visible;
                        DefectImagePosCtrl3.Start = 0;
                        DefectImagePosCtrl3.End = 0;
                        DefectImagePosCtrl3.Pos = 0;
                        if (NextPlacementDefects != null)
                        {
                            if (NextPlacementDefects.Count > posToUpdate &&
                                NextPlacementPositions.Count > posToUpdate &&
                                NextDefectGroupStartEnd.Count > posToUpdate)
                            {
                                DrawSkipImages(posToUpdate,
                                                NextPlacementDefects.Values.ElementAt(posToUpdate),
                                                NextPlacementPositions.Values.ElementAt(posToUpdate),
                                                NextDefectGroupStartEnd[posToUpdate],
                                                _selectedImage3,
                                                NextPlacementDefects.Keys.ElementAt(posToUpdate));
                            }
                        }
                        DefectImagePosCtrl3.UpdateDisplay();
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Picks up to five consecutive image indexes starting at the selected one, wrapping past
        /// the end, and draws the first three into the slot's centre canvas and two thumbnails. It
        /// also writes the wrapped selection back into the slot's field so later clicks continue
        /// from a valid index.
        /// </summary>
        private void DrawSkipImages(int skipNr,
                                    List<BitmapImage> defectImages, 
                                    List<Rect> defectPositions,
                                    Rect defectGroupStartEnd,
                                    int selected, 
                                    string defectVisId)
        {
            int imgToShow = 0;
            int[] show = new int[5];

            // An index at or beyond the image count restarts at the first image; this is how
            // repeated clicks cycle through the list.
            if (selected >= defectImages.Count) { selected = 0; }
            imgToShow = selected;

            Canvas canvasImg = null;
            Canvas canvasImgThumb1 = null;
            Canvas canvasImgThumb2 = null;
            DefectImagePosCtrl defectImagePosCtrl = null;

            switch (skipNr)
            {
                case 0: 
                    // The Sync button appears only for slot 1 and only when it has more than five
                    // images.
                    if (defectImages.Count > 5) { ButtonSync.Visibility = Visibility.Visible; } else { ButtonSync.Visibility = Visibility.Hidden; }
                    canvasImg = CanvasImage1; 
                    canvasImgThumb1 = CanvasImage1Thumb1; 
                    canvasImgThumb2 = CanvasImage1Thumb2;
                    defectImagePosCtrl = DefectImagePosCtrl1;
                    _selectedImage1 = selected;
                    break;
                case 1: 
                    canvasImg = CanvasImage2; 
                    canvasImgThumb1 = CanvasImage2Thumb1; 
                    canvasImgThumb2 = CanvasImage2Thumb2;
                    defectImagePosCtrl = DefectImagePosCtrl2;
                    _selectedImage2 = selected;
                    break;
                case 2: 
                    canvasImg = CanvasImage3; 
                    canvasImgThumb1 = CanvasImage3Thumb1; 
                    canvasImgThumb2 = CanvasImage3Thumb2;
                    defectImagePosCtrl = DefectImagePosCtrl3;
                    _selectedImage3 = selected;
                    break;
            }

            int j = 0;
            // j is the image count capped at 5, which is the length of show.
            if (defectImages.Count > 5) { j = 5; } else { j = defectImages.Count; }
            for (int i = 0; i < j; i += 1)
            {
                // Wraps the sequence: with 4 images and 3 selected, show becomes 3, 0, 1, 2.
                if (imgToShow < 0 || imgToShow >= defectImages.Count) { imgToShow = 0; } 
                show[i] = imgToShow;
                imgToShow += 1;
            }

            // Only counters 0 to 2 match a case below, so the fourth and fifth indexes are chosen
            // but not drawn; with one image only the centre canvas is filled.
            for (int counter = 0; counter < j; counter += 1)
            {  
                using (MemoryStream stream = new MemoryStream())
                {
                    if (show[counter] < defectImages.Count)
                    {
                        // An image without a matching position is not drawn at all, and its canvas
                        // stays cleared.
                        if (show[counter] < defectPositions.Count)
                        {
                            ImageBrush imageBrush = null;
                            if (defectImages[show[counter]] != null)
                            {
                                imageBrush = new ImageBrush();
                                imageBrush.ImageSource = defectImages[show[counter]];
                            }
                            else
                            {
                                // A null image gets the captured design-time background instead.
                                imageBrush = (ImageBrush)_noImageBackground;
                            }
                            // For a null image these settings change the shared captured brush,
                            // not a new one.
                            imageBrush.Stretch = Stretch.Fill;
                            imageBrush.TileMode = TileMode.None;

                            switch (counter) // counter = 0 : center, counter = 1 : left, counter = 2 right
                            {
                                case 0:
                                    if (canvasImg != null && defectImagePosCtrl != null)
                                    {
                                        canvasImg.Background = imageBrush;
                                        // Storing the id here is what lets a hold on this canvas
                                        // report which defect to skip.
                                        canvasImg.Tag = defectVisId;
                                        canvasImg.Visibility = System.Windows.Visibility.Visible;

                                        Rect defectPosCenter = defectPositions[show[0]];
                                        // This is the centre image's position. The bar is placed at the
                                        // horizontal midpoint of this Rect, for example Left 10
                                        // and Right 30 give Pos 20.
                                        Rect defectPos = defectPosCenter;
                                        // Resize to defect                      
                                        if (defectPos.Width > 0)
                                        {
                                            // With a zero width the bar keeps the zeroed values
                                            // from UpdateDisplay. The bar spans the group range
                                            // from defectGroupStartEnd, and Pos lies inside it.
                                            defectImagePosCtrl.Start = defectGroupStartEnd.Left;
                                            defectImagePosCtrl.End = defectGroupStartEnd.Right;
                                            defectImagePosCtrl.Pos = (defectPos.Left + defectPos.Right) / 2;
                                            defectImagePosCtrl.UpdateDisplay();
                                        }
                                    }
                                    break;
                                case 1:
                                    if (canvasImgThumb1 != null)
                                    {
                                        canvasImgThumb1.Background = imageBrush;
                                        canvasImgThumb1.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    break;
                                case 2:
                                    if (canvasImgThumb2 != null)
                                    {
                                        canvasImgThumb2.Background = imageBrush;
                                        canvasImgThumb2.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception thrown by a subscriber is swallowed here, so the tick handler still resets
        /// the cursor.
        /// </summary>
        private void SkipDefect(string defectId)
        {
            try
            {
                // Copying the delegate to a local means a handler that unsubscribes between the
                // null test and the call cannot cause a null call.
                EventHandler<DefectSkippedEventArgs> handler = DefectSkippedEvent;

                if (handler != null)
                {
                    handler(this, new DefectSkippedEventArgs(defectId));
                }
            }
            catch { }
        }
    }
}
