// Example of the ArtworkContentService library against the document store's database (serverconfig.xml
// in the output folder): dotnet run --project examples/ArtworkContentServiceExample -- <ServiceId> <TransactionId> <FileTokenId>
using System;
using System.Data;
using ArtworkContentService;

var db = new Karomi.Util.karomidb("1112", AppContext.BaseDirectory);
db.open(db.sessionconn, db.dbtype);
var user = new Karomi.Security.user { db = db };
user.loaduser("001");

var service = new Service { Db = db };
service.LoadService(args[0]);
Console.WriteLine(service.ServiceName + " is active: " + service.IsServiceActive);
service.GetActiveServicesCount(out int active);
Console.WriteLine("Active services: " + active);

var status = new ServiceStatus { Db = db, TenantUser = user };
status.Add(args[1], args[0], args[2]);
status.UpdateStatus(args[1], args[2], args[0], 1, 0, 1, "", "", "queued by the example");
status.GetServicesList(1, 10, out DataSet pending);
foreach (DataRow row in pending.Tables[0].Rows)
    Console.WriteLine("Pending for tenant " + user.tenantid + ": " + row["transaction_id"] + " " + row["filetoken_id"] + " " + row["service_id"]);
db.close();
