using System;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  /// <summary>
  /// used to hold edit session data for XML export/import
  /// </summary>
  [DataContract, KnownType(typeof(XTimeProtocol))]
  class XEditSessionsProtocol : SyraTro.Reel.EditSessionsProtocol
  {
    /// <summary>
    /// Stored as a data member so the edit sessions element is serialized together with the object.
    /// </summary>
    [DataMember]
    private XElement sessionsElement;

    /// <summary>
    /// used to extend the protocol data of a base class instance with protocol element handling to an xml format protocol element
    /// </summary>
    /// <param name="elem">element of protocol data</param>
    /// <param name="data">The data to extend</param>
    internal XEditSessionsProtocol( XElement elem, EditSessionsProtocol data )
      : base( data )
    {
      sessionsElement = elem;
    }

    /// <summary>
    /// used restore/parse protocol data into objects with an element of edit session protocol
    /// </summary>
    /// <param name="protocolElem">element of edit session protocol</param>
    public XEditSessionsProtocol( XElement protocolElem )
    {
      // A null element leaves both the protocol and the element unset.
      if ( protocolElem != null )
      {
        //read the edit session protocol data (is in XEditSessionProtocols)
        //parse the new String data into object data
        XTimeProtocol timeProtocols = new XTimeProtocol( protocolElem, protIds.editSessionsElement.ToString(), false, false, true );//Read out element with case sensetive

        // Only the parsed protocol is taken over; the time protocol wrapper itself is not kept.
        protocol = timeProtocols.Protocol;
        sessionsElement = protocolElem;
      }
    }

    /// <summary>
    /// used to create initial data for edit protocol with element (case sensitive) 
    /// </summary>
    /// <param name="elName">name of the element</param>
    public XEditSessionsProtocol( string elName )
    {
      sessionsElement = new XElement( elName );
    }

    /// <summary>
    /// used to retrieve the edit sessions element (with the idElem name given in constructor, e.g. "EditSession")
    /// </summary>
    /// <returns>the element with the name IdElem</returns>
    public XElement XEditSessionsElement()
    {
      return sessionsElement;
    }

    /// <summary>
    /// used to end a session and update the element data
    /// </summary>
    /// <param name="reelStatus">new status of the order that is written into the last protocol</param>
    public void EndSession( string reelStatus, string comment )
    {
      // The wrapper works on the same sessions element, so ending the session changes that element
      // directly.
      XTimeProtocol timeProt = new XTimeProtocol( protIds.editSessionsElement.ToString(), sessionsElement, this );

      timeProt.EndSession( reelStatus, comment );

      // Copies the updated object data back so it matches the element that was just changed.
      protocol = timeProt.Protocol;
    }

    /// <summary>
    /// used to start a new session and to update the element and its member data
    /// </summary>
    /// <param name="operatorName">name of the operator that started the session</param>
    /// <param name="newStatus">new order status, is written to the first protocol element</param>
    public void StartSession( string operatorName, string newStatus, string subProtId, string comment )
    {
      XTimeProtocol timeProt = new XTimeProtocol( protIds.editSessionsElement.ToString(), sessionsElement, this );
      XElement startedSession = timeProt.StartSession( operatorName, newStatus, subProtId, comment );

      // The session element returned by the wrapper has to be appended here, otherwise it is not
      // in the tree.
      sessionsElement.Add( startedSession );
      protocol = timeProt.Protocol;
    }

  }
}
