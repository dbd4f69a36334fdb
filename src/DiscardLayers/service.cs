/*
 * Handles the artwork_servicestatus rows that track each service's progress on a file, keyed here
 * by file_id. It also reads service definitions from artwork_services and starts a service's class
 * by reflection. Two DataSets are cached. load fills the status row read by transactionid,
 * serviceid and the other row properties, and loadservice fills the definition read by configxml
 * and assemblyname. invoke and delete take their keys from the loaded status row, so load must
 * come first. Failures are written with Log.Writelog, and the method returns -1 or whatever status
 * the database call gave.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using Karomi.Util;
using System.Reflection;
using System.Net.Mail;

namespace DiscardLayers
{
    public class service : IDisposable
    {   
        #region Declarations
        public ServiceDb Db
        {
            get { return Obj_Db; }
            set { Obj_Db = value; }
        }

        private ServiceDb Obj_Db = null;
        /// <summary>
        /// Status row from load, read by the row properties, invoke and delete.
        /// </summary>
        private DataSet Obj_Dataset = null;
        /// <summary>
        /// Service definition from loadservice, read only through ifserviceexists, configxml and
        /// assemblyname.
        /// </summary>
        private DataSet Obj_ServiceDs = null;
        private bool IsDisposed = false;
        #endregion

        public service()
        {}

        private string selectedcolumns
        {
            get
            {
                string str_selectedcolumns = "";
                // Unlike the ArtworkContentService status class, rows here are keyed by file_id
                // rather than filetoken_id.
                str_selectedcolumns = "transaction_id,file_id,service_id,added_date,service_status,error_no,error_text,log_text";
                return str_selectedcolumns;
            }
        }

        public int load(string str_transactionid, string str_serviceid, string str_fileid)
        {
            int int_status = -1;          
            string str_sqlmain = "";
            try
            {
                // Looks up the status row for one service, transaction and file, each key with its
                // single quotes doubled. A null key throws, is logged, and -1 is returned;
                // otherwise the wrapper's status is returned.
                str_sqlmain = "select " + selectedcolumns + " from artwork_servicestatus with (nolock) where  service_id='" + str_serviceid.Replace("'", "''") + "' and transaction_id='" + str_transactionid.Replace("'", "''") + "' and file_id='" + str_fileid.Replace("'", "''") + "'";
                int_status = Obj_Db.GetDataSet(str_sqlmain, out Obj_Dataset);
                if (int_status == 0)
                    return int_status;
            }
            catch (Exception ex)
            {
                Log.Writelog("service load :" + ex.ToString());
            }
            return int_status;
        }

        public bool ifexists
        {
            get
            {
                Boolean bln_status = false;
                if (Obj_Dataset != null)
                {
                    if (Obj_Dataset.Tables[0].Rows.Count > 0)
                    {
                        bln_status = true;
                    }
                }
                return bln_status;
            }
        }

        public string transactionid
        {
            get
            {
                if (ifexists) return Obj_Dataset.Tables[0].Rows[0]["transaction_id"].ToString();
                else return null;
            }
        }

        public string serviceid
        {
            get
            {
                if (ifexists) return Obj_Dataset.Tables[0].Rows[0]["service_id"].ToString();
                else return null;
            }
        }

        public string addededdate
        {
            get
            {
                if (ifexists) return Obj_Dataset.Tables[0].Rows[0]["added_date"].ToString();
                else return null;
            }

        }

        /// <summary>
        /// Parsed from service_status; 0 when nothing is loaded or the value is not numeric.
        /// </summary>
        public int servicestatus
        {
            get
            {
                string str_servicestatus = "";
                int   int_servicestatus =0;
                if(ifexists)
                {
                    str_servicestatus = Obj_Dataset.Tables[0].Rows[0]["service_status"].ToString();
                    Int32.TryParse(str_servicestatus,out int_servicestatus);
                    return int_servicestatus;
                }
                else 
                    return int_servicestatus;
            }
        }
        public string errorno
        {
            get
            {
                if (ifexists) return Obj_Dataset.Tables[0].Rows[0]["error_no"].ToString();
                else return null;
            }

        }
        public string errortext
        {
            get
            {
                if (ifexists) return Obj_Dataset.Tables[0].Rows[0]["error_text"].ToString();
                else return null;
            }

        }
        public string logtext
        {
            get
            {
                if (ifexists) return Obj_Dataset.Tables[0].Rows[0]["log_text"].ToString();
                else return null;
            }

        }
        public string file_id
        {
            get
            {
                if (ifexists) return Obj_Dataset.Tables[0].Rows[0]["file_id"].ToString();
                else return null;
            }
        }

        public int getservices(int servicestatus, out DataSet Obj_serviceData)
        {
            int int_status = -1;
            string str_sqlmain = "";
            Obj_serviceData = null;
            try
            {
                // Returns up to 5 rows in the given status, oldest added_date first, into a
                // DataSet the caller owns. The cached status row is untouched.
                str_sqlmain = "select top 5 " + selectedcolumns + " from artwork_servicestatus with (nolock) where service_status=" + servicestatus + " order by added_date";
                int_status = Obj_Db.GetDataSet(str_sqlmain, out Obj_serviceData);
                if (int_status == 0)
                    return int_status;
            }
            catch (Exception ex)
            {
                Log.Writelog("service GetServices :" + ex.ToString());
            }
            return int_status;
        }

        public int updatestatus(string str_transactionid, string str_fileid, string str_serviceid, int int_servicestatus, int count, string str_errorno, string str_errortext, string str_logtext)
        {
            int int_status = -1;
            string str_sqlmain = "";
            try
            {
                // Quotes are doubled only for non-empty text. A null error or log text passes this
                // check, then throws at the next Replace; the exception is logged and -1 is
                // returned.
                if (str_errortext != "") str_errortext =str_errortext.Replace("'","''");
                if (str_logtext != "") str_logtext =str_logtext.Replace("'","''");

                // Every @ becomes a line break after quoting, so "step1@step2" is stored as two
                // lines.
                str_errortext = str_errortext.Replace("@", Environment.NewLine);
                str_logtext = str_logtext.Replace("@", Environment.NewLine);

                // Both texts are stored as Unicode literals, and null key values become empty
                // strings. Unlike the ArtworkContentService UpdateStatus, this writes no
                // iteration_count and no enddate.
                str_sqlmain = "update artwork_servicestatus " + Obj_Db.rowlock + " set service_status=" + int_servicestatus + ",count=" + count + ", error_no='" + (str_errorno ?? "").Replace("'", "''") + "'  , error_text =N'" + str_errortext +"' , log_text=N'"+str_logtext+"' where transaction_id='" + (str_transactionid ?? "").Replace("'", "''") + "' and service_id='" + (str_serviceid ?? "").Replace("'", "''") + "' and file_id='" + (str_fileid ?? "").Replace("'", "''") + "'";
                int_status = Obj_Db.Execute(str_sqlmain);
            }
            catch (Exception ex)
            {
                Log.Writelog("service UpdateStatus :" + ex.ToString());
            }
            return int_status;
        }

        public int add(string str_transactionid, string str_serviceid, string str_fileid)
        {
            int int_status = -1;
            string str_sqlmain = "";
            try
            {
                // The row starts in status 1, named Started in ProcessStatus and SERVICE_STARTED
                // in ServiceConstants. added_date is taken from the database clock.
                str_sqlmain = "insert into artwork_servicestatus with (rowlock) (transaction_id,file_id,service_id,added_date,service_status) values ('" + str_transactionid.Replace("'", "''") + "','" + str_fileid.Replace("'", "''") + "','" + str_serviceid.Replace("'", "''") + "',getdate(),1)";
                int_status = Obj_Db.Execute(str_sqlmain);
            }
            catch (Exception ex)
            {
                Log.Writelog("service add :" + ex.ToString());
            }
            return int_status;
        }

        public void invokeclass(ServiceDb Obj_Db, string str_assemblyname, string str_configxml, string str_transactionid, string str_fileid, string str_serviceid)
        {
            Type type = null;
            ConstructorInfo ctor = null;
            MethodInfo method = null;
            PropertyInfo prptydb = null;
            object objType = null;
            object int_status = null;
            try
            {
                // str_assemblyname must resolve with Type.GetType and name a type with a public
                // parameterless constructor, a public db property accepting a ServiceDb, and a
                // public start method. start receives the transaction id, file id, service id and
                // config XML in that order, and its return value is ignored. Any failure,
                // including an exception thrown inside start, is logged and not rethrown, so the
                // caller cannot tell that a run failed.
                type = Type.GetType(str_assemblyname);
                ctor = type.GetConstructor(Type.EmptyTypes);
                objType = ctor.Invoke(new object[] { });
                prptydb = System.Type.GetType(str_assemblyname).GetProperty("db");
                prptydb.SetValue(objType, Obj_Db, null);
                method = type.GetMethod("start");
                int_status = method.Invoke(objType, new object[] { str_transactionid, str_fileid, str_serviceid,  str_configxml});
            }
            catch (Exception ex)
            {
                Log.Writelog("service invokeclass: " + ex.ToString());
            }
            finally
            {
                // Only local references are cleared; the created service object is not disposed.
                if (type != null)
                {
                    type = null;
                }
                if (ctor != null)
                {
                    ctor = null;
                }
                if (objType != null)
                {
                    objType = null;
                }
                if (method != null)
                {
                    method = null;
                }

                if (int_status != null)
                {
                    int_status = null;
                }
            }
        }

        public int invoke(string str_configxml, string str_assemblyname, string str_filetokenid, string str_transactionid)
        {
            int int_status = -1;
            try
            {
                // Runs for the loaded status row's serviceid, which is null when load found
                // nothing. The arguments are reordered for invokeclass, with the file token passed
                // as the file id. The method's return value stays -1 in every case.
                invokeclass(Db, str_assemblyname, str_configxml, str_transactionid, str_filetokenid, serviceid);
            }
            catch (Exception ex)
            {
                Log.Writelog("service invoke: " + ex.ToString());
            }
            return int_status;
        }

        public int delete()
        {
            int int_status = -1;
            string str_sqlmain = "";
            try
            {                
                // Keys come from the loaded row, and a missing value becomes an empty string.
                // Without a successful load, the statement matches only rows whose three keys are
                // all empty.
                str_sqlmain = "delete from artwork_servicestatus  with (rowlock) where transaction_id = '" + (this.transactionid ?? "").Replace("'", "''") + "' and service_id='" + (this.serviceid ?? "").Replace("'", "''") + "' and file_id='" + (this.file_id ?? "").Replace("'", "''") + "'";
                int_status = Obj_Db.Execute(str_sqlmain);
            }
            catch (Exception ex)
            {
                Log.Writelog("service invoke: " + ex.ToString());
            }
            return int_status;
        }

        
        //Dispose method
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    if (Obj_Dataset != null)
                    {
                        Obj_Dataset.Clear();
                        Obj_Dataset.Dispose();
                    }
                    Obj_Dataset = null;
                    IsDisposed = true;
                }
            }
        }
        //Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // use C# destructor syntax for finalization code.
        ~service()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }


        /// <summary>
        /// True only after loadservice found the definition row; configxml and assemblyname return
        /// null otherwise.
        /// </summary>
        public bool ifserviceexists
        {
            get
            {
                Boolean bln_status = false;
                if (Obj_ServiceDs != null)
                {
                    if (Obj_ServiceDs.Tables[0].Rows.Count > 0)
                    {
                        bln_status = true;
                    }
                }
                return bln_status;
            }
        }

        private string servicescolumns
        {
            get
            {
                string str_selectedcolumns = "";
                // Unlike the ArtworkContentService query, service_flag is not selected.
                str_selectedcolumns = "service_id,service_name,assembly_name,config_xml,exit_period";
                return str_selectedcolumns;
            }
        }
        public string configxml
        {
            get
            {
                if (ifserviceexists) return Obj_ServiceDs.Tables[0].Rows[0]["config_xml"].ToString();
                else return null;
            }
        }

        public string assemblyname
        {
            get
            {
                if (ifserviceexists) return Obj_ServiceDs.Tables[0].Rows[0]["assembly_name"].ToString();
                else return null;
            }
        }

        public int loadservice(string str_serviceid)
        {
            int int_status = -1;
            string str_sqlmain = "";
            try
            {
                // Caches the definition of one service id for configxml and assemblyname,
                // replacing any earlier one.
                str_sqlmain = "select " + servicescolumns + " from artwork_services " + Obj_Db.nolock + " where service_id='" + str_serviceid.Replace("'", "''") + "'";
                int_status = Obj_Db.GetDataSet(str_sqlmain, out Obj_ServiceDs);
                if (int_status == 0)
                    return int_status;
            }
            catch (Exception ex)
            {
                Log.Writelog("service loadService :" + ex.ToString());
            }
            return int_status;
        }

        public int getservicedetails(string str_serviceid, out DataSet obj_servicedata)
        {
            int int_status = -1;
            obj_servicedata = null;
            string str_sqlmain = "";
            try
            {                
                // Runs the same definition query into a DataSet the caller owns and leaves the
                // cached definition alone.
                str_sqlmain = "select " + servicescolumns + " from artwork_services " + Obj_Db.nolock + " where service_id='" + str_serviceid.Replace("'", "''") + "'";
                int_status = Obj_Db.GetDataSet(str_sqlmain, out obj_servicedata);
                if (int_status == 0)
                    return int_status;
            }
            catch (Exception ex)
            {
                Log.Writelog("service getservice :" + ex.ToString());
            }
            return int_status;
        }
       
    }
}
