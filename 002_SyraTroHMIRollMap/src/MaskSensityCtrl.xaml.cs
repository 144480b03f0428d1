/*
 * A WPF control that lays mask shapes over a reference image and lets the user pick masks or
 * sensitivity sets, showing the matching parameters in a grid. SetMaskAndSensitys is the entry
 * point: it stores the MaskSensitivityItem, loads the background image, derives scale and offset
 * from the laid-out image, then calls ShowRectMasksAndSensities. That method rebuilds the canvas,
 * the sensitivity list and the grid from the item and from markedRectNames. Clicking a shape or
 * choosing a list entry changes markedRectNames and triggers the same rebuild, so every field here
 * must be set by SetMaskAndSensitys before any event runs.
 */
using SyraTro.Reel;
using SyraTro.HMI.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SyraTro.Data.Query;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Interaction logic for MaskSensityCtrl.xaml
    /// </summary>
    public partial class MaskSensityCtrl : System.Windows.Controls.UserControl
    {
        #region member

        private ImageSource _default;
        /// <summary>
        /// Alpha values for the brushes below: 0 is fully transparent, 150 half transparent, 255
        /// opaque.
        /// </summary>
        private const byte _halftransparence = 150;
        private const byte _fulltransparence = 0;
        private const byte _opaquetransparence = 255;
        /// <summary>
        /// With alpha 0 this fill is invisible, so no-inspect masks show only their grey outline.
        /// </summary>
        private SolidColorBrush NoInspectMaskFill = new SolidColorBrush(Color.FromArgb(_fulltransparence, 108, 108, 108));
        private SolidColorBrush DefaultMaskFill = new SolidColorBrush(Color.FromArgb(_halftransparence, 255, 0, 0));
        private SolidColorBrush OtherMaskFill = new SolidColorBrush(Color.FromArgb(_halftransparence, 100, 100, 100));
        private SolidColorBrush IsDefaultMaskSelectedFill = new SolidColorBrush(Color.FromArgb(_halftransparence, 234, 164, 162));
        private SolidColorBrush NewRefImageStroke = new SolidColorBrush(Color.FromRgb(0, 255, 0));
        private SolidColorBrush RefImageStroke = new SolidColorBrush(Color.FromRgb(255, 255, 0));
        private SolidColorBrush MaskSelectedStroke = new SolidColorBrush(Color.FromRgb(255, 255, 0));
        private SolidColorBrush MaskNotSelectedStroke = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        private SolidColorBrush MaskNotSelButNewStroke = new SolidColorBrush(Color.FromRgb(255, 175, 175));
        private SolidColorBrush IsDefaultMaskSelectedStroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private SolidColorBrush NoInspectMaskStroke = new SolidColorBrush(Color.FromRgb(72, 72, 72));
        /// <summary>
        /// Pixels per format unit along the width (X) and length (Y), set in SetMaskAndSensitys;
        /// every geometry coordinate is multiplied by these before it is placed on the canvas.
        /// </summary>
        private double _resX;
        private double _resY;
        /// <summary>
        /// Canvas offset that centres the image inside MaskCanvas; it is added after scaling.
        /// </summary>
        private double _top;
        private double _left;
        /// <summary>
        /// Real format size, used as the clipping bounds for masks and as the wrap distance along
        /// the length.
        /// </summary>
        private double _formatWidth;
        private double _formatLength;
        private bool turnLeft = false;
        private MaskSensitivityItem _item;
        /// <summary>
        /// Geometry ids currently highlighted; ShowRectMasksAndSensities widens it to every mask
        /// that shares the first found sensitivity set.
        /// </summary>
        private List<string> markedRectNames = new List<string>();
        /// <summary>
        /// Passed to _item.GetIMasksParameters on each rebuild; the grid shows the returned
        /// collection after SetNameInList names it.
        /// </summary>
        private Sensitys SensList = new Sensitys();

        #endregion

        #region constructor
        public MaskSensityCtrl()
        {
            InitializeComponent();
            // Keeps the source assigned in XAML as the fallback for when no reference image is
            // supplied.
            _default = RefImage.Source;
            _resX = _resY = _left = _top = _formatWidth = _formatLength = 0;
        }
        #endregion

        #region private

        /// <summary>
        /// Swaps the image between BeginInit and EndInit, then forces a layout pass so the
        /// ActualWidth and ActualHeight read by SetMaskAndSensitys reflect the new source.
        /// </summary>
        private void SetBackImage(BitmapSource RImage, bool NewRefImg)
        {
            RefImage.BeginInit();
            if (RImage != null)
            {
                RefImage.Source = RImage;
            }
            else
            {
                RefImage.Source = _default;
            }
            // A new reference image gets a 5-pixel border; otherwise the border thickness is zero,
            // so the yellow brush is not seen.
            if (NewRefImg)
            {
                ImgFrame.BorderBrush = NewRefImageStroke;
                ImgFrame.BorderThickness = new Thickness(5);
            }
            else
            {
                ImgFrame.BorderBrush = RefImageStroke;
                ImgFrame.BorderThickness = new Thickness(0);
            }
            RefImage.EndInit();
            RefImage.BringIntoView();
            RefImage.UpdateLayout();
        }

        /// <summary>
        /// Outline and fill are chosen separately, each by a fixed priority. Outline: selected
        /// (yellow, thickness 4) wins. Otherwise in default-selected mode non-default masks are
        /// white and the default is black; after that changed is pink, no-inspect grey, and the
        /// rest black, all at thickness 1.
        /// </summary>
        private void SetStrokeAndFill(bool isNoinspect, bool isDefault, bool isSelected, bool IsChanged, bool IsDefaultSelected,
                                        out SolidColorBrush filling, out SolidColorBrush contour, out double style)
        {
            filling = null;
            contour = null;
            style = 0;
            if (isSelected)
            {
                contour = MaskSelectedStroke;
                style = 4;
            }
            else
            {
                if (IsDefaultSelected)
                {
                    if (!isDefault)
                    {
                        contour = IsDefaultMaskSelectedStroke;
                    }
                    else
                    {
                        contour = MaskNotSelectedStroke;
                    }
                }
                else if (IsChanged)
                {
                    contour = MaskNotSelButNewStroke;
                }
                else if (isNoinspect)
                {
                    contour = NoInspectMaskStroke;
                }
                else
                {
                    contour = MaskNotSelectedStroke;
                }
                style = 1;
            }
            // Fill priority: in default-selected mode the default mask is red and all others light
            // pink. Otherwise no-inspect is transparent, default red, and the rest grey.
            if (IsDefaultSelected)
            {
                if (isDefault)
                {
                    filling = DefaultMaskFill;
                }
                else
                {
                    filling = IsDefaultMaskSelectedFill;
                }
            }
            else if (isNoinspect)
            {
                filling = NoInspectMaskFill;
            }
            else if (isDefault)
            {
                filling = DefaultMaskFill;
            }
            else
            {
                filling = OtherMaskFill;
            }
        }

        /// <summary>
        /// Draws one mask as one to three clipped shapes. A mask that runs past the top or bottom
        /// of the format is wrapped by one format length, so its overflow reappears at the opposite
        /// edge.
        /// </summary>
        private void ShowMask(InspectionParamGeometryWithChanges Parameter, List<string> MarkedMasks, bool IsDefaultMaskSelected)
        {
            bool isSelected = false;
            // A mask counts as selected when its GeometryId occurs in MarkedMasks; a null list
            // means nothing is selected.
            if (MarkedMasks != null)
            {
                foreach (var a in MarkedMasks)
                {
                    if (a == Parameter.ParamGeometry.GeometryId)
                    {
                        isSelected = true;
                        break;
                    };
                }
            }

            // No-inspect holds if either the geometry flag or the item reports it.
            bool isNoinspect = Parameter.ParamGeometry.IsNoInspect;
            if (!isNoinspect)
            {
                isNoinspect = _item.MaskIsNotInspected(Parameter);
            }

            SolidColorBrush filling, contour;
            double style;
            SetStrokeAndFill(isNoinspect, _item.IsStandartMask(Parameter), isSelected, _item.IsMaskChanged(Parameter), IsDefaultMaskSelected,
                                out filling, out contour, out style);
            // Mask bounds in format units with the origin at the upper left; Top may be negative
            // and Bottom may exceed _formatLength.
            Rect rect = Parameter.ParamGeometry.Geometry.OrigSection_LeftUpperOrigin();
            List<Rect> rects = new List<Rect>();
            List<double> pos = new List<double>();
            // Hintere Kante:
            double l = Math.Max(rect.Left, 0);
            double t = Math.Max(rect.Top, 0);
            double r = Math.Min(rect.Right, _formatWidth);
            double b = Math.Min(rect.Bottom, _formatLength);
            // The part inside the format, moved into the shape's own coordinates so it can serve
            // as a clip. Example: format length 1000, Top -100, Bottom 200 gives t 0, b 200, and
            // after the offset a clip from y 100 to 300 in a 300-high shape placed at -100.
            Rect tmp = new Rect(l, t, r - l, b - t);
            tmp.Offset(-rect.Left, -rect.Top);
            rects.Add(tmp);
            pos.Add(rect.Top);

            // Vordere Kante (Craftumbruch):
            if (rect.Top < 0)
            {
                // Overflow above the top wraps to the bottom. Same example: t 900, b 1000, a clip
                // from y 0 to 100, and a shape placed at 900, so the strip hidden above 0 shows at
                // the end of the format.
                t = Math.Max(rect.Top + _formatLength, 0);
                b = Math.Min(rect.Bottom + _formatLength, _formatLength);
                tmp = new Rect(l, t, r - l, b - t);
                tmp.Offset(-rect.Left, -(rect.Top + _formatLength));
                rects.Add(tmp);
                pos.Add(rect.Top + _formatLength);
            }
            if (rect.Bottom > _formatLength)
            {
                // Overflow below the bottom wraps to the top in the same way, placed at Top minus
                // the format length.
                t = Math.Max(rect.Top - _formatLength, 0);
                b = Math.Min(rect.Bottom - _formatLength, _formatLength);
                tmp = new Rect(l, t, r - l, b - t);
                tmp.Offset(-rect.Left, -(rect.Top - _formatLength));
                rects.Add(tmp);
                pos.Add(rect.Top - _formatLength);
            }

            for (int i = 0; i < rects.Count; i++)
            {
                Rect rect1 = rects[i];
                // The clip is scaled into pixels like the shape; the position uses _resY because
                // pos holds the shape's top edge in format units.
                rect1.Scale(_resX, _resY);
                double rectX = pos[i];
                rectX *= _resY;

                if (Parameter.ParamGeometry.GeometryType == InspectionData.InspectionMaskType.RECT) // Rectangle
                {
                    Rectangle rect2 = new Rectangle();
                    rect2.Name = Parameter.ParamGeometry.GeometryId;
                    rect2.Fill = filling;
                    rect2.Stroke = contour;
                    rect2.StrokeThickness = style;
                    rect2.Width = rect.Width * _resX;
                    rect2.Height = rect.Height * _resY;
                    // Every piece is a full-size shape cut down by its clip, so the wrapped pieces
                    // together draw the mask exactly once.
                    rect2.Clip = new RectangleGeometry(rect1);
                    rect2.MouseLeftButtonDown += MaskRect_MouseLeftButtonDown;
                    MaskCanvas.Children.Add(rect2);
                    Canvas.SetTop(rect2, rectX + _top);
                    Canvas.SetLeft(rect2, rect.Left * _resX + _left);
                }
                else if (Parameter.ParamGeometry.GeometryType == InspectionData.InspectionMaskType.ELLIPSE) // Ellipse
                {
                    Ellipse rect2 = new Ellipse();
                    rect2.Name = Parameter.ParamGeometry.GeometryId;
                    rect2.Fill = filling;
                    rect2.Stroke = contour;
                    rect2.StrokeThickness = style;
                    rect2.Width = rect.Width * _resX;
                    rect2.Height = rect.Height * _resY;
                    rect2.Clip = new RectangleGeometry(rect1);
                    rect2.MouseLeftButtonDown += MaskRect_MouseLeftButtonDown;
                    MaskCanvas.Children.Add(rect2);
                    Canvas.SetTop(rect2, rectX + _top);
                    Canvas.SetLeft(rect2, rect.Left * _resX + _left);
                }
            }
        }

        /// <summary>
        /// Draws one sensitivity entry: a label rotated 90 degrees and a transparent clickable
        /// rectangle over it.
        /// </summary>
        private void ShowGeometry(string id, string setName, SolidColorBrush filling, SolidColorBrush contour, double style, Rect buttonRect)
        {

            Label label = new Label();
            label.Content = setName;
            label.Background = filling;
            label.BorderThickness = new Thickness(0.2);
            // Width and height are swapped because of the rotation. A 90-degree RenderTransform
            // about the top-left swings the label to the left of its origin, so shifting Left by
            // buttonRect.Width brings it back over the rectangle (callers pass Left 0).
            label.Width = buttonRect.Height;
            label.Height = buttonRect.Width;
            MaskCanvas.Children.Add(label);
            Canvas.SetTop(label, buttonRect.Top);
            Canvas.SetLeft(label, (buttonRect.Width));
            label.RenderTransform = new RotateTransform(90);

            Rectangle rect2 = new Rectangle();
            rect2.Name = id;
            // A Transparent brush, unlike a null fill, is hit-testable, so a click anywhere inside
            // reaches MaskRect_MouseLeftButtonDown. The rectangle is added after the label and so
            // lies above it.
            rect2.Fill = new SolidColorBrush(Colors.Transparent);
            rect2.Stroke = contour;
            rect2.StrokeThickness = style;
            rect2.Width = buttonRect.Width;
            rect2.Height = buttonRect.Height;
            rect2.MouseLeftButtonDown += MaskRect_MouseLeftButtonDown;
            MaskCanvas.Children.Add(rect2);
            Canvas.SetTop(rect2, buttonRect.Top);
            Canvas.SetLeft(rect2, buttonRect.Left);
        }

        /// <summary>
        /// Used when the geometries carry ImgMaskDisplay data: each geometry becomes a labelled
        /// strip instead of a shape at its real position, coloured by its sensitivity set.
        /// </summary>
        private void SetImgMasksGeometries (InspectionParamGeometries Parameters, List<string> MarkedRectangles) {
            if (Parameters != null) {

                // compute colors first
                Dictionary<string, ushort[]> colors = null;
                if (Parameters.ImgMaskDisplay != null) {
                    colors = Parameters.ImgMaskDisplay.colours;
                }
                Rect size = Rect.Empty;
                int i = 0;
                foreach (InspectionParamGeometryWithChanges Parameter in Parameters.ParamGeometries)
                {
                    if (turnLeft) {
                        // Each entry is a full-format rect moved down 5 units from the previous
                        // one, in order of ParamGeometries; the values are not scaled by _resX or
                        // _resY.
                        size = new Rect(0, (i++) * 5, _formatWidth, _formatLength);
                    } else {
                        size = new Rect(0, (i++) * 5, _formatWidth, _formatLength);
                    }

                    double thickness = 1;
                    SolidColorBrush brush_contour;
                    if (MarkedRectangles.Contains(Parameter.ParamGeometry.GeometryId)) {
                        brush_contour = MaskSelectedStroke;
                        thickness = 4;
                    } else {
                        brush_contour = MaskNotSelectedStroke;
                        thickness = 1;
                    }

                    SolidColorBrush brush_fill;
                    string sensitivity = Parameter.ParamGeometry.ParamValueSetId;
                    if (colors != null) {
                        if (colors.ContainsKey(sensitivity)) {
                            // The first three values of the colour entry are used as R, G and B.
                            // The cast keeps only the low byte, so 300 becomes 44.
                            brush_fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)colors[sensitivity][0], (byte)colors[sensitivity][1], (byte)colors[sensitivity][2]));
                        } else {
                            brush_fill = OtherMaskFill;
                        }
                    } else {
                        brush_fill = OtherMaskFill;
                    }

                    // Label text: the set name, or its id when the name is null or empty. When
                    // translation is requested, a resource key is looked up and its value replaces
                    // the name.
                    string name = Parameter.ParamGeometry.ParamValueSetName;
                    if (name == null || name == string.Empty) {
                        name = Parameter.ParamGeometry.ParamValueSetId;
                    }
                    if (Parameter.ParamGeometry.IsNameToTranslate) {
                        if (name == null || name == string.Empty) {
                            name = Parameter.ParamGeometry.ParamValueSetId;
                        } else {
                            string res = TransResStrings.GetRessourceForSensSetNameByString(name);
                            if (res != null && res != string.Empty) {
                                // FindResource throws if the key is not found in the resource
                                // lookup chain.
                                name = this.FindResource(res).ToString();
                            }
                        }
                    }

                    ShowGeometry(Parameter.ParamGeometry.GeometryId, name, brush_fill, brush_contour, thickness, size);
                }
            }
        }

        /// <summary>
        /// Draws each geometry in list order; later shapes lie above earlier ones on the canvas.
        /// </summary>
        private void SetMasksGeometry(List<InspectionParamGeometryWithChanges> Parameters, List<string> MarkedRectangles, bool IsDefaultMaskSelected)
        {
            foreach (var a in Parameters)
            {
                ShowMask(a, MarkedRectangles, IsDefaultMaskSelected);
            }
        }

        /// <summary>
        /// Changes the passed collection in place, setting each Name to the translated Description,
        /// or to the Description when there is no resource key, and returns the same instance.
        /// </summary>
        private Sensitys SetNameInList(Sensitys SensList)
        {
            foreach (var a in SensList)
            {
                string res = TransResStrings.GetRessourceForClassNameByString(a.Description);
                if (res != null && res != string.Empty)
                {
                    a.Name = this.FindResource(res).ToString();
                }
                else
                {
                    a.Name = a.Description;
                }
            }
            return SensList;
        }

        /// <summary>
        /// Rebuilds all displayed state from markedRectNames and must run after any change to it.
        /// The canvas is cleared first, so shapes are never duplicated.
        /// </summary>
        private void ShowRectMasksAndSensities()
        {
            bool IsDefaultMaskSelected = false;
            string sens = string.Empty;
            if (markedRectNames != null)
            {
                foreach (var a in markedRectNames)
                {
                    // The default-selected flag is overwritten on each call, so the value kept
                    // comes from the last mask checked, which is the one that broke the loop when
                    // a set was found.
                    sens = _item.FindSensitySetForMask(a, out IsDefaultMaskSelected);
                    if (sens != null && sens != string.Empty)
                    {
                        break;
                    }
                }
                markedRectNames.Clear();
            }
            // Replaces the marks with every mask in the found set, so clicking one mask highlights
            // all masks that share its sensitivity.
            markedRectNames = _item.FindRectWithSensitySet(sens);

            MaskCanvas.Children.Clear();

            InspectionParamGeometries Parameters = _item.GetInspectionGeometryData();

            if (Parameters != null)
            {
                    // Distinct ParamValueSetIds in order of first appearance feed the sensitivity
                    // list; the found set is selected in it when one exists.
                    List<string> sensitivities = new List<string>();
                    foreach (InspectionParamGeometryWithChanges ig in Parameters.ParamGeometries) {
                        if (!sensitivities.Contains(ig.ParamGeometry.ParamValueSetId)) {
                            sensitivities.Add(ig.ParamGeometry.ParamValueSetId);
                        }
                    }
                    SensitivityList.ItemsSource = sensitivities;
                    if (sens != string.Empty) {
                        SensitivityList.SelectedItem = sens;
                    }

                // ImgMaskDisplay chooses between the labelled-strip view and drawing masks at
                // their real positions on the image.
                if (Parameters.ImgMaskDisplay != null) {
                    SetImgMasksGeometries(Parameters, markedRectNames);
                } else { 
                    SetMasksGeometry(Parameters.ParamGeometries, markedRectNames, IsDefaultMaskSelected);
                }
            }

            // The grid shows the parameters of the current set, named by SetNameInList.
            MaskGrid.ItemsSource = SetNameInList(_item.GetIMasksParameters(SensList, sens));
        }
        #endregion

        #region public
        /// <summary>
        /// realWidth and realLength must be non-zero, since they divide the image size to give the
        /// scale.
        /// </summary>
        public void SetMaskAndSensitys(MaskSensitivityItem Item, double realWidth, double realLength)
        {
            _item = Item;
            SetBackImage(_item.GetBackImage(turnLeft), _item.IsNewRefImage());
            _formatWidth = realWidth;
            _formatLength = realLength;
            // Before the image has been laid out its size is zero, so the canvas size sets the
            // scale with no centring offset.
            if (RefImage.ActualHeight == 0 || RefImage.ActualWidth == 0)
            {
                _resX = MaskCanvas.ActualWidth / _formatWidth;
                _resY = MaskCanvas.ActualHeight / _formatLength;
                _top = 0;
                _left = 0;
            }
            else if (turnLeft)
            {
                // Width and length map to the image's height and width here, so the format is
                // treated as rotated relative to the image.
                _resX = RefImage.ActualHeight / _formatWidth;
                _resY = RefImage.ActualWidth / _formatLength;
                _top = (MaskCanvas.ActualHeight - RefImage.ActualWidth) / 2f;
                _left = (MaskCanvas.ActualWidth - RefImage.ActualHeight) / 2f;
            }
            else
            {
                // Example: image 400 wide, format 800 wide gives _resX 0.5; a canvas 500 wide
                // gives _left (500 - 400) / 2 = 50.
                _resX = RefImage.ActualWidth / _formatWidth;
                _resY = RefImage.ActualHeight / _formatLength;
                _top = (MaskCanvas.ActualHeight - RefImage.ActualHeight) / 2f;
                _left = (MaskCanvas.ActualWidth - RefImage.ActualWidth) / 2f;
                // Replaces, not stacks, any earlier transform on the canvas, so repeated calls do
                // not add up rotations.
                MaskCanvas.LayoutTransform = new RotateTransform(90);
            }
            // Layout is refreshed before the masks are rebuilt, so the new canvas transform has
            // been applied.
            this.UpdateLayout();
            ShowRectMasksAndSensities();
        }

        #endregion

        #region events
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shape names hold the GeometryId from ShowMask or ShowGeometry. A click marks only that
        /// mask, and the rebuild then widens the mark to its whole sensitivity set.
        /// </summary>
        private void MaskRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string name = string.Empty;
            Shape Rect = sender as Shape;
            if (Rect != null)
            {
                name = Rect.Name;
            }
            // If the sender is not a Shape or has no name, the earlier marks stay and the view is
            // still rebuilt.
            if (name != string.Empty)
            {
                markedRectNames.Clear();
                markedRectNames.Add(name);
            }
            ShowRectMasksAndSensities();
        }

        /// <summary>
        /// Choosing a sensitivity id marks every mask in that set. The rebuild then re-derives the
        /// set from the first marked mask.
        /// </summary>
        private void MaskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string name = e.AddedItems[0] as string;
                if (name != null)
                {
                    markedRectNames.Clear();
                    // The old list is cleared before being replaced, so no other holder of that
                    // list instance keeps stale marks.
                    markedRectNames = _item.FindRectWithSensitySet(name);
                }
            }
            ShowRectMasksAndSensities();
        }
        #endregion
    }
}
