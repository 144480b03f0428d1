using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using SyraTro.Reel;
using System.Collections.Generic;

namespace SyraTro.Data
{
    /// <summary>
    /// read-only data class for packing data so that returning to the client
    /// </summary>
    [DataContract]
    public class AvailableReelData
    {
        [DataMember]
        private string _customerReelId;
        [DataMember]
        private DateTime _endtime;
        [DataMember]
        private string _operator;
        [DataMember]
        private string _machine;
        [DataMember]
        private List<ProcessStepOp> _processSteps;
        [DataMember]
        private bool _lengthDataValid;
        [DataMember]
        private double _noninspectedLen;
        [DataMember]
        private double _inspectedLen;
        [DataMember]
        private bool _laneDataValid;
        [DataMember]
        private int _nbLanes;
        [DataMember]
        private List<string> _reportsDone;
        [DataMember]
        private ReelLoadableStatus _loadable;
        [DataMember]
        private bool _isDeleted;
        [DataMember]
        private bool _isOrig;
        [DataMember]
        private bool _isCurrent;
        [DataMember]
        private bool _locked;
        [DataMember]
        private string _reelProtPath;

        public AvailableReelData(string customerReelId, DateTime endtime, string operatorName, string machine,
            List<ProcessStepOp> steps, bool lengthDataValid, double noninspectedLen, double inspectedLen,
            bool laneDataValid, int nbLanes,
            List<string> reports, ReelLoadableStatus loadable,
            bool isDeleted, bool isOrig, bool isCurrent, bool locked, string reelProtPath
            )
        {
            _customerReelId = customerReelId;
            _endtime = endtime;
            _operator = operatorName;
            _machine = machine;
            _processSteps = steps;

            _lengthDataValid = lengthDataValid;
            _noninspectedLen = noninspectedLen;
            _inspectedLen = inspectedLen;
            _laneDataValid = laneDataValid;
            _nbLanes = nbLanes;

            _reportsDone = reports;
            _loadable = loadable;
            _isDeleted = isDeleted;
            _isOrig = isOrig;
            _isCurrent = isCurrent;
            _locked = locked;

            _reelProtPath = reelProtPath;

        }

        [DataMember]
        public string CustomerReelId
        {
            get { return _customerReelId; }
            private set { }
        }


        [DataMember]
        public DateTime Endtime 
        {
            get { return _endtime; }
            private set { }
        }

        [DataMember]
        public string Operator 
        {
            get { return _operator; }
            private set { }
        }

        [DataMember]
        public string Machine
        {
            get { return _machine; }
            private set { }
        }
        

        [DataMember]
        public List<ProcessStepOp> ProcessSteps 
        {
            get { return _processSteps; }
            private set { }
        }


        [DataMember]
        public bool LengthDataValid {
            get { return _lengthDataValid; }
            private set { }
        }

        [DataMember]
        public double InspectedLen {
            get { return _inspectedLen; }
            private set { }
        }

        [DataMember]
        public double NoninspectedLen {
            get { return _noninspectedLen; }
            private set { }
        }

        [DataMember]
        public bool LaneDataValid {
            get { return _laneDataValid; }
            private set { }
        }

        [DataMember]
        public int NbLanes {
            get { return _nbLanes; }
            private set { }
        }

        [DataMember]
        public List<string>  ReportsDone 
        {
            get { return _reportsDone; }
            private set { }
        }

        // format as single string for listbox presentation
        [DataMember]
        public string ReportsString
        {
            get
            {
                string reports = "";
                if (_reportsDone != null)
                {
                    for (int i = 0; i < _reportsDone.Count; i++)
                    {
                        reports += _reportsDone[i];
                        if (i < _reportsDone.Count - 1)
                        {
                            reports += " - ";
                        }
                    }
                }
                return reports;
            }
             private set {}
        }


         /// <summary>
        /// Reel loadable status according to the available/used processes/tests
        /// </summary>
         [DataMember]
        public ReelLoadableStatus Loadable {
            get { return _loadable; }
             set { _loadable = value; }
        }

         [DataMember]
        public bool IsDeleted {
            get { return _isDeleted; }
             private set { }
        }

        /// <summary>
        /// Specifies if the reel is an original  
        /// </summary>
        [DataMember]
        public bool IsOrig
        {
            get { return _isOrig; }
             private set { }
        }


        /// <summary>
        ///  Specifies if the reel is a current (not reloaded from db archive)
        /// </summary>
        [DataMember]
        public bool IsCurrent
        {
            get { return _isCurrent; }
             private set { }
        }

        [DataMember]
        public bool Locked
        {
            get { return _locked; }
             private set { }
        }


        [DataMember]
        public string ReelProtPath
        {
            get { return _reelProtPath; }
            private set { }
        }

        /// <summary>
        /// lock the reel processing to prevent removing while processing is in progress. After processing unlock() shall be called.
        /// </summary>
        public bool Lock()
        {
            if ( !_locked)
            {
                _locked = true;                
            }
            return _locked;
        }

        /// <summary>
        /// unlocks the reel processing. 
        /// </summary>
        public bool Unlock()
        {
            if(_locked)
            {
                _locked = false;
            }
            return (_locked == false);
        }


    } // end class AvailableReelData



    // Sorting based on the ending time of processing last step
    public class AvailableReelDataDescTimeSortComparer : IComparer<AvailableReelData>
    {
        public AvailableReelDataDescTimeSortComparer() { }

        public int Compare(AvailableReelData reel1, AvailableReelData reel2)
        {

            if (reel1.Endtime > reel2.Endtime)
            {
                return -1;
            }
            else
                if (reel1.Endtime < reel2.Endtime)
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }

    }


      // Sorting based on the ending time of processing last step -- ascending
    public class AvailableReelDataAscTimeSortComparer : IComparer<AvailableReelData>
    {
        public AvailableReelDataAscTimeSortComparer() { }

        public int Compare(AvailableReelData reel1, AvailableReelData reel2)
        {

            if (reel1.Endtime < reel2.Endtime)
            {
                return -1;
            }
            else
                if (reel1.Endtime > reel2.Endtime)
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
