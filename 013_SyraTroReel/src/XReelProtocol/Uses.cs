/*
 * Maps use sections and the defect grid to and from XML. XIndividualUsesDescData writes one use as
 * an element with id, status name and rectangle coordinates, or reads coords and status back from
 * such an element. XUsesDescData groups those elements by id under one root and parses each child
 * through the single-use constructor, adding context to protocol errors. XUsesGridDescData writes
 * and reads a grid header of four bounds and a defect-grid node of counts and offsets. The static
 * GetReportElem helpers build report elements from use data and return null when nothing valid
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SyraTro.Logging;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Pairs one use section's base description with the XElement that represents it; the element
    /// is a serialized data member.
    /// </summary>
    [DataContract]
    class XIndividualUsesDescData : IndividualUseDescData
    {
        [DataMember]
        private XElement secElement;
        
        #region CONSTRUCTORS

        /// <summary>
        /// The base constructor runs first with newSecDef. Status is then written as its enum name
        /// and Section as a coordinate string, beside the id attribute.
        /// </summary>
        internal XIndividualUsesDescData(string secElemName, string idElName, string id, IndividualUseDescData newSecDef) : base(newSecDef)
        {
            secElement = new XElement(secElemName);
            secElement.SetAttributeValue(idElName, id);
            secElement.SetAttributeValue(CommonXReelStructure.useStatusEl, Status.ToString());
            secElement.SetAttributeValue(CommonXReelStructure.coordsAtt, ReadWriteCoords.coordsStringFromRect(Section));
        }

        /// <summary>
        /// Parses a use element. Unlike lanes, both attributes are optional here, and a missing one
        /// leaves the corresponding base value as it was. A null element is accepted and leaves
        /// secElement null.
        /// </summary>
        internal XIndividualUsesDescData(XElement secElem)
        {
            if (secElem != null)
            {
                XAttribute coordsAttr = secElem.Attribute(CommonXReelStructure.coordsAtt);
                if (coordsAttr != null)
                {
                    try
                    {
                        // Coordinate parse errors arrive as ReelDataException, and the element
                        // name is added to their context before rethrowing.
                        Init(ReadWriteCoords.rectFromCoords(coordsAttr.Value));
                    }
                    catch (ReelDataException e)
                    {
                        e.Data.Add("Exception raised when reading from use element named " + secElem.Name.ToString() + " : ", ParentMethod.Name);
                        throw e;
                    }
                }

                XAttribute statusAttr = secElem.Attribute(CommonXReelStructure.useStatusEl);
                if (statusAttr != null)
                {
                    // Case-sensitive parse of the enum name written by the other constructor, so a
                    // name stored as Status.ToString() round-trips. Any text it rejects falls back
                    // to NOT_USED. Enum.TryParse also accepts numeric text such as "0".
                    if (!Enum.TryParse(statusAttr.Value, false, out status))
                    {
                        status = UseDescStatus.NOT_USED;
                    }
                }
                // Keeps the parsed element itself, which UseElement then returns.
                secElement = secElem;
            }
        }

        #endregion

        #region PRIVATE METHODS

        internal XElement UseElement()
        {
            return secElement;
        }

        #endregion

        #region STATIC METHODS

        /// <summary>
        /// Returns null when the use is null or invalid. Otherwise coords come from AdaptedSection
        /// and the status text from the caller; XUsesDescData.GetReportElem adds the id.
        /// </summary>
        internal static ReportElement GetReportElem(UseDefData use, string status, string elName)
        {
            ReportElement result = null;
            if (use != null)
            {
                if (use.IsValid()) {
                    result = new ReportElement(elName);
                    result.SetAttributeValue(CommonXReelStructure.coordsAtt, ReadWriteCoords.coordsStringFromRect(use.AdaptedSection()));
                    result.SetAttributeValue(CommonXReelStructure.useStatusEl, status);
                }
            }

            return result;
        }

        #endregion
    }
    
    /// <summary>
    /// KnownType lets the data-contract serializer handle the derived per-use entries of this
    /// collection.
    /// </summary>
    [KnownType(typeof(XIndividualUsesDescData))]
    [DataContract]
    class XUsesDescData : UsesDescData
    {
        [DataMember]
        private XElement usesDescElement;
        /// <summary>
        /// The base is initialised from newUses first. One use child is then built per key of
        /// this.UsesDesc, tagged with that key as id. The per-use wrappers are used only for their
        /// elements and are not kept.
        /// </summary>
        public XUsesDescData(string rootElName, UsesDescData newUses)
            : base(newUses)
        {
            usesDescElement = new XElement(rootElName);

            XIndividualUsesDescData currentUseDesc;
            foreach (string key in this.UsesDesc.Keys)
            {
                  currentUseDesc = new XIndividualUsesDescData(CommonXReelStructure.useDefEl, CommonXReelStructure.idAtt, key, this.UsesDesc[key]);
                  usesDescElement.Add(currentUseDesc.UseElement());
            }
        }

        /// <summary>
        /// Wraps an element and data already built, with no parsing or checks.
        /// </summary>
        internal XUsesDescData(XElement usesRootElem, UsesDescData data) : base(data)
        {
            usesDescElement = usesRootElem;
        }

        /// <summary>
        /// A null root leaves the object empty, and a root with no use children throws. Every child
        /// needs an id, is parsed by XIndividualUsesDescData and is stored in usesSect under that
        /// id. The root element is kept only after every child has been added.
        /// </summary>
        public XUsesDescData(XElement usesRootElem)
        {
            if (usesRootElem != null)
            {
                IEnumerable<XElement> allUseDef = usesRootElem.Elements(CommonXReelStructure.useDefEl);
                if (allUseDef.Any())
                {
                    string currentId = "";
                    XIndividualUsesDescData currSecData;
                    foreach (XElement useSec in allUseDef)
                    {
                        XAttribute idAttr = useSec.Attribute(CommonXReelStructure.idAtt);
                        if (idAttr != null)
                        {
                            currentId = idAttr.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("Missing mandatory id in use element.");
                        }

                        try
                        {
                            currSecData = new XIndividualUsesDescData(useSec);
                            usesSect.Add(currentId, currSecData);
                        }
                        catch (XReelProtocolException e)
                        {
                            // Adds the root name and the failing use id to the error context so
                            // the rejected child can be located.
                            e.Data.Add("Exception raised when reading from uses element named " + usesRootElem.Name.ToString()
                                + " and with the use identify " + currentId + " : ", ParentMethod.Name);
                            throw e;
                        }
                    }

                    usesDescElement = usesRootElem;
                }
                else
                {
                    throw new XReelProtocolException("No use defined in " + usesRootElem.Name.ToString() + " element.");
                }
            }
        }

        internal XElement UsesDescElement()
        {
            return usesDescElement;
        }

        /// <summary>
        /// Adds one child per valid use, carrying the status that uses.Status reports for its key
        /// and the key as id, and skips entries that yield null. Returns null instead of an empty
        /// element when nothing was added, which includes null uses.
        /// </summary>
        internal static ReportElement GetReportElem(UsesData uses, string elName)
        {
            ReportElement result = new ReportElement(elName);

            if (uses != null)
            {
                foreach (KeyValuePair<string, UseDefData> useDef in uses.Uses)
                {
                    ReportElement resultElem = XIndividualUsesDescData.GetReportElem(useDef.Value, uses.Status(useDef.Key).ToString(), CommonXReelStructure.useDefEl);
                    if (resultElem != null)
                    {
                        resultElem.SetAttributeValue(CommonXReelStructure.idAtt, useDef.Key);
                        result.Add(resultElem);
                    }
                }
            }

            return result.HasElements ? result : null;
        }
    }

    /// <summary>
    /// Grid description made of a header of four bounds and a defect node of grid counts and
    /// offsets, stored alongside the element that was built or wrapped.
    /// </summary>
    [DataContract]
    class XUsesGridDescData : UsesGridDescData
    {
        #region ATTRIBUT

        [DataMember]
        private XElement usesGridDescElement;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Builds a root holding a header child and a defect-grid child filled from the base
        /// fields. Every number uses the invariant format, so 12.5 is written "12.5" and never
        /// "12,5", even on a machine whose culture uses a comma as decimal separator.
        /// </summary>
        public XUsesGridDescData(string usesRootElName, UsesGridDescData newUsesGridDesc)
            : base(newUsesGridDesc)
        {
            //Création de l'élément racine de la grille
            usesGridDescElement = new XElement(usesRootElName);

            //Création de l'entête de la grille dans la définition grille + insertion dans la description générale de la grille
            XElement gridHeader = new XElement(CommonXReelStructure.usesGridHeaderEl);
            gridHeader.SetAttributeValue(CommonXReelStructure.gridLeftHeaderAtt, boundLeft.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            gridHeader.SetAttributeValue(CommonXReelStructure.gridRightHeaderAtt, boundRight.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            gridHeader.SetAttributeValue(CommonXReelStructure.gridTopHeaderAtt, boundTop.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            gridHeader.SetAttributeValue(CommonXReelStructure.gridBottomHeaderAtt, boundBottom.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            usesGridDescElement.Add(gridHeader);

            //Noeud représentant les paramètres de l'alignement des défauts sur la grille
            XElement gridDefect = new XElement(CommonXReelStructure.defectGridEl);
            gridDefect.SetAttributeValue(CommonXReelStructure.gridNbXAtt, nbX.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            gridDefect.SetAttributeValue(CommonXReelStructure.gridNbYAtt, nbY.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            gridDefect.SetAttributeValue(CommonXReelStructure.gridOffsetXAtt, offsetX.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            gridDefect.SetAttributeValue(CommonXReelStructure.gridOffsetYAtt, offsetY.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
            usesGridDescElement.Add(gridDefect);
        }

        /// <summary>
        /// Wraps an existing element and grid data without parsing.
        /// </summary>
        internal XUsesGridDescData(XElement usesRootElem, UsesGridDescData data) : base(data)
        {
            usesGridDescElement = usesRootElem;
        }

        /// <summary>
        /// Both child nodes and every attribute are optional, and a missing one leaves its field
        /// untouched. Any exception while reading either node is replaced by an
        /// XReelProtocolException naming the root element, so callers see only that type.
        /// </summary>
        public XUsesGridDescData(XElement usesRootElem)
        {
            if (usesRootElem != null)
            {
                //Lecture de l'entête de description de la grille de défauts
                XElement gridHeader = usesRootElem.Element(CommonXReelStructure.usesGridHeaderEl);
                // Element returns null when a node is absent, so the checks inside the try blocks
                // skip a missing node instead of raising an error.
                XElement gridDefect = usesRootElem.Element(CommonXReelStructure.defectGridEl);

                try
                {
                    if (gridHeader != null)
                    {
                        bool headerRead;
                        if (gridHeader.Attribute(CommonXReelStructure.gridLeftHeaderAtt) != null)
                        {
                            // Bounds are stored as magnitudes, so "-12.5" reads as 12.5. The
                            // signed offsets below are not made absolute. The infinity flag from
                            // readDoubleValue is ignored here.
                            boundLeft = Math.Abs(ReadWriteVals.readDoubleValue(gridHeader.Attribute(CommonXReelStructure.gridLeftHeaderAtt).Value, out headerRead));
                        }
                        if (gridHeader.Attribute(CommonXReelStructure.gridRightHeaderAtt) != null)
                        {
                            boundRight = Math.Abs(ReadWriteVals.readDoubleValue(gridHeader.Attribute(CommonXReelStructure.gridRightHeaderAtt).Value, out headerRead));
                        }
                        if (gridHeader.Attribute(CommonXReelStructure.gridTopHeaderAtt) != null)
                        {
                            boundTop = Math.Abs(ReadWriteVals.readDoubleValue(gridHeader.Attribute(CommonXReelStructure.gridTopHeaderAtt).Value, out headerRead));
                        }
                        if (gridHeader.Attribute(CommonXReelStructure.gridBottomHeaderAtt) != null)
                        {
                            boundBottom = Math.Abs(ReadWriteVals.readDoubleValue(gridHeader.Attribute(CommonXReelStructure.gridBottomHeaderAtt).Value, out headerRead));
                        }
                    }
                }
                catch
                {
                    throw new XReelProtocolException("Missing or Wrong header for grid definition in element named " + usesRootElem.Name.ToString() + " .");
                }

                //Lecture du noeud représentant les paramètres de l'alignement des défauts sur la grille
                try
                {
                    if (gridDefect != null)
                    {
                        if (gridDefect.Attribute(CommonXReelStructure.gridNbXAtt) != null)
                        {
                            // Grid counts are read as 32-bit integers. The offsets below are read
                            // as doubles and, unlike the header bounds, keep their sign, so an
                            // offset of -0.5 stays -0.5.
                            nbX = ReadWriteVals.readInt32Value(gridDefect.Attribute(CommonXReelStructure.gridNbXAtt).Value);
                        }
                        if (gridDefect.Attribute(CommonXReelStructure.gridNbYAtt) != null)
                        {
                            nbY = ReadWriteVals.readInt32Value(gridDefect.Attribute(CommonXReelStructure.gridNbYAtt).Value);
                        }
                        bool offsetRead;
                        if (gridDefect.Attribute(CommonXReelStructure.gridOffsetXAtt) != null)
                        {
                            offsetX = ReadWriteVals.readDoubleValue(gridDefect.Attribute(CommonXReelStructure.gridOffsetXAtt).Value, out offsetRead);
                        }
                        if (gridDefect.Attribute(CommonXReelStructure.gridOffsetYAtt) != null)
                        {
                            offsetY = ReadWriteVals.readDoubleValue(gridDefect.Attribute(CommonXReelStructure.gridOffsetYAtt).Value, out offsetRead);
                        }
                    }
                }
                catch
                {
                    // Reached by any exception while reading the counts or offsets, such as a
                    // malformed value that is present, not only by a missing one.
                    throw new XReelProtocolException("Missing parameter for defect in grid element named " + usesRootElem.Name.ToString() + " .");
                }
            }
        }

        #endregion

        #region PRIVATE METHODS

        internal XElement UsesGridDescElement()
        {
            return usesGridDescElement;
        }

        #endregion
    }
}
