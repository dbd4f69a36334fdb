/*
 * Reads and writes artwork_servicestatus rows; each row records the progress of one service on one
 * file token within one transaction. Load caches the row for such a triple, and the properties
 * read from it, returning null or 0 when nothing was found. Delete removes the row identified by
 * those cached values, so it needs a prior Load. Add creates a row in status 1, and UpdateStatus
 * rewrites its progress fields. GetServices and GetServicesList return batches of rows in a given
 * status, the latter limited to the TenantUser's tenant. Db, and for GetServicesList also
 * TenantUser, must be set first.
 */
using System;
using System.Data;
using Karomi.Util;
using Karomi.Security;
using System.Web;

namespace ArtworkContentService
{
    public class ServiceStatus : IDisposable
    {
        public Karomi.Util.karomidb Db
        {
            get { return Obj_Db; }
            set { Obj_Db = value; }
        }

        public Karomi.Security.user TenantUser
        {
            get { return obj_tenantuser; }
            set { obj_tenantuser = value; }
        }

        private Karomi.Util.karomidb Obj_Db = null;
        /// <summary>
        /// Supplies the tenant id that GetServicesList filters on; no other method here reads it.
        /// </summary>
        private Karomi.Security.user obj_tenantuser = null; 
        /// <summary>
        /// Holds the row found by Load; Delete and all row properties read it.
        /// </summary>
        private DataSet Obj_DataSet = null;
        private bool IsDisposed = false;
        public ServiceStatus()
        { }

        /// <summary>
        /// Table-qualified column list shared by Load and GetServices. jsondata, count and
        /// iteration_count are selected but have no property in this class.
        /// </summary>
        private string SelectedColumns
        {
            get
            {
                string sqlview = string.Empty;
                sqlview = "artwork_servicestatus.transaction_id, artwork_servicestatus.filetoken_id, artwork_servicestatus.service_id, artwork_servicestatus.service_status, artwork_servicestatus.added_date, artwork_servicestatus.error_no, artwork_servicestatus.jsondata, artwork_servicestatus.count, artwork_servicestatus.iteration_count, artwork_servicestatus.log_text, artwork_servicestatus.error_text";
                return sqlview;
            }
        }

        public int Load(string TransactionId, string ServiceId, string FileId)
        {
            int status = -1;
            string sqlmain=string.Empty;
            try
            {
                // All three keys must match, and each has its single quotes doubled before going
                // into a literal, so a token a'b is written as a''b. A null argument throws inside
                // the try and yields -1.
                sqlmain = "select " + SelectedColumns + " from artwork_servicestatus with (nolock) where service_id='" + ServiceId.Replace("'", "''") + "' and transaction_id='" + TransactionId.Replace("'", "''") + "' and filetoken_id='" + FileId.Replace("'", "''") + "'";
                status = Obj_Db.GetDataSet(sqlmain, ref Obj_DataSet);
            }
            catch (Exception)
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// True only after a Load that returned at least one row. The column properties fall back
        /// to null when it is false.
        /// </summary>
        public bool IfExists
        {
            get
            {
                bool status = false;
                if (Obj_DataSet != null)
                {
                    if (Obj_DataSet.Tables[0].Rows.Count > 0)
                    {
                        status = true;
                    }
                }
                return status;
            }
        }

        public string TransactionId
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["transaction_id"].ToString();
                else return null;
            }
        }

