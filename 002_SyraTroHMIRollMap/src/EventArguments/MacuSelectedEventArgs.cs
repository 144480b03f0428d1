namespace SyraTro.HMI.RollMap.EventArguments
{
    /// <summary>
    /// Manage the arguments of referencing to a maculature event
    /// <summary>
    public class MacuSelectedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor
        /// <summary>
        public MacuSelectedEventArgs(string areaId)
        {
            // The identifier of the selected maculature area, as given by the sender; it is not
            // checked here.
            AreaId = areaId;
        }

        /// <summary>
        /// Retrieves or sets the virtual macu id selected
        /// <summary>
        public string AreaId { get; private set; }
    }
}
