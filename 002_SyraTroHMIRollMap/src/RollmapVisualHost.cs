/*
 * Draws the roll map's layers into a WPF element: lanes, place areas, defects, outlines around
 * selected defects, rewinder lines, and maculature rectangles or slider marks. Each Create method
 * reads item lists and precomputed display rectangles from the shared DisplayManagement. It clears
 * the single VisualCollection, records one DrawingVisual and adds it, so the host shows only what
 * the last Create call drew. WPF reaches that visual through the VisualChildrenCount and
 * GetVisualChild overrides. Defect fill colours come from byte arrays loaded from embedded
 * resources in the constructor, and every Create method swallows its exceptions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyraTro.Reel;
using EmbeddedResources;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// A FrameworkElement that holds at most one DrawingVisual at a time; callers choose which
    /// layer it shows by calling one Create method.
    /// </summary>
    public class RollmapVisualHost : FrameworkElement 
    {
        // Create a collection of child visual objects.
        VisualCollection _children;
        /// <summary>
        /// Source of every item list and display rectangle drawn here; when it is null, each Create
        /// method returns without clearing, so the previous drawing stays.
        /// </summary>
        DisplayManagement _displayManagement;
        
        /// <summary>
        /// Defect colour tables; only bytes 0, 1 and 2 are read, as red, green and blue, with alpha
        /// fixed at 150, so each array needs at least three bytes or drawing throws and the
        /// swallowed exception leaves the host empty.
        /// </summary>
        byte[] _colorDefectLevelOK;
        byte[] _colorDefectLevel0;
        byte[] _colorDefectLevel1;
        byte[] _colorDefectLevel2;
        byte[] _colorDefectLevelNotRelevant;
      
        public RollmapVisualHost(DisplayManagement displayManagement)
        {
            _displayManagement = displayManagement;

            // Create a collection of child visual objects
            _children = new VisualCollection(this);
           
            // Each array is sized from an integer read from the resources and then filled from the
            // next resource position; the offsets are fixed pairs, one pair per colour.
            _colorDefectLevelOK = new byte[ResourceReader.ReadInt(8244)];
            ResourceReader.ReadBytesInto(_colorDefectLevelOK, 8248);
            _colorDefectLevelNotRelevant = new byte[ResourceReader.ReadInt(8252)];
            ResourceReader.ReadBytesInto(_colorDefectLevelNotRelevant, 8256);
            _colorDefectLevel0 = new byte[ResourceReader.ReadInt(8260)];
            ResourceReader.ReadBytesInto(_colorDefectLevel0, 8264);
            _colorDefectLevel1 = new byte[ResourceReader.ReadInt(8268)];
            ResourceReader.ReadBytesInto(_colorDefectLevel1, 8272);
            _colorDefectLevel2 = new byte[ResourceReader.ReadInt(8276)];
            ResourceReader.ReadBytesInto(_colorDefectLevel2, 8280);
        }

        /// <summary>
        /// Draws one rectangle per lane, with a fill that depends on whether the lane's status is
        /// PERFECT.
        /// </summary>
        public void CreateLanesDrawingVisual()
        {
            try
            {
                if (_displayManagement != null)
                {
                    if (_displayManagement.LaneItemList != null)
                    {
                        // Clearing first replaces whatever layer was shown; if anything below
                        // throws, the exception is swallowed and the host is left with no child.
                        _children.Clear();

                        DrawingVisual drawingVisual = new DrawingVisual();
                        // Drawing commands are only recorded into the visual; they take effect
                        // once Close is called, and only then is the visual added.
                        DrawingContext drawingContext = drawingVisual.RenderOpen();

                        for (int k = 0; k < _displayManagement.LaneItemList.Count; k++)
                        {                                     
                            // Lanes are taken from the dictionary's values by position, so they
                            // are drawn in the dictionary's enumeration order and later lanes
                            // overlap earlier ones.
                            LaneItem laneItem = _displayManagement.LaneItemList.Values.ElementAt(k);

                            // Lanes whose width or height is 1 or less are skipped, so collapsed
                            // or unset rectangles produce no outline.
                            if (laneItem.DisplayCoords.Width > 1)
                            {
                                if (laneItem.DisplayCoords.Height > 1)
                                {
                                    SolidColorBrush brush;
                                    // A PERFECT lane gets a fixed gray fill (180, 180, 180); any
                                    // other status gets the fixed colour (218, 165, 32). Both get
                                    // a 1-unit black outline.
                                    if (laneItem.LaneDefData.Status == UseAreaStatusData.LStatus.PERFECT)
                                    {
                                        brush = new SolidColorBrush(Color.FromRgb((byte)180, (byte)180, (byte)180));
                                    }
                                    else
                                    {
                                        brush = new SolidColorBrush(Color.FromRgb((byte)218, (byte)165, (byte)32));
                                    }

                                    Rect coordRect = new Rect(laneItem.DisplayCoords.Left, laneItem.DisplayCoords.Top, laneItem.DisplayCoords.Width, laneItem.DisplayCoords.Height);

                                    drawingContext.DrawRectangle(brush, new Pen(Brushes.Black, 1), coordRect);
                                }
                            }
                        }

                        drawingContext.Close();

                        _children.Add(drawingVisual);
                    }
                }
            }
            catch {}
        }
         
        /// <summary>
        /// Draws each place area as a translucent rectangle with its code written beside it as a
        /// label.
        /// </summary>
        public void CreatePlaceAreaDrawingVisual()
        {
            try
            {
                if (_displayManagement != null)
                {
                    // Unlike the lane and defect methods, this one does not check
                    // PlaceAreaItemList for null; a null list throws and the catch leaves the host
                    // empty.
                    _children.Clear();

                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();

                    foreach (string placeAreaCode in _displayManagement.PlaceAreaItemList.Keys)
                    {
                        PlaceAreaItem placeAreaItem = _displayManagement.PlaceAreaItemList[placeAreaCode];

                        // An area with none of its items on screen has an empty rectangle and is
                        // not drawn, so its label does not show at the top left.
                        if (placeAreaItem.DisplayCoords == new Rect(0, 0, 0, 0))
                        {
                            continue;
                        }

                        Rect coordRect = new Rect(placeAreaItem.DisplayCoords.Left, placeAreaItem.DisplayCoords.Top, 
                                                  placeAreaItem.DisplayCoords.Width, placeAreaItem.DisplayCoords.Height);

                        // Alpha 125 of 255 makes the fill partly transparent, so whatever lies
                        // under the area still shows through.
                        drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(125, 165, 205, 170)), new Pen(Brushes.Black, 1), coordRect);
                        
                        double yPosition;
                        // The label sits 25 units above the area's top but never higher than y =
                        // 25; for example, Top 100 gives 75, while Top 40 gives 15, which is not
                        // above 25, so 25 is used.
                        if ((placeAreaItem.DisplayCoords.Top - 25) > 25)
                        {
                            yPosition = placeAreaItem.DisplayCoords.Top - 25;
                        }
                        else
                        {
                            yPosition = 25;
                        }

                        // Verdana at size 25 with a fixed en-us culture, placed 20 units right of
                        // the area's right edge so it does not cover the rectangle.
                        drawingContext.DrawText(new FormattedText(placeAreaCode, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, 
                                                                  new Typeface("Verdana"), 25, Brushes.Black), 
                                                new Point(placeAreaItem.DisplayCoords.Right + 20, yPosition));
                    }

                    drawingContext.Close();

                    _children.Add(drawingVisual);
                }
            }
            catch {}
        }

        /// <summary>
        /// Draws defects in two passes: first grouped by level, with module-specific colours, then
        /// every displayed IdSys item in black on top.
        /// </summary>
        public void CreateDefectsDrawingVisual()
        {
            try
            {
                if (_displayManagement != null)
                {
                    if (_displayManagement.LaneItemList != null)
                    {
                        _children.Clear();

                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawingContext drawingContext = drawingVisual.RenderOpen();

                        // ---------------------------------------------------------------------------------------------
                        // first draw the Lane defects and defects of other modules
                        // then (later on) the IdSys defects
                        // -------------------------------------------------------------------------------------------------

                        for (int priority = (byte)SyraTro.Reel.DefectData.ShowInfoDefectLevel.NotRelevant;
                                    priority <= (byte)SyraTro.Reel.DefectData.ShowInfoDefectLevel.Priority4; 
                                    priority += (byte)SyraTro.Reel.DefectData.ShowInfoDefectLevel.Priority1)
                        {
                            // The enclosing loop runs from NotRelevant up to Priority4 in steps of
                            // Priority1's numeric value. Each pass draws only defects whose
                            // DefectLevel equals the current value, so defects of later levels are
                            // painted over earlier ones, and a level the loop never reaches is not
                            // drawn in this pass.
                            foreach (string defectCode in _displayManagement.DefectItemList.Keys)
                            {
                                DefectItem defectItem = _displayManagement.DefectItemList[defectCode];

                                if (defectItem.DefectLevel == priority)
                                {
                                    if (defectItem.InspectModule == InspectionModules.Lane)
                                    {
                                        if (defectItem.IsDisplayed)
                                        {
                                            // A Lane defect whose lane is missing from
                                            // LaneItemList falls through to the block below, which
                                            // draws only non-Lane defects, so that defect is not
                                            // drawn at all.
                                            if (_displayManagement.LaneItemList.ContainsKey(defectItem.LaneId))
                                            {
                                                SolidColorBrush brush;
                                                // The OK and NotRelevant colours are only used when
                                                // the defect's lane is PERFECT; on any other lane
                                                // the level colour is used, even for qualified or
                                                // handled defects.
                                                bool isLanePerfect = _displayManagement.LaneItemList[defectItem.LaneId].LaneDefData.Status == UseAreaStatusData.LStatus.PERFECT;

                                                // If its registered and marked, it is "OK"
                                                if ((defectItem.DefectStatus == DefectData.DefectStatusType.Qualified || defectItem.IsHandled) && isLanePerfect)
                                                {
                                                    brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevelOK[0], _colorDefectLevelOK[1], _colorDefectLevelOK[2]));
                                                }
                                                // If its registered and marked, it is "NotRelevant"
                                                else if (((int)defectItem.DefectStatus == (int)DefectData.DefectStatusType.NotRelevant || defectItem.IsHandled) && isLanePerfect)
                                                {
                                                    brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevelNotRelevant[0], _colorDefectLevelNotRelevant[1], _colorDefectLevelNotRelevant[2]));
                                                }
                                                else
                                                {
                                                    // Reached when the lane is not PERFECT, or when the
                                                    // defect is neither qualified, handled nor
                                                    // NotRelevant; levels 0 to 2 get their configured
                                                    // colours, and any other level gets a
                                                    // default-constructed brush, which leaves no visible
                                                    // fill.
                                                    switch (defectItem.DefectLevel)
                                                    {
                                                        case (byte)DefectData.ShowInfoDefectLevel.Priority0:
                                                            brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevel0[0], _colorDefectLevel0[1], _colorDefectLevel0[2]));
                                                            break;
                                                        case (byte)DefectData.ShowInfoDefectLevel.Priority1:
                                                            brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevel1[0], _colorDefectLevel1[1], _colorDefectLevel1[2]));
                                                            break;
                                                        case (byte)DefectData.ShowInfoDefectLevel.Priority2:
                                                            brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevel2[0], _colorDefectLevel2[1], _colorDefectLevel2[2]));
                                                            break;
                                                        default:
                                                            brush = new SolidColorBrush();
                                                            break;
                                                    }
                                                }

                                                Rect coordRect = new Rect(defectItem.DisplayCoords.Left, defectItem.DisplayCoords.Top,
                                                                          defectItem.DisplayCoords.Width, defectItem.DisplayCoords.Height);

                                                // Defect rectangles have no outline; continue skips
                                                // the generic block below, so a drawn Lane defect is
                                                // painted only once per pass.
                                                drawingContext.DrawRectangle(brush, null, coordRect);
                                                continue;
                                            }
                                        }
                                    }
                                    // ------------------------------------------
                                    // The Priorities are the same for all modules
                                    // -----------------------------------------------
                                    if (defectItem.IsDisplayed)
                                    { // if it is not Lane
                                        // The same IsDisplayed check is repeated here because Lane
                                        // defects that were not drawn above also reach this point
                                        // and must be filtered out.
                                        if (defectItem.InspectModule != InspectionModules.Lane)
                                        {
                                            SolidColorBrush brush;
                                            // For non-Lane modules a qualified or handled defect
                                            // takes the NotRelevant colour regardless of lane
                                            // status.
                                            if (defectItem.DefectStatus == DefectData.DefectStatusType.Qualified || defectItem.IsHandled)
                                            {
                                                brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevelNotRelevant[0], _colorDefectLevelNotRelevant[1], _colorDefectLevelNotRelevant[2]));
                                            }
                                            else
                                            {
                                                // Non-Lane levels use a different mapping from Lane
                                                // defects: Priority0 takes the OK colour, Priority1
                                                // takes the level-2 colour, and every other level
                                                // gets a default brush with no visible fill.
                                                switch (defectItem.DefectLevel)
                                                {
                                                    case (byte)DefectData.ShowInfoDefectLevel.Priority0:
                                                        brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevelOK[0], _colorDefectLevelOK[1], _colorDefectLevelOK[2]));
                                                        break;
                                                    case (byte)DefectData.ShowInfoDefectLevel.Priority1:
                                                        brush = new SolidColorBrush(Color.FromArgb(150, _colorDefectLevel2[0], _colorDefectLevel2[1], _colorDefectLevel2[2]));
                                                        break;
                                                    default:
                                                        brush = new SolidColorBrush();
                                                        break;
                                                }
                                            }

                                            Rect coordRect = new Rect(defectItem.DisplayCoords.Left, defectItem.DisplayCoords.Top,
                                                                      defectItem.DisplayCoords.Width, defectItem.DisplayCoords.Height);

                                            drawingContext.DrawRectangle(brush, null, coordRect);
                                        }
                                    }
                               
                                }
                            }
                        }

                        // --------------------------------------------------------------
                        // Now the IdSys defects are drawn
                        // --------------------------------------------------------------

                        foreach (string defectCode in _displayManagement.DefectItemList.Keys)
                        {
                            // The second pass selects by ItemDataType rather than by inspection
                            // module, so an item can already have been drawn in the level pass and
                            // is then covered here.
                            DefectItem defectItem = _displayManagement.DefectItemList[defectCode];
                                
                            if (defectItem.IsDisplayed)
                            {
                                if (defectItem.ItemDataType == ItemDataType.IdSys)
                                {
                                    Rect coordRect = new Rect(defectItem.DisplayCoords.Left, defectItem.DisplayCoords.Top,
                                                              defectItem.DisplayCoords.Width, defectItem.DisplayCoords.Height);

                                    // Opaque black, drawn after all level passes, so IdSys items
                                    // stay visible above every other defect.
                                    drawingContext.DrawRectangle(new SolidColorBrush(Colors.Black), null, coordRect);
                                }
                            }
                        }
                                    
                        drawingContext.Close();

                        _children.Add(drawingVisual);
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Outlines each selected defect with a thick blue frame drawn just outside its rectangle.
        /// </summary>
        public void CreateSelectedDrawingVisual()
        {
            try
            {
                if (_displayManagement != null)
                {
                    if (_displayManagement.SelectedDefectList != null)
                    {
                        _children.Clear();

                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawingContext drawingContext = drawingVisual.RenderOpen();

                        // Selection codes that are not in DefectItemList are skipped, so a stale
                        // selection draws nothing instead of throwing.
                        foreach (string defectCode in _displayManagement.SelectedDefectList)
                        {
                            if (_displayManagement.DefectItemList.ContainsKey(defectCode))
                            {
                                Rect coordRect = new Rect(_displayManagement.DefectItemList[defectCode].DisplayCoords.Left - 5,
                                    _displayManagement.DefectItemList[defectCode].DisplayCoords.Top - 5,
                                    _displayManagement.DefectItemList[defectCode].DisplayCoords.Width + 10,
                                    _displayManagement.DefectItemList[defectCode].DisplayCoords.Height + 10);

                                // A null brush gives an unfilled frame, so the defect remains
                                // visible inside the outline.
                                drawingContext.DrawRectangle(null, new Pen(Brushes.Blue, 5), coordRect);
                            }
                        }
                        drawingContext.Close();

                        _children.Add(drawingVisual);
                    }
                }
            }
            catch {}
        }
        
        /// <summary>
        /// Draws rewinder markers as solid rectangles whose colour depends on their line type.
        /// </summary>
        public void CreateRewinderLineDrawingVisual()
        {
            try
            {
                if (_displayManagement != null)
                {
                    _children.Clear();

                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();

                    foreach (RewinderLineItem lineItem in _displayManagement.RewinderLineItemList)
                    {
                        // Only the SelectedLane and VisibleLanes types are drawn; items of any
                        // other type are skipped.
                        switch (lineItem.LineType)
                        {
                            case RewinderLineType.SelectedLane:
                                // DisplayCoords is passed to DrawRectangle directly, without the
                                // Rect copy made in the other methods.
                                drawingContext.DrawRectangle(new SolidColorBrush(Colors.Blue), null, lineItem.DisplayCoords);
                                break;
                            case RewinderLineType.VisibleLanes:
                                drawingContext.DrawRectangle(new SolidColorBrush(Colors.Lime), null, lineItem.DisplayCoords);
                                break;
                        }
                          
                    }

                    drawingContext.Close();

                    _children.Add(drawingVisual);
                }
            }
            catch {}
        }
        
        /// <summary>
        /// Draws each maculature item at its main-map rectangle, highlighting those listed in
        /// SelectedMacuList.
        /// </summary>
        public void CreateMacuDrawingVisual()
        {
            try
            {
                if (_displayManagement != null)
                {
                    if (_displayManagement.MaculatureItemList != null)
                    {
                        _children.Clear();

                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawingContext drawingContext = drawingVisual.RenderOpen();

                        foreach (string maculatureId in _displayManagement.MaculatureItemList.Keys)
                        {
                            MaculatureItem macuItem = _displayManagement.MaculatureItemList[maculatureId];

                            SolidColorBrush brush;
                            // Selected items get a blue fill and the others get gray, both at
                            // alpha 180, so the map beneath stays partly visible.
                            if (_displayManagement.SelectedMacuList.Contains(maculatureId))
                            {
                                brush = new SolidColorBrush(Color.FromArgb(180, 65, 105, 255));
                            }
                            else
                            {
                                brush = new SolidColorBrush(Color.FromArgb(180, 200, 200, 200));                                    
                            }
                            
                            // Uses DisplayCoordsRectangle; CreateMacuSliderDrawingVisual draws the
                            // same items from DisplayCoordsSlider instead.
                            Rect coordRect = new Rect(macuItem.DisplayCoordsRectangle.Left, macuItem.DisplayCoordsRectangle.Top,
                                                             macuItem.DisplayCoordsRectangle.Width, macuItem.DisplayCoordsRectangle.Height);

                            drawingContext.DrawRectangle(brush, new Pen(Brushes.Black, 1), coordRect);
                        }
                        
                        drawingContext.Close();

                        _children.Add(drawingVisual);
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Same item walk as CreateMacuDrawingVisual, but positioned by the slider coordinates and
        /// with a red highlight for selected items.
        /// </summary>
        public void CreateMacuSliderDrawingVisual()
        {
            try
            {
                if (_displayManagement != null)
                {
                    if (_displayManagement.MaculatureItemList != null)
                    {
                        _children.Clear();

                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawingContext drawingContext = drawingVisual.RenderOpen();

                        foreach (string maculatureId in _displayManagement.MaculatureItemList.Keys)
                        {
                            MaculatureItem macuItem = _displayManagement.MaculatureItemList[maculatureId];

                            SolidColorBrush brush;
                            if (_displayManagement.SelectedMacuList.Contains(maculatureId))
                            {
                                // Selected slider marks are red and the others gray, both at alpha
                                // 150, which differs from the main-map colours.
                                brush = new SolidColorBrush(Color.FromArgb(150, 200, 30, 30));
                            }
                            else
                            {
                                brush = new SolidColorBrush(Color.FromArgb(150, 200, 200, 200));
                            }

                            Rect coordRect = new Rect(macuItem.DisplayCoordsSlider.Left, macuItem.DisplayCoordsSlider.Top,
                                                      macuItem.DisplayCoordsSlider.Width, macuItem.DisplayCoordsSlider.Height);

                            drawingContext.DrawRectangle(brush, new Pen(Brushes.Black, 1), coordRect);
                        }

                        drawingContext.Close();
                                                                                
                        _children.Add(drawingVisual);
                    }
                }
            }
            catch {}
        }
       
        // Provide a required override for the VisualChildrenCount property.
        protected override int VisualChildrenCount
        {
            // WPF reads this count to enumerate children for rendering and hit testing; after any
            // Create call it is 0 or 1.
            get { return _children.Count; }
        }

        // Provide a required override for the GetVisualChild method.
        protected override Visual GetVisualChild(int index)
        {
            // Indexes outside 0 to Count - 1 are rejected, so the layout system cannot read past
            // the collection.
            if (index < 0 || index >= _children.Count) 
            {
                throw new ArgumentOutOfRangeException();
            }

            return _children[index];
        }

        /// <summary>
        /// Removes the drawn layer without drawing a new one, leaving the host blank until the next
        /// Create call.
        /// </summary>
        public void ClearVisualChildren()
        {
            // _children is assigned in the constructor, so this check only matters if the field is
            // set to null elsewhere.
            if (_children != null)
            {
                _children.Clear();
            }
        }

    }
}
