/*
 * Stores the results that one service produces for one file in a transaction. artwork_filedata
 * rows, keyed by transaction, file and service, carry JSON text and a content id.
 * artwork_filedatacontent rows carry the matching binary content under a ROWGUID. load caches one
 * filedata row for jsondata and contentid. addfiledata inserts such a row only when its key is not
 * yet present. addfilecontent inserts the content metadata and then writes the bytes with a
 * parameterized update. db must be set before any call.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using Karomi.Util;

namespace DiscardLayers
{
    public class artworkfiledata : IDisposable
    {
        public ServiceDb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }

        /// <summary>
        /// Filled by load; jsondata, contentid and ifexists read its first row.
        /// </summary>
        DataSet obj_dataset = null;
        public bool ifexists
        {
            get
            {
                Boolean bln_status = false;
                if (obj_dataset != null)
                {
                    if (obj_dataset.Tables[0].Rows.Count > 0)
                    {
                        bln_status = true;
                    }
                }
                return bln_status;
            }
        }
        /// <summary>
        /// Unlike most row properties in these classes, this returns an empty string rather than
        /// null when nothing is loaded; contentid does the same.
        /// </summary>
        public string jsondata
        {
            get
            {
                string str_jsondata = "";
                if (obj_dataset != null)
                {
                    if (obj_dataset.Tables[0].Rows.Count > 0)
                    {
                        str_jsondata = obj_dataset.Tables[0].Rows[0]["jsondata"].ToString();
                    }
                }
                return str_jsondata;
            }
        }

        public string contentid
        {
            get
            {
                string str_contentid = "";
                if (obj_dataset != null)
                {
                    if (obj_dataset.Tables[0].Rows.Count > 0)
                    {
                        str_contentid = obj_dataset.Tables[0].Rows[0]["contentid"].ToString();
                    }
                }
                return str_contentid;
            }
        }

       private string selectedcolumns
        {
            get
            {
                string str_selectedcolumns = "";
                str_selectedcolumns = "transaction_id,file_id,service_id,jsondata,contentid,file_addeddate";
                return str_selectedcolumns;
            }
        }

       private ServiceDb obj_db = null;
       private bool IsDisposed = false;

        public artworkfiledata()
        {}

        public int load(string str_transactionid, string str_filetokenid, string str_serviceid)
        {
            int int_status = -1;          
            // Cleared first so that a load that throws leaves no earlier row behind for the
            // properties.
            obj_dataset = null;
            string str_sqlmain = "";
            try
            {
                str_sqlmain = " select " + selectedcolumns + " from artwork_filedata filedata " + obj_db.nolock + " where filedata.transaction_id='" + str_transactionid.Replace("'","''") + "' and filedata.file_id='" + str_filetokenid.Replace("'", "''") + "' and filedata.service_id='" + str_serviceid.Replace("'", "''") + "'";
                int_status = obj_db.GetDataSet(str_sqlmain, out obj_dataset);
            }
            catch (Exception)
            {
                int_status = -1;
            }
            return int_status;
        }

        public int addfiledata (string str_transactionid, string str_filetokenid, string str_serviceid, string str_jsondata, string str_contentid)
        {
            int int_status = -1;
            string str_sqlmain = "";
            string str_resultstring = "";
            Int32 int_resultcount = 0;
            try
            {
                // Counts the rows with the same three keys. When the count is nonzero, the insert
                // is skipped and the status of the count query is returned, so a repeat call with
                // the same keys changes nothing. An empty or non-numeric count parses to 0, and
                // the insert is attempted.
                str_sqlmain = "select count(*) from artwork_filedata with (nolock) where transaction_id='" + str_transactionid.Replace("'","''") + "' and file_id='" + str_filetokenid.Replace("'", "''") + "' and service_id='" + str_serviceid.Replace("'", "''") + "'";
                int_status = obj_db.GetSingleValue(str_sqlmain,0,out str_resultstring);
                Int32.TryParse(str_resultstring, out int_resultcount);
                if (int_resultcount == 0)
                {
                    // The JSON goes into an N-prefixed literal so non-ASCII characters are kept as
                    // Unicode. The content id links this row to an artwork_filedatacontent row.
                    str_sqlmain = "insert into artwork_filedata with (rowlock) (transaction_id, file_id, service_id, jsondata, contentid) values ('" + str_transactionid.Replace("'", "''") + "','" + str_filetokenid.Replace("'", "''") + "','" + str_serviceid.Replace("'", "''") + "',N'" + str_jsondata.Replace("'", "''") + "','" + str_contentid.Replace("'", "''") + "')";
                    int_status = obj_db.Execute(str_sqlmain);
                }
            }
            catch (Exception)
            {
                int_status = -1;
            }
            return int_status;
        }

        public int addfilecontent(string str_contentid, long long_contentlength, byte[] byte_content, string str_extension, string str_filename,string str_rowguid)
        {
            int int_status = -1;
            string str_sqlmain = "";
            try
            {
                // The content column is left out of the insert. The length is written as a quoted
                // literal, e.g. '2048', and the file name as Unicode.
                str_sqlmain = "insert into artwork_filedatacontent with (rowlock) (contentid, contentlength,  extension, file_name, ROWGUID,file_addeddate) values ('" + str_contentid.Replace("'", "''") + "','" + long_contentlength + "','" + str_extension.Replace("'", "''") + "',N'" + str_filename.Replace("'", "''") + "','" + str_rowguid.Replace("'", "''") + "',getdate())";
                int_status = obj_db.Execute(str_sqlmain);
                // The bytes are written only after the metadata insert reports 0. Otherwise the
                // insert's status is returned and no content is stored.
                if (int_status == 0)
                {
                    int_status = UpdateFileStreamContent(str_rowguid, byte_content);
                }
            }
            catch (Exception)
            {
                int_status = -1;
            }
            return int_status;
        }
        /// <summary>
        /// Writes byte_content into the content column of the row with the given ROWGUID. OleDb
        /// binds ? placeholders by position, so the single parameter fills the one ? whatever name
        /// it is given. The command is created on obj_db's connection and passed to
        /// AssignTransaction before it runs. Returns 0 only when exactly one row was updated; no
        /// match or several matches give -1.
        /// </summary>
        private int UpdateFileStreamContent(string str_contentguid, byte[] byte_content)
        {
            int int_status = 0;
            OleDbCommand myCommand = obj_db.connection.CreateCommand();
            string str_sqlmain = "";
            try
            {
                str_sqlmain = "Update artwork_filedatacontent " + obj_db.rowlock + " set content = ? Where ROWGUID =  '" + str_contentguid.Replace("'", "''") + "'";
                myCommand.CommandText = str_sqlmain;
                obj_db.AssignTransaction(ref myCommand);
                myCommand.Parameters.AddWithValue("content", byte_content);
                if (myCommand.ExecuteNonQuery() == 1)
                {
                    int_status = 0;
                }
                else
                {
                    int_status = -1;
                }
            }
            catch (Exception)
            {
                int_status = -1;
            }
            finally
            {

                // The command is disposed whether the update succeeded or threw.
                myCommand.Dispose();
                myCommand = null;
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
                    // The ServiceDb reference is dropped, not disposed, since it is assigned from
                    // outside.
                    obj_db = null;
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
        //Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // use C# destructor syntax for finalization code.
        ~artworkfiledata()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
    }
}
