using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Serialization wrapper keeping the uses-in-format layout both as base-class fields and as the
    /// XML element it was read from or written to.
    /// </summary>
    [KnownType(typeof(XLanesDescData))]
    [KnownType(typeof(XUsesGridDescData))]    
    [DataContract]
    class XUsesInFormatDescData : UsesInFormatDescData
    {
        private const string _directionAttrName = "direction";
        private const string _xlUsesGridDefAttrName = "xlUsesGridDef";
        private const string _xlLanesDefAttrName = "xlLanesDef";
        // Contains the layout of the uses in the reel in an XML element.
        [DataMember]
        XElement usesInFormatDescElement;

        /// <summary>
        /// Constructs the XML element from the XML element as a string and the UsesInFormatDescData.
        /// </summary>
        /// <param name="usesRootElName">Name of the XML element containing the 
        /// uses in format is named. Can not be empty string.</param>
        /// <param name="newUsesDesc">The object containing the information how the uses are depicted 
        /// in the reports (lanes).</param>
        public XUsesInFormatDescData(string usesRootElName, UsesInFormatDescData newUsesDesc)
            : base(newUsesDesc)
        {
            // Only a grid or lanes child is added, never both; with neither, the element carries
            // just the direction attribute.
            usesInFormatDescElement = new XElement(usesRootElName);

            // Direction of lanes or grid 
            usesInFormatDescElement.SetAttributeValue(_directionAttrName, this.direction.ToString());
            
            // There's either a grid or a lanes object.
            // Note that protocol does say a Grid should not have a xlRevGridDEf, an xlXclusivePackage, an uuid or providing 
            // xlAoiList or xlAreaList elements for grids. Also the width of the UsesInFormat MUST NOT vary along the reel.
            // This however is not tested here.
            if (grid != null)
            {
                // Grid takes precedence: when both grid and lanes are set on the source, the lanes
                // are not written.
                XUsesGridDescData usesGridDescData = new XUsesGridDescData(_xlUsesGridDefAttrName, grid);
                usesInFormatDescElement.Add(usesGridDescData.UsesGridDescElement());
            }
            else if (lanes != null)
            {
                XLanesDescData xLanesDescData = new XLanesDescData(_xlLanesDefAttrName, lanes);
                usesInFormatDescElement.Add(xLanesDescData.XLanesElement);
            }
            // If the uses in format isn't defined then do not write it to the file.
        }

        /// <summary>
        /// for internal use in tests
        /// </summary>
        /// <param name="data"></param>
        internal XUsesInFormatDescData(XElement usesRootElem, UsesInFormatDescData data) :
            base(data)
        {
            this.usesInFormatDescElement = usesRootElem;
        }

        /// <summary>
        /// Build the uses in format data object from an XElement
        /// </summary>
        /// <param name="usesRootElement"></param>
        public XUsesInFormatDescData(XElement usesRootElement)
        {
            // Only define a uses in format if the uses in format root does exist.
            if (usesRootElement != null)
            {
                // Get the elements 
                XAttribute dirAttr = usesRootElement.Attribute(_directionAttrName);
                // Without a direction attribute the direction keeps the value left by the
                // parameterless base constructor.
                if (dirAttr != null)
                {
                    string dirAttrVal = dirAttr.Value;
                    // Matching is exact and case sensitive against the enum names, so
                    // "inwardswebpullout" falls through to Standard.
                    if (dirAttrVal == LateralDirectionType.InwardsWebPullout.ToString())
                    {
                         this.direction = LateralDirectionType.InwardsWebPullout;
                    }
                    else if (dirAttrVal == LateralDirectionType.OffsetWebPullout.ToString())
                    {
                         this.direction =  LateralDirectionType.OffsetWebPullout;
                    }
                    else // defect or anything else
                    {
                        this.direction = LateralDirectionType.Standard;
                    }
                }

                XElement usesGridInFormatElement = usesRootElement.Element(_xlUsesGridDefAttrName);
                XElement usesLaneInFormatElement = usesRootElement.Element(_xlLanesDefAttrName);

                // A malformed grid or lanes child is logged and swallowed, leaving both null;
                // callers get an object with only the direction set.
                try
                {
                    // if a grid exists use the grid otherwise there should be a lines element.
                    if (usesGridInFormatElement != null)
                    {
                        // Origin, columns number, width, etc. of the grid are created.
                        XUsesGridDescData usesGridData = new XUsesGridDescData(usesGridInFormatElement);
                        this.grid = usesGridData;
                    }
                    else if (usesLaneInFormatElement != null)
                    {
                        XLanesDescData xLanesDescData = new XLanesDescData(usesLaneInFormatElement);
                        this.lanes = xLanesDescData;
                    }
                }
                catch (Exception e)
                {
                    this.grid = null;
                    this.lanes = null;
                    // Data.Add throws if the same key is already present, which would replace the
                    // original exception with an ArgumentException.
                    e.Data.Add("in <" + usesRootElement.Name.ToString() + "> ", "from XML node"); 
                    WriteProtocolLogs.WriteExceptionMessage("XUsesInFormatDescData()", e.ToString());
                }
            }
        }

        /// <summary>
        /// Null when this instance was built from a null element, since the reading constructor
        /// never stores the element.
        /// </summary>
        internal XElement UsesInFormatDescElement()
        {
            return usesInFormatDescElement;
        }
    }
}
