using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
  /// <summary>
  /// OrderProtReferenceImage implementation as XElement wrapper
  /// </summary>
  internal class XOrderProtReferenceImage : OrderProtReferenceImage
  {
    private XElement refImgElement;

    /// <summary>
    /// Initializes a new instance of the XOrderProtReferenceImage class.
    /// </summary>
    /// <param name="refImgElem">XElemennt containing the reference image</param>
    /// <param name="absPath">The absolute path prefix for the url</param>
    /// <exception cref="XOrderProtocolException">If the element contains no image</exception>
    /// <exception cref="OrderProtocolException">If the absolute path prefix is not rooted</exception>
    public XOrderProtReferenceImage(XElement refImgElem, string absPath)
    {
      // A null element leaves the object unset instead of throwing.
      if (refImgElem != null)
      {
        refImg = refImgElem.Value;
        // An element with no text is rejected because the image reference is its only content.
        if ((refImg == null) || (refImg == "")) throw new XOrderProtocolException("XOrderProtReferenceImage: XElement refImgElem do not contain any image");
        this.absPathPrefix = absPath;
        // The prefix must be an absolute path because the image url is built on it.
        if ((this.absPathPrefix == null) || (this.absPathPrefix == "") ||
          (!Path.IsPathRooted(this.absPathPrefix)))
        {
          throw new OrderProtocolException("XOrderProtReferenceImage: the absolute path prefix is not rooted");
        }
        refImgElement = refImgElem;
      }
    }

    /// <summary>
    /// Initializes a new instance of the XOrderProtReferenceImage class.
    /// </summary>
    /// <param name="refImgElemName">The XElemennt containing the reference image</param>
    /// <param name="newImage">The absolute path to the new image</param>
    /// <param name="absPath">The absolute path prefix for the url</param>
    /// <exception cref="OrderProtocolException">If the absolute path prefix is not rooted</exception>
    public XOrderProtReferenceImage(string refImgElemName, string newImage, string absPath)
    {
      // A null or empty image leaves the object unset; no element is created.
      if (newImage != null)
      {
        if (newImage != "")
        {
          refImgElement = new XElement(refImgElemName);
          refImgElement.SetValue(newImage);
          refImg = newImage;
          this.absPathPrefix = absPath;
          if ((this.absPathPrefix == null) || (this.absPathPrefix == "") ||
            (!Path.IsPathRooted(this.absPathPrefix)))
          {
            throw new OrderProtocolException("XOrderProtReferenceImage: the absolute path prefix is not rooted");
          }
        }
      }
    }

    /// <summary>
    /// Gets the protocol reference image
    /// </summary>
    public OrderProtReferenceImage refImageInfo
    {
      get
      {
        return this;
      }
    }

    /// <summary>
    /// Gets the XElement embedded in the reference image
    /// </summary>
    public XElement XRefImgElement
    {
      get
      {
        return refImgElement;
      }
    }
  }

  /// <summary>
  /// Used to create the information about reel relation to the production process
  /// </summary>
  internal class XReelHistoryData : ReelHistoryData
  {
    private XElement reelHistoryElement;

    /// <summary>
    /// Constructor called when a new history element was created
    /// </summary>
    /// <param name="reelHistElem">The new history element created</param>
    /// <param name="data">the new empty ReelData</param>
    public XReelHistoryData(XElement reelHistElem, ReelHistoryData data)
      : base(data)
    {
      reelHistoryElement = reelHistElem;
    }

    /// <summary>
    /// Constructor called when one history was specified
    /// </summary>
    /// <param name="reelHistElem">The history information</param>
    /// <exception cref="XOrderProtocolException">If a reel element does not contain a reel id</exception>
    public XReelHistoryData(XElement reelHistElem)
    {
      if (reelHistElem != null)
      {
        IEnumerable<XElement> reelDefElems = reelHistElem.Elements(XReelDefData.ReelDefElementName);
        if (reelDefElems.Any())
        {
          foreach (XElement red in reelDefElems)
          {
            XAttribute idAttribute = red.Attribute(XReelDefData.ReelIdAttrName);
            string reelId;
            if (idAttribute != null)
            {
              reelId = idAttribute.Value;
            }
            else throw new XOrderProtocolException("XReelHistoryData constructor: " + reelHistElem.Name.ToString() +
              " element did not contain the reel id attribute.");

            XReelDefData xReelDefData = new XReelDefData(red);
            this.reelDataHist.Add(reelId, xReelDefData.ReelDefInfo);
          }
          // Current reels are derived only after every reel entry is loaded, since the parent and
          // child relations span all entries.
          DetermineCurrentReels();
        }
        this.reelHistoryElement = reelHistElem;
      }
    }

    /// <summary>
    /// Constructor called to create an empty history
    /// </summary>
    /// <param name="reelHistElemName">The name of the history element</param>
    public XReelHistoryData(string reelHistElemName)
    {
      // An empty history has no reel entries, so no current reels are determined.
      this.reelHistoryElement = new XElement(reelHistElemName);
    }

    /// <summary>
    /// Gets the reel history
    /// </summary>
    public ReelHistoryData ReelHistoryInfo
    {
      get
      {
        return this;
      }

      private set { }
    }

    /// <summary>
    /// Gets the reel history as a XelementReelHistory
    /// </summary>
    public XElement ReelHistoryElem
    {
      get
      {
        return this.reelHistoryElement;
      }

      private set { }
    }

    /// <summary>
    /// Create an history of the creation of a new base reel
    /// </summary>
    /// <param name="newReelId">The id of the new reel</param>
    /// <param name="protAccess">The protocol access to identify the reel</param>
    /// <param name="reelParams">The parameters used to register the reel, like who did it and when</param>
    /// <param name="isValid">The boolean to indicate if the reel is valid</param>
    /// <param name="custIdCalcMode">The algorithm to be used to calculate the CustomerIdMode</param>
    /// <param name="isClientCustId">The flag to raise if the reel Customer Id is given by the client and not calculated</param>
    /// <returns>True if the history could be created</returns>
    public bool InsertNewBaseReel(string newReelId, ReelProtocolAccess protAccess, ProcessStepOp reelParams,
      bool isValid, CustomerReelIdModeData custIdCalcMode, bool isClientCustId)
    {
      if (newReelId != null)
      {
        if (newReelId != "")
        {
          // A reel id already in the history means the request is inconsistent, so nothing is
          // written and false is returned.
          if (!this.IsAlreadyIn(newReelId)) // the reel is supposed to be new so if in there something is wrong
          {
            // Determine the number of deleted reels 
            List<string> deletedReelsIds = new List<string>();
            // Only deleted base reels count here; the customer id mode receives their ids when
            // computing the new reel's customer id.
            foreach (KeyValuePair<string, ReelDefData> kvp in this.reelDataHist)
            {
              if (kvp.Value.IsBaseReel())
              {
                if (kvp.Value.IsReelDeleted()) deletedReelsIds.Add(kvp.Key);
              }
            }
            string customerReelId = custIdCalcMode.GetId(newReelId, deletedReelsIds);
            XReelDefData newReelDefData = new XReelDefData(
              XReelDefData.ReelDefElementName,
              XReelDefData.ReelIdAttrName,
              newReelId,
              null,
              customerReelId,
              isClientCustId,
              reelParams,
              protAccess);

            // The XML element and the dictionary entry are added together so the XML and the
            // in-memory history stay matched.
            this.ReelHistoryElem.Add(newReelDefData.XReelDefElem);
            this.reelDataHist.Add(newReelId, newReelDefData.ReelDefInfo);
            // An invalid reel is still registered first and then marked deleted, so its id is kept
            // and takes part in later customer id computation.
            if (!isValid)
            {
              return this.SetReelDeleted(newReelId, true, custIdCalcMode);
            }
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Create an history of a parent - children relation when a parent reel is split into children
    /// </summary>
    /// <param name="parentReelId">The id of the parent reel</param>
    /// <param name="protSets">The protocol accesses to identify each new child reel</param>
    /// <param name="operatorName">The name of the operator doing the split</param>
    /// <param name="stepId">The step id describing the split process step</param>
    /// <param name="idMode">The mode used to calculate the child reel customer ids</param>
    /// <param name="newReelIds">out: The reel ids of the children (matching the protocol accesses)</param>
    /// <returns>true if history creation is correct</returns>
    public bool InsertNewReels(string parentReelId, List<ReelProtocolAccessAndId> protSets,
      string operatorName, string stepId, string idMode, out string[] newReelIds)
    {
      // out parameters
      newReelIds = null;

      // check parent reel registration to history
      if (!this.ReelsProduction.ContainsKey(parentReelId)) return false;

      // calculate the last current reel Id (using the last current reel in the history starting by the given parent)
      string parentCustId = this.ReelsProduction[parentReelId].CustomerReelId;
      string resultCustReelId;
      string resultReelId = this.LastCurrentReelIdForParent(parentReelId, out resultCustReelId);
      // The generator starts from the last current reel below this parent, so new child ids
      // continue after siblings from earlier splits instead of restarting.
      ChildReelIdGenerator generator = new ChildReelIdGenerator(parentReelId, resultReelId);
      // Customer ids are derived the same way from the parent's customer id, giving child customer
      // ids that follow the parent's numbering.
      ChildReelIdGenerator custReelIdCalc = new ChildReelIdGenerator(parentCustId, resultCustReelId);
      if ((generator != null) &&
        (protSets != null) &&
        (protSets.Count > 0))
      {
        // test if the parent is still current and exists in the history
        if (this.IsCurrentAndValid(parentReelId) &&
          (protSets != null))
        {
          // calculate the child ids and append the reels to the history along with the parent and children with all
          // the required information
          newReelIds = new string[protSets.Count];
          for (int i = 0; i < protSets.Count; i++)
          {
            ReelProtocolAccess accessSet = protSets[i];
            newReelIds[i] = generator.GetNextId();
            string ri = newReelIds[i];
            // A generated id can already exist in the history; underscores are appended until it
            // is unique, e.g. "A1" becomes "A1_" or "A1__". newReelIds receives the suffixed
            // id, so the returned array matches the ids stored.
            while (this.IsAlreadyIn(ri))
            {
              ri += "_";
            }
            newReelIds[i] = ri;

            string custReelId;
            // Customer id precedence: an id given with the protocol access wins, then the
            // parent-based sequence when the parent has a customer id and no mode is named,
            // otherwise the named mode computes one from the child id.
            if ((protSets[i].ReelCustomerId != null) &&
              (protSets[i].ReelCustomerId != ""))
            {
              custReelId = protSets[i].ReelCustomerId;
            }
            else if ((parentCustId != null) && (parentCustId != "") && (idMode == null))
            {
              custReelId = custReelIdCalc.GetNextId();
            }
            else
            {
              CustomerReelIdModeData modeData = new CustomerReelIdModeData(idMode);
              custReelId = modeData.GetId(ri, null);
            }

            XReelDefData child = new XReelDefData(
              XReelDefData.ReelDefElementName, // a reel element
              XReelDefData.ReelIdAttrName, // the reelid attribute name
              ri, // the reel id of the child
              parentReelId, // the reel id of the parent
              custReelId,
              true,
              new ProcessStepOp(operatorName, stepId),
              accessSet);
            this.ReelHistoryElem.Add(child.XReelDefElem);
            this.reelDataHist.Add(ri, child.ReelDefInfo);
          }
          // The parent is marked non-current only after all children are added, so the
          // parent-still-current check above holds for the whole loop.
          this.SetToNoCurrent(parentReelId); // set parent no longer current
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Create an history of an append operation of one reel to another
    /// </summary>
    /// <param name="reelId1">The reel id of the reel to which the append operation is performed</param>
    /// <param name="reelId2">The reel id of the reel to append</param>
    /// <param name="operatorName">The name of the operator doing the append</param>
    /// <param name="stepId">The step id describing the append process step</param>
    /// <param name="insertCustomerReelId">The customer reel id to associate to the new reel</param>
    /// <param name="newId">out: The new reel id resulting from the append operation</param>
    /// <returns>True if the history creation could be performed</returns>
    public bool AppendReels(string reelId1, string reelId2, string operatorName, string stepId,
      string insertCustomerReelId, out string newId)
    {
      // build result reel id
      newId = null;
      if (this.IsCurrentAndValid(reelId1))
      {
        if (this.IsCurrentAndValid(reelId2))
        {
          // The joined reel id is "id1_id2" and its parent field is "id1+id2"; the '+' form
          // records both sources. Adding newId throws on the history dictionary if the same pair
          // was joined before.
          newId = reelId1 + "_" + reelId2;
          XReelDefData child = null;

          // build reel protocol access set
          ReelProtocolAccess newAccessSet = new ReelProtocolAccess(
            this.CurrentReelsProtocolAccess[reelId1],
            this.CurrentReelsProtocolAccess[reelId2]);
          ProcessStepOp opSet = new ProcessStepOp(operatorName, stepId);
          child = new XReelDefData(
            XReelDefData.ReelDefElementName,
            XReelDefData.ReelIdAttrName,
            newId,
            reelId1 + "+" + reelId2,
            insertCustomerReelId,
            false,
            opSet,
            newAccessSet);
          this.ReelHistoryElem.Add(child.XReelDefElem);
          this.reelDataHist.Add(newId, child.ReelDefInfo);

          // set the two valid reels as non current
          this.SetToNoCurrent(reelId1);
          this.SetToNoCurrent(reelId2);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Marks a reel deleted (or active again) in the history XML and data. The customer ids of the
    /// other base reels that the client did not choose are then calculated anew, since the
    /// deleted base reels take part in that calculation.
    /// </summary>
    /// <returns>True if the reel was found and updated</returns>
    internal bool SetReelDeleted(string reelId, bool delete, CustomerReelIdModeData custIdCalcMode)
    {
      if (reelId == null || this.reelDataHist == null || !this.reelDataHist.ContainsKey(reelId))
        return false;
      XElement rde = this.reelHistoryElement.Elements(XReelDefData.ReelDefElementName)
        .FirstOrDefault(e => (e.Attribute(XReelDefData.ReelIdAttrName) != null) && (e.Attribute(XReelDefData.ReelIdAttrName).Value == reelId));
      if (rde == null)
        return false;
      XReelDefData reelDefData = new XReelDefData(rde, this.reelDataHist[reelId]);
      reelDefData.SetDeleted(delete);
      this.reelDataHist[reelId] = reelDefData.ReelDefInfo;
      if (custIdCalcMode != null)
      {
        List<string> deletedReelsIds = this.reelDataHist.Where(kvp => kvp.Value.IsBaseReel() && kvp.Value.IsReelDeleted()).Select(kvp => kvp.Key).ToList();
        foreach (string baseReelId in this.reelDataHist.Where(kvp => kvp.Value.IsBaseReel() && !kvp.Value.IsReelDeleted() && !kvp.Value.IsClientCustId).Select(kvp => kvp.Key).ToList())
        {
          InsertCustomerReelId(baseReelId, custIdCalcMode.GetId(baseReelId, deletedReelsIds));
        }
      }
      return true;
    }

    /// <summary>
    /// Recreate the Xml Information for the reel data history when a customer reel id is changed
    /// </summary>
    /// <param name="reelId">The reel id of the reel to which the customer reel id change is applied</param>
    /// <param name="newCustomerReelId">The customer reel id resulting from the change</param>
    /// <returns>True if the data was updated</returns>
    internal bool InsertCustomerReelId(string reelId, string newCustomerReelId)
    {
      bool ret = false;
      IEnumerable<XElement> reelDefElems = this.reelHistoryElement.Elements(XReelDefData.ReelDefElementName);
      if (reelDefElems.Any())
      {
        if ((this.reelDataHist != null) && (this.reelDataHist.Count > 0))
        {
          if (this.reelDataHist.ContainsKey(reelId))
          {
            // A null customer id is stored as an empty string so the attribute is always written.
            if (newCustomerReelId == null) newCustomerReelId = "";
            foreach (XElement rde in reelDefElems)
            {
              XAttribute idAttribute = rde.Attribute(XReelDefData.ReelIdAttrName);
              if (idAttribute != null)
              {
                if (idAttribute.Value == reelId)
                {
                  if (rde.Attribute(XReelDefData.CustomerIdAttrName) != null)
                  {
                    rde.Attribute(XReelDefData.CustomerIdAttrName).SetValue(newCustomerReelId);
                  }
                  else
                  {
                    rde.SetAttributeValue(XReelDefData.CustomerIdAttrName, newCustomerReelId);
                  }

                  // Setting the flag to false marks the customer id as no longer given by the
                  // client.
                  if (rde.Attribute(XReelDefData.CustomerIdFlgAttrName) != null)
                  {
                    rde.Attribute(XReelDefData.CustomerIdFlgAttrName).SetValue(false);
                  }
                  else
                  {
                    rde.SetAttributeValue(XReelDefData.CustomerIdFlgAttrName, false);
                  }
                  ret = true;
                  break;
                }
              }
            }
            if (ret)
            {
              // The in-memory reel data is only updated when a matching XML element was found,
              // keeping both in step.
              this.reelDataHist[reelId].InsertCustomerReelId(newCustomerReelId, false);
            }
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Recreate the Xml Information for the reel data history when a report is registered for a reel
    /// </summary>
    /// <param name="reelId">The reel id of the reel to which the change is applied</param>
    /// <param name="reportId">The report id of the report that will be registered for this reel</param>
    /// <returns>True if the data was updated</returns>
    internal bool InsertReportDone(string reelId, string reportId)
    {
      bool ret = false;
      IEnumerable<XElement> reelDefElems = this.reelHistoryElement.Elements(XReelDefData.ReelDefElementName);
      if (reelDefElems.Any())
      {
        if ((this.reelDataHist != null) && (this.reelDataHist.Count > 0))
        {
          if (this.reelDataHist.ContainsKey(reelId))
          {
            if ((reportId != null) && (reportId != ""))
            {
              foreach (XElement rde in reelDefElems)
              {
                XAttribute idAttribute = rde.Attribute(XReelDefData.ReelIdAttrName);
                if (idAttribute != null)
                {
                  if (idAttribute.Value == reelId)
                  {
                    // Report ids are stored as a single ';'-separated attribute, e.g. "R1;R2".
                    string previousReportsId = null;
                    if (rde.Attribute(XReelDefData.ReportsIdAttrName) != null)
                    {
                      previousReportsId = rde.Attribute(XReelDefData.ReportsIdAttrName).Value;
                    }
                    if (previousReportsId != null && previousReportsId != "")
                    {
                      // A report already listed counts as success without writing, so registering
                      // the same report twice leaves one entry.
                      if (previousReportsId.Split(';').Contains(reportId))
                      {
                        ret = true;
                        break;
                      }
                      rde.Attribute(XReelDefData.ReportsIdAttrName).SetValue(previousReportsId + ";" + reportId);
                    }
                    else
                    {
                      rde.SetAttributeValue(XReelDefData.ReportsIdAttrName, reportId);
                    }
                    ret = true;
                    break;
                  }
                }
              }
              if (ret)
              {
                this.reelDataHist[reelId].InsertReportDone(reportId);
              }
            }
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Recreate the Xml Information for the reel data history when a reel is added a new process step
    /// </summary>
    /// <param name="reelIds">The array of reel id to which the change is applied</param>
    /// <param name="newStep">The new step to append</param>
    internal void AddProcessStep(string[] reelIds, ProcessStepDef newStep)
    {
      IEnumerable<XElement> reelDefElems = this.reelHistoryElement.Elements(XReelDefData.ReelDefElementName);
      if (reelDefElems.Any())
      {
        if (reelIds != null)
        {
          // Ids with no matching element are skipped without error.
          foreach (string reelId in reelIds)
          {
            foreach (XElement rde in reelDefElems)
            {
              XAttribute idAttribute = rde.Attribute(XReelDefData.ReelIdAttrName);
              if (idAttribute != null)
              {
                if (idAttribute.Value == reelId)
                {
                  // The wrapper edits the existing element in place, so the step is written into
                  // the history XML and then added to the in-memory reel data.
                  XReelDefData reelDefData = new XReelDefData(rde, this.reelDataHist[reelId]);
                  reelDefData.AddProcessStep(newStep);
                  // Looking up reelId throws if an element id has no dictionary entry; both are
                  // built together, so they normally match.
                  this.reelDataHist[reelId].Add(newStep);
                  break;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Recreate the Xml Information for the reel data history when all reels are added a new process step, the step
    /// includes length statistics built from the previous statistics and the new number of lanes
    /// </summary>
    /// <param name="stepOp">The operator and time of the operation</param> 
    /// <param name="nbLanes">The number of lanes used</param> 
    internal void AddNewLaneNbProcessStepToReels(ProcessStepOp stepOp, int nbLanes)
    {
      IEnumerable<XElement> reelDefElems = this.reelHistoryElement.Elements(XReelDefData.ReelDefElementName);
      if (reelDefElems.Any())
      {
        if (this.reelDataHist.Any())
        {
          // Every reel in the history gets the step, including reels that are no longer current or
          // are deleted.
          foreach (KeyValuePair<string, ReelDefData> kvp in this.reelDataHist)
          {
            foreach (XElement rde in reelDefElems)
            {
              XAttribute idAttribute = rde.Attribute(XReelDefData.ReelIdAttrName);
              if (idAttribute != null)
              {
                if (idAttribute.Value == kvp.Key)
                {
                  XReelDefData reelDefData = new XReelDefData(rde, this.reelDataHist[kvp.Key]);
                  ReelLanesLengthStats oldStats = this.reelDataHist[kvp.Key].LengthStatistics;
                  // Each reel's new step carries statistics rebuilt from its previous statistics
                  // for the new lane count.
                  ReelLanesLengthStats newStats = new ReelLanesLengthStats(oldStats, nbLanes);
                  ProcessStepDef newStep = new ProcessStepDef(stepOp, newStats);
                  reelDefData.AddProcessStep(newStep);
                  this.reelDataHist[kvp.Key].Add(newStep);
                  break;
                }
              }
            }
          }
        }
      }
    }
  }
}
