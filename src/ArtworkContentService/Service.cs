/*
 * Reads service definitions from artwork_services through the Db wrapper. LoadService fetches the
 * row for one service id into a cached DataSet. The IfExists, IsServiceActive, ServiceId,
 * ServiceName, ConfigXml and AssemblyName properties read from that cached row and return null or
 * false until a load has found it. GetServiceDetails runs the same query into a DataSet the caller
 * owns and leaves the cache untouched. GetActiveServicesCount counts the rows whose service_flag
 * is 1. Db must be set before any query runs, and Dispose releases the cached DataSet.
 */
using System;
using System.Data;
using Karomi.Util;
using Karomi.Security;
using System.Reflection;
using System.Web;

namespace ArtworkContentService
{
    public class Service : IDisposable
    {
        public Karomi.Util.karomidb Db
        {
            get { return Obj_Db; }
            set {Obj_Db = value;}
        }
        private Karomi.Util.karomidb Obj_Db = null;
        /// <summary>
        /// Filled by LoadService and read by every row property below.
        /// </summary>
        private DataSet Obj_DataSet = null;
        private bool IsDisposed = false;
        public Service()
        {}

        /// <summary>
        /// True only when a load has produced a first table with at least one row. Every column
        /// property checks it, so a missing service yields null instead of an index error.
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
        /// <summary>
        /// Active means the service_flag text is exactly "1". A flag of "0", an empty value or no
        /// loaded row all give false.
        /// </summary>
        public bool IsServiceActive
        {
            get
            {
                if(IfExists){
                    string flag = Obj_DataSet.Tables[0].Rows[0]["service_flag"].ToString();
                    if(flag=="1")
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        private string ServicesColumns
        {
            get
            {
                string sqlview = string.Empty;
                sqlview = "service_id,service_name,assembly_name,config_xml,exit_period,service_flag";
                return sqlview;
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

        public string ServiceName
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["service_name"].ToString();
                else return null;
            }
        }

        public string ConfigXml
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["config_xml"].ToString();
                else return null;
            }
        }
        public string AssemblyName
        {
            get
            {
                if (IfExists) return Obj_DataSet.Tables[0].Rows[0]["assembly_name"].ToString();
                else return null;
            }
        }


        public int LoadService(string ServiceId)
        {
            int status = -1;
            string sqlmain=string.Empty;
            try
            {                
                // Single quotes in the id are doubled so it stays inside the quoted literal; for
                // example a'b is written as a''b. Obj_Db.nolock supplies the table hint.
                sqlmain = "select " + ServicesColumns + " from artwork_services " + Obj_Db.nolock + " where service_id='" + ServiceId.Replace("'", "''") + "'";
                // The wrapper's status code is returned as is. An exception, such as Db not being
                // set, turns into -1.
                status = Obj_Db.GetDataSet(sqlmain, ref Obj_DataSet);
            }
            catch (Exception)
            {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Unlike the other queries here, this one prefixes the table with Db.configdb.
        /// ServiceCount stays 0 when the value is empty or not numeric; a result of "3" makes it 3.
        /// The method returns the wrapper's status, or -1 after logging if the call threw.
        /// </summary>
        public int GetActiveServicesCount(out int ServiceCount)
        {
            int status = -1;
            ServiceCount = 0;
            string sqlmain = string.Empty;
            string resultStr = string.Empty;
            try
            {
                sqlmain = "Select Count(*) from " + Db.configdb + "artwork_services " + Db.nolock + " where service_flag=1";
                status = Db.GetSingleValue(sqlmain, 0, ref resultStr);
                if (resultStr != null && resultStr != string.Empty)
                    Int32.TryParse(resultStr, out ServiceCount);
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
            }
            return status;
        }

        public int GetServiceDetails(string ServiceId,out DataSet Obj_ServiceData)
        {
            int status = -1;
            Obj_ServiceData = null;
            string sqlmain=string.Empty;
            try
            {                
                sqlmain = "select " + ServicesColumns + " from artwork_services " + Obj_Db.nolock + " where service_id='" + ServiceId.Replace("'", "''") + "'";
                status = Obj_Db.GetDataSet(sqlmain, ref Obj_ServiceData);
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
            // Cleanup happens once and only on the explicit Dispose path. The finalizer path
            // changes nothing and leaves IsDisposed false.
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
            // The cached DataSet is already released here, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        // use C# destructor syntax for finalization code.
        ~Service()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
    }
}
