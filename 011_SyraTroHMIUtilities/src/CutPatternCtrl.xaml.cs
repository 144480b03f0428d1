using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Input;
using SyraTro.Reel;
using System.Windows;
using SyraTro.Misc;

namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// This User Control implents the lane defining by mouse or touchscreen pushes
   /// </summary>
   public partial class CutPatternCtrl : UserControl
   {
      ImageSource _default = null;
      //
      // members
      //
      Lanedefinition _laneCoordinates = null;
      private Line _selectedLine = null;
      private double _bordermax, _bordermin;
      double _resolution;
      int _lanesCount;
      int zoom = 1; // zoom in two steps but begin untouched
      int touchbuttonsize = 50; // the dimensions of the i(nformation) x(-cross)
      bool _isRewind=false;
      double _columnWidthReelIds = 0;
      Dictionary<string, LaneDefData> _laneDict; // from imported/produced file
      List<string[]> _cutDict; // from imported/produced file
      List<string[]> _lanesToCut = new List<string[]>(); // Resulting ReelIds
      List<string> _seperateReelsIds = new List<string>(); // Resulting ReelIds
      /// <summary>
      /// Control Full defined
      /// </summary>
      public CutPatternCtrl()
      {
         InitializeComponent();
         _laneCoordinates = new Lanedefinition();
         _default = RefImage.Source;
         _columnWidthReelIds = ColumnSeperateReelIds.Width.Value;
         Turned = BasisOptions.Verp2IstChecked;
      }
      #region Properties
      public bool UseTouchpad { get; set; }
      public bool IsEditable { get; set; }
      public bool IsRewind
      {
         get { return _isRewind; }
         set
         {
            _isRewind = value;
            this.IsEditable = value;
         }
      }
      public double RealWidth { get; set; }
      public double RealHeight { get; set; }
      public Lanedefinition LaneCoordinates
      {
         get { return _laneCoordinates; }
         set { _laneCoordinates = value; }
      }
      public bool Turned { get; set; }
      /// <summary>
      /// Gets or sets the clip coords.
      /// Some Referenceimages of inspection system must be CLIPPED,
      /// because only a part in the middle is interesting.
      /// In that case define the center part of the ref image here, to use it correctly
      /// </summary>
      /// <value>
      /// The clip coords.
      /// </value>
      public Int32Rect ClipCoords { get; set; }

      /// <summary>
      /// The local import/export left border, not the global
      /// </summary>
      /// <value>
      /// The left border.
      /// </value>
      public double LeftBorder
      {
         get
         {
            // The left border is the first entry when it is no lane: a left edge or the border
            // area the lane dialog builds.
            if (LaneCoordinates.Count > 0)
               if (LaneCoordinates[0].KindOfLane != Lanedescription.isLane)
                  return LaneCoordinates[0].X2 - LaneCoordinates[0].X1;
            return 0;
         }
      }

      /// <summary>
      /// The local import/export right border not the global
      /// </summary>
      /// <value>
      /// The right border.
      /// </value>
      public double rightBorder
      {
         get
         {
            // The last entry when it is no lane: a right edge, the area filled up to RealWidth or
            // the lane dialog's border area.
            if (LaneCoordinates.Count > 0)
               if (LaneCoordinates[LaneCoordinates.Count - 1].KindOfLane != Lanedescription.isLane)
                  return LaneCoordinates[LaneCoordinates.Count - 1].X2 - LaneCoordinates[LaneCoordinates.Count - 1].X1;
            return 0;
         }
      }
      public List<string[]> LanesToCut
      {
         get { return _lanesToCut; }
      }
      public List<string> SeperateReelsIds
      {
         get { return _seperateReelsIds; }
      }
      public LateralDirectionType LaneEnumeration { get; set; }

      public Dictionary<string, LaneDefData> LaneDict
      {
         get { return _laneDict; }
         set
         {
            _laneDict = value;
            LaneCoordinates.Clear();
            _lanesCount = _laneDict.Count;
            double lastLaneEnd = 0.0;
            if (Turned)
            {
               // Every lane entry is taken, from the last one down when Turned and from the first
               // one up otherwise. Both loops keep lastLaneEnd so gaps between lanes become waste
               // areas.
               for (int i = (_lanesCount - 1); i >= 0; i -= 1)
               {
                  PutInLaneCoordinates(i, ref lastLaneEnd);
               }
            }
            else
            {
               lastLaneEnd = 0.0;
               for (int i = 0; i < _lanesCount; i += 1)
               {
                  PutInLaneCoordinates(i, ref lastLaneEnd);
               }
            }
            // Fills any remaining width after the last lane with a waste area, so the lanes
            // together with the areas cover 0..RealWidth.
            if (lastLaneEnd < RealWidth)
            {
               LaneCoordinates.Add(new Lanedef("", 0, lastLaneEnd, RealWidth, Lanedescription.betweenArea));
            }
         }
      }
      public List<string[]> CutPattern
      {
         get { return _cutDict; }
         set
         {
            _cutDict = value;
            if (_cutDict == null)
            {
               // With no cut pattern, every entry except the first is reset to undefined, which
               // shows no cut image and starts no new reel.
               for (int i = 0; i < LaneCoordinates.Count; i++)
               {
                  if (i > 0)
                  {
                     if (i <= LaneCoordinates.Count)
                     {
                        LaneCoordinates[i].CutEnabled = LaneCutDescrition.CutUndefined;
                     }
                  }
               }
            }
            else
            {
               // Each entry of the pattern holds the lane ids of one reel: a lane that belongs to
               // another entry than the lane before it starts a new reel (cut enabled).
               int lastGroup = -1;
               foreach (Lanedef aLane in LaneCoordinates)
               {
                  if (aLane.KindOfLane != Lanedescription.isLane)
                     continue;
                  int group = _cutDict.FindIndex(g => g != null && g.Contains(aLane.ID));
                  aLane.CutEnabled = (lastGroup >= 0 && group != lastGroup) ? LaneCutDescrition.CutEnabled : LaneCutDescrition.CutDisabled;
                  lastGroup = group;
               }
            }
         }
      }
      #endregion

      #region Events
      public event EventHandler<EventArgs> UpdateAllEvent = null;
      #endregion
      #region Functions
      private void PutInLaneCoordinates(int i, ref double lastLaneEnd)
      {
         // put it in the right order from bottom to top
         LaneDefData aData = LaneDict.Values.ElementAt(i);
         // A gap before this lane becomes an area; only for the first dictionary entry is it
         // marked as the left edge. When Turned, index 0 is handled last.
         if (aData.Start_LeftUpperOrigin > lastLaneEnd)
         {
            if (i == 0)
            {
               LaneCoordinates.Add(new Lanedef("", 0, lastLaneEnd, aData.Start_LeftUpperOrigin, Lanedescription.leftEdge));
            }
            else
            {
               LaneCoordinates.Add(new Lanedef("", 0, lastLaneEnd, aData.Start_LeftUpperOrigin, Lanedescription.betweenArea));
            }
         }
         // The lane number is its dictionary index plus one, while the key becomes the ID that the
         // reel grouping uses.
         LaneCoordinates.Add(new Lanedef(LaneDict.Keys.ElementAt(i), (i + 1), aData.Start_LeftUpperOrigin, aData.End_LeftUpperOrigin, Lanedescription.isLane));
         lastLaneEnd = aData.End_LeftUpperOrigin;
      }
      /// <summary>
      /// Converts the local real line coordinate to mircons.
      /// </summary>
      /// <param name="LineCoordinate">The line coordinate.</param>
      /// <returns></returns>
      private double toLaneCoordinate(double LineCoordinate)
      { 
         // Inverse of toLineCoordinate: lane = RealWidth - y/res, turned or not, since the lines
         // are always drawn mirrored.
         return RealWidth - (LineCoordinate) / _resolution;
      }
      private double toLineCoordinate(double LaneCoordinate)
      {
         // y = (Width - x) * res
         return (RealWidth - LaneCoordinate) * _resolution;
      }

      /// <summary>
      /// Create a lineal  for the lanes
      /// </summary>
      private void CreateLineal()
      {
         ScaleCanvas.Children.Clear();

         // Major tick step is the displayed height in pixels (RealWidth*res... divided here as
         // RealWidth/(100*res)) rounded to hundreds, never below 100; minor ticks fall every fifth
         // of it. Example: RealWidth 1000, res 0.5 gives round(20)*100 = 2000.
         int param = ((System.Convert.ToInt32(Math.Round(RealWidth / (100 * _resolution)))) * 100);// 100 ~
         if (param < 100) param = 100;
         // Converting to UInt16 throws for a RealWidth above 65535; that exception is swallowed by
         // Actualize.
         for (int i = 0; i <= System.Convert.ToUInt16(RealWidth); i = i + 1)
         {
            // A param of 100 gives a step of 20; param is always a multiple of 100, so param/5 is
            // never 0.
            if (i % (param / 5) == 0) // Step Size
            {
               Line myLine = new Line();
               myLine.Stroke = System.Windows.Media.Brushes.Black;
               myLine.X1 = 0;
               if (i % param == 0)
               {
                  myLine.X2 = 25;
                  // Create a TextBlock and add some text to it
                  TextBlock tb = new TextBlock();
                  tb.Text = i.ToString();
                  tb.Foreground = Brushes.Black;

                  // Set Canvas.Left and Canvas.Top
                  Canvas.SetLeft(tb, 20);
                  // ActualHeight is 0 for a TextBlock not yet measured, so the label sits at the
                  // tick position itself.
                  Canvas.SetTop(tb, toLineCoordinate(i) + tb.ActualHeight / 2);

                  // Add TextBlock to the Canvas
                  ScaleCanvas.Children.Add(tb);
               }
               else
               {
                  myLine.X2 = 10;
               }

               myLine.Y1 = toLineCoordinate(i) + RefImage.Margin.Top;
               myLine.Y2 = myLine.Y1;
               ScaleCanvas.Children.Add(myLine);

            }
         }
      }



      /// <summary>
      /// Creates the line on the specific position
      /// </summary>
      /// <param name="Y">The y.</param>
      private void SetLine(double Y, ref Lanedef aLane)
      {
         Line myLine = new Line();
         myLine.Stroke = Brushes.Red;
         myLine.StrokeThickness = 2;
         // With touch editing the line starts after the round touch button so the button area
         // stays free for grabbing.
         if (UseTouchpad && IsEditable)
         {
            myLine.X1 = touchbuttonsize;
         }
         else
         {
            myLine.X1 = 0;
         }
         myLine.X2 = CutCanvas.ActualWidth;
         myLine.X2 = CutCanvas.ActualWidth;
         myLine.Y1 = Y;
         myLine.Y2 = myLine.Y1;
         // The Tag holds the Lanedef itself; the drag and border handlers find the lane again
         // through it and IndexOf.
         myLine.Tag = aLane; // save lane-number
         if (IsEditable)
         {
            myLine.MouseMove += MouseOverLaneLine;
            myLine.MouseLeave += MouseLeaveLaneLine;
            // for moving this thing
            myLine.MouseLeftButtonDown += MouseButtonDownLaneLine;
         }
         CutCanvas.Children.Add(myLine); // No visibility of 'waste' area, only lines!
         aLane.theLine = myLine;
         // required later
      }

      private void SetLaneName(double Y, Lanedef aLane)
      {
         if (aLane.KindOfLane != Lanedescription.leftEdge)
         {
            // Create a TextBlock and add some text to it
            TextBlock tb = new TextBlock();
            tb.Text = aLane.sNumber;
            tb.Foreground = Brushes.Black;
            // The label is only added when it fits between the lane borders; with an unmeasured
            // TextBlock (ActualHeight 0) any lane of non-zero width qualifies.
            if (tb.ActualHeight < Math.Abs(toLineCoordinate(aLane.X1) - toLineCoordinate(aLane.X2)))// fit in in 
            {
               Canvas.SetLeft(tb, 5);
               Canvas.SetTop(tb, toLineCoordinate((aLane.X2 + aLane.X1) / 2) - tb.ActualHeight / 2);
               // Add TextBlock to the Canvas
               CutCanvas.Children.Add(tb);
            }
         }
      }
      private void SetCircle(double Y, ref Lanedef aLane)
      {
         if (UseTouchpad && IsEditable)
         {
            //touchButton
            Image img = new Image();
            img.Width = touchbuttonsize;
            img.Height = touchbuttonsize;
            img.Tag = aLane;
            img.Source = DummyImage.Source;
            Point pt = new Point(touchbuttonsize / 2, touchbuttonsize / 2);
            EllipseGeometry eg = new EllipseGeometry(pt, touchbuttonsize / 2, touchbuttonsize / 2);
            img.Clip = eg;
            img.MouseMove += MouseOverLaneLine;
            img.MouseLeave += MouseLeaveLaneLine;
            // for moving this thing
            img.MouseLeftButtonDown += MouseButtonDownLaneLine;
            img.PreviewMouseMove += MouseButtonMoving;
            img.TouchDown += TouchDownLaneLine;
            img.TouchLeave += TouchLeaveLaneLine;
            img.TouchMove += TouchMoveLaneLine;
            // just how it is in XAML
            Canvas.SetTop(img, Y - touchbuttonsize/2);
            Canvas.SetLeft(img, 0);
            CutCanvas.Children.Add(img);
            aLane.theImage = img;
         }          
      }

      private void SetWasteArea(Lanedef aLane)
      {
         Rectangle aW = new Rectangle();
         aW.Width = CutCanvas.ActualWidth;
         // Height is the real width of the area times _resolution; the top is taken from X2,
         // because the axis is mirrored.
         aW.Height = (aLane.X2 - aLane.X1) * _resolution;
         aW.Fill = new SolidColorBrush(Color.FromArgb(200, 255, 0, 0));
         Canvas.SetTop(aW, toLineCoordinate(aLane.X2));
         Canvas.SetLeft(aW, 0);
         CutCanvas.Children.Add(aW);
      }
      private void SetCutInfo(double Y, ref Lanedef aLane)
      {         
         //touchButton
         Image img = new Image();
         img.Width = touchbuttonsize;
         img.Height = touchbuttonsize;
         img.Tag = aLane;
         // An undefined cut state leaves the image without a source, so only the clip circle
         // remains to be hit.
         if (aLane.CutEnabled != LaneCutDescrition.CutUndefined)
         {
            if (aLane.CutEnabled == LaneCutDescrition.CutEnabled)
            { img.Source = DummyCut.Source; }
            else
            { img.Source = DummyNoCut.Source; }
         }
         Point pt = new Point(touchbuttonsize / 2, touchbuttonsize / 2);
         EllipseGeometry eg = new EllipseGeometry(pt, touchbuttonsize / 2  , touchbuttonsize / 2);
         img.Clip = eg;
         img.MouseLeftButtonDown += CutButtonDownLaneLine;
         img.TouchLeave += TouchLeaveCutButton;
         // just how it is in XAML
         Canvas.SetTop(img, Y - touchbuttonsize / 2);
         Canvas.SetLeft(img, 0);
         CutCanvas.Children.Add(img);
         aLane.theImage = img;
      }
      private void SetReelIdInput(double posY, int count)
      {
         TextBox textReelId = new TextBox();
         textReelId.TextChanged += textReelId_TextChanged;
         // The Tag holds the reel index that links the box to _seperateReelsIds; that list is
         // filled with empty strings before the boxes are created.
         textReelId.Tag = count;
         textReelId.Height = 22.0;
         textReelId.Width = ReelIdCanvas.ActualWidth - 20.0;
         Canvas.SetLeft(textReelId, 10.0);
         Canvas.SetTop(textReelId, toLineCoordinate(posY));
         if (_seperateReelsIds.Count > count)
         {
            textReelId.Text = _seperateReelsIds[count];
         }
         ReelIdCanvas.Children.Add(textReelId);
      }
      void textReelId_TextChanged(object sender, TextChangedEventArgs e)
      {
         TextBox aBox = (TextBox)sender;
         int count = (int) aBox.Tag;
         // Guards against boxes left from an older reel list with more entries.
         if (_seperateReelsIds.Count > count)
         {
            _seperateReelsIds[count] = aBox.Text;
         }
      }
      /// <summary>
      /// Create the lanes pattern due to lane-coordinates
      /// </summary>
      private void CreateLanePattern()
      {
         if (LaneCoordinates.Count > 0)
         {
            // lastLane starts as a default Lanedef so the check after the loop works even when no
            // iteration assigns it.
            Lanedef lastLane = new Lanedef();
            CutCanvas.Children.Clear();
            for (int i = 0; i < LaneCoordinates.Count; i++)
            {
               Lanedef aLane = LaneCoordinates[i];
               if (aLane.KindOfLane != Lanedescription.isLane)
                  SetWasteArea(aLane);
               SetLine(toLineCoordinate(aLane.X1), ref aLane);
               SetLaneName(toLineCoordinate(aLane.X1), aLane);
               if (aLane.LineMoveable)
                  SetCircle(toLineCoordinate(aLane.X1), ref aLane);
               if (IsRewind)
               {
                  SetCutInfo(toLineCoordinate(aLane.X1), ref aLane);
               }
               lastLane = aLane;
            }
            // the last one
            Lanedef lastOne = null;
            if (lastLane.KindOfLane == Lanedescription.rightEdge)
            {
               lastOne = new Lanedef(lastLane.KindOfLane);
            }
            else
            {
               lastOne = new Lanedef();
            }
            // The closing line marks the upper end (X2) of the last entry; it gets its own Lanedef
            // that is not in LaneCoordinates, which the border handlers tell apart through an
            // IndexOf of -1.
            SetLine(toLineCoordinate(LaneCoordinates[LaneCoordinates.Count - 1].X2), ref lastOne);
            if (lastOne.LineMoveable)
               SetCircle(toLineCoordinate(LaneCoordinates[LaneCoordinates.Count - 1].X2), ref lastOne);

         }
      }

      private void CreateSeparateReels()
      {
         List<List<string>> theSeperateLanes = new List<List<string>>();
         foreach (var aLane in LaneCoordinates)
         {
            if (aLane.KindOfLane == Lanedescription.isLane)
            {
               // The first lane always opens a reel whatever its cut state; after that, only a
               // lane marked CutEnabled starts a new one.
               if (theSeperateLanes.Count == 0) // first one
               {
                  List<string> newBuffer = new List<string>();
                  newBuffer.Add(aLane.ID);
                  theSeperateLanes.Add(newBuffer);
               }
               else if (aLane.CutEnabled == LaneCutDescrition.CutEnabled) // cut here: a new reel begins
               {
                  List<string> newBuffer = new List<string>();
                  newBuffer.Add(aLane.ID);
                  theSeperateLanes.Add(newBuffer);
               }
               else if (theSeperateLanes.Count > 0)
               {
                  theSeperateLanes[theSeperateLanes.Count - 1].Add(aLane.ID);
               }
            }
         }
         _lanesToCut.Clear();
         foreach (var aSeperateLane in theSeperateLanes)
         {
            _lanesToCut.Add(aSeperateLane.ToArray());
         }
         // Create lists of ReelIds which should cut together with a "input-Id-box"
         List<double> yValues = new List<double>();
         _seperateReelsIds.Clear();
         ReelIdCanvas.Children.Clear();
         for (int i = 0; i < _lanesToCut.Count; i++)
         {
            string[] experimentalLane = _lanesToCut[i];
            // The start value 10000 assumes lane coordinates stay below it; minY and maxY span the
            // lanes of a reel and their middle places the ID box.
            double minY = 10000;
            double maxY = 0;
            foreach (string aLaneString in experimentalLane)
            {
               foreach (var aLane in LaneCoordinates)
               {
                  if (aLane.ID == aLaneString)
                  {
                     minY = Math.Min(minY, aLane.X1);
                     maxY = Math.Max(maxY, aLane.X2);
                  }
               }
            }
            double avY = (minY + maxY) / 2.0;
            yValues.Add(avY);
            // Rebuilding always resets every ReelId to empty, so typed IDs are lost on each zoom,
            // cut toggle or refresh.
            _seperateReelsIds.Add("");
            if (_isRewind) SetReelIdInput(avY, i);
         }
      }

      private void InsertEdge(Lanedescription edge, double X1, double X2)
      {
         // Edges narrower than 5 real units are not inserted.
         if (Math.Abs(X1 - X2) > 5)
         {
            Lanedef newEdge = new Lanedef("", 0, X1, X2, edge);
            if (edge == Lanedescription.leftEdge)
               LaneCoordinates.Insert(0, newEdge);
            else
               LaneCoordinates.Add(newEdge);
         }
      }

      private void SetNewLaneBorder(double point)
      {
         if (_selectedLine != null)
         {
            _selectedLine.Stroke = Brushes.Red;
            Lanedef theLane = _selectedLine.Tag as Lanedef;
            if (theLane != null)
            {
               int index = LaneCoordinates.IndexOf(theLane);
               if (index >= 0)
               {
                  // Moving a line changes the lower border (X1) of its own lane and the upper
                  // border (X2) of the entry below it, so entries stay contiguous.
                  LaneCoordinates[index].X1 = toLaneCoordinate(point);
                  // and now the upper (left) one is newly to cut
                  if (index == 0)
                  {
                     InsertEdge(Lanedescription.leftEdge, 0, LaneCoordinates[index].X1);
                  }
                  else
                  {
                     LaneCoordinates[index - 1].X2 = LaneCoordinates[index].X1;
                  }
               }
               else
               {
                  // An index of -1 means the closing line from CreateLanePattern; only a right
                  // edge of that kind moves the last entry's X2 and adds a waste area up to
                  // RealWidth.
                  if (theLane.KindOfLane == Lanedescription.rightEdge)
                  {
                     LaneCoordinates[LaneCoordinates.Count - 1].X2 = toLaneCoordinate(point);
                     InsertEdge(Lanedescription.betweenArea, LaneCoordinates[LaneCoordinates.Count - 1].X2, RealWidth);
                  }
               }
            }
            // Listeners are told after each border change so they can redraw; this control does
            // not redraw by itself here.
            if (UpdateAllEvent != null)
               UpdateAllEvent(this, new EventArgs());
            _selectedLine = null;
         }
      }
      private void CutButtonDown(Lanedef aLane)
      {
         if (aLane != null)
         {
            int index = LaneCoordinates.IndexOf(aLane);
            if (index >= 0)
            {
               if (LaneCoordinates[index].CutEnabled == LaneCutDescrition.CutEnabled)
               {
                  LaneCoordinates[index].CutEnabled = LaneCutDescrition.CutDisabled;
                  aLane.theImage.Source = DummyNoCut.Source;
               }
               else
               {
                  LaneCoordinates[index].CutEnabled = LaneCutDescrition.CutEnabled;
                  aLane.theImage.Source = DummyCut.Source;
               }
            }
         }
         // The reel grouping is rebuilt on every toggle, even when the lane was not found.
         CreateSeparateReels();
      }

      public void Refresh()
      {
         
         CreateLanePattern();
         CreateSeparateReels();
      }
      public void SetReferenceImage(BitmapSource RImage)
      {
         // first clean it
         RefImage.BeginInit();
         if (RImage != null)
         { 
            RefImage.Source = RImage;
         }
         else
         {
            RefImage.Source = _default;
         }
         RefImage.EndInit();
         RefImage.BringIntoView();
         RefImage.UpdateLayout();
      }
      /// <summary>
      /// Clears the area.
      /// </summary>
      /// <param name="Index">The index.</param>
      /// <param name="Area">The area.</param>
      public void ClearArea(int Index, Lanedef Area)
      {
         switch (Area.KindOfLane)
         {
            // Removing the left edge makes the next entry start at 0. An Index at the end of the
            // list would throw.
            case Lanedescription.leftEdge: LaneCoordinates[Index + 1].X1 = 0.0;
               LaneCoordinates.RemoveAt(Index);
               break;
            case Lanedescription.isLane:
            case Lanedescription.betweenArea:
               // A removed lane or area is split evenly between its neighbours. Example: area
               // 100..140 gives halfDiff 20, the lower neighbour then ends at 120 and the upper
               // one starts there. Index 0 or the last index would throw.
               double halfDiff = (Area.X2 - Area.X1) / 2.0;
               LaneCoordinates[Index - 1].X2 = LaneCoordinates[Index - 1].X2 + halfDiff; ;
               LaneCoordinates[Index + 1].X1 = LaneCoordinates[Index - 1].X2;
               LaneCoordinates.RemoveAt(Index); // the Selected one
               break;
            case Lanedescription.rightEdge: LaneCoordinates[LaneCoordinates.Count - 2].X2 = RealWidth;
               // For a right edge the entry before it is extended to RealWidth and the last one,
               // the edge, removed, whatever Index holds.
               LaneCoordinates.RemoveAt(LaneCoordinates.Count - 1); // the Selected one
               break;
            default: break;
         }
      }
      /// <summary>
      /// Checkwides the of lanes and returns who many errors
      /// (all lanes must not differ more than 1/10 th of a millimetre : _lane_accurancy:= 0,1mm
      /// </summary>
      /// <returns></returns>
      public bool CheckWideOfLanes()
      {
         bool Isoffset = false;
         int decimals = 1; // accurancy in mm
         double lastwide = 0;
         if (LaneCoordinates.Count > 1)
         {
            if (LaneCoordinates[0].KindOfLane != Lanedescription.isLane)
            {
               // The reference width is the first lane, after an optional left edge or border
               // area, rounded to one decimal; any lane that differs after rounding sets the result
               // to true.
               lastwide = Math.Round((Math.Abs(LaneCoordinates[1].X2 - LaneCoordinates[1].X1)), decimals);
            }
            else
            {
               lastwide = Math.Round((Math.Abs(LaneCoordinates[0].X2 - LaneCoordinates[0].X1)), decimals);
            }
            foreach (Lanedef aLane in LaneCoordinates)
            {
               if (aLane.KindOfLane == Lanedescription.isLane)
               {
                  if (lastwide != Math.Round((Math.Abs(aLane.X2 - aLane.X1)), decimals))
                  {
                     Isoffset = true;
                  }
               }
            }
         }
         return Isoffset;
      }
      /// <summary>
      /// Counts the lanes.
      /// </summary>
      /// <returns></returns>
      public int CheckLanesCount()
      {
         int lanes = 0;
         foreach (Lanedef aLane in LaneCoordinates)
         {
            if (aLane.KindOfLane == Lanedescription.isLane)
            {
               lanes++;
            }
         }
         return lanes;
      }
      /// <summary>
      /// Zooms the plus.
      /// </summary>
      public void ZoomPlus()
      {
         // Zoom factor stays in 1..3; zooming out never goes below the normal zoom, as a zoom of
         // 0 would give a zero image height and a zero _resolution.
         if (zoom < 3)
         {
            zoom += 1;
            Actualize();
         }
      }
      /// <summary>
      /// Zooms the minus.
      /// </summary>
      public void ZoomMinus()
      {
         if (zoom > 1)
         {
            zoom -= 1;
            Actualize();
         }
      }
      /// <summary>
      /// Zooms the norm.
      /// </summary>
      public void ZoomNorm()
      {
         zoom = 1;
         Actualize();
      }
      #endregion
      #region RegionEvents
      private void CutPatternViewer_Loaded(object sender, RoutedEventArgs e)
      {         
            Actualize(); 
      }

      private void MouseLeaveLaneLine(object sender, MouseEventArgs e)
      {
         // reset cursor
         if (e.LeftButton == MouseButtonState.Released)
         {
            CutCanvas.Cursor = Cursors.Arrow;
         }
      }
      /// <summary>
      /// Mouses the over lane line.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
      private void MouseOverLaneLine(object sender, MouseEventArgs e)
      {
         Line theLine = sender as Line;
         if (theLine != null)
         {
            Lanedef theLane = theLine.Tag as Lanedef;
            if (theLane != null)
            {
               if (theLane.LineMoveable)
               {
                  CutCanvas.Cursor = Cursors.SizeNS;
               }
            }
         }
      }
      private void MouseButtonMoving(object sender, MouseEventArgs e)
      {
         if (e.LeftButton == MouseButtonState.Pressed)
         {
            CutCanvas_MouseMove(sender, e);
         }
      }

      private void TouchDownLaneLine(object sender, TouchEventArgs e)
      {

      }
      private void MouseButtonDownLaneLine(object sender, MouseEventArgs e)
      {
         Lanedef theLane = null;
         if (sender is Line)
         {
            _selectedLine = sender as Line; // get the line
            // get the corresponding lane
            theLane = _selectedLine.Tag as Lanedef;
         }
         else
         {
            Image myimage = sender as Image;
            theLane = myimage.Tag as Lanedef;
            // An image Tag is expected to be a Lanedef with its line set; otherwise this throws a
            // NullReferenceException.
            _selectedLine = theLane.theLine;
         }
         // now which are the limits??
         int index = LaneCoordinates.IndexOf(theLane);
         if (index >= 0)
         {
            if (index == 0)
            {
               // Limits are display y values: _bordermax is the lower end of the neighbouring
               // entry, _bordermin the upper end of this one, so a line cannot pass the next line.
               _bordermax = toLineCoordinate(LaneCoordinates[1].X1);
               _bordermin = toLineCoordinate(LaneCoordinates[0].X2);
            }
            else
            {
               _bordermax = toLineCoordinate(LaneCoordinates[index - 1].X1);
               _bordermin = toLineCoordinate(LaneCoordinates[index].X2);
            }
         }
         else
         {
            // The closing line is limited by the last two entries.
            _bordermax = toLineCoordinate(LaneCoordinates[LaneCoordinates.Count - 2].X1);
            _bordermin = toLineCoordinate(LaneCoordinates[LaneCoordinates.Count - 1].X2);
         }
      }
      /// <summary>
      /// Cuts the canvas mouse move.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
      private void CutCanvas_MouseMove(object sender, MouseEventArgs e)
      {
         if (_selectedLine != null)
         {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
               Lanedef theLane = _selectedLine.Tag as Lanedef;
               if (theLane != null)
               {
                  if (theLane.LineMoveable)
                  {
                     _selectedLine.Stroke = Brushes.Blue;
                     double newY = e.GetPosition(this.CutCanvas).Y;
                     // Positions outside the limits are ignored rather than clamped, so the line
                     // stays where it was last allowed.
                     if (((newY >= _bordermin) && (newY <= _bordermax)))//draging is allowed here
                     {
                        _selectedLine.Y1 = newY;
                        _selectedLine.Y2 = _selectedLine.Y1;
                        if (theLane.theImage != null)
                        {
                           theLane.theImage.Source = this.DummyImagePushed.Source; // mouse down image color
                           Canvas.SetTop(theLane.theImage, newY - touchbuttonsize / 2); // move it due to new position
                        }
                     }
                  }
               }
            }
         }
      }
      private void TouchMoveLaneLine(object sender, TouchEventArgs e)
      {

      }
      private void TouchLeaveLaneLine(object sender, TouchEventArgs e)
      {

      }

      private void CutCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {

         if (_selectedLine != null)
         {
            // The new border comes from the line position, not from the mouse position, so a
            // release outside the limits keeps the last valid place.
            SetNewLaneBorder(_selectedLine.Y1);
            CutCanvas.Cursor = Cursors.Arrow;
         }
         _selectedLine = null;
      }
      private void CutButtonDownLaneLine(object sender, MouseButtonEventArgs e)
      {
         if (sender is Image)
         {
            Image myimage = sender as Image;
            CutButtonDown(myimage.Tag as Lanedef);
         }
      }
      private void TouchLeaveCutButton(object sender, TouchEventArgs e)
      {
         if (sender is Image)
         {
            Image myimage = sender as Image;
            // Leaving a cut button with a touch toggles its cut state, just like a mouse press.
            CutButtonDown(myimage.Tag as Lanedef);
         }
      }
      /// <summary>
      /// Actualizes this instance.
      /// </summary>
      private void Actualize()
         {
            // Any exception during resizing or redrawing is swallowed, so a failing step leaves
            // the view partly drawn without notice. Division by a RealWidth of 0 yields infinity
            // or NaN rather than throwing.
            try
            {
            // Image height follows the control's height times zoom; width keeps the real aspect
            // ratio (RealHeight/RealWidth), and _resolution is display units per real unit along
            // the width axis. Example: 600 height, margins 10+10, zoom 2 gives 1160; with
            // RealWidth 1000, _resolution is 1.16. Every later conversion depends on this, so it
            // must run before the drawing steps.
            RefImage.Height = (this.ActualHeight - RefImage.Margin.Top - RefImage.Margin.Bottom) * zoom;
            RefImage.Width = RefImage.Height * RealHeight / RealWidth;
            _resolution = RefImage.Height / RealWidth;
            // Order matters: the scale and the lane pattern use the _resolution just computed, and
            // the reel boxes need the lane pattern's cut state.
            CreateLineal();
            CreateLanePattern();
            CreateSeparateReels();
            if (IsRewind)
            {
               ColumnSeperateReelIds.Width = new GridLength(_columnWidthReelIds);
            }
            else
            {
               ColumnSeperateReelIds.Width = new GridLength(0);
            }
         }
            catch
            {}
      }
      #endregion
   }
}
