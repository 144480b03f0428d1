using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

using SyraTro.Logging;
using SyraTro.Reel.XReelProtocol;

namespace SyraTro.Reel.XReelProtocol
{
  /// <summary>
  /// used to hold defect edit protocol data
  /// </summary>
  [DataContract, KnownType(typeof(XEditSessionsProtocol)), KnownType(typeof(XUseAreasDescData)), KnownType(typeof(XUseAreaSetsStatusData))]
  class XDefectsEditProtocol : SyraTro.Reel.DefectsEditProtocol
  {
    /// <summary>
    /// Root element of this edit protocol; all session, use area and lane status changes are made
    /// inside it.
    /// </summary>
    [DataMember]
    private XElement origElem;

    /// <summary>
    /// used to create initial data of edit protocols
    /// </summary>
    /// <param name="elName">name of the root element</param>
    /// <param name="operatorName">name of the operator starting a session</param>
    public XDefectsEditProtocol( string elName, string operatorName, string comment )
    {
      origElem = new XElement( elName );

      // A fresh protocol always holds an empty sessions element as its first child, so
      // StartSession finds it.
      XEditSessionsProtocol ep = new XEditSessionsProtocol( protIds.editSessionsElement.ToString() );
      sessions = ep;
      origElem.AddFirst( ep.XEditSessionsElement() );
    }

    /// <summary>
    /// used to extend the protocol data of a base class instance with protocol element handling to an xml format protocol element
    /// </summary>
    /// <param name="protElem">element of protocol data</param>
    /// <param name="data">The data to extend</param>
    internal XDefectsEditProtocol( XElement protElem, DefectsEditProtocol data )
      : base( data )
    {
      origElem = protElem;
    }

    /// <summary>
    /// used restore/parse protocol data into objects with an element of defect edit protocol
    /// </summary>
    /// <param name="defectEditElement">element of defect edit protocol</param>
    public XDefectsEditProtocol( XElement defectEditElement )
    {
      if ( defectEditElement != null )
      {
        // Each child is looked up by its element name; only the sessions element is required.
        XElement editSessions = defectEditElement.Element( protIds.editSessionsElement.ToString() );
        XElement edUseAreasDesc = defectEditElement.Element( protIds.useAreaDescElement.ToString() );
        XElement edUseAreaUses = defectEditElement.Element( protIds.useAreaSetsStatusElement.ToString() );
        if ( editSessions != null )
        {
          //try reading the defect edit protocol
          try
          {
            XEditSessionsProtocol editSession = new XEditSessionsProtocol( editSessions );
            sessions = editSession;
            //read defect description
            if ( edUseAreasDesc != null )
            {
              // The use area and lane status parts are optional and are only read when their
              // elements exist.
              XUseAreasDescData newUseAreas = new XUseAreasDescData( edUseAreasDesc );  //create new data becaus of check
              useAreas = newUseAreas;
            }
            if ( edUseAreaUses != null )
            {
              XUseAreaSetsStatusData defectDesc = new XUseAreaSetsStatusData( edUseAreaUses );  //create new data becaus of check
              useAreaStatusSets = defectDesc;

            }
          }
          catch ( XReelProtocolException e )
          {
            // The defect element name is added to the exception data so the failing defect can be
            // found in the log.
            e.Data.Add( "Error parsing edit sessions protocol defect '" + defectEditElement.Name.ToString() + "'.", "Parse error" );
            throw e;
          }
        }
        else
          throw new XReelProtocolException( "Can't read any edit or defect description from protocol element: " + defectEditElement.Name.ToString() + "." );

        //set element reference
        origElem = defectEditElement;
      }
    }

    /// <summary>
    /// used to retrieve the orderRootElem
    /// </summary>
    /// <returns>filled in order data for XML export</returns>
    public XElement XDefectEditElem()
    {
      return origElem;
    }

    internal override ReportElement GetReportElem()
    {
      return new ReportElement( origElem );
    }

    /// <summary>
    /// used to end a session and add an end time/date
    /// </summary>
    /// <param name="status">new order status that is written to the last edit session</param>
    public void EndSession( XReelProtocolData.ReelStatusInProtocol status, string comment )
    {
      if ( sessions != null )
      {
        // Wraps the stored sessions element so the end is written into the XML tree and not only
        // into the object.
        XEditSessionsProtocol es = new XEditSessionsProtocol( origElem.Element( protIds.editSessionsElement.ToString() ), sessions );

        es.EndSession( status.ToString(), comment );
      }
      else
        throw new XReelProtocolException( "No edit session present to change 'end'." );
    }

    /// <summary>
    /// used to start a new session
    /// </summary>
    /// <param name="operatorName">name of the operator that started the session</param>
    public void StartSession( string operatorName, string subProtId, string comment )
    {
      if ( sessions != null )
      {
        // A new session is always started with the Examined status.
        XEditSessionsProtocol es = new XEditSessionsProtocol( origElem.Element( protIds.editSessionsElement.ToString() ), sessions );

        es.StartSession( operatorName, XReelProtocolData.ReelStatusInProtocol.Examined.ToString(), subProtId, comment );

        // Keeps the wrapper so the sessions object and its element stay paired.
        sessions = es;
      }
      else
        throw new XReelProtocolException( "No edit session present to change 'start'." );
    }

    /// <summary>
    /// used to add first time (step 1)
    /// </summary>
    /// <param name="newUseAreas">defect description data with use areas</param>
    /// <returns>true if set was ok</returns>
    /// <remarks>only first add possible (no changes) because of XML elem structure - time reasons</remarks>
    public bool AddUseAreaDef( UseAreasDescData newUseAreas )
    {
      // An earlier use area definition element is removed first, so there is never more than one.
      if ( useAreas != null )
      {
        //remove from probegelege/vorgabe 
        if ( XDefectEditElem().Element( protIds.useAreaDescElement.ToString() ) != null )
          XDefectEditElem().Element( protIds.useAreaDescElement.ToString() ).Remove();
      }

      // Always returns true; there is no case where the definition is refused.
      XUseAreasDescData newEdit = new XUseAreasDescData( protIds.useAreaDescElement.ToString(), newUseAreas );
      useAreas = newEdit;

      //at the head of the current edit protocol
      origElem.AddFirst( newEdit.XUseAreasElement() );

      return true;
    }

    /// <summary>
    /// used to set the status of an lane
    /// </summary>
    /// <param name="setId">id of the uses</param>
    /// <param name="newStatus">new status of a defect</param>
    /// <returns>true if ok</returns>
    public bool SetLaneStatus( string setId, string laneId, UseAreaStatusData.LStatus newStatus )
    {
      bool retVal = false;
      XUseAreaSetsStatusData setsStatData = null;

      // The first lane status creates the whole status set and puts it at the head of the protocol
      // element.
      if ( useAreaStatusSets == null )
      {
        setsStatData = new XUseAreaSetsStatusData( protIds.useAreaSetsStatusElement.ToString(), setId, laneId, newStatus );

        origElem.AddFirst( setsStatData.UseAreaStatusSetsXElem() );
      }
      else
      {
        setsStatData = new XUseAreaSetsStatusData( origElem.Element( protIds.useAreaSetsStatusElement.ToString() ), useAreaStatusSets );

        // Only an existing set reports the result of the update; the first set made above returns
        // false.
        retVal = setsStatData.SetLaneStatus( setId, laneId, newStatus );
      }

      //write back the data after modification locally
      useAreaStatusSets = setsStatData;

      return retVal;
    }
  }
}
