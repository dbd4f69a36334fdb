/*
 * Reprocesses a stored PDF through a configured preflight profile. Given a file version id, it
 * starts the PDF engine, opens the database and, for each artwork_servicestatus row of this
 * service in state 0 or 1, runs CheckDiscardEntry and then ReRunProcess. ReRunProcess downloads
 * the original, runs the preflight that writes Convert.pdf, saves it as hidden content and passes
 * it to overprintthumbnail, which stores one PNG per page and a new thumbnail. Static fields link
 * the steps: the temporary folder paths, dynamicDpi (set before the preflight, read by its
 * parameter callback) and DestFile (read by the save callbacks). PTB_LibInit must run first.
 */
using Fendetec.DMS;
using Fendetec.DMS.SqlStorage;
using Fendetec.Security;
using Fendetec.Util;
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.IO;
using CallasSoftware.PDFEngine;
using static CallasSoftware.PDFEngine.CError;
using static CallasSoftware.PDFEngine.CLayers;
using static CallasSoftware.PDFEngine.CPreflight;
using static CallasSoftware.PDFEngine.CProgress;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.Configuration;
using System.Collections.Specialized;
using System.Reflection;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Codecs.Decoders;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.ColorManagement;
using Vintasoft.Imaging.ColorManagement.Icc;
using Vintasoft.Imaging.Pdf;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using Vintasoft.Imaging.Codecs;
using System.Threading;

using System.Reflection.Emit;
using System.Dynamic;
using System.IO.Compression;

namespace DiscardLayers
{
    /// <summary>
    /// Holds the pipeline as static methods, plus instance fields and Dispose methods of its own;
    /// the run started from Main works only with static members, since static methods cannot reach
    /// the instance fields.
    /// </summary>
    class Program
    {
        #region Nested Classes
        /// <summary>
        /// Wraps rows of artwork_discardlayerseparation. Set db, call load to fill the dataset for
        /// one transaction and file, then read the first row through the properties or call delete,
        /// which targets the keys of that loaded row. add needs no load and inserts only when no
        /// row matches transaction, file and pdf name.
        /// </summary>
        public class discardlayerservice : IDisposable
        {
            public ServiceDb db
            {
                set { obj_db = value; }
                get { return obj_db; }
            }

            #region Private Fields
            /// <summary>
            /// Must be assigned through db before load, add or delete; with it null, each of them
            /// throws inside its try, logs the exception and returns -1.
            /// </summary>
            private ServiceDb obj_db = null;
            /// <summary>
            /// Filled by load; while it is null, ifexists is false and every row property returns
            /// null.
            /// </summary>
            private DataSet obj_dataset = null;
            /// <summary>
            /// Set only by the managed branch of Dispose(bool), which turns later Dispose calls
            /// into no-ops.
            /// </summary>
            private bool IsDisposed = false;
            #endregion Private Fields

            public discardlayerservice()
            {
            }

            #region Properties
            /// <summary>
            /// Column list for load; the four row properties read these columns by name, so each
            /// one must stay listed here.
            /// </summary>
            private string selectedcolumns
            {
                get
                {
                    string strcolumns = "";
                    strcolumns = "transaction_id,file_id,pdf_name,content_id";
                    return strcolumns;
                }
            }
            #endregion Properties

            /// <summary>
            /// Returns GetDataSet's status, or -1 when building or running the query throws; the
            /// out argument replaces obj_dataset, and that drives ifexists and the row properties.
            /// </summary>
            public int load(string str_transactionid, string file_id)
            {
                int status = -1;
                string Selectquery = "";

                try
                {
                    // Each single quote is doubled so the value stays inside its quoted literal,
                    // e.g. ab'c is sent as ab''c; a null transaction id is sent as an empty
                    // string, and with (nolock) reads without waiting for row locks.
                    Selectquery = " select " + selectedcolumns + " from artwork_discardlayerseparation with (nolock) where transaction_id='" + (str_transactionid ?? "").Replace("'", "''") + "' and file_id='" + file_id.Replace("'", "''") + "'";
                    status = obj_db.GetDataSet(Selectquery, out obj_dataset);
                }
                catch (Exception ex)
                {
                    errorlogger.logmessage("layerservice load :" + ex.ToString());
                }
                return status;
            }

            /// <summary>
            /// True only when load produced a dataset whose first table has at least one row; every
            /// row property checks it and returns null otherwise, including before any load.
            /// </summary>
            public bool ifexists
            {
                get
                {
                    bool blnFlag = false;

                    if (obj_dataset != null)
                    {
                        if (obj_dataset.Tables[0].Rows.Count > 0)
                        {
                            blnFlag = true;
                        }
                    }

                    return blnFlag;
                }
            }

            public string transactionid
            {
                // Reads row 0 only; further rows for the same transaction and file are ignored by
                // all four properties.
                get { if (ifexists) return obj_dataset.Tables[0].Rows[0]["transaction_id"].ToString(); else return null; }
            }

            public string fileid
            {
                get { if (ifexists) return obj_dataset.Tables[0].Rows[0]["file_id"].ToString(); else return null; }
            }

            public string pdfname
            {
                get { if (ifexists) return obj_dataset.Tables[0].Rows[0]["pdf_name"].ToString(); else return null; }
            }

            public string layercontentid
            {
                get { if (ifexists) return obj_dataset.Tables[0].Rows[0]["content_id"].ToString(); else return null; }
            }

            /// <summary>
            /// Check-then-insert keyed on transaction, file and pdf name; content id is not part of
            /// the key. For example add(T,F,L,C1) followed by add(T,F,L,C2) leaves one row holding
            /// C1, and the second call returns the status of the count query.
            /// </summary>
            public int add(string str_transactionid, string str_fileid, string str_layername, string str_layercontentid)
            {
                int status = -1;
                string Insertquery = "";
                string strcount = "";
                int iCount = 0;
                try
                {
                    // The count query coalesces null arguments to empty strings; N'...' marks the
                    // layer name as a Unicode literal so non-ASCII names compare and store intact.
                    Insertquery = "select count(*) from artwork_discardlayerseparation with (nolock) where transaction_id='" + (str_transactionid ?? "").Replace("'", "''") + "' and file_id='" + (str_fileid ?? "").Replace("'", "''") + "' and pdf_name=N'" + (str_layername ?? "").Replace("'", "''") + "'";
                    status = obj_db.GetSingleValue(Insertquery, 0, out strcount);
                    // A count that does not parse leaves iCount at 0, which leads to the insert
                    // attempt.
                    int.TryParse(strcount, out iCount);
                    if (iCount == 0)
                    {
                        Insertquery = "insert into artwork_discardlayerseparation with (rowlock) (transaction_id, file_id, pdf_name, content_id) values ('" + str_transactionid.Replace("'", "''") + "','" + str_fileid.Replace("'", "''") + "',N'" + str_layername.Replace("'", "''") + "','" + str_layercontentid.Replace("'", "''") + "')";
                        status = obj_db.Execute(Insertquery);
                    }
                }
                catch (Exception ex)
                {
                    errorlogger.logmessage("layerservice add :" + ex.ToString());
                }
                return status;
            }

            /// <summary>
            /// Deletes every row for the transaction and file of the row last loaded; without a
            /// successful load both keys become empty strings, so only rows with empty keys would
            /// match.
            /// </summary>
            public int delete()
            {
                int status = -1;
                string Insertquery = "";

                try
                {
                    Insertquery = "delete from artwork_discardlayerseparation with (rowlock) where transaction_id = '" + (transactionid ?? "").Replace("'", "''") + "' and file_id='" + (fileid ?? "").Replace("'", "''") + "'";
                    status = obj_db.Execute(Insertquery);
                }
                catch (Exception ex)
                {
                    errorlogger.logmessage("layerservice delete :" + ex.ToString());

                }
                return status;
            }

            /// <summary>
            /// Only the managed branch does work: it clears and disposes the loaded dataset and
            /// marks the object disposed, so the finalizer's call with false changes nothing.
            /// </summary>
            protected virtual void Dispose(bool disposedStatus)
            {
                if (!IsDisposed)
                {
                    if (disposedStatus)
                    {
                        if (obj_dataset != null)
                        {
                            obj_dataset.Clear();
                            obj_dataset.Dispose();
                        }

                        obj_dataset = null;
                        IsDisposed = true;

                    }
                }
            }

            public void Dispose()
            {
                Dispose(true);
                // Suppressing finalization after manual disposal skips the finalizer, whose only
                // work would be Dispose(false).
                GC.SuppressFinalize(this);
            }

            ~discardlayerservice()
            {
                Dispose(false);
            }
        }
        /// <summary>
        /// Shapes for a response: ArtworkResponse&lt;T&gt; carries identifiers, success and error
        /// flags, error text, a status and a count around a typed payload, and
        /// ArtworkDiscardLayerData is a payload listing layer pdf names.
        /// </summary>
        public class discardlayerjson
        {
            public class ArtworkResponse<T>
            {
                public string transactionid, filetokenid;
                public bool isSuccess, isError;
                public string Errtext;
                public ProcessStatus status;
                public int count;
                public T Data;
            }

            public class ArtworkDiscardLayerData
            {
                public List<DiscardLayerData> DiscardLayerDataList;

                public ArtworkDiscardLayerData()
                {
                    // The list is created in the constructor so a new payload holds an empty list
                    // rather than null.
                    DiscardLayerDataList = new List<DiscardLayerData>();
                }

                public class DiscardLayerData
                {
                    public string pdf_name;
                }
            }
            /// <summary>
            /// Numbering matches the service_status codes CheckConvertPDFContent compares as text:
            /// 2 is reported as generating, 3 as processed, and the value written back is "3",
            /// equal to Processed; code 0, which is also run there, has no member here.
            /// </summary>
            public enum ProcessStatus
            {
                Started = 1,
                Processing = 2,
                Processed = 3,
                Error = 4
            }
        }

        #endregion Nested Classes

        #region Member
        /// <summary>
        /// Instance fields mirroring the nested service class; they belong to a Program instance
        /// and are separate from the static state the run uses.
        /// </summary>
        private bool IsDisposed = false;
        private DataSet obj_dataset = null;
        private ServiceDb obj_db = null;
        /// <summary>
        /// Folder of the running assembly with a trailing backslash, computed when a Program
        /// instance is created.
        /// </summary>
        string AssemblyPath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + "\\";
        int ExitPeriod = 0;

        #endregion Member

