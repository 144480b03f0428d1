using System;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Status item, representing an inspection status range (or the whole reel length) in the
    /// status strip
    /// <summary>
    public class StatusItem
    {
        private DisplayManagement _displayManagment;
        private double _absStart;
        private double _absEnd;

        /// <summary>
        /// Default Contructor
        /// <summary>
        public StatusItem() { }

        /// <summary>
        /// Contructor for the reel length, from 0 to reelLength
        /// <summary>
        public StatusItem(DisplayManagement dispManagement, double reelLength)
        {
            _displayManagment = dispManagement;
            _absEnd = reelLength;
            UpdateDisplayCoords();
        }

        /// <summary>
        /// Contructor for an inspection status range of a module
        /// <summary>
        public StatusItem(DisplayManagement dispManagement, InspectionStatusInfo status, InspectionModules module)
        {
            _displayManagment = dispManagement;
            InspectionStatusInfo = status;
            InspectModule = module;
            UpdateDisplayCoords();
        }

        #region Public Properties

        public InspectionStatusInfo InspectionStatusInfo { get; set; }

        public InspectionModules InspectModule { get; set; }

        public System.Windows.Rect DisplayCoords { get; set; }

        #endregion // Public Properties

        /// <summary>
        /// update the display coords from the range of the status
        /// <summary>
        public void UpdateDisplayCoords()
        {
            if (InspectionStatusInfo != null)
            {
                _absStart = InspectionStatusInfo.StartAbsPosition;
                _absEnd = InspectionStatusInfo.EndAbsPosition;
            }
            UpdateDisplayCoords(_absStart, _absEnd);
        }

        /// <summary>
        /// update the display coords for the range from absStart to absEnd
        /// <summary>
        public void UpdateDisplayCoords(int absStart, int absEnd)
        {
            UpdateDisplayCoords((double)absStart, (double)absEnd);
        }

        private void UpdateDisplayCoords(double absStart, double absEnd)
        {
            _absStart = absStart;
            _absEnd = absEnd;
            if (_displayManagment != null && _displayManagment.ImageScaleX > 0 &&
                _displayManagment.RollmapWidth > 1 && _displayManagment.RollmapHeight > 1)
            {
                // Same mapping as the maculature items: whole reel in Edit mode, else the zoomed window
                int leftOffset = _displayManagment.DistLeftFirstScale;
                int rightOffset = _displayManagment.RollmapWidth - _displayManagment.DistRightLastScale;
                double origin = _displayManagment.OperationMode == OperationMode.Edit ? 0 : _displayManagment.ZoomXStartPos;
                double startPos = (Math.Min(absStart, absEnd) - origin) / _displayManagment.ImageScaleX + leftOffset;
                double endPos = (Math.Max(absStart, absEnd) - origin) / _displayManagment.ImageScaleX + leftOffset;
                startPos = Math.Max(startPos, leftOffset);
                endPos = Math.Min(endPos, rightOffset);
                if (endPos > startPos)
                {
                    DisplayCoords = new System.Windows.Rect(startPos, 0, endPos - startPos,
                        (int)(_displayManagment.StatusBackgroundHeight * 0.6));
                    return;
                }
            }
            DisplayCoords = new System.Windows.Rect(0, 0, 0, 0);
        }
    }
}
