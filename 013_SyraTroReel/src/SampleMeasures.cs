using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// Defect type independent sample defect measurement.
    /// </summary>
    [DataContract]
    public class SampleMeasureData : MeasureData
    {
        /// <summary>
        /// Unique identifier of defect measures inside an inspection module.
        /// </summary>
        [DataMember]
        private string id;

        /// <summary>
        /// The inspection module type.
        /// </summary>
        [DataMember]
        private InspectionModules type;

        /// <summary>
        /// Connected image section id.
        /// </summary>
        [DataMember]
        private string imgSrc;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tp">Inspection module type</param>
        /// <param name="mId">Unique identifier of defect measures inside an inspection module.</param>
        /// <param name="iSrc">Source image section id.</param>
        /// <param name="meas">Measure likewise the id.</param>
        public SampleMeasureData(InspectionModules tp, string mId, string iSrc, MeasureData meas)
            : base(meas)
        {
            type = tp;
            id = mId;
            imgSrc = iSrc;
        }

        /// <summary>
        /// Gets measure id.
        /// </summary>
        [DataMember]
        public string Id
        {
            get
            {
                return id;
            }
            private set { id = value; }
        }

        /// <summary>
        /// Gets inspection module type.
        /// </summary>
        [DataMember]
        public InspectionModules Type
        {
            get
            {
                return type;
            }
            private set { type = value; }
        }

        /// <summary>
        /// Gets image reference inside the inspection module.
        /// </summary>
        [DataMember]
        public string ImgSrc
        {
            get
            {
                return imgSrc;
            }
            private set { imgSrc = value; }
        }
    }

    /// <summary>
    /// Sample measures abs start position sorter.
    /// </summary>
    public class SampleMeasureSorter : IComparer<SampleMeasureData>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SampleMeasureSorter()
        {
        }

        /// <summary>
        /// Compares two from the absolute start position.
        /// </summary>
        /// <param name="pos1">First measure data.</param>
        /// <param name="pos2">Second measure data.</param>
        /// <returns>Returns 1 if pos1 after pos2 and else 0 or -1</returns>
        public int Compare(SampleMeasureData pos1, SampleMeasureData pos2)
        {
            // Orders by absolute start position ascending; equal starts count as equal, so
            // List.Sort may reorder them in any way.
            if (pos1.AbsStartPosition < pos2.AbsStartPosition)
            {
                return -1;
            }
            else
            {
                if (pos1.AbsStartPosition > pos2.AbsStartPosition)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
