// Stand-in for the document store's content web service (the maker's server): a SOAP server on the
// address of serverconfig.xml's dmsserviceurl (127.0.0.1) that answers getcontent with the stored
// content of a file version, read from the store's database through the framework stand-in.
// Start: DmsService <folder holding serverconfig.xml>
using System;
using System.Data;
using System.ServiceModel;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using SoapCore;

namespace DmsService
{
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public interface IDmsService
    {
        [OperationContract]
        byte[] getcontent(string companyid, string userid, string boxid, string fileid, string tenantid, string tenantdbid, string fileversionid);
    }

    public class ContentService : IDmsService
    {
        readonly string installeddirectory;

        public ContentService(string installeddirectory) { this.installeddirectory = installeddirectory; }

        public byte[] getcontent(string companyid, string userid, string boxid, string fileid, string tenantid, string tenantdbid, string fileversionid)
        {
            using (var db = new Karomi.Util.karomidb(companyid, tenantdbid, installeddirectory))
            {
                db.open(db.sessionconn, db.dbtype);
                var dataset = new DataSet();
                var command = new System.Data.OleDb.OleDbCommand("select c.content from kb_version v join kb_content c on c.rowguid = v.contentguid where v.versionid = ? and v.fileid = ?", db.connection);
                command.Parameters.AddWithValue("versionid", fileversionid);
                command.Parameters.AddWithValue("fileid", fileid);
                new System.Data.OleDb.OleDbDataAdapter { SelectCommand = command }.Fill(dataset);
                DataRowCollection rows = dataset.Tables[0].Rows;
                return rows.Count > 0 ? (byte[])rows[0]["content"] : new byte[0];
            }
        }
    }

    public static class DmsServiceHost
    {
        public static WebApplication Start(string installeddirectory)
        {
            var url = new Uri(new Karomi.Util.serverconfig(installeddirectory).getnodevalue("dmsserviceurl"));
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url.GetLeftPart(UriPartial.Authority));
            builder.Services.AddSoapCore();
            builder.Services.AddSingleton<IDmsService>(new ContentService(installeddirectory));
            WebApplication app = builder.Build();
            ((IApplicationBuilder)app).UseSoapEndpoint<IDmsService>(url.AbsolutePath, new SoapEncoderOptions(), SoapSerializer.DataContractSerializer);
            app.Start();
            return app;
        }

        public static void Main(string[] args)
        {
            Start(args[0]).WaitForShutdown();
        }
    }
}
