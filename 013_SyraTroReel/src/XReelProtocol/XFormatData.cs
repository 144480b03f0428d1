using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  /// <summary>
  ///  used to hold element data from XML format for job, intended to build data in protocol and order xml serialization
  /// </summary>
  [DataContract, KnownType(typeof(XUsesInFormatDescData)), KnownType(typeof(XLanesDescData))]
  class XFormatData : SyraTro.Reel.FormatData
  {
    /// <summary>
    /// Holds the format child elements in output order: unit, length, width, then uses or lanes.
    /// </summary>
    [DataMember]
    private List<XElement> formatElements;

    /// <summary>
    /// used to restore/parse protocol data into objects with an element of protocol formatLengthWidth
    /// </summary>
    /// <param name="formatRootElement"></param>
    public XFormatData( XElement formatRootElement )
    {
      if ( formatRootElement != null )
      {
        XElement lengthUnit = formatRootElement.Element( ProtocolElementIds.formatLengthUnit.ToString() );
        XElement length = formatRootElement.Element( ProtocolElementIds.formatLength.ToString() );
        XElement width = formatRootElement.Element( ProtocolElementIds.formatWidth.ToString() );
        XElement lanes = formatRootElement.Element( ProtocolElementIds.lanesElements.ToString() );
        XElement uses = formatRootElement.Element( ProtocolElementIds.usesInFormatDescElement.ToString() );

        // Needs the unit, length and width elements; three or more children alone is not enough.
        if ( formatRootElement.Elements().Count() >= 3 && lengthUnit != null && length != null && width != null )
        {
          // The list is only created here, so when that check fails the Add calls further down
          // would run on a null list.
          formatElements = new List<XElement>();

          //read element data
          this.lengthUnit = lengthUnit.Value;
          formatElements.Add( lengthUnit );

          bool succeeded;
          // The infinity flag is not looked at; a value that does not parse is only caught by the
          // positive check below.
          this.length = ReadWriteVals.readDoubleValue( length.Value, out succeeded );
          formatElements.Add( length );

          this.width = ReadWriteVals.readDoubleValue( width.Value, out succeeded );
          formatElements.Add( width );

          // A length or width of zero, a negative number or NaN is only logged, and parsing
          // carries on.
          if ( !( this.length > 0 ) || !( this.width > 0 ) )
          {
            WriteProtocolLogs.WriteErrorMessage( "Prot. format error reading format length: '" + length.Value + "' or width: '" + width.Value + "'." );
          }
        }
        else
        {
          WriteProtocolLogs.WriteErrorMessage( "Reading format data, but protocol contains no correct lengthUnit, length, width data." );
        }

        try
        {
          // Uses take priority over lanes; if both elements exist the lanes are ignored.
          if ( uses != null )
          {
            XUsesInFormatDescData largeAreaUses = new XUsesInFormatDescData( uses );
            this.usesInFormat = largeAreaUses;
            formatElements.Add( uses );
          }
          else if ( lanes != null )
          {
            XLanesDescData ld = new XLanesDescData( lanes );
            this.lanes = ld;
            formatElements.Add( lanes );
          }
        }
        catch ( Exception e )
        {
          // Parse errors in uses or lanes are logged but not thrown, so the format data is kept
          // without them.
          e.Data.Add( "Error parsing format data protocol element '" + formatRootElement.Name.ToString() + "'.", "Parse error" );

          WriteProtocolLogs.WriteExceptionMessage( "Error parsing format use or lane protocol elem.", e.ToString() );
        }

      }
    }

    /// <summary>
    /// used to restore/parse protocol data into objects with an element of protocol formatLengthWidth
    /// </summary>
    /// <param name="newFormat"></param>
    public XFormatData( FormatData newFormat )
      : base( newFormat )
    {
      formatElements = new List<XElement>();

      //add elements to data object
      formatElements.Add( new XElement( ProtocolElementIds.formatLengthUnit.ToString(), this.lengthUnit ) );
      // The invariant culture always writes a dot as decimal separator, e.g. 12.5 and never 12,5,
      // so the value reads back the same on any locale.
      formatElements.Add( new XElement( ProtocolElementIds.formatLength.ToString(), this.length.ToString( NumberFormatInfo.InvariantInfo ) ) );
      formatElements.Add( new XElement( ProtocolElementIds.formatWidth.ToString(), this.width.ToString( NumberFormatInfo.InvariantInfo ) ) );

      if ( usesInFormat != null )
      {
        //create object format data module for export/save
        XUsesInFormatDescData largeAreaUses = new XUsesInFormatDescData( ProtocolElementIds.usesInFormatDescElement.ToString(), usesInFormat );

        formatElements.Add( largeAreaUses.UsesInFormatDescElement() );
      }
      else if ( lanes != null )
      {
        //create object format data module for export/save
        XLanesDescData ld = new XLanesDescData( ProtocolElementIds.lanesElements.ToString(), lanes );

        formatElements.Add( ld.XLanesElement );
      }
    }

    public List<XElement> XFormatElems()
    {
      return formatElements;
    }

  }
}