        /// <summary>
        /// Static status and error text shared by the engine callbacks, DoFlattenEnumerate and
        /// doflattenlayer: each of their catches appends the exception text after a &lt;/br&gt;
        /// marker and sets servicestatus to ServiceConstants.SERVICE_ERROR.
        /// </summary>
        protected static int servicestatus = 0;
        protected static string str_errorno = "";
        protected static string str_errortext = "";
        protected static string str_logtext = "";
        /// <summary>
        /// Passed as both key arguments of PTB_LibInit in Main.
        /// </summary>
        public static string str_callaskey = "YOUR_CALLAS_LICENSE_KEY";
        /// <summary>
        /// Both folder paths stay empty until ReRunProcess reads them from configuration with a
        /// trailing separator; CheckConvertPDFContent's finally deletes each existing one
        /// recursively, and Directory.Exists on an empty path is false, so nothing is deleted when
        /// ReRunProcess never ran.
        /// </summary>
        public static string str_convertpdfpath = "";
        public static string str_orgfilepath = "";
        public static string filetokenid = "";
        /// <summary>
        /// Set by calcOptimalDPI inside DoFlattenEnumerate just before the preflight and read by
        /// modifyDynParamCB while it runs; a preflight without that calculation would pass the
        /// previous value, 0 at startup.
        /// </summary>
        public static float dynamicDpi;

        public const int STATUS_ERROR = -1;
        public const int STATUS_SUCCESS = 0;

        #region Public Status 
        /// <summary>
        /// Used by Open to build the connection; GetOriginalFileContent later overwrites CompanyId
        /// and TenantDbId from the open connection, after Open has already used them.
        /// </summary>
        public static string CompanyId = "1112";
        public static string TenantDbId = "";
        /// <summary>
        /// Tenant key passed to loadtenantdetails and to the content service request.
        /// </summary>
        public static string str_tenantid = "0012I4OZ4Z8GY31JY12PFTZ4";
        /// <summary>
        /// Service key for the artwork_servicestatus lookup and update; overprintthumbnail's config
        /// query writes the same key inline.
        /// </summary>
        public static string ServiceId = "000ARTSERVICEDISCARDLAYER";
        #endregion

        #region Public Values

        /// <summary>
        /// Highest whole percentage already reported by either progressCB overload, so each
        /// percentage is reported at most once per run.
        /// </summary>
        private static uint LastVal = 0;
        /// <summary>
        /// Target path for the preflight output, set by doflattenlayer; saveCB and sequenceSaveCB
        /// return it whenever userData is zero, which is what doflattenlayer passes.
        /// </summary>
        public static string DestFile = null;
        /// <summary>
        /// Indent prefix: sequenceCB sets a tab at step begin and clears it at step end, and
        /// fixupCB, hitCB and the progress callbacks prefix their output with it.
        /// </summary>
        public static string Tab = "";
        public static string status = "";
        #endregion

        #region Public Methods

        /// <summary>
        /// Needs the file version id as first argument. The engine is initialised with PTB_LibInit
        /// before ApplicationMethod, so it is ready before doflattenlayer calls the preflight;
        /// ApplicationMethod's return value is discarded and Main is void, so the outcome is not
        /// carried in the exit code.
        /// </summary>
        public static void Main(string[] args)
        {
            Console.WriteLine("1");
            // With no argument the usage line is printed and nothing else runs; arguments after
            // the first are ignored.
            if (args.Count() < 1)
            {
                Console.WriteLine("Usage: DiscardLayers <FileversionId");
                return;
            }
            System.Console.WriteLine("Start");
            string FileVersion_ID = args[0];
            Console.WriteLine("fileVersionId>>>>>" + FileVersion_ID);
            CallasSoftware.PDFEngine.CError.PTB_EError err = PTB_EError.PTB_OK;
            err = CallasSoftware.PDFEngine.CLib.PTB_LibInit(str_callaskey, str_callaskey, null, "en");
            require_noErr(err);
            ApplicationMethod(args[0]);
        }

        /// <summary>
        /// Opens the connection, runs ProcessStart and closes only after a successful open. The
        /// returned value is Open's status, so a run whose processing failed still returns 0; any
        /// exception is printed and the status reached so far is returned.
        /// </summary>
        public static int ApplicationMethod(string Fileversionid)
        {
            Console.WriteLine("ApplicationMethod");
            int status = -1;
            string FendetecEnterpriseDir = FendetecEnterpriseDirectory();
            karomidb Obj_Db = null;
            try
            {


                // TenantDbId is still empty at this point of a run, so Open takes the company-only
                // constructor.
                status = Open(FendetecEnterpriseDir, TenantDbId, out Obj_Db);
                Console.WriteLine(FendetecEnterpriseDir);
                if (status == STATUS_SUCCESS)
                {

                    ProcessStart(Obj_Db, Fileversionid);
                    Close(Obj_Db);
                }
                return status;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return status;

            }
        }


        /// <summary>
        /// Loads the file version, tenant details and user "001" as loggedinuser before calling
        /// CheckConvertPDFContent; an exception rethrown from there ends here with only a generic
        /// line printed, so its details appear only in the error log.
        /// </summary>
        public static void ProcessStart(karomidb Obj_Db, string FileVersionid)
        {
            string StrTransactionid = string.Empty;
            user Obj_User = new user();
            sqlfileversion objFile = new sqlfileversion();
            objFile.db = Obj_Db;
            objFile.load(FileVersionid);
            Obj_Db.loadtenantdetails(str_tenantid);
            Obj_User = new user();
            Obj_User.db = Obj_Db;
            Obj_User.loaduser("001");
            objFile.db = Obj_Db;
            objFile.loggedinuser = Obj_User;

            Console.WriteLine("ProcesStart");
            try
            {
                CheckConvertPDFContent(ServiceId, ref Obj_Db, FileVersionid, ref Obj_User);
                Console.WriteLine("Done...!");
            }
            catch (Exception)
            {

                Console.WriteLine("Error>>>>");
            }
        }

        private static string SelectedColumns
        {
            get
            {
                string StrSelectedColumns = string.Empty;
                StrSelectedColumns = "artwork_pngfile.file_versionid,artwork_pngfile.transaction_id,artwork_pngfile.filetoken_id";
                return StrSelectedColumns;
            }
        }
        private static string SelectedServicesColumns
        {
            get
            {
                string StrSelectedColumns = string.Empty;
                // CheckConvertPDFContent reads transaction_id, filetoken_id and service_status
                // from each row by these names.
                StrSelectedColumns = "artwork_servicestatus.transaction_id,artwork_servicestatus.filetoken_id,artwork_servicestatus.service_id,artwork_servicestatus.service_status";
                return StrSelectedColumns;
            }
        }
        private static string SelectColumns
        {
            get
            {
                string StrSelectedColumns = string.Empty;
                // Used by CheckDiscardEntry, which only tests whether any row exists for the
                // transaction.
                StrSelectedColumns = "artwork_discardlayers.transaction_id,artwork_discardlayers.filetoken_id";
                return StrSelectedColumns;
            }
        }

        /// <summary>
        /// Creates the connection object with or without a tenant database id, sets source to 3 and
        /// opens it with its own session connection string and type. Success is decided by the
        /// resulting connection state, not by a return value; a state other than Open leaves -1,
        /// and any exception sets STATUS_ERROR, also -1.
        /// </summary>
        private static int Open(string FendetecEnterprisePath, string TenantDbId, out karomidb Obj_Db)
        {
            int Status = -1;
            Obj_Db = null;
            try
            {

                if (TenantDbId != string.Empty)
                {
                    Obj_Db = new karomidb(CompanyId, TenantDbId, FendetecEnterprisePath);
                }
                else
                {
                    Obj_Db = new karomidb(CompanyId, FendetecEnterprisePath);
                }

                Obj_Db.source = 3;
                Obj_Db.open(Obj_Db.sessionconn, Obj_Db.dbtype);

                if (Obj_Db.connection.State == ConnectionState.Open)
                {
                    Status = STATUS_SUCCESS;


                    // With the debug mode setting at 1, logall is switched on for this connection.
                    if (glbfunctions.dbdebugmode() == 1)
                    {
                        Obj_Db.logall();
                    }
                }
                else
                {

                }
            }
            catch (Exception ex)
            {
                Status = STATUS_ERROR;
            }
            return Status;

        }
        /// <summary>
        /// Closes then disposes the connection; the null assignment only clears this method's copy
        /// of the reference, while the caller's variable keeps pointing at the disposed object.
        /// </summary>
        public static void Close(karomidb Obj_Db)
        {
            if (Obj_Db != null)
            {
                Obj_Db.close();
                Obj_Db.Dispose();
            }
            Obj_Db = null;
        }

        /// <summary>
        /// Reads installeddirectory from the installedgroup/installedsection config section. A
        /// missing section gives an empty string; a missing key throws on ToString, which the empty
        /// catch also turns into an empty string.
        /// </summary>
        public static string FendetecEnterpriseDirectory()
        {
            string enterprisedir = string.Empty;
            try
            {
                NameValueCollection nameValue = (NameValueCollection)ConfigurationSettings.GetConfig("installedgroup/installedsection");
                if (nameValue != null)
                    enterprisedir = nameValue["installeddirectory"].ToString();
            }
            catch (Exception ex)
            {
            }
            return enterprisedir;

        }
        #endregion Public Methods

        #region Properties

