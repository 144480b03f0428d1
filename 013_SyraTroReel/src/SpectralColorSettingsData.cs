using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// Valid spectral color module settings from a certain start position over a position range.
    /// </summary>
    [DataContract]
    public class SpectralColorSettingsData : RangeFormatDateTimePos
    {
        /// <summary>
        /// Color measuring method.
        /// </summary>
        [DataMember]
        protected string method;

        /// <summary>
        /// Observer.
        /// </summary>
        [DataMember]
        protected string observer;

        /// <summary>
        /// Weight.
        /// </summary>
        [DataMember]
        protected string weight;

        /// <summary>
        /// Inspection light source.
        /// </summary>
        [DataMember]
        protected string light;

        /// <summary>
        /// Used ground.
        /// </summary>
        [DataMember]
        protected string backside;

        /// <summary>
        /// Density measuring type.
        /// </summary>
        [DataMember]
        protected string dmeastype;

        /// <summary>
        /// Measuring parameter for opacity.
        /// </summary>
        [DataMember]
        protected string opmeas;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpectralColorSettingsData()
        {
        }

        /// <summary>
        /// Gets method of spectral color measurement (S).
        /// </summary>
        public string Method
        {
            get
            {
                return method;
            }
        }

        /// <summary>
        /// Gets observer of spectral color measurement (S).
        /// </summary>
        public string Observer
        {
            get
            {
                return observer;
            }
        }

        /// <summary>
        /// Gets weight of spectral color measurement (S).
        /// </summary>
        public string Weight
        {
            get
            {
                return weight;
            }
        }

        /// <summary>
        /// Gets light of spectral color measurement (S).
        /// </summary>
        public string Light
        {
            get
            {
                return light;
            }
        }

        /// <summary>
        /// Gets backside of spectral color measurement (S).
        /// </summary>
        public string Backside
        {
            get
            {
                return backside;
            }
        }

        /// <summary>
        /// Gets dmeastype of spectral color measurement (S).
        /// </summary>
        public string DensityMeasuringType
        {
            get
            {
                return dmeastype;
            }
        }

        /// <summary>
        /// Gets opmeas of spectral color measurement (S).
        /// </summary>
        public string OpacityMeasuring
        {
            get
            {
                return opmeas;
            }
        }

        /// <summary>
        /// Completes all data with follow up values and calculates absolute reel positions.
        /// </summary>
        /// <param name="followUp">Follower data.</param>
        /// <param name="posAccess">Complete position access.</param>
        /// <param name="cutPosList">List with all cut positions.</param>
        internal void CompleteAndCalcAbsPosition(SpectralColorSettingsData followUp, ReelProtocolPositionAccessData posAccess,
            CutPositions cutPosList)
        {
            // Each settings range ends where its follower starts; a null follower marks the last
            // range, which stays open.
            CompleteFromFollowerCalcAbsPositions(followUp, posAccess, cutPosList);
        }

        /// <summary>
        /// Gets a conventional report element.
        /// </summary>
        /// <returns>New report element.</returns>
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("Not implemented");
        }
    }
}
