/*
 * A user control shows a reference image in ImageMain and outlines one region of it with a red
 * rectangle on CanvasMainImage. Callers set RefImageId, RefImage, CoordsWidth, CoordsHeight and
 * OverlayCoords, then call Update. Update swaps the image only when the id changes, removes the
 * old rectangle, and scales OverlayCoords from the coordinate space down to the image's rendered
 * size. _currentRefId, shared by Update and ClearRefImage, records which id is on screen. A size
 * change clears and redraws, so the rectangle follows the resized image.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace SyraTro.HMI.Utilities
{
   public partial class FormatOverviewCtrl : UserControl
   {
      #region const
      /// <summary>
      /// Smallest width and height of the drawn rectangle, in screen pixels.
      /// </summary>
      private const int _minRectWidth = 8;
      #endregion


      #region members
      private string _currentRefId;
      private ImageSource _defaultBackground;
      #endregion


      #region constructor
      public FormatOverviewCtrl()
      {
         InitializeComponent();

         // Keeps the source set in XAML so ClearRefImage can restore it later.
         _defaultBackground = ImageMain.Source;
      }
      #endregion

      
      #region properties
      public double CoordsWidth { get; set; }
      
      public double CoordsHeight { get; set; }
      
      public Int32Rect OverlayCoords { get; set; }
      
      public string RefImageId { get; set; }
      
      public BitmapSource RefImage { get; set; }


      public int ImageCtrlWidth { get { return (int)ImageMain.Width; } }

      public int ImageCtrlHeight { get { return (int)ImageMain.Height; } }
      #endregion


      #region methods
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {

      }


      private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         ClearOverlay();
         Update();
      }


      public void ClearOverlay()
      {
         // Stops after removing the first Rectangle it finds. The return also ends the foreach
         // before it enumerates the collection it just changed.
         foreach (var child in CanvasMainImage.Children)
         {
            var element = (UIElement)child;

            switch (element.GetType())
            {
               case (var type) when type == typeof(Rectangle):

                  CanvasMainImage.Children.Remove(element);
                  return;

               default:
                  break;
            }
         }
      }


      public void ClearRefImage()
      {
         if (null != _defaultBackground)
            ImageMain.Source = _defaultBackground;

         RefImageId = string.Empty;
         // Empties the remembered id, so the next Update shows RefImage again even if its id is
         // unchanged.
         _currentRefId = string.Empty;
      }


      public void SetToDefault()
      {
         // Resets only the inputs. A following Update keeps the shown image and just clears the
         // overlay.
         RefImageId = string.Empty;
         RefImage = null;
         CoordsWidth = 0.0;
         CoordsHeight = 0.0;
         OverlayCoords = Int32Rect.Empty;
      }


      public void Update()
      {
         // Replaces the image only when an id and an image are both set and the id differs from
         // the one on screen. A new RefImage under the same id is not shown.
         if(string.Empty != RefImageId)
            if(null != RefImage)
               if (string.Empty == _currentRefId || RefImageId != _currentRefId)
               {
                  _currentRefId = RefImageId;
                  ImageMain.Source = RefImage;
               }

         // Called before each redraw so repeated Update calls do not stack rectangles.
         ClearOverlay();

         // Not set if OverlayCoords is default!
         if (0.0 != CoordsWidth)
            if (0.0 != CoordsHeight)
               if (Int32Rect.Empty != OverlayCoords)
               {
                  // Forces a layout pass so ActualWidth and ActualHeight are current before they
                  // are divided.
                  ImageMain.UpdateLayout();

                  // Coordinate units per screen pixel. For example, CoordsWidth 2000 over
                  // ActualWidth 500 gives 4.
                  var widthRatio = CoordsWidth / ImageMain.ActualWidth;
                  var heightRatio = CoordsHeight / ImageMain.ActualHeight;

                  Rectangle rectMain = new Rectangle();
                  Int32Rect rectMainInPxs = new Int32Rect();
                  // Top-left of the image within the canvas, added so the rectangle lines up when
                  // the image is offset.
                  var imageMainLocation = ImageMain.TranslatePoint(new Point(), CanvasMainImage);

                  // Don't make Overlay smaller than _minRectWidth
                  if (OverlayCoords.Width / widthRatio < _minRectWidth)
                  {
                     rectMainInPxs.Width = _minRectWidth;
                     rectMainInPxs.X = (int)(imageMainLocation.X + (OverlayCoords.X - (_minRectWidth / 2.0)) / widthRatio);
                  }
                  else
                  {
                     // With ratio 4, width 400 maps to 100 px and X 100 maps to location + 25.
                     rectMainInPxs.Width = (int)(OverlayCoords.Width / widthRatio);
                     rectMainInPxs.X = (int)(imageMainLocation.X + OverlayCoords.X / widthRatio);
                  }

                  // Don't make Overlay smaller than _minRectWidth
                  if (OverlayCoords.Height / heightRatio < _minRectWidth)
                  {
                     rectMainInPxs.Height = _minRectWidth;
                     rectMainInPxs.Y = (int)(imageMainLocation.Y + (OverlayCoords.Y - (_minRectWidth / 2.0)) / heightRatio);
                  }
                  else
                  {
                     rectMainInPxs.Height = (int)(OverlayCoords.Height / heightRatio);
                     rectMainInPxs.Y = (int)(imageMainLocation.Y + OverlayCoords.Y / heightRatio);
                  }

                  rectMain.Width = rectMainInPxs.Width;
                  rectMain.Height = rectMainInPxs.Height;
                  rectMain.Fill = Brushes.Transparent;
                  rectMain.StrokeThickness = 4;
                  rectMain.Stroke = Brushes.Red;

                  // Positions the rectangle with a render transform rather than Canvas.Left and
                  // Canvas.Top.
                  var tr = new TranslateTransform(rectMainInPxs.X, rectMainInPxs.Y);
                  rectMain.RenderTransform = tr;

                  CanvasMainImage.Children.Add(rectMain);
               }
      }
      #endregion
   }
}
