namespace SyraTro.Data.Query
{
/// <summary>
/// Non relevant defect
/// </summary>
internal class NonRelevantDefect
{
    /// <summary>
    /// current module
    /// </summary>
    private SyraTro.Reel.InspectionModules module;

    /// <summary>
    /// current laneId
    /// </summary>
    private string laneId;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="cModule">The inspection module</param>   
    /// <param name="cLaneId">The lane id</param>   
    internal NonRelevantDefect(SyraTro.Reel.InspectionModules cModule, string cLaneId)
    {
        this.module = cModule;
        this.laneId = cLaneId;
    }

    /// <summary>
    /// Gets the module
    /// </summary>
    internal SyraTro.Reel.InspectionModules Module
    {
        get
        {
            return this.module;
        }
    }

    /// <summary>
    /// Gets the lane id
    /// </summary>
    internal string LaneId
    {
        get
        {
            return this.laneId;
        }
    }
}
}

namespace SyraTro.Data.Query
{
using SyraTro.Logging;
using SyraTro.Reel;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Store of non relevant defects of a reel
/// </summary>
internal class NonRelevantDefectDesc
{
    /// <summary>
    /// current order id
    /// </summary>
    private string orderId;
    /// <summary>
    /// current reel id
    /// </summary>
    private string reelId;

    /// <summary>
    /// store of defect-inspection status
    /// </summary>
    private Dictionary<String, NonRelevantDefect> nonRelevantDefectStore;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="oId">The order id</param>
    /// <param name="rId">The reel id</param>
    internal NonRelevantDefectDesc(string oId, string rId)
    {
        this.orderId = oId;
        this.reelId = rId;
        // Keys are defect ids compared by ordinal case-sensitive string equality, so ids differing
        // only in case are separate entries.
        this.nonRelevantDefectStore = new Dictionary<String, NonRelevantDefect>();
    }

    /// <summary>
    /// Gets current order id
    /// </summary>
    internal string OrderId
    {
        get
        {
            return this.orderId;
        }
    }

    /// <summary>
    /// Gets current reel id
    /// </summary>
    internal string ReelId
    {
        get
        {
            return this.reelId;
        }
    }
    /// <summary>
    /// Hands out the live dictionary, so changes made through it bypass the duplicate and status
    /// rules of UpdateDefectStatusList.
    /// </summary>
    public Dictionary<string, NonRelevantDefect> NonRelevantDefectStore
    {
        get
        {
            return this.nonRelevantDefectStore;
        }
    }

    /// <summary>
    /// update DefectStatusList
    /// </summary>
    /// <param name="module">based on defect from which module current record is being created</param>
    /// <param name="defId">The defect id</param>   
    /// <param name="newStatus">status of defect </param>
    /// <param name="laneId">laneId of defect </param>
    /// <returns>true if operation is successful else false</returns>
    internal bool UpdateDefectStatusList(InspectionModules module, string defId, DefectData.DefectStatusType newStatus, string laneId)
    {
        // Stays false unless a defect was actually added or removed.
        bool retVal = false;

        try
        {
            //Create/Remove data from nonRelevantDefectStore
            if (newStatus == DefectData.DefectStatusType.ACQUIRED)
            {
                //Remove if element already exists
                if (this.nonRelevantDefectStore.ContainsKey(defId) == true)
                {
                    // Only an entry that is present is removed, so marking an unknown or already
                    // relevant defect relevant returns false and changes nothing.
                    retVal = this.nonRelevantDefectStore.Remove(defId);
                }
            }
            else if (newStatus == DefectData.DefectStatusType.USER_DETECTED)
            {
                // A defect already marked non relevant keeps its first module and lane; marking it
                // again returns false instead of letting Add throw on the duplicate key.
                if(!this.nonRelevantDefectStore.ContainsKey(defId))
                {
                    this.nonRelevantDefectStore.Add(defId, new NonRelevantDefect(module, laneId));
                    retVal = true;
                }
            }
            else
            {
                retVal = false;
            }
        }
        catch (Exception ex)
        {
            Log.Save(Log.LogType.Error, Log.LogLevel.Info, this, "Caught Error: ", ex.ToString());
            retVal = false;
        }
        return retVal;
    }
}
}

namespace SyraTro.Data.Query {
	/// <summary>
	/// Groups the protocol element, description and data of the current reel so they can be swapped
	/// together.
	/// </summary>
	internal class CurrentReelContentData {
		public SyraTro.Reel.XReelProtocol.ProtocolDataElement currDataElem;
		
		public AvailableReelData reelDescData;
		
		public SyraTro.Reel.ReelData rData;
		
		public CurrentReelContentData(SyraTro.Reel.XReelProtocol.ProtocolDataElement dataElem, AvailableReelData descData, SyraTro.Reel.ReelData data) {
			this.currDataElem = dataElem;
			this.reelDescData = descData;
			this.rData = data;
		}
	}
}
namespace SyraTro.Data.Query {
	/// <summary>
	/// Pairs the current reel's content with its status.
	/// </summary>
	internal class CurrentReelData {
		public CurrentReelContentData content;
		
		public CurrReelStatus status;
		
		public CurrentReelData(CurrentReelContentData data, CurrReelStatus statusVal) {
			this.content = data;
			this.status = statusVal;
		}
		
		/// <summary>
		/// Update data
		/// </summary>
		/// <param name="newContent">New content of the reel</param>
		/// <returns>true if operation is successful else false</returns>
		internal bool UpdateContent(CurrentReelContentData newContent) {
			// The whole content is replaced, not merged, and status is left as it was; this always
			// returns true.
			this.content = newContent;
			return true;
		}
	}
}
