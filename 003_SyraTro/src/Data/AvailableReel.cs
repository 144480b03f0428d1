/*
 * Holds one reel entry as a change-notifying record. Each settable property stores its private
 * field and then raises PropertyChanged with a property name through the shared Changed helper, so
 * bound views see every assignment. Three constructors fill it: a default one with empty strings,
 * zero lengths and false flags, a full one taking nearly every value, and a copy constructor. A
 * new instance has no subscribers yet, so assignments made inside a constructor raise no events.
 * AllLen is the only computed value, and Endtime is what AvailableReelsDescTimeSortComparer orders
 * reels by.
 */
using System;
using System.ComponentModel;

namespace SyraTro.Data
{
    /// <summary>
    /// No setter compares against the old value, so assigning the same value again still raises a
    /// notification.
    /// </summary>
    public class AvailableReel : INotifyPropertyChanged
    {
        private string _customerReelid;
        private string _uniqueReelId;

        private string _orderid;
        private string _ordernumber;
        private string _ordername;
        private string _ordercomment;

        private string _customer;
        private string _machine;
        private string _operator;
        /// <summary>
        /// The DateTime and its formatted text are stored separately; changing Endtime leaves
        /// FormatedEndtime as it was.
        /// </summary>
        private DateTime _endtime;
        private string _formatedEndtime;

        private string _lastProcessStepOperator;
        private string _lastProcessStepId;

        private bool _lengthDataValid;
        /// <summary>
        /// Both lengths feed AllLen; there is no field holding the total.
        /// </summary>
        private double _noninspectedLen;
        private double _inspectedLen;

        private bool _laneDataValid;
        private int _nbLanes;

        private string _lengthUnit;
        private string _formatedLenString;
        private string _orderHeaderInfo;

        private string _path;
        private string _rootPath;

        private bool _isLoadable;
        private bool _isInterrupted;
        private bool _isDeleted;
        private bool _isReelEditMode;
        private bool _isReelRewindMode;

        private string _reportsDone;

        //--------------------------------

        public AvailableReel()
        {
            // The chained assignment gives each listed string property string.Empty instead of
            // null. OrderHeaderInfo and IsDeleted appear in no list in this constructor, so they
            // keep their field defaults, null and false.
            Operator = Path = RootPath = CustomerReelId = UniqueReelId = OrderId = Ordername = Ordernumber = Ordercomment = Customer = Machine =
            LastProcessStepOperator = LastProcessStepId = LengthUnit = ReportsDone = string.Empty;

            LengthDataValid = LaneDataValid = false;
            NoninspectedLen = InspectedLen = 0;
            NbLanes = 0;
            // "" equals string.Empty, so these two start out like the strings above.
            FormatedLenString = FormatedEndtime = "";

            IsLoadable = false;
            IsInterrupted = false;
            IsReelEditMode = false;
            IsReelRewindMode = false;

            // new DateTime() is DateTime.MinValue, so a default reel sorts after every reel with a
            // later end time under the descending end-time comparer.
            Endtime = new DateTime();
        }

        /// <summary>
        /// Stores each argument as given, with no null checks. FormatedLenString, FormatedEndtime
        /// and OrderHeaderInfo are not assigned here and stay null. Note the mapping: name goes to
        /// Ordername, number goes to Ordernumber, and lastStepName goes to LastProcessStepOperator.
        /// </summary>
        public AvailableReel(string uniqueReelId, string customerReelid, string orderid, string number, string name, string comment, string customer, string machine, DateTime endtime, string operatorName, string lastStepName, string lastStepId, bool lastStepDone,
                             bool lengthDataValid, double noninspectedLen, double inspectedLen, bool laneDataValid, int nbLanes, string lengthUnit, string path, string rootPath, bool isLoadable, bool isInterrupted, bool isDeleted, bool isReelEditMode, bool isReelRewindMode, string reportsDone)
        {
            UniqueReelId = uniqueReelId;
            CustomerReelId = customerReelid;
            OrderId = orderid;
            Ordername = name;
            Ordernumber = number;
            Ordercomment = comment;
            Customer = customer;
            Machine = machine;
            Endtime = endtime;
            Operator = operatorName;
            LastProcessStepOperator = lastStepName;
            LastProcessStepId = lastStepId;
            LengthDataValid = lengthDataValid;
            NoninspectedLen = noninspectedLen;
            InspectedLen = inspectedLen;
            LaneDataValid = laneDataValid;
            NbLanes = nbLanes;
            LengthUnit = lengthUnit;
            Path = path;
            RootPath = rootPath;
            IsLoadable = isLoadable;
            IsInterrupted = isInterrupted;
            IsDeleted = isDeleted;
            IsReelEditMode = isReelEditMode;
            IsReelRewindMode = isReelRewindMode;
            ReportsDone = reportsDone;
        }

