using System;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  /// <summary>
  /// used to hold element data from XML format for job, intended to build data in protocol and order xml serialization
  /// </summary>
  [DataContract, KnownType(typeof(XFormatData))]
  class XJobData : SyraTro.Reel.JobData
  {
    [DataMember]
    private XElement jobElement;

    /// <summary>
    /// used to restore/parse protocol data into objects with an element of job
    /// </summary>
    /// <param name="jobRootElement"></param>
    public XJobData( XElement jobRootElement )
    {
      if ( jobRootElement != null )
      {
        // A missing customer or job name attribute is read as an empty string, never null.
        XAttribute customer = jobRootElement.Attribute( ProtocolAttributeIds.jobCustomer.ToString() );
        XAttribute jobName = jobRootElement.Attribute( ProtocolAttributeIds.jobName.ToString() );

        this.customer = customer == null ? "" : customer.Value;
        this.name = jobName == null ? "" : jobName.Value;

        //read format information 
        this.formatInfo = new XFormatData( jobRootElement );
        this.jobElement = jobRootElement;
      }
    }


    /// <summary>
    /// used to restore/parse protocol data into objects with an element of job
    /// </summary>
    /// <param name="jobRootElementName">data into format object data</param>
    public XJobData( string jobRootElementName, JobData newJob )
    {
      this.customer = newJob.Customer;
      this.name = newJob.Name;

      //build the data
      jobElement = new XElement( jobRootElementName );
      jobElement.SetAttributeValue( ProtocolAttributeIds.jobCustomer.ToString(), customer );
      jobElement.SetAttributeValue( ProtocolAttributeIds.jobName.ToString(), name );

      //write back the format object data
      XFormatData fd = new XFormatData( newJob.FormatDataInfo );
      this.formatInfo = fd;

      //add format lists of elements
      foreach ( var i in fd.XFormatElems() )
        jobElement.Add( i );
    }


    public XElement XJobDataElem()
    {
      return jobElement;
    }
  }
}
