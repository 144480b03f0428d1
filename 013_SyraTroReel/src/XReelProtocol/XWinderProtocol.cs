using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  /// <summary>
  /// used to hold protocol data about a winder
  /// </summary>
  [DataContract, KnownType(typeof(XWinderTurnProtocol))]
  class XWinderProtocol : SyraTro.Reel.WinderProtocol
  {
    /// <summary>
    /// The XML element is kept as a data member so the protocol tree travels with the object when
    /// it is serialized.
    /// </summary>
    [DataMember]
    private XElement winderElement;

    /// <summary>
    /// used to extend the protocol data of a base class instance with protocol element handling to an xml format protocol element
    /// </summary>
    /// <param name="elem">element that will be the root</param>
    /// <param name="data">The data to extend</param>
    internal XWinderProtocol( XElement elem, WinderProtocol data )
      : base( data )
    {
      winderElement = elem;
    }

    /// <summary>
    /// used restore/parse protocol data into objects with an element of winder protocol
    /// </summary>
    /// <param name="winderProtElem">element of winder protocol</param>
    public XWinderProtocol( XElement winderProtElem )
    {
      //set root element 
      if ( winderProtElem != null )
      {
        //extract turns and write them as object data
        var turnElems = winderProtElem.Elements( protIds.winderTurnElement.ToString() );
        // A winder element without any turn element is rejected, so a parsed winder always has at
        // least one turn.
        if ( turnElems.Any() )
        {
          XWinderTurnProtocol xTurn;
          foreach ( var i in turnElems )
          {
            // Each turn element is parsed into its own turn object, in document order, so the last
            // element matches the last entry in turns.
            xTurn = new XWinderTurnProtocol( i );
            turns.Add( xTurn );
          }
          //set element reference
          winderElement = winderProtElem;
        }
        else //can't process the root element
        {
          // The exception leaves the object without an element reference; callers must not keep a
          // half-built winder.
          throw new XReelProtocolException( "Can't read any winder turn protocol from protocol element: " + winderProtElem.Name.ToString() + "." );
        }
        //set element reference
        winderElement = winderProtElem;
      }
    }

    /// <summary>
    /// used to create initial data for winder protocol
    /// </summary>
    /// <param name="elName">name of the root element</param>
    public XWinderProtocol( string elName )
    {
      // This element starts empty; turns only appear once StartSession adds them.
      winderElement = new XElement( elName );
    }

    /// <summary>
    /// used to retrieve the winder protocol element
    /// </summary>
    /// <returns>filled in winder protocol elem</returns>
    public XElement XWinderElem()
    {
      return winderElement;
    }

    internal override ReportElement GetReportElem()
    {
      return new ReportElement( winderElement );
    }

    /// <summary>
    /// used to start a new session and to create a new winder turn element
    /// </summary>
    /// <param name="operatorName">name of the operator that started the session</param>
    /// <param name="subProtId">subProtId of the winder turn we are working in</param>
    public void StartSession( string operatorName, string subProtId, string comment, out bool isNewTurn )
    {
      // Set before any throw or return so the out parameter is always assigned.
      isNewTurn = false;

      if ( turns == null || winderElement == null )
        throw new ReelDataException( "Can't add a new session for winder with subProtId " + subProtId + " as there are no winder turn protocols yet." );

      // A new turn is opened when there is none yet or the last one is done; the subProtId is not
      // checked in that case.
      if ( CurrentTurn == null || CurrentTurn.Done )
      {
        //we are starting a new turn, so add a new winder protocol for this turn
        XWinderTurnProtocol newTurn = new XWinderTurnProtocol( protIds.winderTurnElement.ToString(), operatorName, subProtId, comment );
        // The object list and the element tree are both extended so GetCurrentXTurn keeps pairing
        // the last element with the last turn.
        turns.Add( newTurn );
        winderElement.Add( newTurn.XWinderTurnElem() );
        isNewTurn = true;
        return;
      }
      else if ( CurrentTurn.SubProtId == subProtId )  //it's the same turn that we are already in
      {
        //then simply start a new session
        XWinderTurnProtocol currentTurn = GetCurrentXTurn();
        if ( currentTurn != null )
        {
          // Only the same subProtId may add a session to an open turn; any other id falls through
          // to the exception below.
          currentTurn.StartSession( operatorName, comment );
          //write back the object data of the latest turn
          CurrentTurn = currentTurn;
          isNewTurn = false;
          return;
        }
        else
          throw new ReelDataException( "Can't add a new session for winder with subProtId " + subProtId + " can't get the turn." );
      }
      else
      {
        //raise an exception if a future turn is attempted to start
        throw new ReelDataException( "Can't add a new session for winder with subProtId " + subProtId + " for start of winder session. CurrentTurn.SubProtId: " + CurrentTurn.SubProtId + "" );
      }

    }

    /// <summary>
    /// Does nothing when there is no current turn, so ending a session never throws here.
    /// </summary>
    public void EndSession( XReelProtocolData.ReelStatusInProtocol status, string comment )
    {
      XWinderTurnProtocol currentTurn = GetCurrentXTurn();
      if ( currentTurn != null )
      {
        currentTurn.EndSession( status, comment );
        // The wrapper edits the shared turn element, and assigning it back keeps CurrentTurn in
        // step with that element.
        CurrentTurn = currentTurn;
      }
    }

    public void ExchangeCurrentTurnId( string turnId )
    {
      XWinderTurnProtocol currentTurn = GetCurrentXTurn();
      if ( currentTurn != null )
      {
        currentTurn.ExchangeCurrentTurnId( turnId );
        CurrentTurn = currentTurn;
      }
    }

    /// <summary>
    /// adds the use area definition to the last turn entry
    /// </summary>
    /// <param name="newData">defect description data with use areas</param>
    /// <returns>true if data was set</returns>
    public bool AddUseAreaDef( UseAreasDescData newData )
    {
      XWinderTurnProtocol currentTurn = GetCurrentXTurn();
      if ( currentTurn != null )
      {
        if ( currentTurn.AddUseAreaDef( newData ) )
        {
          //write back the object data of the latest turn
          CurrentTurn = currentTurn;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns null when either the turn list or the turn elements are empty, so every caller must
    /// check for null.
    /// </summary>
    private XWinderTurnProtocol GetCurrentXTurn()
    {
      //we are working locally on instances containing element, so updates will also change the root element
      //the localized element must be written back into the data objectm e.g. through GetCurrentXTurn
      //get the last turn element from the root element
      var turnElems = winderElement.Elements( protIds.winderTurnElement.ToString() ).ToList<XElement>();

      //return a new instance to current turn element
      if ( turns != null && turns.Count > 0 )
      {
        if ( turnElems != null && turnElems.Count > 0 )
        {
          // Pairs the last turn element with the last turn object; this relies on both lists being
          // appended in the same order.
          return new XWinderTurnProtocol( turnElems.Last<XElement>(), turns.Last<WinderTurnProtocol>() );
        }
      }

      //in all other error cases protocol creation wasn't ok
      return null;
    }

  }
}