        /// <summary>
        /// Copies the stored values from src through the public setters. FormatedLenString and
        /// OrderHeaderInfo are not copied and stay null in the new instance. Every field is a
        /// string, a value type or a DateTime, so the copy shares no mutable state with src. The
        /// copy starts with no PropertyChanged subscribers. src must not be null, because the first
        /// read dereferences it.
        /// </summary>
        public AvailableReel(AvailableReel src)
        {
            CustomerReelId = src.CustomerReelId;
            UniqueReelId = src.UniqueReelId;
            OrderId = src.OrderId;
            Ordername = src.Ordername;
            Ordernumber = src.Ordernumber;
            Ordercomment = src.Ordercomment;
            Customer = src.Customer;
            Machine = src.Machine;
            Operator = src.Operator;
            LastProcessStepOperator = src.LastProcessStepOperator;
            LastProcessStepId = src.LastProcessStepId;
            Endtime = src.Endtime;
            FormatedEndtime = src.FormatedEndtime;
            LengthDataValid = src.LengthDataValid;
            NoninspectedLen = src.NoninspectedLen;
            InspectedLen = src.InspectedLen;
            LaneDataValid = src.LaneDataValid;
            NbLanes = src.NbLanes;
            LengthUnit = src.LengthUnit;
            Path = src.Path;
            RootPath = src.RootPath;
            IsLoadable = src.IsLoadable;
            IsInterrupted = src.IsInterrupted;
            IsDeleted = src.IsDeleted;
            IsReelEditMode = src.IsReelEditMode;
            IsReelRewindMode = src.IsReelRewindMode;
            ReportsDone = src.ReportsDone;
        }

        //--------------------------------

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is the pattern for each settable property below: store the field first, then call
        /// Changed with a name, so a listener that reads the property on notification sees the new
        /// value.
        /// </summary>
        public string CustomerReelId
        {
            get { return _customerReelid; }

            set
            {
                _customerReelid = value;
                Changed("CustomerReelId");
            }
        }

        public string UniqueReelId
        {
            get { return _uniqueReelId; }

            set
            {
                _uniqueReelId = value;
                Changed("UniqueReelId");
            }
        }

        public string OrderId
        {
            get { return _orderid; }

            set
            {
                _orderid = value;
                Changed("OrderId");
            }
        }

        public string Ordernumber
        {
            get { return _ordernumber; }

            set
            {
                _ordernumber = value;
                Changed("Ordernumber");
            }
        }

        public string Ordername
        {
            get { return _ordername; }

            set
            {
                _ordername = value;
                Changed("Ordername");
            }
        }

        public string Ordercomment
        {
            get { return _ordercomment; }

            set
            {
                _ordercomment = value;
                Changed("Ordercomment");
            }
        }

        public string Customer
        {
            get { return _customer; }

            set
            {
                _customer = value;
                Changed("Customer");
            }
        }

        public string Machine
        {
            get { return _machine; }

            set
            {
                _machine = value;
                Changed("Machine");
            }
        }

        public string Operator
        {
            get { return _operator; }

            set
            {
                _operator = value;
                Changed("Operator");
            }
        }

        public string LastProcessStepOperator
        {
            get { return _lastProcessStepOperator; }

            set
            {
                _lastProcessStepOperator = value;
                Changed("LastProcessStepOperator");
            }
        }

