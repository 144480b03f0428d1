using System;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace SyraTro.Reel.XReelProtocol
{
  /// <summary>
  /// used to hold element data from XML format for order, intended to build data in protocol and order xml serialization
  /// </summary>
  [DataContract, KnownType(typeof(XJobData))]
  public class XOrderData : OrderData
  {
    /// <summary>
    /// Root element of the order; report and save actions use this element.
    /// </summary>
    [DataMember]
    private XElement orderElement; 
    
    
    /// <summary>
    /// used to build a new XOrder Element from existing order data instance
    /// </summary>
    /// <param name="data">data of base class</param>
    internal XOrderData( XElement oElement, OrderData data )
      : base( data )
    {
      orderElement = oElement;
    }

    /// <summary>
    /// used to restore/parse protocol data into objects with an element of order
    /// </summary>
    /// <param name="orderRootElement"></param>
    internal XOrderData( XElement orderRootElement )
    {
      if ( orderRootElement != null )
      {
        XAttribute orderNumber = orderRootElement.Attribute( ProtocolAttributeIds.number.ToString() );
        if ( orderNumber != null )
          this.number = orderNumber.Value;
        else
          this.number = "";

        //defaults to completed
        XAttribute statusType = orderRootElement.Attribute( ProtocolAttributeIds.statusType.ToString() );
        // Any value other than "Started", and also a missing attribute, is read as Completed.
        if ( statusType != null )
        {
          string status = statusType.Value;
          if ( status == "Started" )
              this.status = OrderData.StatusType.Started;
            else
              this.status = OrderData.StatusType.Completed;
        }
        else
          this.status = OrderData.StatusType.Completed;
        
        //restore protocol element and data
        XElement jobData = orderRootElement.Element( ProtocolElementIds.jobDataElement.ToString() );
        // Without a job element jobInfo is left unset and the missing data is only logged.
        if ( jobData != null )
        {
          //job data are collected into job object
          XJobData job = new XJobData( jobData );

          //read the data into base instance
          jobInfo = job;
        }
        else
        {
          //job data is mandatory if you need it
          WriteProtocolLogs.WriteErrorMessage( "Not parsing job data object, is not present in protocol." );
        }

        //set the element itself for serialization
        orderElement = orderRootElement;
      }
    }

    /// <summary>
    /// used to build data in format orderelem with all other elements via serialization of elements
    /// </summary>
    /// <param name="newOrder">object data of OrderData class with jobInfo and format data</param>
    internal XOrderData( string orderRootElementName, OrderData newOrder )
      : base( newOrder )
    {
      //object must be created default completed/finished 
      number = newOrder.Number;
      orderElement = new XElement( orderRootElementName );

      //set number attribute
      orderElement.SetAttributeValue( ProtocolAttributeIds.number.ToString(), number );
      //set status attribute for state
      if ( status == OrderData.StatusType.Started )
      {
        orderElement.SetAttributeValue( ProtocolAttributeIds.statusType.ToString(), status );
      }

      XJobData jd = new XJobData( ProtocolElementIds.jobDataElement.ToString(), newOrder.JobInfo );

      // The job element is placed first among the order children.
      orderElement.AddFirst( jd.XJobDataElem() );
      this.jobInfo = jd;
    }

    /// <summary>
    /// used to get the internal order root element for all serialization and protocol save actions
    /// </summary>
    /// <returns>filled in order data for XML export</returns>
    public XElement XOrderDataElement()
    {
      return orderElement;
    }

    /// <summary>
    /// used to retrieve the element parts for inner element creation 
    /// </summary>
    /// <returns>filled in order data for XML export</returns>
    internal override ReportElement GetReportElem()
    {
      return new ReportElement( orderElement );
    }

  }

  /// <summary>
  /// thrown if the reel order protocol contains unexpected observations, e.g. missings
  /// </summary>
  class XOrderProtocolException : Exception
  {
    public XOrderProtocolException()
      : base()
    {
    }

    public XOrderProtocolException( String text )
      : base( text )
    {
    }
    public XOrderProtocolException( String text, Exception baseExcept )
      : base( text, baseExcept )
    {
    }

    /// <summary>
    /// used to fill in standard exception stuff plus own exception stuff
    /// </summary>
    /// <param name="info">serialization and deserialization info</param>
    /// <param name="context">streaming context for cum info of serialization</param>
    protected XOrderProtocolException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
      : base( info, context )
    {
    }

  }
}
