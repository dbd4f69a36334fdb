// Client proxy of the document store's content web service (the project's web reference).
using System;
using System.ServiceModel;

namespace DiscardLayers.dmsservice
{
    /// <summary>
    /// The namespace must match the one the service is published under, or SOAP messages will not
    /// match its operations.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public interface dmsserviceSoap
    {
        [OperationContract]
        byte[] getcontent(string companyid, string userid, string boxid, string fileid, string tenantid, string tenantdbid, string fileversionid);
    }

    public class dmsservice : IDisposable
    {
        public string Url { get; set; } = "http://localhost/dmsservice/dmsservice.asmx";

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        public byte[] getcontent(string companyid, string userid, string boxid, string fileid, string tenantid, string tenantdbid, string fileversionid)
        {
            // MaxReceivedMessageSize is raised because the reply carries a whole file's bytes,
            // which WCF's 64 KB default would reject. Timeout becomes SendTimeout, which bounds
            // the whole request and reply.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, SendTimeout = TimeSpan.FromMilliseconds(Timeout) };
            // A new factory is built on every call, so a change to Url or Timeout applies to the
            // next call.
            var factory = new ChannelFactory<dmsserviceSoap>(binding, new EndpointAddress(Url));
            try
            {
                return factory.CreateChannel().getcontent(companyid, userid, boxid, fileid, tenantid, tenantdbid, fileversionid);
            }
            finally
            {
                // Abort ends the factory and its channel at once, both after a reply and after an
                // exception.
                factory.Abort();
            }
        }

        /// <summary>
        /// There is nothing to release, because each call disposes of its own factory.
        /// </summary>
        public void Dispose() { }
    }
}