        public string LastProcessStepId
        {
            get { return _lastProcessStepId; }

            set
            {
                _lastProcessStepId = value;
                Changed("LastProcessStepId");
            }
        }

        /// <summary>
        /// LengthDataValid is an independent flag. Setting the lengths does not change it, and
        /// AllLen does not consult it.
        /// </summary>
        public bool LengthDataValid
        {
            get { return _lengthDataValid; }

            set
            {
                _lengthDataValid = value;
                Changed("LengthDataValid");
            }
        }

        /// <summary>
        /// AllLen is computed on each read with no backing field. For example, an InspectedLen of
        /// 120.5 and a NoninspectedLen of 30 give 150.5. No notification names AllLen, so a
        /// listener that shows it has to refresh on the InspectedLen or NoninspectedLen
        /// notifications.
        /// </summary>
        public double AllLen
        {
            get { return _inspectedLen + _noninspectedLen; }
        }

        public double InspectedLen
        {
            get { return _inspectedLen; }

            set
            {
                _inspectedLen = value;
                Changed("InspectedLen");
            }
        }

        public double NoninspectedLen
        {
            get { return _noninspectedLen; }

            set
            {
                _noninspectedLen = value;
                Changed("NoninspectedLen");
            }
        }

        public bool LaneDataValid
        {
            get { return _laneDataValid; }

            set
            {
                _laneDataValid = value;
                Changed("LaneDataValid");
            }
        }

        /// <summary>
        /// NbLanes is not tied to LaneDataValid; setting either one leaves the other unchanged.
        /// </summary>
        public int NbLanes
        {
            get { return _nbLanes; }

            set
            {
                _nbLanes = value;
                Changed("NbLanes");
            }
        }

        public string LengthUnit
        {
            get { return _lengthUnit; }

            set
            {
                _lengthUnit = value;
                Changed("Unit");
            }
        }

        public string FormatedLenString
        {
            get { return _formatedLenString; }

            set
            {
                _formatedLenString = value;
                Changed("FormatedLenString");
            }
        }

        public string OrderHeaderInfo
        {
            get { return _orderHeaderInfo; }

            set
            {
                _orderHeaderInfo = value;
                Changed("OrderHeaderInfo");
            }
        }

        /// <summary>
        /// AvailableReelsDescTimeSortComparer orders reels by this value, not by FormatedEndtime.
        /// </summary>
        public DateTime Endtime
        {
            get { return _endtime; }

            set
            {
                _endtime = value;
                Changed("Endtime");
            }
        }

        public string FormatedEndtime
        {
            get { return _formatedEndtime; }

            set
            {
                _formatedEndtime = value;
                Changed("FormatedEndtime");
            }
        }

        public string Path
        {
            get { return _path; }

            set
            {
                _path = value;
                Changed("Path");
            }
        }

        public string RootPath
        {
            get { return _rootPath; }

            set
            {
                _rootPath = value;
                Changed("RootPath");
            }
        }

        public bool IsLoadable
        {
            get { return _isLoadable; }

            set
            {
                _isLoadable = value;
                Changed("IsLoadable");
            }
        }

        public bool IsInterrupted
        {
            get { return _isInterrupted; }

            set
            {
                _isInterrupted = value;
                Changed("IsInterrupted");
            }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }

            set
            {
                _isDeleted = value;
                Changed("IsDeleted");
            }
        }

        public bool IsReelEditMode
        {
            get { return _isReelEditMode; }

            set
            {
                _isReelEditMode = value;
                Changed("IsReelEditMode");
            }
        }

        public bool IsReelRewindMode
        {
            get { return _isReelRewindMode; }

            set
            {
                _isReelRewindMode = value;
                Changed("IsReelRewindMode");
            }
        }

        public string ReportsDone
        {
            get { return _reportsDone; }

            set
            {
                _reportsDone = value;
                Changed("ReportsDone");
            }
        }

        //--------------------------------

        private void Changed(string propertyName)
        {
            // Raising is skipped while nothing has subscribed. That is the case during every
            // constructor, because no subscriber can attach before construction ends.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