        public string ServiceId
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["service_id"].ToString();
                else return null;
            }
        }

        public string AddededDate
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["added_date"].ToString();
                else return null;
            }
        }

        /// <summary>
        /// Parses service_status to an int. With no loaded row or a non-numeric value the result is
        /// 0, the same as a real status of 0.
        /// </summary>
        public int Status
        {
            get
            {
                string status = string.Empty;
                int serviceStatus = 0;
                if (IfExists)
                {
                    status = Obj_DataSet.Tables[0].Rows[0]["service_status"].ToString();
                    Int32.TryParse(status, out serviceStatus);
                    return serviceStatus;
                }
                else
                    return serviceStatus;
            }
        }

        public string ErrorNo
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["error_no"].ToString();
                else return null;
            }
        }

        public string ErrorText
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["error_text"].ToString();
                else return null;
            }
        }

        public string LogText
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["log_text"].ToString();
                else return null;
            }
        }

        public string FileTokenId
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["filetoken_id"].ToString();
                else return null;
            }
        }

        public int GetServices(int ServiceStatus, out DataSet Obj_ServiceData)
        {
            int status = -1;
            Obj_ServiceData = null;
            string sqlmain=string.Empty;
            try
            {
                // Returns at most 10 rows in the requested status, oldest startdate first, into a
                // DataSet the caller owns. The cached row is not changed.
                sqlmain = "select top 10 " + SelectedColumns + " from artwork_servicestatus with (nolock) where service_status=" + ServiceStatus + " order by startdate asc";
                status = Obj_Db.GetDataSet(sqlmain, ref Obj_ServiceData);
            }
            catch (Exception)
            {
                status = -1;
            }
            return status;
        }

        public int GetServicesList(int ServiceStatus, int SqlTopCount, out DataSet ServiceList)
        {
            int status = -1;
            ServiceList = null;
            string sqlMain = string.Empty;
            try
            {
                // Joins each status row to its transaction, the transaction's file version, that
                // version's file, the user who added the file and that user's tenant. Only rows in
                // the requested status are kept, and only when the tenant is activated and equals
                // the trimmed TenantUser.tenantid. SqlTopCount goes straight into the top clause,
                // so 20 gives select top 20, and rows come back oldest startdate first. The
                // transaction id is selected twice; the join makes both values equal. A null
                // TenantUser throws and gives -1.
                sqlMain = "select top " + SqlTopCount + " " +
                            "artwork_servicestatus.transaction_id, " +
                            "artwork_servicestatus.filetoken_id," +
                            "artwork_servicestatus.service_id, " +
                            "artwork_servicestatus.service_status," +
                            "artwork_servicestatus.jsondata, " +
                            "artwork_servicestatus.count, " +
                            "artwork_servicestatus.iteration_count, " +
                            "artwork_servicestatus.log_text," +
                            "artwork_servicestatus.error_text," +
                            "artwork_transaction.transaction_id," +
                            "portal_user.tenant_id," +
                            "artwork_transaction.file_versionid " +
                            "from " + Db.configdb + "artwork_servicestatus artwork_servicestatus " + Db.nolock +
                            " inner join " + Db.configdb + "artwork_transaction artwork_transaction " + Db.nolock + " " +
                            "on artwork_servicestatus.transaction_id = artwork_transaction.transaction_id " +
                            "and artwork_servicestatus.service_status=" + ServiceStatus + " " +
                            "inner join " + Db.configdb + "kb_version kb_version " + Db.nolock + " " +
                            "on artwork_transaction.file_versionid= kb_version.versionid " +
                            "inner join " + Db.configdb + "kb_file kb_file " + Db.nolock + " " +
                            "on kb_version.fileid=kb_file.fileid " +
                            "inner join " + Db.configdb + "portal_user portal_user " + Db.nolock + " " +
                            "on kb_file.addedby =portal_user.user_kid " +
                            "inner join " + Db.configdb + "tenant_master tenant_master " + Db.nolock + " " +
                            "on portal_user.tenant_id= tenant_master.tenant_id " +
                            "and tenant_master.tenant_isactivated=1 " +
                            "and tenant_master.tenant_id='" + TenantUser.tenantid.Trim().Replace("'", "''") + "' " +
                            "order by artwork_servicestatus.startdate asc";
                status = Obj_Db.GetDataSet(sqlMain, ref ServiceList);
            }
            catch (Exception)
            {
                status = -1;
            }
            return status;
        }

        public int UpdateStatus(string TransactionId,string FileTokenId,string ServiceId, int ServiceStatus, int Count, int IterationCount, string ErrorNo, string ErrorText, string LogText)
        {
            int status = -1;
            string sqlmain=string.Empty;
            try
            {
               // Rows are matched on transaction, service and file token. A null ErrorNo,
               // TransactionId or ServiceId becomes an empty string, while a null ErrorText,
               // LogText or FileTokenId throws and returns -1. Count and IterationCount are
               // written as numbers, and enddate is set to the database time of the update.
               sqlmain="update artwork_servicestatus "+Obj_Db.rowlock+" set service_status=" + ServiceStatus + ",count=" + Count + ", error_no='" + (ErrorNo ?? "").Replace("'", "''") + "',error_text ='" + ErrorText.Replace("'", "''") + "',iteration_count=" + IterationCount + ",log_text='" + LogText.Replace("'", "''") + "', enddate= getdate() where transaction_id='" + (TransactionId ?? "").Replace("'", "''") + "' and service_id='" + (ServiceId ?? "").Replace("'", "''") + "' and filetoken_id='" + FileTokenId.Replace("'","''") + "'";
                status = Obj_Db.Execute(sqlmain);
            }
            catch (Exception)
            {
                status = -1;
            }
            return status;
        }

        public int Add(string TransactionId,string ServiceId,string FileTokenId)
        {
            int status = -1;
            string sqlmain=string.Empty;
            try
            {
                // New rows start with service_status 1 and added_date set to the database's
                // current time. The remaining columns are not set by this insert.
                sqlmain = "insert into artwork_servicestatus with (rowlock) (transaction_id,filetoken_id,service_id,added_date,service_status) values ('" + TransactionId.Replace("'", "''") + "','" + FileTokenId.Replace("'","''") +"','"+ ServiceId.Replace("'","''") + "',getdate(),1)";
                status = Obj_Db.Execute(sqlmain);

            }
            catch (Exception)
            {
                status = -1;
            }
            return status;
        }

        public int Delete()
        {
            int status = -1;
            string sqlmain=string.Empty;
            try
            {
                // The keys come from the cached row's TransactionId, ServiceId and FileTokenId
                // properties. Without a successful Load they are null, Replace throws, and the
                // method returns -1 without deleting anything.
                sqlmain = "delete from artwork_servicestatus  with (rowlock) where transaction_id = '" + TransactionId.Replace("'", "''") + "' and service_id='" + ServiceId.Replace("'", "''") + "' and filetoken_id='" + FileTokenId.Replace("'", "''") + "'";
                status = Obj_Db.Execute(sqlmain);
            }
            catch (Exception)
            {
                status = -1;
            }
            return status;
        }


        //Dispose method
        protected virtual void Dispose(bool disposedStatus)
        {
            // Releases the cached DataSet once, and only when called from Dispose; the finalizer
            // path does nothing.
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    if (Obj_DataSet != null)
                    {
                        Obj_DataSet.Clear();
                        Obj_DataSet.Dispose();
                    }
                    Obj_DataSet = null;
                    IsDisposed = true;
                }
            }
        }
        //Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is finished, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        // use C# destructor syntax for finalization code.
        ~ServiceStatus()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }


    }
}
