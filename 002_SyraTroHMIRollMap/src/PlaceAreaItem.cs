using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SyraTro.Placement;
using System;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Bounding rectangle on the roll map that covers every defect or maculature item named in
    /// DefectGroupInfoList, padded by DISPLAY_PLACEAREA_SIZE and clamped to the scale in X.
    /// </summary>
    public class PlaceAreaItem
    {
        private DisplayManagement _displayManagement;
        public PlaceAreaItem() { }

        /// <summary>
        /// Without a DisplayManagement, UpdateDisplayCoords always yields an empty rectangle.
        /// </summary>
        public PlaceAreaItem(DisplayManagement displayManagement, List<DefectGroupInfo> infoList)
        {
            _displayManagement = displayManagement;
            DefectGroupInfoList = infoList;
        }
        //the right coords; don't set directly, rathers use UpdateDisplayCoords
        public Rect DisplayCoords { get; set; }
        public List<DefectGroupInfo> DefectGroupInfoList { get; set; }

        /// <summary>
        /// Any missing input or a zero-sized canvas collapses the area to an empty rectangle
        /// instead of throwing.
        /// </summary>
        public void UpdateDisplayCoords()
        {
            //if no display items are specified, then the display area is empty
            if (_displayManagement == null)
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
                return;
            }

            if (_displayManagement.CanvasWidth <= 0 || _displayManagement.CanvasHeight <= 0)
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
                return;
            }

            if (DefectGroupInfoList == null)
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
                return;
            }

            if (_displayManagement.LaneItemList == null)
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
                return;
            }

            if (_displayManagement.DefectItemList == null)
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
                return;
            }

            // Usable scale span in X: from the left scale offset up to the roll map width minus
            // the right scale offset.
            int rollMapStart = _displayManagement.DistLeftFirstScale;
            int rollMapEnd = _displayManagement.RollmapWidth - _displayManagement.DistRightLastScale;

            // min starts at MaxValue and max at 0 so the first matching item sets both; if nothing
            // matches, min stays at MaxValue and the area is set to an empty rectangle.
            double min_x = double.MaxValue;
            double min_y = double.MaxValue;
            double max_x = 0;
            double max_y = 0;

            foreach (DefectGroupInfo info in DefectGroupInfoList)
            {
                // Maculature groups are looked up by MacuId, ordinary defects by id and lane
                // together, since the same defect id can occur in more than one lane.
                if (info.IsMacu)
                {
                    foreach (MaculatureItem item in _displayManagement.MaculatureItemList.Values)
                    {
                        if (item.MacuId == info.GroupId)
                        {
                            // Items with an empty rectangle have not been placed on screen yet and
                            // would pull the bounds towards the origin.
                            if (item.DisplayCoordsRectangle != new Rect(0, 0, 0, 0))
                            {
                                min_x = Math.Min(min_x, item.DisplayCoordsRectangle.Left);
                                min_y = Math.Min(min_y, item.DisplayCoordsRectangle.Top);
                                max_x = Math.Max(max_x, item.DisplayCoordsRectangle.Right);
                                max_y = Math.Max(max_y, item.DisplayCoordsRectangle.Bottom);
                            }
                        }
                    }
                }
                else
                {
                    foreach (DefectItem item in _displayManagement.DefectItemList.Values)
                    {
                        if (item.DefectItemId == info.GroupId)
                        {
                            if (item.LaneId == info.LaneId)
                            {
                                if (item.DisplayCoords != new Rect(0, 0, 0, 0))
                                {
                                    min_x = Math.Min(min_x, item.DisplayCoords.Left);
                                    min_y = Math.Min(min_y, item.DisplayCoords.Top);
                                    max_x = Math.Max(max_x, item.DisplayCoords.Right);
                                    max_y = Math.Max(max_y, item.DisplayCoords.Bottom);

                                }
                            }
                        }
                    }
                }
            }

            if (min_x == double.MaxValue)
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
                return;
            }

            // If it leaks off of the left, set the left to the scale start and extend the width to the right
            // If it leaks off of the right, set the width to not go farther than the scale width
            // If it leaks off of both sides, extend both sides to hit the scale sides exactly
            if (min_x < rollMapStart && max_x >= rollMapStart && max_x < rollMapEnd)
            {
                min_x = rollMapStart;
            }
            else if (min_x >= rollMapStart && min_x < rollMapEnd && max_x > rollMapEnd)
            {
                max_x = rollMapEnd;
            }
            else if (min_x < rollMapStart && max_x > rollMapEnd)
            {
                min_x = rollMapStart;
                max_x = rollMapEnd;
            }

            // Half the padding is taken from the left and top and the full padding added to the
            // size, so the area is centred on the items; e.g. min_x 100, max_x 140, size 10 gives
            // X 95, width 50.
            if (DisplayCoords != new Rect(min_x - HMIConstants.DISPLAY_PLACEAREA_SIZE / 2, min_y - HMIConstants.DISPLAY_PLACEAREA_SIZE / 2,
                Math.Abs(max_x - min_x) + HMIConstants.DISPLAY_PLACEAREA_SIZE, Math.Abs(max_y - min_y) + HMIConstants.DISPLAY_PLACEAREA_SIZE))
            {
                DisplayCoords = new Rect(min_x - HMIConstants.DISPLAY_PLACEAREA_SIZE / 2, min_y - HMIConstants.DISPLAY_PLACEAREA_SIZE / 2,
                Math.Abs(max_x - min_x) + HMIConstants.DISPLAY_PLACEAREA_SIZE, Math.Abs(max_y - min_y) + HMIConstants.DISPLAY_PLACEAREA_SIZE);
            }
        }
    }
}
