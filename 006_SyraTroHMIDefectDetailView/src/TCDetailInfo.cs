using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SyraTro.HMI.DefectDetailView
{
    /// <summary>
    /// Detail info of TC object
    /// </summary>
    public class TCDetailInfo : IComparable
    {
        /// <summary>
        /// Defect label
        /// </summary>
        public string DefectId { get; set; }
        /// <summary>
        /// Image of defect
        /// </summary>
        public BitmapSource DefectImage { get; set; }
        /// <summary>
        /// Clip coordinates of defect image
        /// </summary>
        public Int32Rect ClipCoords { get; set; }
        /// <summary>
        /// Reference image
        /// </summary>
        public BitmapSource RefImage { get; set; }
        /// <summary>
        /// Area of sections
        /// </summary>
        public Rect Sections { get; set; }
        /// <summary>
        /// Class of defect
        /// </summary>
        public string DefectClassLabel { get; set; }
        /// <summary>
        /// Defect level
        /// </summary>
        public int DefectLevel { get; set; }
        /// <summary>
        /// Amplitude of defect
        /// </summary>
        public double DefectMagnitude { get; set; }
        /// <summary>
        /// Magnitude of defect value
        /// </summary>
        public string DefectValue { get; set; }
        /// <summary>
        /// Length of defect
        /// </summary>
        public double DefectLength { get; set; }
        /// <summary>
        /// Position of defect
        /// </summary>
        public double DefectAbsPos { get; set; }
        /// <summary>
        /// Start position of defect
        /// </summary>
        public double DefectGroupAbsStart { get; set; }
        /// <summary>
        /// End position of defect
        /// </summary>
        public double DefectGroupAbsEnd { get; set; }
        /// <summary>
        /// Start time of defect
        /// </summary>
        public string Time { get; set; }
        /// <summary>
        /// Unit of length
        /// </summary>
        public string LengthUnit { get; set; }

        /// <summary>
        /// Defect visualisation
        /// </summary>
        public ushort[] DefectVisColor { get; set; }

        /// <summary>
        /// all the features for the location above defect
        /// </summary> 
        public Dictionary<string, string> Features { get; set; }
        /// <summary>
        /// Implements CompareTo interface to sort the sections list.
        /// </summary>
        public int CompareTo(object obj)
        {
            // A null argument also takes the throwing branch, because the "is" test is false for
            // null. Sorting a list that holds other types throws too.
            if (obj is TCDetailInfo)
            {
                TCDetailInfo compareWith = (TCDetailInfo)obj;
                // The sign follows double.CompareTo: negative, zero or positive.
                return DefectMagnitude.CompareTo(compareWith.DefectMagnitude);
            }
            else
            {
                throw new ArgumentException("Compared object is not a proper type.");
            }
        }
    }
}
