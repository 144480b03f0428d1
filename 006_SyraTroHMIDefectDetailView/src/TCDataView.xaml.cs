/*
 * Displays one selected defect: a main image that alternates between the defect picture and a
 * reference picture, on a timer or by button, plus two thumbnails of the neighbouring defects.
 * Assigning DefectIdList or clicking a thumbnail picks a defect id and raises
 * RequestDefectInfosEvent with that id and its neighbours. The picture data arrive separately
 * through DetailInfoList and take effect only when UpdateView runs. UpdateView rebuilds the stored
 * images and the classification grid, then calls ShowImages, which the toggle and zoom handlers
 * also call. The four relative zoom fields are shared state: the mouse handlers set them from a
 * dragged box and ShowImages crops the main image with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using SyraTro.HMI.DefectDetailView.EventArguments;

namespace SyraTro.HMI.DefectDetailView {

	public partial class TCDataView {
		 /// <summary>
		 /// Raised with a three-element array: [0] the selected defect id, [1] the id before it and
		 /// [2] the id after it in DefectIdList's key order, with 0 where there is no neighbour.
		 /// </summary>
		 public event EventHandler<RequestDefectInfosEventArgs> RequestDefectInfosEvent;

		// Public members
		public int ToggleInterval           { get; set; }
		public bool EnableOverlay { get; set; }
		public bool EnableToggle { get; set; }
		/// <summary>
		/// Entry 0 describes the selected defect and feeds the main image and the classification
		/// grid; entries 1 and 2 feed the two thumbnails. Assigning the list changes nothing on
		/// screen until UpdateView runs.
		/// </summary>
		public List<TCDetailInfo> DetailInfoList {
			get { return _detailInfoList; }
			set { _detailInfoList = value; }
		}
		/// <summary>
		/// The timer that drives automatic toggling; the constructor, Loaded, Unloaded and the
		/// toggle checkbox start and stop it.
		/// </summary>
		public DispatcherTimer ToggleTimer {
			get { return _toggleTimer; }
			set { _toggleTimer = value; }
		}
		/// <summary>
		/// Maps defect ids to values. Assigning it selects the id with the largest value above zero
		/// and requests that defect together with its neighbours. Expects a non-null dictionary,
		/// since Count is read at once.
		/// </summary>
		public Dictionary<int, double> DefectIdList { 
			get { return _defectIdList; }
			set {
				_defectIdList = value;
				// Strict comparison: on a tie the first key in enumeration order wins, and keys
				// whose value is zero or below are never chosen. Example: {5: 0.2, 8: 0.9, 12:
				// 0.4} selects 8.
				double _maxdefectValue = 0;
				for(int i = 0; i < _defectIdList.Count; i++) {
					if(_defectIdList.Values.ElementAt(i) > _maxdefectValue) {
						_maxdefectValue = _defectIdList.Values.ElementAt(i);
						_selectedImageIndex = _defectIdList.Keys.ElementAt(i);
					}
				}
				// No event is raised when every value is zero or below, or when the winning key is
				// 0. In that case _selectedImageIndex keeps whatever it held before, because the
				// setter writes it only inside the loop.
				if(_maxdefectValue > 0 && _selectedImageIndex != 0) {
					int[] indexArray = new int[3];
					// Neighbours come from the selected key's position in the key list. With keys
					// [5, 8, 12] and 8 selected at position 1, the array is [8, 5, 12]. Selecting
					// 5 gives [5, 0, 8], and selecting 12 gives [12, 8, 0].
					indexArray[1] = (_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) > 0 &&
										_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) < _defectIdList.Count) ?
										_defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) - 1] :
										0;
					indexArray[0] = (_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) >= 0 &&
										_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) < _defectIdList.Count) ?
										_defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex)] :
										0;
					indexArray[2] = (_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) >= 0 &&
										_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) < (_defectIdList.Count - 1)) ?
										_defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) + 1] :
										0;
					RequestDefectInfosEvent?.Invoke(this, new RequestDefectInfosEventArgs(indexArray));
				}
			}
		}

		// Private members
		private DispatcherTimer _toggleTimer;
		private BitmapImage     _defectImage;
		private BitmapImage		_defectThumbImage1;
		private BitmapImage		_defectThumbImage2;
		/// <summary>
		/// Set only when the matching DetailInfoList entry supplied a defect image; ShowImages
		/// hides a thumbnail whose flag is false.
		/// </summary>
		private bool			_isDefectForThumb1Available;
		private bool			_isDefectForThumb2Available;
		private BitmapSource   _referenceImage;
		/// <summary>
		/// Red outline placed on the main-image canvas in Loaded; the rectangle-clearing loops in
		/// the mouse handlers skip it.
		/// </summary>
		private Rectangle       _overlayRectangle;
		private DefectImageMode	_imageMode;
		/// <summary>
		/// Point where the drag began. The value (0, 0) doubles as "no drag in progress", so a drag
		/// that starts exactly at the canvas origin is ignored.
		/// </summary>
		private Point			_zoomRectStartPosition;
		/// <summary>
		/// Semi-transparent box drawn while dragging; null when no drag is active.
		/// </summary>
		private Rectangle		_zoomRect;
		/// <summary>
		/// The visible part of the main image, as fractions of its width and height. The values 0,
		/// 0, 1, 1 mean the full picture, and a new drag is accepted only in that state. Width and
		/// height start at 0 until UpdateView or the zoom-all button sets them to 1.
		/// </summary>
		private double			_zoomRelWidth;
		private double			_zoomRelHeight;
		private double			_zoomRelLeft;
		private double			_zoomRelTop;
		/// <summary>
		/// Holds the source the markup gave ImageMain and serves as the placeholder for every empty
		/// image.
		/// </summary>
		ImageSource				_defaultBackground;
		/// <summary>
		/// Key into DefectIdList of the defect currently shown; 0 means none is selected.
		/// </summary>
		private int				_selectedImageIndex;
		private List<TCDetailInfo>	_detailInfoList;
		private Dictionary<int, double> _defectIdList = null;

		#region Constructor

		public TCDataView() {
			_toggleTimer = new DispatcherTimer();
			InitializeComponent();
			// Read after InitializeComponent so that it holds the source set in markup.
			_defaultBackground = ImageMain.Source;
			_imageMode = DefectImageMode.Defect;
			_toggleTimer.Tick += _dispatcherTimer_Tick;
			// Five seconds between switches from defect to reference picture and back.
			_toggleTimer.Interval = new TimeSpan(0, 0, 0, 5, 0);

			// Automatic toggling is on by default, so the timer runs from construction onward.
			CheckBoxToggle.IsChecked = true;
			if(CheckBoxToggle.IsChecked == true) {
				_toggleTimer.Start();
			}
		}

		#endregion

		#region Event Handling

		public void _dispatcherTimer_Tick(object sender, EventArgs e) {
			ShowImagesAndToggle();
		}

		/// <summary>
		/// Resets the view to an empty state: the marker is hidden, the position bar is hidden at
		/// its default range of 0 to 4094, and all images show the placeholder.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e) {

			// Create overlay rectangle
			_overlayRectangle = new Rectangle {
				Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0)),
				StrokeThickness = 1,
				Fill = null,
				Width = 200,
				Height = 100,
			};
			// A new marker is created and added each time Loaded runs.
			CanvasMainImage.Children.Add(_overlayRectangle);
			_overlayRectangle.Visibility = System.Windows.Visibility.Hidden;

			// Hide defect position information
			CanvasClassInfo.Visibility = System.Windows.Visibility.Hidden;
			DefectImagePos.Visibility = System.Windows.Visibility.Hidden;
			DefectImagePos.Start = 0;
			DefectImagePos.End = 4094;
			DefectImagePos.Pos = 0;

			// Set images to null
			_referenceImage = null;
			_defectImage = null;
			_defectThumbImage1 = null;
			_defectThumbImage2 = null;

			// Set image background
			ImageMain.Source = _defaultBackground;
			ImageThumb1.Source = _defaultBackground;
			ImageThumb2.Source = _defaultBackground;

			// Restarts the timer that Unloaded stopped, if automatic toggling is still selected.
			if(CheckBoxToggle.IsChecked == true) {
				_toggleTimer.Start();
			}
		}

		/// <summary>
		/// Stopped here and restarted by Loaded, so the timer does not tick while the control is
		/// not loaded.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
			_toggleTimer.Stop();
		}

		/// <summary>
		/// The manual button is disabled while the timer runs. It is enabled again when automatic
		/// toggling is turned off.
		/// </summary>
		private void CheckBoxToggle_Checked(object sender, RoutedEventArgs e) {
			ButtonToggle.IsEnabled = false;
			_toggleTimer.Start();
		}

		private void CheckBoxToggle_Unchecked(object sender, RoutedEventArgs e) {
			ButtonToggle.IsEnabled = true;
			_toggleTimer.Stop();
		}

		/// <summary>
		/// While the timer runs, a click acts like a tick and also updates the marker's visibility.
		/// Otherwise only the mode flips, and the marker is left as it is.
		/// </summary>
		private void ButtonToggle_Click(object sender, RoutedEventArgs e) {
			if(_toggleTimer.IsEnabled) {
				ShowImagesAndToggle();
			} else {
				// Toggle between defect and reference images
				if(_imageMode == DefectImageMode.Defect) {
					_imageMode = DefectImageMode.Reference;
				} else if(_imageMode == DefectImageMode.Reference) {
					_imageMode = DefectImageMode.Defect;
				}
				ShowImages();
			}
		}
		
		private void CanvasMainImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			_zoomRectStartPosition = e.GetPosition(CanvasMainImage);
			// A zoom drag starts only when the full picture is shown and no drag box is already on
			// the canvas. In every other case the drag state is cleared, so MouseMove and
			// MouseLeftButtonUp do nothing.
			if(!CanvasMainImage.Children.Contains(_zoomRect)) {
				if(_zoomRelLeft == 0 && _zoomRelTop == 0 && _zoomRelWidth == 1 && _zoomRelHeight == 1) {
					_zoomRect = new Rectangle {
						Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0)),
						StrokeThickness = 1,
						Fill = new SolidColorBrush(Color.FromArgb(50, 255, 0, 0))
					};
					CanvasMainImage.Children.Add(_zoomRect);
				} else {
					_zoomRect = null;
					_zoomRectStartPosition = new Point(0, 0);
				}
			} else {
				_zoomRect = null;
				_zoomRectStartPosition = new Point(0, 0);
			}
		}

		private void CanvasMainImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			this.Cursor = Cursors.Arrow;
			// Acts only when no zoom is active; while zoomed in, releasing the button just resets
			// the cursor.
			if(_zoomRelLeft == 0 && _zoomRelTop == 0 && _zoomRelWidth == 1 && _zoomRelHeight == 1) {
				// Width and height of the box stay NaN until MouseMove sizes it, so a click
				// without movement does not zoom.
				if(_zoomRect != null && !double.IsNaN(_zoomRect.Width) && !double.IsNaN(_zoomRect.Height) && (_zoomRectStartPosition.X != 0 || _zoomRectStartPosition.Y != 0)) {
					Point zoomRectEndPosition = e.GetPosition(CanvasMainImage);
					// The offset of ImageMain inside the canvas is subtracted, and the result is
					// divided by the image's rendered size to give fractions. Example: an image at
					// canvas offset (10, 20), 400 by 300, with a drag from (110, 80) to (210,
					// 230), gives left = (110 − 10) / 400 = 0.25, top = (80 − 20) / 300 = 0.2,
					// width = 100 / 400 = 0.25 and height = 150 / 300 = 0.5.
					if(zoomRectEndPosition.X > _zoomRectStartPosition.X) {
						_zoomRelLeft = (_zoomRectStartPosition.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
					} else {
						_zoomRelLeft = (zoomRectEndPosition.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
					}
					if(zoomRectEndPosition.Y > _zoomRectStartPosition.Y) {
						_zoomRelTop = (_zoomRectStartPosition.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
					} else {
						_zoomRelTop = (zoomRectEndPosition.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
					}
					// Left and top are clamped at 0. Width and height come from the drag rectangle as
					// drawn, cut at the image's right and bottom edge.
					_zoomRelLeft = Math.Max(_zoomRelLeft, 0.0);
					_zoomRelTop = Math.Max(_zoomRelTop, 0.0);
					_zoomRelWidth = Math.Min(_zoomRect.Width / ImageMain.ActualWidth, 1.0 - _zoomRelLeft);
					_zoomRelHeight = Math.Min(_zoomRect.Height / ImageMain.ActualHeight, 1.0 - _zoomRelTop);
					ButtonZoomAll.Visibility = Visibility.Visible;
					// ShowImages crops the main image with the new fractions; the box is then
					// discarded.
					ShowImages();
					_zoomRect = null;
					_zoomRectStartPosition = new Point();
				}
				// Removes every Rectangle child of the canvas except the overlay marker, not only the
				// drag box, so that no outline stays on the image after the mouse is released.
				List<UIElement> matchingShapes = new List<UIElement>();
				foreach(UIElement uiElement in CanvasMainImage.Children) {
					if(uiElement.GetType().Name == nameof(Rectangle) && uiElement != _overlayRectangle) {
						matchingShapes.Add(uiElement);
					}
				}
				// Removal happens in a second pass because the children collection cannot be
				// changed while it is being enumerated.
				foreach(UIElement uiElement in matchingShapes) {
					CanvasMainImage.Children.Remove(uiElement);
				}
				_zoomRect = null;
				_zoomRectStartPosition = new Point();
			}
		}

		private void CanvasMainImage_MouseMove(object sender, MouseEventArgs e) {
			Point zoomRectEndPosition = e.GetPosition(CanvasMainImage);
			// Deltas are truncated to whole units, so movement under one unit does not resize the
			// box.
			int mouseXDelta = (int)Math.Abs(zoomRectEndPosition.X - _zoomRectStartPosition.X);
			int mouseYDelta = (int)Math.Abs(zoomRectEndPosition.Y - _zoomRectStartPosition.Y);
			if(_zoomRect != null && (mouseXDelta > 0 || mouseYDelta > 0)) {
				if(_zoomRelLeft == 0 && _zoomRelTop == 0 && _zoomRelWidth == 1 && _zoomRelHeight == 1) {
					this.Cursor = Cursors.SizeAll;
					// The box is sized by the absolute distance and anchored at the smaller
					// coordinate on each axis, so dragging up or left works as well.
					_zoomRect.Width = Math.Abs(zoomRectEndPosition.X - _zoomRectStartPosition.X);
					_zoomRect.Height = Math.Abs(zoomRectEndPosition.Y - _zoomRectStartPosition.Y);
					if(zoomRectEndPosition.X > _zoomRectStartPosition.X) {
						Canvas.SetLeft(_zoomRect, _zoomRectStartPosition.X);
					} else {
						Canvas.SetLeft(_zoomRect, zoomRectEndPosition.X);
					}
					if(zoomRectEndPosition.Y > _zoomRectStartPosition.Y) {
						Canvas.SetTop(_zoomRect, _zoomRectStartPosition.Y);
					} else {
						Canvas.SetTop(_zoomRect, zoomRectEndPosition.Y);
					}
				}
			}
		}

		private void CanvasMainImage_MouseLeave(object sender, MouseEventArgs e) {
			this.Cursor = Cursors.Arrow;
			// Leaving the canvas mid-drag ends the drag. The zoom is applied as if the button were
			// released at the exit point, and then every drag box is removed.
			if(_zoomRect != null && (_zoomRectStartPosition.X != 0 || _zoomRectStartPosition.Y != 0)) {
				if(_zoomRelLeft == 0 && _zoomRelTop == 0 && _zoomRelWidth == 1 && _zoomRelHeight == 1) {
					Point zoomRectEndPosition = e.GetPosition(CanvasMainImage);
					if(zoomRectEndPosition.X > _zoomRectStartPosition.X) {
						_zoomRelLeft = (_zoomRectStartPosition.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
					} else {
						_zoomRelLeft = (zoomRectEndPosition.X - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).X) / ImageMain.ActualWidth;
					}
					if(zoomRectEndPosition.Y > _zoomRectStartPosition.Y) {
						_zoomRelTop = (_zoomRectStartPosition.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
					} else {
						_zoomRelTop = (zoomRectEndPosition.Y - ImageMain.TranslatePoint(new Point(0, 0), CanvasMainImage).Y) / ImageMain.ActualHeight;
					}
					_zoomRelLeft = Math.Max(_zoomRelLeft, 0.0);
					_zoomRelTop = Math.Max(_zoomRelTop, 0.0);
					_zoomRelWidth = Math.Min(_zoomRect.Width / ImageMain.ActualWidth, 1.0 - _zoomRelLeft);
					_zoomRelHeight = Math.Min(_zoomRect.Height / ImageMain.ActualHeight, 1.0 - _zoomRelTop);
					ButtonZoomAll.Visibility = Visibility.Visible;
					ShowImages();
				}
			}
			List<UIElement> matchingShapes = new List<UIElement>();
			foreach(UIElement uiElement in CanvasMainImage.Children) {
				if(uiElement.GetType().Name == nameof(Rectangle) && uiElement != _overlayRectangle) {
					matchingShapes.Add(uiElement);
				}
			}
			foreach(UIElement uiElement in matchingShapes) {
				CanvasMainImage.Children.Remove(uiElement);
			}
			_zoomRect = null;
			_zoomRectStartPosition = new Point();
		}
		
		/// <summary>
		/// Returns to the full picture; ShowImages then hides this button because the fractions are
		/// back to 0, 0, 1, 1.
		/// </summary>
		private void ButtonZoomAll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			_zoomRelLeft = 0;
			_zoomRelTop = 0;
			_zoomRelWidth = 1;
			_zoomRelHeight = 1;
			ShowImages();
		}

		private void CanvasImageThumb1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			// Steps the selection one position back in DefectIdList's key order and requests the
			// new neighbourhood. On the first key the request is sent with the selection
			// unchanged. Requires DetailInfoList and DefectIdList to be set. Example: with keys
			// [5, 8, 12] and 8 selected, the selection becomes 5 and the array is [5, 0, 8].
			if(DetailInfoList.Count > 0 && _selectedImageIndex != 0) {
				if(_defectIdList.Keys.ToList().Contains(_selectedImageIndex)) {
					int clickedImageIndex = _defectIdList.Keys.ToList().IndexOf(_selectedImageIndex);
					if(clickedImageIndex > 0) {
						_selectedImageIndex = _defectIdList.Keys.ToList()[clickedImageIndex - 1];
					}
					int[] indexArray = new int[3];
					indexArray[1] = (_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) > 0) ?
										_defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) - 1] :
										0;
					indexArray[0] = _defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex)];
					indexArray[2] = (_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) < (_defectIdList.Count - 1)) ?
										_defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) + 1] :
										0;
					RequestDefectInfosEvent?.Invoke(this, new RequestDefectInfosEventArgs(indexArray));
				}
			}
		}

		private void CanvasImageThumb2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			// Works like the first thumbnail but steps one position forward; on the last key the
			// selection stays. Example: with keys [5, 8, 12] and 8 selected, the selection becomes
			// 12 and the array is [12, 8, 0].
			if(DetailInfoList.Count > 0 && _selectedImageIndex != 0) {
				if(_defectIdList.Keys.ToList().Contains(_selectedImageIndex)) {
					int clickedImageIndex = _defectIdList.Keys.ToList().IndexOf(_selectedImageIndex);
					if(clickedImageIndex < (_defectIdList.Count - 1)) {
						_selectedImageIndex = _defectIdList.Keys.ToList()[clickedImageIndex + 1];
					}
					int[] indexArray = new int[3];
					indexArray[1] = (_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) > 0) ?
										_defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) - 1] :
										0;
					indexArray[0] = _defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex)];
					indexArray[2] = (_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) < (_defectIdList.Count - 1)) ?
										_defectIdList.Keys.ToList()[_defectIdList.Keys.ToList().IndexOf(_selectedImageIndex) + 1] :
										0;
					RequestDefectInfosEvent?.Invoke(this, new RequestDefectInfosEventArgs(indexArray));
				}
			}
		}

		#endregion

		#region Display Methods

		/// <summary>
		/// Takes the reference picture from entry 0. Without one, the main image and both
		/// thumbnails fall back to the placeholder. Any exception, such as an unset list, leaves
		/// the reference null.
		/// </summary>
		private void CreateReferenceImage() {
			try {
				if(DetailInfoList.Count > 0 && DetailInfoList[0] != null && DetailInfoList[0].RefImage != null) {
					_referenceImage = DetailInfoList[0].RefImage;
				} else {
					if(_referenceImage != null) {
						_referenceImage = null;
					}
					ImageMain.Source = _defaultBackground;
					ImageThumb1.Source = _defaultBackground;
					ImageThumb2.Source = _defaultBackground;
				}
			} catch {
				_referenceImage = null;
			}
		}
		
		/// <summary>
		/// The entries follow the request: DetailInfoList[0] (selected) feeds the main image, [1]
		/// (previous) thumbnail 1 and [2] (next) thumbnail 2.
		/// A missing or null entry leaves that image null, and its thumbnail is then hidden by
		/// ShowImages. The casts require the stored images to be BitmapImage.
		/// </summary>
		private void CreateDefectImages() {
			// Set all defect image files to null
			_defectImage = null;
			_defectThumbImage1 = null;
			_defectThumbImage2 = null;
			// The flags are reset along with the images, so no picture or thumbnail from the
			// previous selection remains when the new list is shorter.
			_isDefectForThumb1Available = false;
			_isDefectForThumb2Available = false;

			if(DetailInfoList.Count > 0) {
				if(DetailInfoList[0] != null) {
					if(DetailInfoList[0].DefectImage != null) {
						_defectImage = (BitmapImage)DetailInfoList[0].DefectImage;
					}
				}
			}
			if(DetailInfoList.Count > 1) {
				if(DetailInfoList[1] != null) {
					if(DetailInfoList[1].DefectImage != null) {
						_defectThumbImage1 = (BitmapImage)DetailInfoList[1].DefectImage;
						_isDefectForThumb1Available = true;
					}
				}
			}
			if(DetailInfoList.Count > 2) {
				if(DetailInfoList[2] != null) {
					if(DetailInfoList[2].DefectImage != null) {
						_defectThumbImage2 = (BitmapImage)DetailInfoList[2].DefectImage;
						_isDefectForThumb2Available = true;
					}
				}
			}
		}

		private void CreateOverlay() {
			// Puts the marker back on the canvas if it has been removed. When no marker exists
			// yet, one is created here but added only on a later call.
			try {
				if(_overlayRectangle == null) {
					_overlayRectangle = new Rectangle();
				} else if(!CanvasMainImage.Children.Contains(_overlayRectangle)) {
					CanvasMainImage.Children.Add(_overlayRectangle);
				}
			} catch {
				_overlayRectangle.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		private void ShowImages() {
			// Redraws the main image and thumbnails from the stored images, the mode and the zoom
			// fractions. Exceptions are swallowed, which leaves the display as far as it got.
			try {
				// Hide/show zoom all button
				if(_zoomRelLeft == 0 && _zoomRelTop == 0 && _zoomRelWidth == 1 && _zoomRelHeight == 1) {
					ButtonZoomAll.Visibility = Visibility.Hidden;
				} else {
					ButtonZoomAll.Visibility = Visibility.Visible;
				}

				// The button text names the picture a click would switch to.
				switch(_imageMode) {
					case DefectImageMode.Defect:
						if(_defectImage != null) {
							ButtonToggle.Content = FindResource("ToolTipShowReferenceImage");
							CroppedBitmap croppedImageMain = new CroppedBitmap();
							croppedImageMain.BeginInit();
							croppedImageMain.Source = _defectImage;
							// Fractions become a pixel rectangle by truncation. Example: a 2000 by
							// 1500 picture with fractions 0.25, 0.2, 0.25, 0.5 gives x 500, y 300,
							// width 500 and height 750. Width is at most 1 minus left and both are
							// rounded down, so the rectangle stays inside the bitmap.
							croppedImageMain.SourceRect = new Int32Rect((int)(_defectImage.PixelWidth * _zoomRelLeft),
																		(int)(_defectImage.PixelHeight * _zoomRelTop),
																		(int)(_defectImage.PixelWidth * _zoomRelWidth),
																		(int)(_defectImage.PixelHeight * _zoomRelHeight));
							croppedImageMain.EndInit();
							ImageMain.Source = croppedImageMain;
						} else {
							ImageMain.Source = _defaultBackground;
						}
						break;
					case DefectImageMode.Reference:
						// With no reference picture, ImageMain keeps its current source, which
						// CreateReferenceImage has set to the placeholder in that case.
						if(_referenceImage != null) {
							ButtonToggle.Content = FindResource("ToolTipShowDefectImage");
							CroppedBitmap croppedImageMain = new CroppedBitmap();
							croppedImageMain.BeginInit();
							croppedImageMain.Source = _referenceImage;
							croppedImageMain.SourceRect = new Int32Rect((int)(_referenceImage.PixelWidth * _zoomRelLeft),
																		(int)(_referenceImage.PixelHeight * _zoomRelTop),
																		(int)(_referenceImage.PixelWidth * _zoomRelWidth),
																		(int)(_referenceImage.PixelHeight * _zoomRelHeight));
							croppedImageMain.EndInit();
							ImageMain.Source = croppedImageMain;
						}
						break;
				}

				// A thumbnail is shown only when its DetailInfoList entry supplied a defect image.
				if(_isDefectForThumb1Available) {
					if(_defectThumbImage1 != null) {
						ImageThumb1.Source = _defectThumbImage1;
					} else {
						ImageThumb1.Source = _defaultBackground;
					}
					ImageThumb1.Visibility = Visibility.Visible;
				} else {
					ImageThumb1.Visibility = Visibility.Hidden;
				}

				if(_isDefectForThumb2Available) {
					if(_defectThumbImage2 != null) {
						ImageThumb2.Source = _defectThumbImage2;
					} else {
						ImageThumb2.Source = _defaultBackground;
					}
					ImageThumb2.Visibility = Visibility.Visible;
				} else {
					ImageThumb2.Visibility = Visibility.Hidden;
				}
			} catch {
			}

		}

		private void ShowImagesAndToggle() {
			// Flips the mode and updates the marker: it is hidden for the reference picture and
			// shown for the defect picture only when CheckBoxOverlay is checked. If the marker
			// does not exist yet, the exception is swallowed after the mode has flipped, and
			// ShowImages is not reached.
			try {
				if(_imageMode == DefectImageMode.Defect) {
					// Toggle to reference image
					_imageMode = DefectImageMode.Reference;
					ButtonToggle.Content = FindResource("ToolTipShowDefectImage");
					_overlayRectangle.Visibility = System.Windows.Visibility.Hidden;
				} else {
					// Toggle to defect image
					_imageMode = DefectImageMode.Defect;
					ButtonToggle.Content = FindResource("ToolTipShowReferenceImage");
					if(CheckBoxOverlay.IsChecked == true) {
						_overlayRectangle.Visibility = System.Windows.Visibility.Visible;
					} else {
						_overlayRectangle.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				ShowImages();
			} catch {
			}
		}

		#endregion
		
		#region Helper Methods

		private string DoubleToExpString(double value) {
			// Uses scientific notation for nonzero values above 1000 or below 0.0001, which
			// includes every negative value; otherwise it uses four decimals. Examples: 12345.6
			// gives 1.234560E+004, 0.5 gives 0.5000, 0 gives 0.0000 and -3 gives -3.000000E+000.
			// Both formats follow the current culture.
			if(value != 0 && (value > 1000 || value < 0.0001)) {
				return value.ToString(@"E");
			}
			else {
				return value.ToString(@"F4");
			}
		}
		
		private void CreateClassInfoGridRow(string[] textArray, int height, HorizontalAlignment horAlign, SolidColorBrush brush) {
			// Appends one fixed-height row to GridClassInfo. A single text spans both columns, and
			// two texts go to columns 0 and 1. Any other array length adds an empty row.
			RowDefinition rowDef = new RowDefinition();
			rowDef.Height = new GridLength(height);
			GridClassInfo.RowDefinitions.Add(rowDef);
			if(textArray.Length == 1) {
				Label label = new Label {
					Content = textArray[0],
					Foreground = brush,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0),
					HorizontalContentAlignment = horAlign,
					VerticalContentAlignment = VerticalAlignment.Center
				};
				// The row just added is the last one, at index Count − 1.
				Grid.SetRow(label, GridClassInfo.RowDefinitions.Count - 1);
				Grid.SetColumn(label, 0);
				Grid.SetColumnSpan(label, 2);
				GridClassInfo.Children.Add(label);
			} else if(textArray.Length == 2) {
				Label leftLabel = new Label {
					Content = textArray[0],
					Foreground = brush,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0),
					HorizontalContentAlignment = horAlign,
					VerticalContentAlignment = VerticalAlignment.Center
				};
				Grid.SetRow(leftLabel, GridClassInfo.RowDefinitions.Count - 1);
				Grid.SetColumn(leftLabel, 0);
				GridClassInfo.Children.Add(leftLabel);
				Label rightLabel = new Label {
					Content = textArray[1],
					Foreground = brush,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0),
					HorizontalContentAlignment = horAlign,
					VerticalContentAlignment = VerticalAlignment.Center
				};
				Grid.SetRow(rightLabel, GridClassInfo.RowDefinitions.Count - 1);
				Grid.SetColumn(rightLabel, 1);
				GridClassInfo.Children.Add(rightLabel);
			}
		}

		#endregion

		public void UpdateView() {
			// Rebuilds the view for the current DetailInfoList. The zoom returns to full, the
			// defect picture comes first, the images are rebuilt and the classification grid is
			// refilled before ShowImages runs. An exception at any step skips the rest, including
			// ShowImages.
			try {
				// Hide zoom all button
				_zoomRelLeft = 0;
				_zoomRelTop = 0;
				_zoomRelWidth = 1;
				_zoomRelHeight = 1;
				ButtonZoomAll.Visibility = Visibility.Hidden;

				// Toggle to defect image
				_imageMode = DefectImageMode.Defect;

				// Create reference, defect and overlay images
				CreateReferenceImage();
				CreateDefectImages();
				CreateOverlay();

				// Clear grid for classification information
				GridClassInfo.Children.Clear();
				// Children and rows are both cleared because CreateClassInfoGridRow places each
				// label at the last row index.
				GridClassInfo.RowDefinitions.Clear();

				// Fill grid for classification info texts and images
				if(DetailInfoList != null) {
					if(DetailInfoList.Count > 0) {
						// The grid and position bar are shown only when entry 0 has a non-empty
						// class label and a color. Every other branch hides them and resets the
						// position bar to 0 to 4094, as Loaded does.
						if(DetailInfoList[0].DefectClassLabel != "") {
							if(DetailInfoList[0].DefectVisColor != null) {
								// The first three entries of DefectVisColor are used as red, green
								// and blue. The class label row is drawn in that color and is two
								// units high.
								SolidColorBrush colorBrush = new SolidColorBrush(Color.FromRgb(
																					(byte)DetailInfoList[0].DefectVisColor[0],
																					(byte)DetailInfoList[0].DefectVisColor[1],
																					(byte)DetailInfoList[0].DefectVisColor[2]
																				));
								SolidColorBrush blackColorBrush = new SolidColorBrush(Colors.Black);
								CreateClassInfoGridRow(new string[] { DetailInfoList[0].DefectClassLabel }, 2, HorizontalAlignment.Center, colorBrush);

								// Show defect codes
								if(DetailInfoList[0].DefectValue != string.Empty) {
									CreateClassInfoGridRow(new string[] { FindResource("TextLabelDefectValue").ToString() + ":", DetailInfoList[0].DefectValue }, 16, HorizontalAlignment.Left, blackColorBrush);
								}

								// Show new defect magnitude info
								CreateClassInfoGridRow(new string[] { FindResource("TextLabelDefectMagnitude").ToString() + ":", DetailInfoList[0].DefectMagnitude.ToString(@"F4") }, 16, HorizontalAlignment.Left, blackColorBrush);

								// Show features if any
								if(DetailInfoList[0].Features != null) {
									// One row per feature, in the dictionary's enumeration order.
									foreach(var key in DetailInfoList[0].Features.Keys) {
										CreateClassInfoGridRow(new string[] { key + ":", DetailInfoList[0].Features[key] }, 16, HorizontalAlignment.Left, blackColorBrush);
									}
								}

								// Show class info texts and images
								CanvasClassInfo.Visibility = System.Windows.Visibility.Visible;
								LabelDefectTime.Content = DetailInfoList[0].Time;
								// The position bar receives the group's absolute start and end and
								// the defect's position within it. It is redrawn with
								// UpdateDisplay after all four values are set.
								DefectImagePos.Start = DetailInfoList[0].DefectGroupAbsStart;
								DefectImagePos.End = DetailInfoList[0].DefectGroupAbsEnd;
								DefectImagePos.Pos = DetailInfoList[0].DefectAbsPos;
								DefectImagePos.Unit = DetailInfoList[0].LengthUnit;
								DefectImagePos.UpdateDisplay();
							} else {
								LabelDefectTime.Content = "";
								// Hide defect position information
								CanvasClassInfo.Visibility = System.Windows.Visibility.Hidden;
								DefectImagePos.Start = 0;
								DefectImagePos.End = 4094;
								DefectImagePos.Pos = 0;
							}
						} else {
							LabelDefectTime.Content = "";
							// Hide defect position information
							CanvasClassInfo.Visibility = System.Windows.Visibility.Hidden;
							DefectImagePos.Start = 0;
							DefectImagePos.End = 4094;
							DefectImagePos.Pos = 0;
						}
					} else {
						LabelDefectTime.Content = "";
						// Hide defect position information
						CanvasClassInfo.Visibility = System.Windows.Visibility.Hidden;
						DefectImagePos.Start = 0;
						DefectImagePos.End = 4094;
						DefectImagePos.Pos = 0;
					}
				} else {
					LabelDefectTime.Content = "";
					// Hide defect position information
					CanvasClassInfo.Visibility = System.Windows.Visibility.Hidden;
					DefectImagePos.Start = 0;
					DefectImagePos.End = 4094;
					DefectImagePos.Pos = 0;
				}

				ShowImages();
			} catch {
			}
		}
	}
}
