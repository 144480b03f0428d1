/*
 * Keeps a production order protocol as one XML tree and mirrors its sections in the inherited info
 * fields: order data, production protocol, reel history, use description sets and cut patterns.
 * The constructor either loads and optionally schema-validates an existing file, or starts a fresh
 * root with a generated id. Each change method wraps the current section element and its info
 * object in a section helper and lets the helper edit the tree in place. It then copies the
 * helper's info back into the field, so tree and fields stay in step. Save writes the edited tree
 * to a stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml.Schema;

namespace SyraTro.Reel.XReelProtocol
{
  public class XOrderProtocolData: OrderProtocolData
  {
    /// <summary>
    /// Root of the XML tree that the change methods edit in place and Save writes; stays null when
    /// the constructor gets no stream.
    /// </summary>
    XElement orderProtocolRootElement;
    static char orderProtDirSepChar = '/';
    /// <summary>
    /// Absolute form of protPath, resolved before the stream check so it is set in every case; it
    /// is handed to the reference image and production protocol helpers.
    /// </summary>
    string absProtPath;

    internal XOrderProtocolData(FileStream xmlStream, string xsdFile, string protPath)
    {
      absProtPath = Path.GetFullPath(protPath);
      if (xmlStream == null)
      {
        return;
      }
      // Streams of 18 bytes or less count as empty: instead of parsing, a new id is generated and
      // written onto a new productionOrderProtocol root.
      if (xmlStream.Length > 18)
      {
        readDataFromFile(xmlStream, xsdFile);
      }
      else
      {
        id = OrderProtIdGenerator.Next();
        orderProtocolRootElement = new XElement("productionOrderProtocol");
        orderProtocolRootElement.SetAttributeValue("orderProtocolId", id);
      }
    }

    /// <summary>
    /// Returns this object typed as its base class, giving callers the parsed info fields.
    /// </summary>
    internal OrderProtocolData OrderProtocolInfo
    {
      get { return this; }
    }

    /// <summary>
    /// The protocol as XML text, as Save writes it; null while no root element exists.
    /// </summary>
    internal string XmlText
    {
      get { return orderProtocolRootElement?.ToString(); }
    }

    internal void Save(FileStream file)
    {
      // Without a root element nothing is written and the stream is left as it was.
      if (orderProtocolRootElement != null)
      {
        orderProtocolRootElement.Save(file);
    }
    }

    /// <summary>
    /// Throws XReelProtocolException or NullReferenceException
    /// </summary>
    internal bool ExtendUseDescriptionsByEdit(string operatorName, UsesAndLanesData newUsesLanes)
    {
      if (newUsesLanes!=null)
      {
        // Edits are tagged with an origin of the form editDetectorUsesAndLanes:<operator> and
        // passed as standard; a null set returns false without touching the tree.
        return ExtendUseDescriptions("editDetectorUsesAndLanes:"+operatorName, true, newUsesLanes);
      }
      return false;
    }

    /// <summary>
    /// Adds one uses-and-lanes description to the order's sets; returns true for any non-null input
    /// and false for null.
    /// </summary>
    bool ExtendUseDescriptions(string origin, bool isStandard, UsesAndLanesDescription newUsesAndLanes)
    {
      if (newUsesAndLanes != null)
      {
        XUseDescriptionSets descSets = null;
        // First set: a new useDescriptionSetProtocol element is placed right after
        // reelHistoryProtocol, or appended to the root when no history exists yet, so the sections
        // keep their order.
        if (useDescriptionSets == null)
        {
          descSets = new XUseDescriptionSets("useDescriptionSetProtocol");
          XElement reelHisElem = orderProtocolRootElement.Element("reelHistoryProtocol");
          if (reelHisElem != null)
          {
            reelHisElem.AddAfterSelf(descSets.XUseDescSetsElem());
          }
          else
          {
            orderProtocolRootElement.Add(descSets.XUseDescSetsElem());
          }
        }
        else
        {
          // Later sets: the helper wraps the existing element together with the current sets, so
          // Extend adds to both.
          descSets = new XUseDescriptionSets(orderProtocolRootElement.Element("useDescriptionSetProtocol"), useDescriptionSets);
        }
        descSets.Extend(origin, isStandard, newUsesAndLanes);
        useDescriptionSets = descSets;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Adds a cut pattern and returns true only when the helper reports a change; only then is
    /// cutPatterns replaced by the helper's info.
    /// </summary>
    internal bool ExtendCutPatterns(ReelCutPattern cutPattern)
    {
      if (cutPattern != null)
      {
        XReelCutPatterns reelCutPatterns = null;
        // A new reelCutPatternProtocol element goes after useDescriptionSetProtocol, else after
        // reelHistoryProtocol, else at the end of the root, giving the order history, use
        // descriptions, cut patterns.
        if (cutPatterns == null)
        {
          reelCutPatterns = new XReelCutPatterns("reelCutPatternProtocol");
          XElement useDescSetsElem = orderProtocolRootElement.Element("useDescriptionSetProtocol");
          if (useDescSetsElem == null)
          {
            useDescSetsElem = orderProtocolRootElement.Element("reelHistoryProtocol");
          }
          if (useDescSetsElem != null)
          {
            useDescSetsElem.AddAfterSelf(reelCutPatterns.XReelCutPatternsElem);
          }
          else
          {
            orderProtocolRootElement.Add(reelCutPatterns.XReelCutPatternsElem);
          }
        }
        else
        {
          reelCutPatterns = new XReelCutPatterns(orderProtocolRootElement.Element("reelCutPatternProtocol"), cutPatterns);
        }
        bool hasChanged = reelCutPatterns.Extend(cutPattern);
        if (hasChanged)
        {
          cutPatterns = reelCutPatterns.ReelCutPatternsInfo;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The reel history edits share one pattern. They do nothing and return false until a reel
    /// history exists, which InsertNewProtocol or loading creates. Each builds a helper over the
    /// reelHistoryProtocol element and the current info, and copies the info back only when the
    /// helper succeeds.
    /// </summary>
    internal bool InsertReelCuts(string reelId, List<ReelProtocolAccessAndId> newProts, string operatorName, string stepId, string idMode, out string[] newIds)
    {
      // newIds stays null when no reel history exists; otherwise the helper sets it.
      newIds = null;
      if (reelHistoryInfo != null)
      {
        XReelHistoryData reelHistoryData = new XReelHistoryData(orderProtocolRootElement.Element("reelHistoryProtocol"), reelHistoryInfo);
        if (reelHistoryData.InsertNewReels(reelId, newProts, operatorName, stepId, idMode, out newIds))
        {
          reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
          return true;
        }
      }
      return false;
    }

    internal bool AppendReels(string reelId1, string reelId2, string operatorName, string stepId, string insertNewReelId, out string newReelId)
    {
      // newReelId stays null when no reel history exists; otherwise the helper sets it, with
      // insertNewReelId passed through.
      newReelId = null;
      if (reelHistoryInfo != null)
      {
        XReelHistoryData reelHistoryData = new XReelHistoryData(orderProtocolRootElement.Element("reelHistoryProtocol"), reelHistoryInfo);
        if (reelHistoryData.AppendReels(reelId1, reelId2, operatorName, stepId, insertNewReelId, out newReelId))
        {
          reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
          return true;
        }
      }
      return false;
    }

    internal void AddProcessStepToReel(string[] reelIds, ProcessStepDef newStep)
    {
      if (reelHistoryInfo != null)
      {
        XReelHistoryData reelHistoryData = new XReelHistoryData(orderProtocolRootElement.Element("reelHistoryProtocol"), reelHistoryInfo);
        reelHistoryData.AddProcessStep(reelIds, newStep);
        // The helper reports no result here, so the info is copied back after every call.
        reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
      }
    }

    internal void AddNewLaneNbProcessStepToReels(ProcessStepOp stepOp, int nbLanes)
    {
      if (reelHistoryInfo != null)
      {
        XReelHistoryData reelHistoryData = new XReelHistoryData(orderProtocolRootElement.Element("reelHistoryProtocol"), reelHistoryInfo);
        reelHistoryData.AddNewLaneNbProcessStepToReels(stepOp, nbLanes);
        // Same as AddProcessStepToReel: the info is copied back without a success check.
        reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
      }
    }

    internal bool SetReelDeleted(string reelId, bool delete, CustomerReelIdModeData custIdCalcMode)
    {
      if (reelHistoryInfo != null)
      {
        XReelHistoryData reelHistoryData = new XReelHistoryData(orderProtocolRootElement.Element("reelHistoryProtocol"), reelHistoryInfo);
        if (reelHistoryData.SetReelDeleted(reelId, delete, custIdCalcMode))
        {
          reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
          return true;
        }
      }
      return false;
    }

    internal bool SetCustomerReelId(string reelId, string newId)
    {
      if (reelHistoryInfo != null)
      {
        XReelHistoryData reelHistoryData = new XReelHistoryData(orderProtocolRootElement.Element("reelHistoryProtocol"), reelHistoryInfo);
        // The helper's InsertCustomerReelId does the update; false when the history is missing or
        // the helper refuses.
        if (reelHistoryData.InsertCustomerReelId(reelId, newId))
        {
          reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Takes a new reel protocol package into the order: the first protocol brings the order
    /// data and the uses and lanes, the protocol location goes into the production protocol, and
    /// the reel it holds becomes a new base reel (named by the protocol id) in the reel history.
    /// False when the protocol can't be read or is in the order already.
    /// </summary>
    internal bool InsertNewProtocol(ProtocolAndOrderLocationData protLoc, string reelProtocolSchema, CustomerReelIdModeData idMode,
      bool isClientCustId, string machine, bool isValid, bool cut, string cutIdMode)
    {
      // Both a location and a root element are needed, so an order protocol built without a stream
      // rejects every insert.
      if (protLoc == null || orderProtocolRootElement == null)
        return false;
      ProtocolDataElement protData = protLoc.GetProtData();
      if (protData == null)
        return false;
      // Metadata is read from the protocol data, with the directory of the protocol file as second
      // argument.
      XReelProtocolMetaData meta = new XReelProtocolMetaData(protData, Path.GetDirectoryName(protLoc.ProtocolFileLocation));
      string protId = meta.ProtFileId;
      // The protocol id also names the new base reel, so an empty id, or one already in the
      // history, is rejected before anything is written.
      if (string.IsNullOrEmpty(protId) || (reelHistoryInfo != null && reelHistoryInfo.IsAlreadyIn(protId)))
        return false;

      // Order data is taken only from the first protocol that carries job info, and it goes first
      // under the root as a reelHistory element, the name initFromXmlElem reads back.
      if (!orderInfo.Any() && meta.OrderInfo != null && meta.OrderInfo.JobInfo != null)
      {
        XOrderData orderData = new XOrderData("reelHistory", meta.OrderInfo);
        orderProtocolRootElement.AddFirst(orderData.XOrderDataElement());
        orderInfo.Add(orderData);
      }

      XElement prodElem = orderProtocolRootElement.Element("productionProtocol");
      XProductionProtocolData prodData;
      // A production element without info, or info without an element, counts as absent: a fresh
      // helper is built, and any stale element is removed before the new one is appended.
      if (prodElem == null || prodProtocolInfo == null)
      {
        prodData = new XProductionProtocolData("productionProtocol", absProtPath, orderProtDirSepChar);
        prodElem?.Remove();
        orderProtocolRootElement.Add(prodData.XProdProtocolElem);
      }
      else
        prodData = new XProductionProtocolData(prodElem, prodProtocolInfo, absProtPath, orderProtDirSepChar);
      // A null result aborts the insert; order data added above stays in the tree.
      if (prodData.InsertNewProtocol(protId, protLoc) == null)
        return false;
      prodProtocolInfo = prodData.ProductionInfo;

      XElement reelHistElem = orderProtocolRootElement.Element("reelHistoryProtocol");
      XReelHistoryData reelHistoryData;
      // A new reel history goes directly after the production element; an existing one is wrapped
      // with its info.
      if (reelHistElem == null || reelHistoryInfo == null)
      {
        reelHistoryData = new XReelHistoryData("reelHistoryProtocol");
        reelHistElem?.Remove();
        prodData.XProdProtocolElem.AddAfterSelf(reelHistoryData.ReelHistoryElem);
      }
      else
        reelHistoryData = new XReelHistoryData(reelHistElem, reelHistoryInfo);
      // Stats start from the protocol's inspection status and length only; the other arguments are
      // null.
      ReelLanesLengthStats stats = new ReelLanesLengthStats(meta.GetInspectionStatus(), null, null, meta.Length, (Dictionary<string, LaneDefData>)null);
      ReelProtocolAccess reelAccess = new ReelProtocolAccess(protId, stats);
      // A missing idMode falls back to a default CustomerReelIdModeData; a refused base reel
      // returns false after the production protocol has already been updated.
      if (!reelHistoryData.InsertNewBaseReel(protId, reelAccess, new ProcessStepOp(machine, ""), isValid, idMode ?? new CustomerReelIdModeData(), isClientCustId))
        return false;
      reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
      // An order without uses and lanes takes them from its first reel.
      if (useDescriptionSets == null && meta.GetOrigLanesAndUsesDesc() != null)
      {
        ExtendUseDescriptions("reelProtocol:" + protId, true, meta.GetOrigLanesAndUsesDesc());
      }
      return true;
    }

    internal bool SetReportDone(string reelId, string reportId)
    {
      if (reelHistoryInfo != null)
      {
        // Same pattern as the other reel history edits: info is copied back only when the report
        // is recorded.
        XReelHistoryData reelHistoryData = new XReelHistoryData(orderProtocolRootElement.Element("reelHistoryProtocol"), reelHistoryInfo);
        if (reelHistoryData.InsertReportDone(reelId, reportId))
        {
          reelHistoryInfo = reelHistoryData.ReelHistoryInfo;
          return true;
        }
       }
      return false;
    }


    void readDataFromFile(FileStream xmlStream, string xsdFile)
    {
      // Repeats the constructor's 18-byte rule, so null or short streams are skipped here too.
      if (xmlStream == null || xmlStream.Length <= 18)
      {
        return;
      }
      // Clearing the root first means a parse or validation exception leaves no old tree behind.
      reset();
      XElement xe = XElement.Load(xmlStream);
      if (xe != null)
      {
        if (xsdFile != null)
        {
          // The schema file is loaded into a set, and the document is validated against the global
          // element of each schema that declares exactly one. With a null handler Validate throws
          // on the first error, so an invalid file never reaches initFromXmlElem.
          XmlSchemaSet xss = new XmlSchemaSet();
          XmlSchema xs = xss.Add("", xsdFile);
          foreach (XmlSchema xsd in xss.Schemas())
          {
            if (xsd.Elements.Count == 1)
            {
              foreach (XmlSchemaElement mytype in xsd.Elements.Values)
              {
                xe.Validate(mytype, xss, null);
              }
            }
          }
        }
        initFromXmlElem(xe);
      }
    }

    /// <summary>
    /// Fills the info fields from a loaded root. orderProtocolId is required, and every reelHistory
    /// child becomes an order data entry. Each optional section (reference image, production
    /// protocol, reel history, use descriptions, cut patterns) is parsed only when present;
    /// otherwise its field is left untouched.
    /// </summary>
    void initFromXmlElem(XElement xmlRootElement)
    {
      if (xmlRootElement != null)
      {
        XAttribute idAtt = xmlRootElement.Attribute("orderProtocolId");
        if (idAtt != null)
        {
          id = idAtt.Value;
        }
        else
        {
          // 'orderProtocolId' missing.
          throw new XReelProtocolException("Wrong format of productionOrder protocol (attribute 'orderProtocolId' missing");
        }
        List<XElement> orderElems = xmlRootElement.Elements("reelHistory").ToList<XElement>();
        XElement refImgElem = xmlRootElement.Element("imageReference");
        XElement prodElem = xmlRootElement.Element("productionProtocol");
        XElement reelHistElem = xmlRootElement.Element("reelHistoryProtocol");
        XElement usesAndLanesElem = xmlRootElement.Element("useDescriptionSetProtocol");
        XElement cutPatternElem = xmlRootElement.Element("reelCutPatternProtocol");
        if (orderElems != null)
        {
          XOrderData orData = null;
          foreach (XElement orderEl in orderElems)
          {
            orData = new XOrderData(orderEl);
            orderInfo.Add(orData);
          }
        }
        else
        {
          // No order datat in OrderProtFile
          throw new XReelProtocolException("Setup root element '" + xmlRootElement.Name.ToString() + "' for 'reelHistory'-element missing.");
        }
        if (refImgElem != null)
        {
          XOrderProtReferenceImage orpRefImg = new XOrderProtReferenceImage(refImgElem, absProtPath);
          refImage = orpRefImg.refImageInfo;
        }
        if (prodElem != null)
        {
          XProductionProtocolData xprodData = new XProductionProtocolData(prodElem, absProtPath, orderProtDirSepChar);
          prodProtocolInfo = xprodData.ProductionInfo;
        }
        if (reelHistElem != null)
        {
          XReelHistoryData xreelHistData = new XReelHistoryData(reelHistElem);
          reelHistoryInfo = xreelHistData.ReelHistoryInfo;
        }
        if (usesAndLanesElem != null)
        {
          XUseDescriptionSets xuseDescSet = new XUseDescriptionSets(usesAndLanesElem);
          useDescriptionSets = xuseDescSet;
        }
        if (cutPatternElem != null)
        {
          XReelCutPatterns xreelCutPatternSets = new XReelCutPatterns(cutPatternElem);
          cutPatterns = xreelCutPatternSets.ReelCutPatternsInfo;
        }
      }
      // The root is stored only after every section parsed, so an exception from any section
      // leaves it null.
      orderProtocolRootElement = xmlRootElement;
    }

    void reset()
    {
      // Only the tree is dropped; the info fields keep their values.
      orderProtocolRootElement = null;
    }
  }
}