        public ServiceDb db
        {
            set { obj_db = value; }
            get { return obj_db; }
        }
        #endregion Properties
        public int exitperiod { set { ExitPeriod = value; } }
        /// <summary>
        /// Resolves the transaction and file token for the version, then walks every
        /// artwork_servicestatus row for this service and transaction. Rows in status "0" or "1" go
        /// through CheckDiscardEntry and ReRunProcess and are set to "3" when both return 0; "2"
        /// and "3" are only reported, and other codes are passed over silently. Exceptions are
        /// logged and rethrown, and the finally removes both temporary folders either way.
        /// </summary>
        public static void CheckConvertPDFContent(string ServiceId, ref karomidb Obj_Db, string FileVersionId, ref user obj_user)
        {
            int status = -1;
            DataSet ds = null;
            string Selectquery = string.Empty;
            string StrFileVersionId = string.Empty;
            string strTransactionid = string.Empty;
            string StrP_statusqueue = string.Empty;
            string strfiletokenid = string.Empty;
            // Fixed name written to artwork_discardlayers.pdf_name for each entry this method
            // creates.
            string pdf_name = "NewDiscardLayers";
            string Statusqueue_Processed = "3";
            try
            {
                // Both lookups query artwork_transaction by version id; when nothing matches, the
                // ids stay empty and the status query below looks for transaction_id=''.
                getTransactionId(Obj_Db, FileVersionId, out strTransactionid);
                Console.WriteLine("TransactionId" + strTransactionid);
                getFileTokenId(Obj_Db, FileVersionId, out strfiletokenid);
                Selectquery = "select " + SelectedServicesColumns + " from " + Obj_Db.datadb + "artwork_servicestatus with (nolock) where service_id='" + ServiceId.Replace("'", "''") + "' and transaction_id='" + strTransactionid.Replace("'", "''") + "'";
                Obj_Db.GetDataSet(Selectquery, ref ds);
                if (ds != null)
                {
                    for (int Count = 0; Count < ds.Tables[0].Rows.Count; Count++)
                    {
                        // Values from the status row replace the looked-up ones, so the file token
                        // passed on is the status row's, not the one read from
                        // artwork_transaction.
                        strTransactionid = ds.Tables[0].Rows[Count]["transaction_id"].ToString();
                        strfiletokenid = ds.Tables[0].Rows[Count]["filetoken_id"].ToString();
                        StrP_statusqueue = ds.Tables[0].Rows[Count]["service_status"].ToString();
                        // Example: a row in "1" runs CheckDiscardEntry; if it inserts the entry it
                        // returns 0, ReRunProcess then runs the preflight and rendering, and on 0
                        // the row becomes "3", so a later run only prints the processed message.
                        if (StrP_statusqueue == "1" || StrP_statusqueue == "0")
                        {
                            System.Console.WriteLine("*** File is Processing on Callas Server..Please wait a Moment...");
                            // A return of 0 is needed before the rerun starts, and from the rerun
                            // before the row is set to processed. Any other value only logs, and
                            // the status row is left unchanged.
                            status = CheckDiscardEntry(strTransactionid, FileVersionId, strfiletokenid, ServiceId, pdf_name, Obj_Db, obj_user);
                            if (status == 0)
                                status = ReRunProcess(strTransactionid, strfiletokenid, ServiceId, FileVersionId, Obj_Db, obj_user);
                            if (status == 0)
                            {
                                Selectquery = "update " + Obj_Db.datadb + "artwork_servicestatus with (rowlock) set service_status='" + Statusqueue_Processed + "' where service_id='" + ServiceId.Replace("'", "''") + "' and transaction_id='" + strTransactionid.Replace("'", "''") + "'";
                                status = Obj_Db.Execute(Selectquery);
                                System.Console.WriteLine("Status has been Updated...!!!");
                            }
                            else
                            {
                                System.Console.WriteLine("Status -1 >>>Error");
                            }
                        }
                        else if (StrP_statusqueue == "2")
                        {
                            System.Console.WriteLine("*** File Getting Generated...!");
                        }
                        else if (StrP_statusqueue == "3")
                        {
                            System.Console.WriteLine("*** File has been Processed Or Done...!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorlogger.logmessage("DiscardLayers == Error in CheckConvertPDFContent. Exception Message :" + ex.Message);
                // Rethrown after logging so ProcessStart sees the failure; the finally below runs
                // as the exception leaves.
                throw;
            }
            finally
            {
                // Runs on success and failure alike: deletes the converted and original folders
                // with everything in them, including Convert.pdf, the downloaded PDF and the PNGs,
                // since overprintthumbnail writes those into the converted folder.
                if (Directory.Exists(str_convertpdfpath)) Directory.Delete(str_convertpdfpath, true);
                if (Directory.Exists(str_orgfilepath)) Directory.Delete(str_orgfilepath, true);
            }
        }

        /// <summary>
        /// Keeps the transaction_id of the last matching row; no match or any exception leaves an
        /// empty string, which callers pass on unchanged.
        /// </summary>
        public static void getTransactionId(karomidb Obj_Db, string FileVersionId, out string TransactionId)
        {
            string sqlquery = string.Empty;
            TransactionId = string.Empty;
            DataSet ds = null;
            try
            {
                sqlquery = "select transaction_id from " + Obj_Db.datadb + "artwork_transaction with (nolock) where file_versionid='" + FileVersionId.Replace("'", "''") + "'";
                Obj_Db.GetDataSet(sqlquery, ref ds);
                if (ds != null)
                {
                    for (int Count = 0; Count < ds.Tables[0].Rows.Count; Count++)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            TransactionId = ds.Tables[0].Rows[Count]["transaction_id"].ToString();

                        }
                    }
                }
                else
                {
                    Console.WriteLine("Object Dataset: is Null");
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Same lookup as getTransactionId but for filetoken_id, with the same last-row and
        /// empty-string behaviour.
        /// </summary>
        public static void getFileTokenId(karomidb Obj_Db, string FileVersionId, out string filetokenid)
        {
            string sqlquery = string.Empty;
            filetokenid = string.Empty;
            DataSet ds = null;
            try
            {
                sqlquery = "select filetoken_id from " + Obj_Db.datadb + "artwork_transaction with (nolock) where file_versionid='" + FileVersionId.Replace("'", "''") + "'";
                Obj_Db.GetDataSet(sqlquery, ref ds);
                if (ds != null)
                {
                    for (int Count = 0; Count < ds.Tables[0].Rows.Count; Count++)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            filetokenid = ds.Tables[0].Rows[Count]["filetoken_id"].ToString();

                        }
                    }
                }
                else
                {
                    Console.WriteLine("Object Dataset: is Null");
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Ensures an artwork_discardlayers entry for the transaction. It returns 0 only through
        /// the insert branch, so a transaction that already has an entry returns -1 and
        /// CheckConvertPDFContent skips the rerun and leaves the status row as it was. The inserted
        /// row uses the file token as both layerid and filetoken_id, with empty layer_versionid and
        /// event_xml.
        /// </summary>
        public static int CheckDiscardEntry(string transaction_id, string fileversionid, string filetokenid, string ServiceId, string pdf_name, karomidb Obj_db, user obj_user)
        {
            int status = -1;
            string strquery = string.Empty;
            DataSet ds = null;
            String json = "";
            String layercontentid = "";
            String event_xml = "";
            try
            {

                strquery = "select " + SelectColumns + " from " + Obj_db.datadb + "artwork_discardlayers with (nolock) where transaction_id='" + transaction_id.Replace("'", "''") + "'";
                Obj_db.GetDataSet(strquery, ref ds);
                if (ds != null)
                {
                    // With an empty table the body runs once, for Count 0, and takes the insert
                    // branch.
                    for (int Count = 0; Count <= ds.Tables[0].Rows.Count; Count++)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            transaction_id = ds.Tables[0].Rows[Count]["transaction_id"].ToString();
                            Console.WriteLine("*** Entry already has been exists in Discard layers tables ***");
                        }
                        else
                        {
                            strquery = "insert into " + Obj_db.datadb + " artwork_discardlayers with (rowlock) (layerid,file_versionid,layer_versionid,pdf_name, transaction_id, filetoken_id,event_xml) values ('" + filetokenid.Replace("'", "''") + "','" + fileversionid.Replace("'", "''") + "','" + layercontentid.Replace("'", "''") + "','" + pdf_name.Replace("'", "''") + "','" + transaction_id.Replace("'", "''") + "','" + filetokenid.Replace("'", "''") + "','" + event_xml.Replace("'", "''") + "')";
                            status = Obj_db.Execute(strquery);
                            Console.WriteLine("***No Duplicate Transactions in discardlayers Tables***");
                            // Overrides Execute's result, so reaching the insert without an
                            // exception is enough for the caller to continue.
                            status = 0;
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }
            return status;
        }

        /// <summary>
        /// Runs the preflight for one version: downloads the original PDF into the pdffilepath
        /// folder, applies the profile from profilepath to write Convert.pdf into the filepath
        /// folder, stores those bytes as hidden "_pdf" content on the version and passes them to
        /// overprintthumbnail. Returns 0 when the preflight succeeded; the later storage and
        /// rendering steps do not change the returned status, and their exceptions are caught and
        /// logged here.
        /// </summary>
        public static int ReRunProcess(string str_transactionid, string str_filetokenid, string str_serviceid, string FileVersionId, karomidb Obj_Db, user Obj_user)
        {
            // The configuration reads below sit outside the try: a missing section or key throws
            // here and reaches CheckConvertPDFContent's catch, so the status row is not updated.
            int status = -1;


            //Get config settings from the service exe file configuration
            NameValueCollection nameValue = (NameValueCollection)ConfigurationSettings.GetConfig("installedgroup/installedsection");

            //Get the path of the converted file folder from the configuration file
            str_convertpdfpath = nameValue["filepath"].ToString() + Path.DirectorySeparatorChar;

            //Get the path of the original file folder from the configuration file
            str_orgfilepath = nameValue["pdffilepath"].ToString() + Path.DirectorySeparatorChar;


            //Get the path of the preflight profile from the configuration file
            string str_iccprofilespath = nameValue["profilepath"].ToString();

            string UserId = artworkconstants.getuniquenumber("001");
            string convertpdfpath = string.Empty;
            string orgpdfpath = string.Empty;

            string convertpdfname = string.Empty;
            byte[] Convertbytecontent = null;
            string colorcontenttype = "_pdf";

            try
            {

                //Create converted file folder if it does not exist
                if (!Directory.Exists(str_convertpdfpath))
                    Directory.CreateDirectory(str_convertpdfpath);

                //create original file folder if it does not exist
                if (!Directory.Exists(str_orgfilepath))
                    Directory.CreateDirectory(str_orgfilepath);


                GetOriginalFileContent(FileVersionId, Obj_Db, str_orgfilepath);
                // Same path GetOriginalFileContent writes, folder plus version id plus .pdf, as
                // long as the loaded version's id equals the argument; when the download is
                // switched off or fails, the file is absent and the preflight is skipped.
                String orgpdffilePath = str_orgfilepath + FileVersionId + ".pdf";
                Console.WriteLine("Orginial File Path>>>>>" + orgpdffilePath);
                // Fixed output name; doflattenlayer stores it in DestFile so the save callbacks
                // direct the engine's output here.
                String NewFilePath = str_convertpdfpath + "Convert.pdf";
                if (File.Exists(orgpdffilePath))
                {
                    System.Console.WriteLine("filepath_Exists>>>>>>");
                    status = DoFlattenEnumerate(FileVersionId, str_filetokenid, orgpdffilePath, str_iccprofilespath, NewFilePath);
                }
                else
                {
                    Console.WriteLine("*****No Files Found from TempIn****");
                }


                Console.WriteLine("Before convertbytearray>>>>" + Convertbytecontent);
                // Runs whatever the preflight status; if Convert.pdf was not written, ReadAllBytes
                // throws and the catch below returns the status reached so far.
                Convertbytecontent = File.ReadAllBytes(NewFilePath);

                Console.WriteLine("After convertbytearray>>>>" + Convertbytecontent);

                if (status == 0)
                {
                    sqlfileversion objFile = new sqlfileversion();
                    objFile.db = Obj_Db;
                    objFile.loggedinuser = Obj_user;
                    objFile.load(FileVersionId);
                    // Stores the preflight output on the same version as hidden content of type
                    // "_pdf"; its return value is not checked.
                    objFile.updatehidden(colorcontenttype, Convertbytecontent);
                    errorlogger.logmessage("Before Overprintthumbnail call");
                    // NewFilePath is passed so overprintthumbnail can write its PNGs beside
                    // Convert.pdf; MetadataXml is empty here.
                    overprintthumbnail(str_transactionid, str_filetokenid, Convertbytecontent, "", FileVersionId, ref Obj_Db, ref Obj_user, NewFilePath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                errorlogger.logmessage("DiscardLayerSeparation == Error in start. Exception Message :" + ex.Message);
            }
            finally
            {
            }
            return status;
        }

        /// <summary>
        /// Renders the preflight output to PNG at the resolution from the service's config_xml,
        /// using the ICC profile and sizes from app configuration. For each page it saves the PNG,
        /// ensures an artwork_pngfile row, stores the image as a file in the _pngfile subfolder,
        /// links its version to the row and adds a compare-status entry. Then page 1 is shrunk to a
        /// thumbnail and written into kb_content for the version. Exceptions are not caught here
        /// and end in ReRunProcess's catch.
        /// </summary>
        public static void overprintthumbnail(string TransactionId, string FiletokenId, byte[] source, string MetadataXml, string fileversionid, ref karomidb Obj_Db, ref user Obj_User, string convertpdfpath)
        {
            string LogText = string.Empty;

            errorlogger.logmessage("Inside Overprintthumbnail call");

            Console.WriteLine("Inside Overprintthumbnail call");
            Console.WriteLine("convertpdfpath>>>>>" + convertpdfpath);
            sqlfileversion objFile = null;
            int status = -1;
            string TypeVersionId = "";
            string request_xml = "";

            // Reads this service's config_xml; an empty or missing value skips the XML block and
            // leaves obj_info empty.
            string requestquery = "select config_xml from " + Obj_Db.datadb + " artwork_services with(nolock) where service_id='000ARTSERVICEDISCARDLAYER'";

            Obj_Db.GetSingleValue(requestquery, 0, ref request_xml);
            objFile = new sqlfileversion();
            objFile.db = Obj_Db;
            objFile.loggedinuser = Obj_User;

            XmlDocument XmlDoc;
            string str_user, str_server, str_imaingcode, str_pdfreadercode, str_pdfwritecode;
            string obj_info = "";
            float resolution = 0;

            OleDbCommand obj_cmd;
            // Created from the open connection now and used only for the final thumbnail update.
            obj_cmd = Obj_Db.connection.CreateCommand();

            if (request_xml != "" && request_xml != null)
            {
                XmlDoc = new XmlDocument();
                // A null resolver keeps external entities and DTD references in the stored XML
                // from being fetched while loading.
                XmlDoc.XmlResolver = null;
                XmlDoc.LoadXml(request_xml);

                //Read the License xml Node from the licence xml
                if (XmlDoc != null)
                {
                    XmlNode nodelic = XmlDoc.SelectSingleNode("//settings/licence");
                    // The resolution is read only when a licence element with children exists;
                    // without one, obj_info stays empty.
                    if (nodelic != null && nodelic.HasChildNodes)
                    {

                        //Read the values in licence xml
                        obj_info = XmlDoc.SelectSingleNode("//settings/resolution").InnerText;
                        str_user = XmlDoc.SelectSingleNode("//settings/licence/user").InnerText;
                        str_server = XmlDoc.SelectSingleNode("//settings/licence/server").InnerText;
                        str_imaingcode = XmlDoc.SelectSingleNode("//settings/licence/imagingcode").InnerText;
                        str_pdfreadercode = XmlDoc.SelectSingleNode("//settings/licence/pdfreadercode").InnerText;
                        str_pdfwritecode = XmlDoc.SelectSingleNode("//settings/licence/pdfwritercode").InnerText;



                        if (str_imaingcode != "" && str_imaingcode != null)
                        {

                        }

                        errorlogger.logmessage("PdfReader>>>>>>>" + str_pdfreadercode);
                        errorlogger.logmessage("PdfReader>>>>>>>" + str_pdfwritecode);

                    }
                }
                else
                {
                    Log.LogMessage("DB XML Empty");
                }
            }
            Console.WriteLine("Start conversion>>");
            // Parses the resolution, e.g. "150" gives 150f; an empty obj_info throws
            // FormatException here, before any file is written.
            resolution = Convert.ToSingle(obj_info);



            // horizontalresolution becomes the thumbnail width bound below, and ICCProfile is a
            // file path loaded as the CMYK input profile; a missing key throws on ToString.
            NameValueCollection nameValue = (NameValueCollection)ConfigurationSettings.GetConfig("installedgroup/installedsection");
            string HorizontalResolution = nameValue["horizontalresolution"].ToString();
            string VerticalResolution = nameValue["verticalresolution"].ToString();
            string ICCProfileDir = nameValue["ICCProfile"].ToString();

            int HRes = Convert.ToInt32(HorizontalResolution);
            int VRes = Convert.ToInt32(VerticalResolution);


            PngEncoder pngEncoder = new PngEncoder();
            MemoryStream objstream = new MemoryStream(source);
            ColorManagementDecodeSettings obj_decodesettings = new ColorManagementDecodeSettings();
            // CMYK content is decoded through this profile when a page image is rendered; the same
            // settings object is attached to every page and to the thumbnail.
            obj_decodesettings.InputCmykProfile = new IccProfile(ICCProfileDir);


            DecodingSettings objDecodingsettings = new DecodingSettings();
            objDecodingsettings.ColorManagement = obj_decodesettings;


            string strbasefile = "";
            // Page files are named <version>_convert_<page>.png with pages counted from 1, e.g.
            // V9_convert_1.png for the first page of version V9.
            string PNGFile = fileversionid + "_convert_";

            // GetDirectoryName drops the file name and the trailing separator, so convertpdfpath
            // is the folder path without a final separator.
            convertpdfpath = System.IO.Path.GetDirectoryName(convertpdfpath);
            ImageCollection obj_imgcollection = new ImageCollection();
            // Horizontal and vertical DPI both take the config resolution, so an 8.5 inch wide
            // page at 150 DPI renders about 1275 pixels wide.
            obj_imgcollection.SetRenderingSettings(new RenderingSettings(resolution, resolution, InterpolationMode.HighQualityBicubic, SmoothingMode.HighQuality));

            errorlogger.logmessage("dpi>>>>" + resolution);
            // The PDF is read from the in-memory bytes; each page becomes an entry of the
            // collection, so Count is the page count and index i is page i+1.
            obj_imgcollection.Add(objstream);

            if (obj_imgcollection.Count > 0)
            {

                for (int i = 0; i < obj_imgcollection.Count; i++)
                {
                    errorlogger.logmessage("IMageCollection>>>");
                    obj_imgcollection[i].DecodingSettings = objDecodingsettings;
                    errorlogger.logmessage("Save PNG Before>>>");
                    // Saved at full rendered size; the thumbnail resize happens only after this
                    // loop.
                    obj_imgcollection[i].Save(convertpdfpath + Path.DirectorySeparatorChar + PNGFile + (i + 1) + ".png", pngEncoder);
                    errorlogger.logmessage("Save PNG After>>>");
                    // Creates or reuses the row for this page; strbasefile receives its pngid,
                    // later written to artwork_comparestatus as pngid.
                    status = pngfileadd(fileversionid, TransactionId, FiletokenId, PNGFile + (i + 1) + ".png", (i + 1).ToString(), ref Obj_Db, out strbasefile);
                    byte[] chunk = null;
                    // Reads the saved PNG back into memory; a zero-length file leaves chunk null
                    // for AddPNGContent.
                    FileStream objfs = new FileStream(convertpdfpath + Path.DirectorySeparatorChar + PNGFile + (i + 1) + ".png", FileMode.Open);
                    long filesize = objfs.Length;
                    errorlogger.logmessage("PNGFILECONTENT>>>>>" + filesize);
                    if (filesize > 0)
                    {
                        chunk = new byte[filesize];
                        Stream s = objfs;
                        s.Read(chunk, 0, Convert.ToInt32(filesize));
                        s.Dispose();
                        s = null;
                        objfs.Dispose();
                        objfs = null;
                    }
                    else
                    {
                        Console.WriteLine("Content is null");
                        errorlogger.logmessage("Content is null");
                    }
                    // "_pngfile" is the subfolder name GetPNGFolder finds or creates under the
                    // version's folder; the stored file name matches the one on disk.
                    status = AddPNGContent(fileversionid, "_pngfile", MetadataXml, chunk, ref Obj_Db, ref Obj_User, out TypeVersionId, PNGFile + (i + 1) + ".png");
                    if (status == 0)
                    {

                        // Only after the image is stored is its version id written into the page's
                        // artwork_pngfile row, matched by version, transaction, token and page.
                        status = UpdatePngFileData(fileversionid, TransactionId, FiletokenId, TypeVersionId, (i + 1).ToString(), ref Obj_Db);
                        errorlogger.logmessage("Status>>>" + status);
                        if (status == 0)
                        {
                            string str_Logtext = "Png File has been updated..!";
                            string PdfxQueueid = Guid.NewGuid().ToString();
                            // Each stored page gets a compare-status row with a fresh GUID queue
                            // id and status 2.
                            int Pdfxstatus = 2;
                            AddCompareStatusEntry(PdfxQueueid, fileversionid, strbasefile, TypeVersionId, Pdfxstatus, str_Logtext, ref Obj_Db);
                        }
                        else
                        {
                            errorlogger.logmessage("Error in CompareStatus table");
                        }
                    }
                    else
                    {
                        Log.LogMessage("Error in AddPNGContent Function for Discard");
                        errorlogger.logmessage("Error in AddPNGContent Function for Discard");
                    }

                    // Checks the latest status, so a failed AddPNGContent logs both its own
                    // message and this one.
                    if (status != 0)
                    {
                        Log.LogMessage("Error in UpdatePngFileData Function for Discard");
                        errorlogger.logmessage("Error in UpdatePngFileData Function for Discard");
                    }
                }
            }
            if (obj_imgcollection.Count > 0)
            {
                // Height is the page aspect times HRes, capped at 170; only when capped is the
                // width recomputed and capped at 150. Example: HRes 150 and a 1000 by 1500 pixel
                // page give 225, capped to 170, width 1000/1500×170 ≈ 113.3, so 113 by 170; a 1500
                // by 1000 page gives height 100 and keeps width 150.
                decimal height = Math.Min((decimal)obj_imgcollection[0].Height / obj_imgcollection[0].Width * HRes, 170);
                if (height == 170)
                {
                    decimal width = Math.Min((decimal)obj_imgcollection[0].Width / obj_imgcollection[0].Height * height, 150);
                    HRes = (int)width;

                }

                obj_imgcollection[0].DecodingSettings = objDecodingsettings;
                // Resizes the first page in the collection, truncating fractions; the per-page
                // PNGs were already saved at full size.
                obj_imgcollection[0].Resize(HRes, (int)height);
                errorlogger.logmessage("PNG_SAVE FILE BEFORE");
                obj_imgcollection[0].Save(convertpdfpath + Path.DirectorySeparatorChar + "filename.png", pngEncoder);
                errorlogger.logmessage("PNG_SAVE FILE AFTER");
            }




            // filename.png is read back whole and its bytes replace source for the update.
            FileStream strmobj_stream = new FileStream(convertpdfpath + Path.DirectorySeparatorChar + "filename.png", FileMode.Open, FileAccess.Read);
            source = new byte[strmobj_stream.Length];
            strmobj_stream.Read(source, 0, Convert.ToInt32(strmobj_stream.Length));
            // The kb_content row is found through the version's thumbnail record, with
            // Obj_Db.rowlock supplying the lock hint. OleDb binds ? markers by position, so the
            // two parameters must be added in this order; their names do not matter.
            string sqlquery = "Update " + Obj_Db.datadb + "kb_content " + Obj_Db.rowlock + " set content = ? where ROWGUID = (select contentguid from kb_file_thumbnails where object_id = ?)";
            obj_cmd.CommandText = sqlquery;

            obj_cmd.Parameters.AddWithValue("content", source);
            obj_cmd.Parameters.AddWithValue("object_id", fileversionid);
            // Success is logged only when exactly one row changed; zero or several rows pass
            // without a message.
            if (obj_cmd.ExecuteNonQuery() == 1) Log.LogMessage("Successfully Updated>>>");
            obj_cmd.Dispose();
            strmobj_stream.Dispose();
            obj_imgcollection.Dispose();
        }

        /// <summary>
        /// Inserts one comparison queue row; Status is written as an unquoted number and the other
        /// values quote-escaped, and any exception is logged and returns -1.
        /// </summary>
        public static int AddCompareStatusEntry(string Queueid, string Fileversionid, string Pngid, string Pngfilevid, int Status, string Logtext, ref karomidb obj_db)
        {
            int status = -1;
            string Insertquery = string.Empty;

            try
            {
                Insertquery = "insert into artwork_comparestatus with (rowlock) (queue_id, file_versionid, pngid, pngfile_versionid, status, log_text) values ('" + Queueid.Replace("'", "''") + "','" + Fileversionid.Replace("'", "''") + "','" + Pngid.Replace("'", "''") + "','" + Pngfilevid.Replace("'", "''") + "'," + Status + ",'" + Logtext.Replace("'", "''") + "')";
                status = obj_db.Execute(Insertquery);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, " Error in ContentService.AddContent");
                status = -1;
            }
            return status;
        }
        /// <summary>
        /// Adds one PNG as a new file beside the source version: loads the version for its folder
        /// path, title and box id, then delegates to PNGFileAdd. A missing version returns -1
        /// without adding anything; TypeVersionId receives the new file's version id.
        /// </summary>
        public static int AddPNGContent(string FileVersionId, string FolderName, string MetadataXml, byte[] obj_Content, ref karomidb Obj_Db, ref user Obj_User, out string TypeVersionId, string FileNamePNG)
        {
            int status = -1;
            sqlfileversion Obj_FileVersion = null;
            sqlfolder Obj_Folder = null;

            TypeVersionId = string.Empty;
            string FolderVPath = string.Empty;
            string LogText = string.Empty;
            string ErrorText = string.Empty;
            string OriginalPdfFileName = string.Empty;
            string ParentFolderId = string.Empty;
            string BoxId = string.Empty;

            try
            {
                Obj_FileVersion = new sqlfileversion();
                Obj_FileVersion.db = Obj_Db;
                Obj_FileVersion.loggedinuser = Obj_User;
                Obj_FileVersion.load(FileVersionId);

                if (Obj_FileVersion.ifexists)
                {

                    FolderVPath = Obj_FileVersion.foldervpath;
                    Obj_Folder = new sqlfolder();

                    OriginalPdfFileName = Obj_FileVersion.title;
                    BoxId = Obj_FileVersion.boxid;
                    status = PNGFileAdd(OriginalPdfFileName, FileVersionId, FileNamePNG, MetadataXml, obj_Content, FolderVPath, BoxId, FolderName, ref Obj_FileVersion, ref Obj_Db, ref LogText, ref ErrorText, ref Obj_User, out TypeVersionId);

                }
                else
                {
                    status = -1;
                }

                // Cleanup
                if (Obj_FileVersion != null) Obj_FileVersion.Dispose();
                Obj_FileVersion = null;
                if (Obj_Folder != null) Obj_Folder.Dispose();
                Obj_Folder = null;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, " Error in ContentService.AddContent");
                ErrorText = ErrorText + " Exception in ContentService.AddContent " + ex.ToString();
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Finds or creates the FolderName subfolder, copies the source version's metadata with
        /// smtag_file_type set to pngfile, adds a file with the source's content type id, then
        /// uploads the bytes. File_VId is set as soon as the file exists, before the upload, and
        /// status holds the result of the last step reached.
        /// </summary>
        private static int PNGFileAdd(string OriginalPdfFileName, string ObjectVersionId, string NewFileName, string MetadatXml, byte[] ByteContent, string FolderVPath, string BoxId, string FolderName, ref sqlfileversion Obj_FileVersion, ref karomidb Obj_Db, ref string LogText, ref string ErrorText, ref user Obj_User, out string File_VId)
        {
            int status = -1;
            sqlfile Obj_File = null;
            sqlfolder Obj_Folder = null;
            int NameConflictOption = 2;

            string MetadataXML = Obj_FileVersion.metadataxml;

            string ContentType = Obj_FileVersion.contenttypeid;

            File_VId = string.Empty;
            string CheckInComment = string.Empty;
            string filetype = string.Empty;
            string glbfiletype = string.Empty;


            try
            {
                status = GetPNGFolder(ref Obj_Db, ref Obj_User, ObjectVersionId, FolderVPath, BoxId, ref LogText, ref ErrorText, FolderName, out Obj_Folder);
                if (Obj_Folder != null)
                {
                    if (Obj_Folder.ifexists)
                    {


                        XmlDocument objxmlDoc = new XmlDocument();
                        objxmlDoc.XmlResolver = null;
                        objxmlDoc.LoadXml(MetadataXML);
                        // Metadata without /model/instance/smtag_file_type is stored unchanged
                        // with only a log line; an empty metadataxml makes LoadXml throw, which
                        // the catch below turns into -1.
                        XmlNode filetypenode = objxmlDoc.SelectSingleNode("/model/instance/smtag_file_type");
                        if (filetypenode != null)
                        {
                            filetypenode.InnerText = "pngfile";
                            MetadataXML = objxmlDoc.InnerXml;
                        }
                        else
                        {
                            Log.LogMessage("/model/instance/smtag_file_type doesnt exist in metadata for png file generation in Discard");
                        }

                        status = Obj_Folder.addfile(NewFileName, CheckInComment, ContentType, MetadataXML, NameConflictOption, ref Obj_File);
                        if (Obj_File != null)
                        {
                            LogText = string.Concat(LogText, " File added.");
                            if (Obj_File.ifexists)
                            {
                                File_VId = Obj_File.currentversion.id;
                                // The upload content type is derived from the extension of the
                                // original PDF's title through getcontenttype, not from the PNG
                                // file name.
                                string filecontenttype = glbfunctions.getcontenttype(glbfunctions.getFileExtension(OriginalPdfFileName));
                                status = Obj_File.updatecontent(ByteContent, (long)ByteContent.Length, filecontenttype);
                                if (status == 0)
                                {
                                    LogText = string.Concat(LogText, " Content Updated.");

                                    XmlDocument objxmlDoc1 = new XmlDocument();
                                    objxmlDoc1.XmlResolver = null;
                                    objxmlDoc1.LoadXml(MetadataXML);
                                    if (objxmlDoc1.HasChildNodes)
                                    {
                                        glbfiletype = "pngfile";
                                    }
                                    objxmlDoc1 = null;
                                    if (glbfiletype == "pngfile" || glbfiletype == "pngcolor" || glbfiletype == "pnglayer" || glbfiletype == "xmpdata" || (glbfiletype == "boundingbox"))
                                    {

                                    }
                                    else
                                    {
                                        status = Obj_File.checkin(CheckInComment);
                                        if (status == 0)
                                        {
                                            LogText = string.Concat(LogText, " File checkedin.");
                                            Obj_Db.committran();
                                        }
                                        else
                                        {
                                            Obj_Db.rollbacktran();
                                        }
                                    }
                                }
                                else
                                {
                                    ErrorText = string.Concat(ErrorText, " Error in updating the file.");
                                    Log.LogMessage("Error in updating file content.");
                                }
                            }
                            else
                            {
                                ErrorText = string.Concat(ErrorText, " Error in adding the File.");
                                Log.LogMessage("pdf file not created.");
                                status = -1;
                            }

                        }
                        else
                        {
                            Log.LogMessage("Error for adding pngfiles in folder");
                        }
                        Obj_File = null;
                    }
                    else
                    {

                    }
                    // Disposed here whether or not the folder existed.
                    Obj_Folder.Dispose();
                }
                Obj_Folder = null;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, " Error in ContentService.FileAdd.");
                ErrorText = string.Concat(ErrorText, " Exception in ContentService.FileAdd ", ex.ToString());
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Returns the folder FolderVPath/FolderName, creating it under FolderVPath when absent.
        /// For example FolderVPath /Art/Jobs and FolderName _pngfile first load /Art/Jobs/_pngfile,
        /// and only when that does not exist load /Art/Jobs and add _pngfile as a child. Obj_Folder
        /// stays null when a load fails or the child cannot be added.
        /// </summary>
        private static int GetPNGFolder(ref karomidb Obj_Db, ref user Obj_User, string ObjectVersionId, string FolderVPath, string BoxId, ref string LogText, ref string ErrorText, string FolderName, out sqlfolder Obj_Folder)
        {
            int status = -1;
            Obj_Folder = null;
            sqlfolder Obj_ChildFolder = null;
            string str_FolderVpath = string.Empty;
            string SubFolderName = string.Empty;
            try
            {
                SubFolderName = FolderName;

                str_FolderVpath = string.Concat(FolderVPath, "/", FolderName) ?? "";
                sqlfolder Obj_Folder1 = new sqlfolder();
                Obj_Folder1.db = Obj_Db;
                Obj_Folder1.loggedinuser = Obj_User;
                status = Obj_Folder1.loadfolderbyvpath(BoxId, str_FolderVpath);
                if (status == 0)
                {
                    if (Obj_Folder1.ifexists)
                    {
                        Obj_Folder = Obj_Folder1;
                        status = 0;
                    }
                    else
                    {
                        status = Obj_Folder1.loadfolderbyvpath(BoxId, FolderVPath);
                        if (status == 0)
                        {
                            status = Obj_Folder1.addchildfolder(SubFolderName, string.Empty, ref Obj_ChildFolder);
                            if (status == 0)
                            {
                                LogText = string.Concat(LogText, "ChildFolder added.");
                                Obj_Folder = Obj_ChildFolder;
                            }
                            Obj_ChildFolder = null;
                        }
                        else
                        {

                        }
                    }
                }
                else
                {

                }
                Obj_Folder1 = null;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, " Error in ContentService.GetFolder.");
                ErrorText = string.Concat(ErrorText, " Exception in ContentService.GetFolder ", ex.ToString());
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Fills pngfile_versionid on the page row that pngfileadd inserted with an empty value;
        /// the page number is compared as a Unicode string, e.g. N'2'.
        /// </summary>
        public static int UpdatePngFileData(string FileVersionId, string TransactionId, string FileTokenId, string PngFileVersionId, string PngFilePageNo, ref karomidb obj_db)
        {
            int status = -1;
            string strquery = string.Empty;
            string chkcountstr = string.Empty;
            int chkcount = 0;

            try
            {
                strquery = "update artwork_pngfile with (rowlock) set pngfile_versionid='" + PngFileVersionId.Replace("'", "''") + "' where file_versionid='" + FileVersionId.Replace("'", "''") + "' and transaction_id='" + TransactionId.Replace("'", "''") + "' and filetoken_id='" + FileTokenId.Replace("'", "''") + "' and pngfile_page=N'" + PngFilePageNo.Replace("'", "''") + "'";
                status = obj_db.Execute(strquery);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error in PngFile.UpdatePngFileData " + strquery);
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Inserts a row only when none exists for the same version, transaction, token and page,
        /// so a rerun keeps the earlier row and gets back its pngid.
        /// </summary>
        public static int pngfileadd(string str_fileversionid, string TransactionId, string FiletokenId, string str_pngfilename, string str_pageno, ref karomidb obj_db, out string pngid)
        {
            int status = -1;

            string strquery = "";
            string strcount = "";

            // A new id is generated up front and kept only when no row exists for this page.
            pngid = artworkconstants.getuniquenumber("001");
            try
            {
                strquery = "select pngid from artwork_pngfile with (nolock) where file_versionid='" + str_fileversionid.Replace("'", "''") + "' and transaction_id='" + TransactionId.Replace("'", "''") + "' and filetoken_id='" + FiletokenId.Replace("'", "''") + "' and pngfile_page=N'" + str_pageno.Replace("'", "''") + "'";

                status = obj_db.GetSingleValue(strquery, 0, ref strcount);

                // An empty result means no matching row, so a row with empty pngfile_versionid is
                // inserted; otherwise the existing pngid is returned in place of the new one.
                if (strcount == "")
                {
                    strquery = "insert into artwork_pngfile with (rowlock) (pngid, file_versionid, transaction_id, filetoken_id, pngfile_versionid, pngfile_name, pngfile_page) values ('" + pngid.Replace("'", "''") + "','" + str_fileversionid.Replace("'", "''") + "','" + TransactionId.Replace("'", "''") + "','" + FiletokenId.Replace("'", "''") + "','',N'" + str_pngfilename.Replace("'", "''") + "',N'" + str_pageno.Replace("'", "''") + "')";
                    status = obj_db.Execute(strquery);
                }
                else
                {
                    pngid = strcount;
                    Log.LogMessage("Existed Entries in artwork_pngfile");
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage(ex + ":" + strquery);
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Fetches the version's content from the content service and writes it as
        /// &lt;filepath&gt;&lt;version id&gt;.pdf. The download happens only when the filecontent
        /// setting is 1; otherwise nothing is written and ReRunProcess finds no file. It loads
        /// tenant details and the user again and copies companyid and tenantdbid from the
        /// connection into the static fields. Exceptions are printed and swallowed.
        /// </summary>
        public static void GetOriginalFileContent(string FileVersionId, karomidb obj_db, string filepath)
        {
            string strfilecontent = string.Empty;
            byte[] obj_bytecontent = null;
            sqlfileversion objFile = null;
            string UserId = "001";
            string BoxId = string.Empty;
            string FileId = string.Empty;
            int filecontent = 0;
            string MetadataXml = string.Empty;
            sqlfileversion objCurrentVersion = null;
            try
            {
                objFile = new sqlfileversion();
                objFile.db = obj_db;
                obj_db.loadtenantdetails(str_tenantid);
                user Obj_User = new user();
                Obj_User.db = obj_db;
                Obj_User.loaduser("001");
                objFile.db = obj_db;
                objFile.loggedinuser = Obj_User;
                objFile.load(FileVersionId);
                objCurrentVersion = objFile;
                if (objCurrentVersion != null)
                {
                    FileId = objCurrentVersion.fileid;
                    // FileVersionId is replaced by the loaded version's id, which the service
                    // request and the file name then use.
                    FileVersionId = objCurrentVersion.id;
                    BoxId = objCurrentVersion.boxid;
                    MetadataXml = objCurrentVersion.metadataxml;
                }

                strfilecontent = getvalue("filecontent");
                // A non-numeric value leaves filecontent at 0, so no download takes place.
                int.TryParse(strfilecontent, out filecontent);
                if (filecontent == 1)
                {
                    byte[] content = null;
                    string WebserviceUrl = obj_db.serverconfig.getnodevalue("dmsserviceurl");
                    Console.WriteLine("WebserviceUrl>>>>>" + WebserviceUrl);
                    CompanyId = obj_db.companyid;
                    TenantDbId = obj_db.serverconfig.tenantdbid;
                    dmsservice.dmsservice objService = new dmsservice.dmsservice();
                    // An empty configured URL keeps the proxy's built-in address.
                    objService.Url = WebserviceUrl == "" ? objService.Url : WebserviceUrl;
                    objService.Timeout = 1200000;
                    Console.WriteLine("CompanyId>>>" + CompanyId);
                    Console.WriteLine("UserId>>>" + UserId);
                    Console.WriteLine("BoxId>>>" + BoxId);
                    Console.WriteLine("FileId>>>" + FileId);
                    Console.WriteLine("str_tenantid>>>" + str_tenantid);
                    Console.WriteLine("TenantDbId>>>" + TenantDbId);
                    Console.WriteLine("FileVersionId>>>" + FileVersionId);
                    // The request carries company, user, box, file, tenant and tenant database ids
                    // together with the version id.
                    content = objService.getcontent(CompanyId, UserId, BoxId, FileId, str_tenantid, TenantDbId, FileVersionId);
                    Console.WriteLine("FileContent>>>" + content.Length);
                    Console.WriteLine("**** Original PDF file Content Received ****");
                    objService.Dispose();
                    objService = null;

                    if (content != null && content.Length != 0)
                    {
                        // ToArray copies the received bytes before they are written; an empty
                        // response is only reported and no file is written.
                        obj_bytecontent = content.ToArray();
                        string FileName = objCurrentVersion.id;
                        Console.WriteLine("FileName>>>>>>>" + FileName);
                        Console.WriteLine("Prev_filepath>>>>>>>" + filepath);
                        Console.WriteLine("ByteContent>>>>>>" + obj_bytecontent.Length);
                        string tempFilePath = filepath + FileName + ".pdf";
                        Console.WriteLine("tempFilePath>>>>>>" + tempFilePath);
                        File.WriteAllBytes(tempFilePath, obj_bytecontent);
                        Console.WriteLine("filepath>>>>>" + filepath);
                        Console.WriteLine("obj_bytecontent>>>>>" + content.Length);
                    }
                    else
                    {
                        Console.WriteLine("File Currentversion nativecontent content length is 0 for " + objCurrentVersion.title + " in getfilecontent");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns empty only when the section is missing; a missing key makes ToString throw, and
        /// GetOriginalFileContent's catch then ends the download attempt.
        /// </summary>
        private static string getvalue(string Name)
        {
            string strvalue = "";
            NameValueCollection nameValue = (NameValueCollection)ConfigurationSettings.GetConfig("installedgroup/installedsection");
            if (nameValue != null)
                strvalue = nameValue[Name].ToString();
            return strvalue;
        }

        #region Separation Calculation

        /// <summary>
        /// Scales 720 by the square root of the constant divided by the page area in square inches,
        /// rounds down to a multiple of 30, and raises anything under 60 to 60. Example: 8.5 by 11
        /// inches gives area 93.5 and ratio about 1.034, so 720 times 1.017 is about 732.1, which
        /// becomes 720.
        /// </summary>
        public static int calcOptimalDPI(string filename, out float DPI)
        {
            int status = -1;
            DPI = 0;

            float minDpi = 60;
            float maxDpi = 720;
            float A4Pixel = 96.6763f;
            float width = 0;
            float height = 0;
            int granularity = 30;
            try
            {


                int iStatus = getPdfDimensions(filename, out width, out height);
                if (iStatus == 0)
                {
                    float PageSize = width * height;
                    // A zero area, from either dimension being zero, throws and returns -1 with
                    // DPI left at 0.
                    if (PageSize == 0) throw new Exception("Some details are missing while calculating DPI ");
                    float Ratio = A4Pixel / PageSize;
                    float OptimalDPI = (float)(maxDpi * Math.Sqrt(Ratio));
                    // The remainder removes the part above the last multiple of 30: 17 by 22
                    // inches gives about 366.1, so 360; 200 by 200 gives about 35.4, so 30, raised
                    // to 60; 4 by 6 gives about 1445, so 1440, above maxDpi.
                    float res = OptimalDPI % granularity;
                    DPI = OptimalDPI - res;
                    //final DPI
                    if (DPI < minDpi) DPI = minDpi;
                    status = 0;
                }
                else throw new Exception("Some details are missing while calculating DPI ");

            }
            catch (Exception e)
            {
                Log.logmessage("<br/>Error in DynamicDPI.calcOptimalDPI():" + e.StackTrace);
            }
            finally
            {
            }
            return status;
        }

        /// <summary>
        /// Reads the first page's size and divides by 72, treating it as points, so a 612 by 792
        /// page gives 8.5 by 11 inches. Status 0 requires at least one page with a non-empty size;
        /// an unreadable file is logged and both outputs stay 0.
        /// </summary>
        public static int getPdfDimensions(string filename, out float widthInch, out float heightInch)
        {
            int status = -1;
            widthInch = 0;
            heightInch = 0;
            PdfDocument objpdfDocument = null;
            Stream objsteam = null;


            try
            {
                using (FileStream objpdfStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    objsteam = objpdfStream;
                    objpdfDocument = new PdfDocument(objsteam, PdfFormat.Pdf_17);
                    if (objpdfDocument.Pages.Count > 0)
                    {
                        if (!objpdfDocument.Pages[0].Size.IsEmpty)
                        {
                            status = 0;
                            widthInch = objpdfDocument.Pages[0].Size.Width / 72;
                            heightInch = objpdfDocument.Pages[0].Size.Height / 72;

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.logmessage("<br/>Error in DYnamicDPI.getPdfDimensions():" + e.StackTrace);
            }
            finally
            {
                if (objpdfDocument != null)
                {
                    objpdfDocument.ClearCache();
                    objpdfDocument.Dispose();
                    objpdfDocument = null;
                }
                if (objsteam != null)
                {
                    objsteam.Close();
                    objsteam.Dispose();
                    objsteam = null;
                }
            }
            return status;
        }

        #endregion Separation Calculation

        /// <summary>
        /// Sets dynamicDpi for the page size, then runs the preflight; returns 0 only when the
        /// engine reports PTB_OK. If the DPI calculation fails, dynamicDpi is 0 and that value
        /// reaches the profile through modifyDynParamCB.
        /// </summary>
        public static int DoFlattenEnumerate(string FileVersionId, string FileTokenId, string PdfFilePath, string str_discardlayerprofilepath, string str_newfilepath)
        {


            int status = -1;

            PTB_EError err = PTB_EError.PTB_OK;

            try
            {
                System.Console.WriteLine("Doflatten Function>>");

                int iResolutionStatus;
                iResolutionStatus = calcOptimalDPI(PdfFilePath, out dynamicDpi);
                err = doflattenlayer(FileTokenId, PdfFilePath, str_discardlayerprofilepath, str_newfilepath);

                if (err == PTB_EError.PTB_OK)
                {
                    status = 0;
                }


                System.Console.WriteLine("Doflatten Completed>>");

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("DoFlattenEnumerate error>>>");
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("DisCard layers == Error in doflattenenumerate. Exception Message :" + ex.Message);
            }

            return status;

        }


        /// <summary>
        /// Runs the profile once over the PDF from page 0 to PTB_MAX_END_PAGE, with every callback
        /// bound to the static handlers and each user-data pointer zero. DestFile is set first so
        /// the save callbacks return Convert.pdf's path. The result handle is released after the
        /// call whatever the error, and the engine's code is returned; an exception is recorded in
        /// str_errortext.
        /// </summary>
        private static PTB_EError doflattenlayer(string FileTokenId, string pdf, string str_discardlayerprofilepath, string str_newfilepath)
        {
            PTB_EError err = PTB_EError.PTB_OK;
            uint flags = 0;

            errorlogger.logmessage("DoflattenLayer");

            try
            {
                PTB_PRCDynParamCB_Net dynParamCB = new PTB_PRCDynParamCB_Net(modifyDynParamCB);
                PTB_SequenceCB_Net cb_Seq = new PTB_SequenceCB_Net(sequenceCB);
                PTB_FixupCB_Net cb_Fixup = new PTB_FixupCB_Net(fixupCB);
                PTB_HitCB_Net cb_Hit = new PTB_HitCB_Net(hitCB);
                PTB_PreflightCB_Net cb_Progress = new PTB_PreflightCB_Net(progressCB);
                PTB_SaveCB_Net cb_SaveAs = new PTB_SaveCB_Net(saveCB);
                PTB_SequenceSaveCB_Net cb_SequenceSaveAs = new PTB_SequenceSaveCB_Net(sequenceSaveCB);
                TResultID result = new TResultID();
                DestFile = str_newfilepath;

                err = CPreflight.PTB_Preflight(pdf, str_discardlayerprofilepath, dynParamCB, IntPtr.Zero, cb_Seq, IntPtr.Zero, cb_Fixup, IntPtr.Zero, cb_Hit, IntPtr.Zero, cb_Progress, IntPtr.Zero, cb_SaveAs, IntPtr.Zero, cb_SequenceSaveAs, IntPtr.Zero, false, flags, 0, CPreflight.PTB_MAX_END_PAGE, result, IntPtr.Zero);

                CPreflight.PTB_PreflightRelease(result, IntPtr.Zero);
                if (err != PTB_EError.PTB_OK)
                {
                    return err;
                }

                return err;

            }

            catch (Exception ex)
            {
                System.Console.WriteLine("Doflattenlayer error");
                str_errortext = str_errortext + "</br>" + ex.Message;
                servicestatus = ServiceConstants.SERVICE_ERROR;
                return err;
            }

        }

        #region Callbacks
        /// <summary>
        /// Fills each dynamic parameter the profile asks for: the variable named new_var gets
        /// dynamicDpi as text, e.g. 360 becomes "360", and every other variable gets "400".
        /// </summary>
        public static void modifyDynParamCB(TDynParamID idParam, IntPtr userData)
        {
            string Dpi = string.Empty;
            TStringID varname = new TStringID();

            CPreflight.PTB_PRCGetDynParamData(idParam, CPreflight.PTB_PRCEDataType.varname, varname);
            if (getString(varname) == "new_var")
            {
                Dpi = dynamicDpi.ToString();
                CPreflight.PTB_PRCSetDynParamValueString(idParam, Dpi);
                System.Console.WriteLine("Variable: " + getString(varname));
                System.Console.WriteLine("Key Value: " + Dpi);
            }
            else
            {
                Dpi = "400";
                CPreflight.PTB_PRCSetDynParamValueString(idParam, Dpi);
            }

        }
        /// <summary>
        /// Prints sequence progress. At begin, Step is overwritten by each non-empty name in the
        /// order profile, rule, fixup, action, so the last present one is printed; result states
        /// print indented by Tab, and end clears it.
        /// </summary>
        public static void sequenceCB(string profile, string rule, string fixup, string action, CPreflight.PTB_ESequenceState state, IntPtr userData)
        {

            try
            {
                switch (state)
                {
                    case CPreflight.PTB_ESequenceState.begin:
                        Tab = "\t";
                        var Step = "";
                        if (!string.IsNullOrEmpty(profile))
                        {
                            Step = "with Profile: " + '"' + profile + '"';
                        }
                        if (!string.IsNullOrEmpty(rule))
                        {
                            Step = "with Rule: " + '"' + rule + '"';
                        }
                        if (!string.IsNullOrEmpty(fixup))
                        {
                            Step = "with Fixup: " + '"' + fixup + '"';
                        }
                        if (!string.IsNullOrEmpty(action))
                        {
                            Step = "with Action: " + '"' + action + '"';
                        }
                        System.Console.WriteLine("Sequence step begins " + Step);
                        break;

                    case CPreflight.PTB_ESequenceState.noneResult:
                        System.Console.WriteLine(Tab + "Sequence result: None");
                        break;

                    case CPreflight.PTB_ESequenceState.infoResult:
                        System.Console.WriteLine(Tab + "Sequence result: Info");
                        break;

                    case CPreflight.PTB_ESequenceState.warningResult:
                        System.Console.WriteLine(Tab + "Sequence result: Warning");
                        break;

                    case CPreflight.PTB_ESequenceState.errorResult:
                        System.Console.WriteLine(Tab + "Sequence result: Error");
                        break;

                    case CPreflight.PTB_ESequenceState.successResult:
                        System.Console.WriteLine(Tab + "Sequence result: Success");
                        break;

                    case CPreflight.PTB_ESequenceState.failureResult:
                        System.Console.WriteLine(Tab + "Sequence result: Failure");
                        break;

                    case CPreflight.PTB_ESequenceState.end:
                        Tab = "";
                        System.Console.WriteLine("Sequence step ends");
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("ColorSeparation == Error in sequenceCB. Exception Message:  " + ex.Message);
            }
        }


        /// <summary>
        /// Ignores result_start; other states print the fixup name and a status of Success,
        /// Failure, or empty for any other state, plus the reason text when it is not empty.
        /// </summary>
        public static void fixupCB(string fixupName, CPreflight.PTB_EFixupState state, TStringID idReason, IntPtr userData)
        {
            try
            {
                if (state == CPreflight.PTB_EFixupState.result_start)
                {
                    return;
                }
                System.Console.WriteLine(Tab + "Fixup " + '"' + (fixupName) + '"');
                var Reason = "";
                switch (state)
                {
                    case CPreflight.PTB_EFixupState.result_success:
                        Reason = Reason + "Success";
                        break;

                    case CPreflight.PTB_EFixupState.result_fail:
                        Reason = Reason + "Failure";
                        break;

                    default:
                        break;
                }
                System.Console.WriteLine(Tab + "  Status: " + Reason);
                string r = getString(idReason);
                if (!string.IsNullOrEmpty(r))
                {
                    System.Console.WriteLine(Tab + "  Reason: " + r);
                }
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("ColorSeparation == Error in fixupCB. Exception Message:  " + ex.Message);

            }
        }

        /// <summary>
        /// Prints each hit with its severity and rule name, e.g. Hit with severity 'Warning':
        /// followed by the rule; both return paths give ignoreAndCont.
        /// </summary>
        public static PTB_EHitCBResult hitCB(TResultID idResult, string ruleName, THitID idHit, CPreflight.PTB_PRCERuleCheckSeverity ruleSev, uint pageNum, IntPtr userData)
        {
            string rule = "Hit with severity '";
            try
            {

                switch (ruleSev)
                {
                    case CPreflight.PTB_PRCERuleCheckSeverity.info:
                        rule = rule + "Info";
                        break;
                    case CPreflight.PTB_PRCERuleCheckSeverity.warning:
                        rule = rule + "Warning";
                        break;
                    case CPreflight.PTB_PRCERuleCheckSeverity.error:
                        rule = rule + "Error";
                        break;
                    default:
                        break;
                }
                rule = rule + "': " + ruleName;
                System.Console.WriteLine(Tab + rule);
                return PTB_EHitCBResult.PTB_EHitCBResult_ignoreAndCont;
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("ColorSeparation == Error in hitCB. Exception Message:  " + ex.Message);

            }
            return PTB_EHitCBResult.PTB_EHitCBResult_ignoreAndCont;
        }

        /// <summary>
        /// Converts progress to a whole percentage, e.g. 50 of 200 gives 25, and logs it only when
        /// it rises above LastVal. A max of 0 divides by zero; the catch records the error and true
        /// is still returned.
        /// </summary>
        public static bool progressCB(uint max, uint current, CProgress.PTB_EPreflightPart part, TStringID idStr, IntPtr userData)
        {
            try
            {
                uint val = (current * 100) / max;
                if (LastVal < val)
                {
                    errorlogger.logmessage(Tab + (val) + "%");
                    LastVal = val;
                }
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("ColorSeparation == Error in progressCB. Exception Message:  " + ex.Message);

            }
            return true;
        }

        /// <summary>
        /// Console variant of the same calculation sharing LastVal, so a percentage reported by one
        /// overload is not repeated by the other.
        /// </summary>
        public static bool progressCB(uint max, uint current, IntPtr userData)
        {
            try
            {
                uint val = (current * 100) / max;
                if (LastVal < val)
                {
                    System.Console.WriteLine(Tab + "{0}%", val);
                    LastVal = val;
                }
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("Discard separation == Error in progressCB. Exception Message:  " + ex.Message);

            }
            return true;
        }

        /// <summary>
        /// Chooses the output path: a string held by the GCHandle behind userData, else DestFile,
        /// else the engine's current path, else null. doflattenlayer passes zero user data and sets
        /// DestFile, so the preflight output is saved as Convert.pdf.
        /// </summary>
        public static string saveCB(TResultID idResult,
                                  CPreflight.PTB_ESaveAsReason reason,
                                  CPreflight.PTB_ESaveAsReasonPDFX reasonPDFX,
                                  CPreflight.PTB_EPDFXVersion versionPDFX,
                                  CPreflight.PTB_ESaveAsReasonPDFA reasonPDFA,
                                  CPreflight.PTB_EPDFAVersion versionPDFA,
                                  TStringID idCurrentPath,
                                  IntPtr userData)
        {
            try
            {
                if (userData != IntPtr.Zero)
                {
                    GCHandle handle = (GCHandle)userData;
                    errorlogger.logmessage("Saving PDF file: " + (string)handle.Target);
                    return (string)handle.Target;
                }
                else if (!string.IsNullOrEmpty(DestFile))
                {
                    return DestFile;
                }
                else if (CStrings.PTB_IsValidStringID(idCurrentPath))
                {
                    string str = getString(idCurrentPath);
                    errorlogger.logmessage("Saving PDF file: " + str);
                    return str;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("Discard separation == Error in saveCB. Exception Message:  " + ex.Message);

            }
            return null;
        }

        /// <summary>
        /// Report and action reasons are only printed and return null; any other reason resolves
        /// the PDF path in the same order as saveCB.
        /// </summary>
        public static string sequenceSaveCB(CPreflight.PTB_ESequenceReason reason, TStringID idCurrentPath, IntPtr userData)
        {
            try
            {
                if (reason == CPreflight.PTB_ESequenceReason.report)
                {
                    string str = getString(idCurrentPath);
                    System.Console.WriteLine("Saving report file: " + str);

                }
                else if (reason == CPreflight.PTB_ESequenceReason.action)
                {
                    string str = getString(idCurrentPath);
                    System.Console.WriteLine("Created action file: " + str);

                }
                else
                {
                    if (userData != IntPtr.Zero)
                    {
                        GCHandle handle = (GCHandle)userData;
                        System.Console.WriteLine("Saving PDF file: " + (string)handle.Target);
                        return (string)handle.Target;
                    }
                    else if (!string.IsNullOrEmpty(DestFile))
                    {
                        return DestFile;
                    }
                    else if (CStrings.PTB_IsValidStringID(idCurrentPath))
                    {
                        string str = getString(idCurrentPath);
                        System.Console.WriteLine("Saving PDF file: " + str);
                        return str;
                    }
                    else
                    {
                        return null;
                    }

                }
                return null;
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("Discard separation == Error in sequenceSaveCB. Exception Message:  " + ex.Message);
            }
            return null;

        }

        /// <summary>
        /// Prints each split layer's name and file, tagged OCG or OCCD; other layer types print
        /// nothing.
        /// </summary>
        public static void splitLayersCB(TStringID idFile, TStringID idName, PTB_ELayerType type, int page, IntPtr userData)
        {
            try
            {
                switch (type)
                {
                    case PTB_ELayerType.OCG:
                        System.Console.WriteLine("OCG  " + getString(idName) + ", file: " + getString(idFile));
                        break;

                    case PTB_ELayerType.OCCD:
                        System.Console.WriteLine("OCCD " + getString(idName) + ", file: " + getString(idFile));
                        break;
                }

            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("Discard separation == Error in splitLayersCB. Exception Message:  " + ex.Message);

            }
        }

        public static void visualizerCB(TStringID idFile, IntPtr userData)
        {
            System.Console.WriteLine("Created: " + getString(idFile));

        }

        /// <summary>
        /// Prints the missing font and its substitute, each in single quotes.
        /// </summary>
        public static void missingFontCB(TStringID idMissingFont, TStringID idSubstitutedFont, IntPtr userData)
        {
            System.Console.WriteLine("Missing font " + '\'' + getString(idMissingFont) + "' substituted with " + '\'' + getString(idSubstitutedFont) + '\'');

        }

        public static void saveAsImageCB(TStringID idFile, int page, IntPtr userData)
        {
            System.Console.WriteLine("Created: " + getString(idFile));

        }

        #endregion Callbacks

        #region Utility Functions
        /// <summary>
        /// Asks for the string length first and sizes the buffer from it, then copies the text out;
        /// an invalid id or any error code gives an empty string.
        /// </summary>
        private static string getString(TStringID idString)
        {
            try
            {
                if (CStrings.PTB_IsValidStringID(idString))
                {
                    TSizeType size = new TSizeType();
                    PTB_EError err = CStrings.PTB_StringLength(idString, size);
                    if (err != PTB_EError.PTB_OK)
                    {
                        return string.Empty;
                    }
                    StringBuilder Buffer = new StringBuilder(Convert.ToInt32(size.size));
                    err = CStrings.PTB_StringGetAndRelease(idString, Buffer, size);
                    if (err != PTB_EError.PTB_OK)
                    {
                        return string.Empty;
                    }

                    return Buffer.ToString();
                }
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
                str_errortext = str_errortext + "</br>" + ex.ToString();
                servicestatus = ServiceConstants.SERVICE_ERROR;
                errorlogger.logmessage("Discard separation == Error in getString. Exception Message:  " + ex.Message);
            }
            return string.Empty;
        }
        /// <summary>
        /// Formats the code in hex, adding the engine's message in parentheses when one is
        /// available.
        /// </summary>
        private static void require_noErr(PTB_EError err)
        {
            if (err != PTB_EError.PTB_OK)
            {
                string errorString = "PTB_EError: 0x" + err.ToString("X");
                string s = getErrorString(err);
                if (!string.IsNullOrEmpty(s))
                {
                    errorString += " ( " + s + ')';
                }
            }
        }

        /// <summary>
        /// Looks up the engine's message text for the code through a fresh string id.
        /// </summary>
        private static string getErrorString(PTB_EError err)
        {
            TStringID idErrString = new TStringID();
            CError.PTB_GetErrorMessage(err, idErrString);
            return getString(idErrString);

        }
        #endregion  Utility Functions

        #region IDisposable Implementation
        /// <summary>
        /// Same pattern as the nested class: only the managed branch clears and disposes
        /// obj_dataset and marks the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposedStatus)
        {
            if (!IsDisposed)
            {
                if (disposedStatus)
                {
                    if (obj_dataset != null)
                    {
                        obj_dataset.Clear();
                        obj_dataset.Dispose();
                    }

                    obj_dataset = null;
                    IsDisposed = true;

                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Implementation  
        /// <summary>
        /// A colour in CIE XYZ whose components are clamped to the D65 white point range: X from 0
        /// to 0.9505, Y from 0 to 1, Z from 0 to 1.089. Empty is the all-zero default and D65 is
        /// the white point itself.
        /// </summary>
        public struct CIEXYZ
        {
            public static readonly CIEXYZ Empty;
            public static readonly CIEXYZ D65 = new CIEXYZ(.9505, 1.0000, 1.089);

            private double x;
            private double y;
            private double z;

            public static bool operator ==(CIEXYZ item1, CIEXYZ item2)
            {
                return ((item1.X == item2.X) && (item1.Y == item2.Y) && (item1.Z == item2.Z));
            }
            /// <summary>
            /// Compares exact doubles; by De Morgan's law this is the negation of ==.
            /// </summary>
            public static bool operator !=(CIEXYZ item1, CIEXYZ item2)
            {
                return !((item1.X == item2.X) && (item1.Y == item2.Y)) || !(item1.Z == item2.Z);
            }
            public double X
            {
                get { return x; }
                // Setters clamp like the constructor, e.g. X = 1.2 stores 0.9505 and X = -0.1
                // stores 0.
                set { x = value > 0.9505 ? 0.9505 : (value < 0.0) ? 0.0 : value; }
            }
            public double Y
            {
                get { return y; }
                set { y = value > 1.0000 ? 1.0000 : (value < 0.0) ? 0.0 : value; }
            }
            public double Z
            {
                get { return z; }
                set { z = value > 1.089 ? 1.089 : (value < 0.0) ? 0.0 : value; }
            }
            /// <summary>
            /// For example new CIEXYZ(1.2, -0.1, 0.5) stores (0.9505, 0, 0.5).
            /// </summary>
            public CIEXYZ(double x, double y, double z)
            {
                this.x = x > 0.9505 ? 0.9505 : (x < 0.0) ? 0.0 : x;
                this.y = y > 1.0000 ? 1.0000 : (y < 0.0) ? 0.0 : y;
                this.z = z > 1.089 ? 1.089 : (z < 0.0) ? 0.0 : z;
            }
            public override bool Equals(object obj)
            {
                // A null or an object of another type is never equal.
                if (obj == null || GetType() != obj.GetType())
                    return false;
                return (this == (CIEXYZ)obj);
            }
            public override int GetHashCode()
            {
                // XOR of the component hashes; equal values give equal hashes, as Equals requires.
                int hash = X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
                return hash;
            }
        }
    }
}
