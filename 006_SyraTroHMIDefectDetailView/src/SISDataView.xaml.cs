/*
 * Shows a window that switches between a reference image and a defect image taken from DetailInfo,
 * and lets the user zoom both images by dragging a box. UpdateView loads the two bitmaps, picks
 * the starting mode and resets the zoom. ShowImages then draws the current mode's bitmap, cropped
 * by four shared fractions. A DispatcherTimer, started in the constructor with a two-second
 * period, calls ShowImagesAndToggle to flip the mode, and the toggle button and checkbox also
 * drive the flip by hand. The mouse handlers on CanvasMainImage draw a red drag box, turn it into
 * those fractions and call ShowImages, and the zoom-all button sets the fractions back to the
 * whole image.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using SyraTro.Logging;

namespace SyraTro.HMI.DefectDetailView
{
    /// <summary>
    /// Interaction logic for SISDataView.xaml
    /// </summary>
    public partial class SISDataView : Window
    {
        /// <summary>
        /// Each Tick flips between the two images. The timer is started and stopped by the toggle
        /// checkbox, by Loaded and Unloaded, and by UpdateView.
        /// </summary>
        DispatcherTimer _toggleTimer;
        public int ToggleInterval { get; set; }
        
        /// <summary>
        /// Bitmaps are copied from DetailInfo by CreateDefectImages and CreateReferenceImage. Null
        /// means that image is not available, and ShowImages then leaves the screen as it is for
        /// that mode.
        /// </summary>
        BitmapSource _defectImage;
        BitmapSource _referenceImage;
        bool _enableOverlay;
        public bool EnableOverlay
        {
            get { return _enableOverlay; }
            set { _enableOverlay = value; }
        }
        bool _enableToggle;
        public bool EnableToggle
        {
            get { return _enableToggle; }
            set { _enableToggle = value; }
        }

        /// <summary>
        /// Blue marker added to the canvas on Loaded. ShowImagesAndToggle shows it only in defect
        /// mode with the overlay checkbox ticked, and the zoom-box cleanup skips it by reference.
        /// </summary>
        System.Windows.Shapes.Rectangle _overlayRectangle;
        /// <summary>
        /// Selects which of the two bitmaps ShowImages draws. It is flipped by the timer and the
        /// toggle button, and set by UpdateView.
        /// </summary>
        DefectImageMode _imageMode;

        public SISDetailInfo DetailInfo { get; set; }

        /// <summary>
        /// Canvas point where the current drag began. (0,0) marks that no drag is running, and the
        /// release and leave handlers skip zooming while it is (0,0).
        /// </summary>
        Point _zoomRectStartPosition;
        /// <summary>
        /// Red drag box, non-null only between a press that starts a drag and the release or leave
        /// that ends it. Its Width stays NaN until a move of more than 4 pixels sizes it.
        /// </summary>
        Rectangle _zoomRect;

        /// <summary>
        /// Zoom window as fractions of the displayed image. The values 0,0,1,1 mean the whole
        /// image, and a new drag starts only in that state; any other values make ShowImages show
        /// the zoom-all button.
        /// </summary>
        double _zoomRelWidth;
        double _zoomRelHeight;
        double _zoomRelLeft;
        double _zoomRelTop;

        /// <summary>
        /// Image source set in the XAML, kept so UpdateView can show it when there is no reference
        /// image.
        /// </summary>
        ImageSource _defaultBackground;

        public DispatcherTimer ToggleTimer
        {
            get { return _toggleTimer; }
            set { _toggleTimer = value; }
        }

        public SISDataView()
        {
            // Created before InitializeComponent so it already exists for any handler that runs
            // during setup or when IsChecked is set below.
            _toggleTimer = new DispatcherTimer();
            
            InitializeComponent();

            // Read after InitializeComponent because ImageMain exists only then. Loaded later sets
            // ImageMain.Source to null, so this field holds the only copy.
            _defaultBackground = ImageMain.Source;

            _imageMode = DefectImageMode.Reference;
            _toggleTimer.Tick += new EventHandler(_dispatcherTimer_Tick);
            // Fixed period of two seconds.
            _toggleTimer.Interval = new TimeSpan(0, 0, 0, 2, 0);
            this.CheckBoxToggle.IsChecked = true;
            if (CheckBoxToggle.IsChecked == true)
            {
                _toggleTimer.Start();
            }
        }

        private void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.ShowImagesAndToggle();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Blue, unfilled, 25 by 15 marker, added on each Loaded and hidden until
            // ShowImagesAndToggle enters defect mode with the overlay checkbox ticked.
            _overlayRectangle = new System.Windows.Shapes.Rectangle()
            {
                Stroke = new SolidColorBrush(Color.FromRgb(0,0,255)), 
                StrokeThickness = 1.0D,
                Fill = null, 
                Width = 25, 
                Height = 15,
            };
            this.CanvasMainImage.Children.Add(_overlayRectangle);
            _overlayRectangle.Visibility = Visibility.Hidden;

            // Both bitmaps are dropped, so nothing is shown until UpdateView loads them again.
            _referenceImage = null;
            _defectImage = null;
            // Clear the image background, just for safety
            this.ImageMain.Source = null;

            // Restarts the timer that Unloaded stopped, if the toggle checkbox is still ticked.
            if (CheckBoxToggle.IsChecked == true)
            {
                _toggleTimer.Start();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _toggleTimer.Stop();
        }

        private void CheckBoxToggle_Checked(object sender, RoutedEventArgs e)
        {
            // Checking enables the manual toggle button and starts the timer; unchecking below
            // disables the button and stops the timer.
            ButtonToggle.IsEnabled = true;
            _toggleTimer.Start();
        }

        private void CheckBoxToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            ButtonToggle.IsEnabled = false;
            _toggleTimer.Stop();
        }

        private void ButtonToggle_Click(object sender, RoutedEventArgs e)
        {
            // While the timer runs, the flip goes through ShowImagesAndToggle so the overlay
            // marker follows it. Otherwise only the mode is swapped and ShowImages redraws,
            // leaving the marker as it was.
            if (_toggleTimer.IsEnabled)
            {
                this.ShowImagesAndToggle();
                return;
            }

            if (_imageMode == DefectImageMode.Reference)
            {
                this._imageMode = DefectImageMode.Defect;
            }
            else if (_imageMode == DefectImageMode.Defect)
            {
                this._imageMode = DefectImageMode.Reference;
            }

            this.ShowImages();
        }

        private void CanvasMainImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The start point is recorded on every press, but a drag starts only when no box is on
            // the canvas and the view is not zoomed.
            _zoomRectStartPosition = e.GetPosition(CanvasMainImage);

            if (!CanvasMainImage.Children.Contains(_zoomRect))
            {
                // A new box is begun only at full view, so a zoom is always taken from the whole
                // image and never from an image that is already cropped.
                if (_zoomRelLeft == 0 &&
                    _zoomRelTop == 0 &&
                    _zoomRelWidth == 1 &&
                    _zoomRelHeight == 1)
                {
                    _zoomRect = new System.Windows.Shapes.Rectangle()
                    {
                        Stroke = new SolidColorBrush(Color.FromRgb(170, 0, 0)),
                        StrokeThickness = 2.0D,
                        Fill = new SolidColorBrush(Color.FromArgb(100, 170, 0, 0)),
                    };
                    this.CanvasMainImage.Children.Add(_zoomRect);
                    return;
                }
            }

            // In every other case the drag state is cleared, so the move handler does nothing and
            // the release only removes leftover boxes.
            _zoomRect = null;
            _zoomRectStartPosition = new Point(0, 0);
        }

        private void CanvasMainImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Arrow;

            // All of the work below, including the cleanup, runs only at full view; once the view
            // is zoomed, a release just resets the cursor.
            if (_zoomRelLeft == 0 &&
                _zoomRelTop == 0 &&
                _zoomRelWidth == 1 &&
                _zoomRelHeight == 1)
            {
                if (_zoomRect != null)
                {
                    // A NaN Width means the pointer never moved more than 4 pixels, so a plain
                    // click does not zoom.
                    if ((_zoomRectStartPosition.X != 0 ||
                        _zoomRectStartPosition.Y != 0) &&
                        !double.IsNaN(_zoomRect.Width))
                    {
                        Point Position = e.GetPosition(CanvasMainImage);
                        // The box's left edge is the smaller of the two x values. It is made
                        // relative to the image by subtracting the image's offset on the canvas
                        // and dividing by the image's shown width. Example: offset 10, ActualWidth
                        // 400 and a drag from x 110 to 210 give left (110-10)/400 = 0.25 and, with
                        // a box 100 wide, width 0.25.
                        if (Position.X > _zoomRectStartPosition.X)
                        {
                            _zoomRelLeft = (_zoomRectStartPosition.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
                        }
                        else
                        {
                            _zoomRelLeft = (Position.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
                        }

                        if (Position.Y > _zoomRectStartPosition.Y)
                        {
                            _zoomRelTop = (_zoomRectStartPosition.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
                        }
                        else
                        {
                            _zoomRelTop = (Position.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
                        }

                        // Clamping keeps the window inside the image: a start left of the image
                        // gives 0, and width is cut to 1 - left so that left + width never exceeds
                        // 1. Example: left 0.9 with a box fraction of 0.3 gives width 0.1.
                        _zoomRelLeft = Math.Max(_zoomRelLeft, 0);
                        _zoomRelTop = Math.Max(_zoomRelTop, 0);
                        _zoomRelWidth = Math.Min(_zoomRect.Width / ImageMain.ActualWidth, 1 - _zoomRelLeft);
                        _zoomRelHeight = Math.Min(_zoomRect.Height / ImageMain.ActualHeight, 1 - _zoomRelTop);

                        ButtonZoomAll.Visibility = Visibility.Visible;

                        this.ShowImages();

                        _zoomRect = null;
                        _zoomRectStartPosition = new Point(0, 0);
                    }
                }

                // Every Rectangle on the canvas is removed, matching by type name, except the
                // overlay marker added in UserControl_Loaded. The removals are
                // collected first because Children cannot be changed while it is being enumerated.
                List<UIElement> RectsList = new List<UIElement>();
                foreach (UIElement el in CanvasMainImage.Children)
                {
                    if (el.GetType().Name == "Rectangle" && el != _overlayRectangle)
                    {
                        RectsList.Add(el);
                    }
                }
                foreach (UIElement el in RectsList)
                {
                    CanvasMainImage.Children.Remove(el);
                }

                // Cleared again because the zoom branch above may not have run, as after a plain
                // click.
                _zoomRect = null;
                _zoomRectStartPosition = new Point(0, 0);
            }
        }

        private void CanvasMainImage_MouseMove(object sender, MouseEventArgs e)
        {
            Point currentPosition = e.GetPosition(CanvasMainImage);

            // Distance from the start point on each axis; the box is resized only once it exceeds
            // 4 pixels on either axis.
            int PositionX = (int)Math.Abs(currentPosition.X - _zoomRectStartPosition.X);
            int PositionY = (int)Math.Abs(currentPosition.Y - _zoomRectStartPosition.Y);

            if (_zoomRect != null)
            {
                if (PositionX > 4 || PositionY > 4)
                {
                    if (_zoomRelLeft == 0 &&
                        _zoomRelTop == 0 &&
                        _zoomRelWidth == 1 &&
                        _zoomRelHeight == 1)
                    {
                        this.Cursor = Cursors.SizeAll;
                        // Size is the absolute difference, and the top-left corner is the smaller
                        // coordinate on each axis, so dragging up or left works the same as
                        // dragging down or right.
                        _zoomRect.Width = Math.Abs(currentPosition.X - _zoomRectStartPosition.X);
                        _zoomRect.Height = Math.Abs(currentPosition.Y - _zoomRectStartPosition.Y);
                        if (currentPosition.X > _zoomRectStartPosition.X)
                        {
                            Canvas.SetLeft(_zoomRect, _zoomRectStartPosition.X);
                        }
                        else
                        {
                            Canvas.SetLeft(_zoomRect, currentPosition.X);
                        }

                        if (currentPosition.Y > _zoomRectStartPosition.Y)
                        {
                            Canvas.SetTop(_zoomRect, _zoomRectStartPosition.Y);
                        }
                        else
                        {
                            Canvas.SetTop(_zoomRect, currentPosition.Y);
                        }
                    }
                }
            }
        }

        private void CanvasMainImage_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the canvas ends the drag the same way a release does, zooming to the box
            // drawn so far.
            this.Cursor = Cursors.Arrow;

            if (_zoomRect != null)
            {
                if ((_zoomRectStartPosition.X != 0 || _zoomRectStartPosition.Y != 0) && !double.IsNaN(_zoomRect.Width))
                {
                    // Unlike in the release handler, the box removal and reset below run even when
                    // the view is zoomed.
                    if (_zoomRelLeft == 0 &&
                        _zoomRelTop == 0 &&
                        _zoomRelWidth == 1 &&
                        _zoomRelHeight == 1)
                    {
                        Point Position = e.GetPosition(CanvasMainImage);
                        if (Position.X > _zoomRectStartPosition.X)
                        {
                            _zoomRelLeft = (_zoomRectStartPosition.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
                        }
                        else
                        {
                            _zoomRelLeft = (Position.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
                        }

                        if (Position.Y > _zoomRectStartPosition.Y)
                        {
                            _zoomRelTop = (_zoomRectStartPosition.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
                        }
                        else
                        {
                            _zoomRelTop = (Position.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
                        }

                        _zoomRelLeft = Math.Max(_zoomRelLeft, 0);
                        _zoomRelTop = Math.Max(_zoomRelTop, 0);
                        _zoomRelWidth = Math.Min(_zoomRect.Width / ImageMain.ActualWidth, 1 - _zoomRelLeft);
                        _zoomRelHeight = Math.Min(_zoomRect.Height / ImageMain.ActualHeight, 1 - _zoomRelTop);

                        ButtonZoomAll.Visibility = Visibility.Visible;

                        this.ShowImages();
                    }
                }
            }

            // Same removal as in the release handler, skipping the overlay marker.
            List<UIElement> RectsList = new List<UIElement>();
            foreach (UIElement el in CanvasMainImage.Children)
            {
                if (el.GetType().Name == "Rectangle" && el != _overlayRectangle)
                {
                    RectsList.Add(el);
                }
            }
            foreach (UIElement el in RectsList)
            {
                CanvasMainImage.Children.Remove(el);
            }

            _zoomRect = null;
            _zoomRectStartPosition = new Point(0, 0);
        }

        private void ButtonZoomAll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Restoring 0,0,1,1 shows the whole image, lets new drags start and makes ShowImages
            // hide this button.
            _zoomRelLeft = 0.0;
            _zoomRelTop = 0.0;
            _zoomRelWidth = 1.0;
            _zoomRelHeight = 1.0;

            this.ShowImages();
        }

        private void CreateReferenceImage()
        {
            try
            {
                // The reference bitmap is taken from DetailInfo as it is. A null DetailInfo gives
                // null, and any exception is logged as an L2 error and also leaves null.
                if (this.DetailInfo != null && this.DetailInfo.RefImage != null)
                {
                    _referenceImage = this.DetailInfo.RefImage;
                }
                else
                {
                    _referenceImage = null;
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.L2, this, "CreateReferenceImage", ex.ToString());
                _referenceImage = null;
            }
        }

        private void CreateDefectImages()
        {
            try
            {
                // Same as CreateReferenceImage but for the defect bitmap, and a failure is not
                // logged.
                if (this.DetailInfo != null && this.DetailInfo.DefectImage != null)
                {
                    _defectImage = this.DetailInfo.DefectImage;
                }
                else
                {
                    _defectImage = null;
                }
            }
            catch
            {
                _defectImage = null;
            }
        }

        private void CreateOverlay()
        {
            try
            {
                // Builds a plain Rectangle only when none exists, and does not add it to the
                // canvas.
                if (_overlayRectangle == null)
                {
                    _overlayRectangle = new System.Windows.Shapes.Rectangle();
                }
            }
            catch
            {
                _overlayRectangle.Visibility = Visibility.Hidden;
            }
        }

        private void ShowImages()
        {
            // Any exception in the drawing below is swallowed, and the previous image stays on
            // screen.
            try
            {
                // The zoom-all button is visible exactly when the window is not the whole image.
                if (_zoomRelLeft == 0 &&
                    _zoomRelTop == 0 &&
                    _zoomRelWidth == 1 &&
                    _zoomRelHeight == 1)
                {
                    ButtonZoomAll.Visibility = Visibility.Hidden;
                }
                else
                {
                    ButtonZoomAll.Visibility = Visibility.Visible;
                }

                switch (_imageMode)
                {
                case DefectImageMode.Reference:
                    // A null bitmap for the current mode leaves ImageMain.Source and the button
                    // text unchanged.
                    if (_referenceImage != null)
                    {
                        // The button label names the other image, the one a click would switch to.
                        ButtonToggle.Content = this.FindResource("LabelShowDefImg");

                        // BeginInit and EndInit let Source and SourceRect both be set before the
                        // crop is built.
                        CroppedBitmap refBitmap = new CroppedBitmap();
                        refBitmap.BeginInit();
                        refBitmap.Source = _referenceImage;
                        // The fractions are scaled by the bitmap's PixelWidth and PixelHeight,
                        // and then truncated to int. Example: PixelWidth 800
                        // with left 0.25 and width 0.5 gives x 200 and width 400.
                        refBitmap.SourceRect = new Int32Rect((int)(_referenceImage.PixelWidth * _zoomRelLeft),
                                                             (int)(_referenceImage.PixelHeight * _zoomRelTop),
                                                             (int)(_referenceImage.PixelWidth * _zoomRelWidth),
                                                             (int)(_referenceImage.PixelHeight * _zoomRelHeight));
                        refBitmap.EndInit();
                        this.ImageMain.Source = refBitmap;
                    }
                    break;
                case DefectImageMode.Defect:
                    if (_defectImage != null)
                    {
                        ButtonToggle.Content = this.FindResource("LabelShowRefImg");

                        CroppedBitmap defBitmap = new CroppedBitmap();
                        defBitmap.BeginInit();
                        defBitmap.Source = _defectImage;
                        // Same scaling as in the reference case but by the defect bitmap's own
                        // pixel size, so two bitmaps of different sizes still show the same
                        // relative area.
                        defBitmap.SourceRect = new Int32Rect((int)(_defectImage.PixelWidth * _zoomRelLeft),
                                                             (int)(_defectImage.PixelHeight * _zoomRelTop),
                                                             (int)(_defectImage.PixelWidth * _zoomRelWidth),
                                                             (int)(_defectImage.PixelHeight * _zoomRelHeight));
                        defBitmap.EndInit();
                        this.ImageMain.Source = defBitmap;
                    }
                    break;
                }

            }
            catch
            {

            }
        }

        private void ShowImagesAndToggle()
        {
                try
                {
                    // The mode flips on each call. The label names the image a click would show
                    // next, and the marker appears only on the defect image with the overlay
                    // checkbox ticked.
                    if (_imageMode == DefectImageMode.Defect)
                    {
                        _imageMode = DefectImageMode.Reference;

                        this.ButtonToggle.Content = this.FindResource("LabelShowDefImg");
                        this._overlayRectangle.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        _imageMode = DefectImageMode.Defect;

                        this.ButtonToggle.Content = this.FindResource("LabelShowRefImg");
                        if (_overlayRectangle != null)
                        {
                            if (this.CheckBoxOverlay.IsChecked == true)
                            {
                                this._overlayRectangle.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this._overlayRectangle.Visibility = Visibility.Hidden;
                            }
                        }
                    }

                    this.ShowImages();
                }
                catch
                {

                }
        }

        public void UpdateView()
        {
            
                try
                {
                    // Each new detail starts unzoomed.
                    _zoomRelLeft = 0.0;
                    _zoomRelTop = 0.0;
                    _zoomRelWidth = 1.0;
                    _zoomRelHeight = 1.0;
                    this.ButtonZoomAll.Visibility = Visibility.Hidden;

                    this.CreateReferenceImage();
                    this.CreateDefectImages();
                    // CreateOverlay keeps the existing Rectangle on the canvas, so it follows the
                    // visibility changes made in ShowImagesAndToggle.
                    this.CreateOverlay();

                    // A null DetailInfo throws here, and the catch ends the update with both
                    // bitmaps already cleared to null.
                    this.LabelTime.Content = this.DetailInfo.Time;

                    // With a reference but no defect image, the view stays on the reference and
                    // the toggle controls are hidden. With both images, the view starts on the
                    // defect image and the timer follows the checkbox.
                    if (this._referenceImage != null)
                    {

                        if (this._defectImage == null)
                        {
                            this._imageMode = DefectImageMode.Reference;
                            this._toggleTimer.IsEnabled = false;

                            this.ButtonToggle.Visibility = Visibility.Hidden;
                            this.CheckBoxToggle.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            this._imageMode = DefectImageMode.Defect;
                            _toggleTimer.IsEnabled = this.CheckBoxToggle.IsChecked.Value;

                            this.ButtonToggle.Visibility = Visibility.Visible;
                            this.CheckBoxToggle.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // With no reference image the default background is shown and the mode is
                        // left as it was. If that mode is Defect and a defect image exists, the
                        // ShowImages call below replaces the background with it.
                        ImageMain.Source = _defaultBackground;

                        this.ButtonToggle.Visibility = Visibility.Hidden;
                        this.CheckBoxToggle.Visibility = Visibility.Hidden;
                    }


                    // Draws the chosen mode's bitmap at full size, since the zoom was reset above.
                    this.ShowImages();
                }
                catch (Exception ex)
                {
                }
            
        }
    }
}
