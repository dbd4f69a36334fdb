/*
 * Reads one artwork_filecontent row, selected by its ROWGUID, through a ServiceDb and exposes its
 * name, extension, type, length and binary content. load caches the row, and the properties return
 * null or 0 until a load finds it. Delete removes the row whose ROWGUID was loaded, so it needs a
 * prior load. Dispose drops both the cached DataSet and the ServiceDb reference.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using Karomi.Util;

namespace DiscardLayers
{
    class artworkfilecontent : IDisposable
    {
        DataSet obj_dataset = null;
        /// <summary>
        /// Set from outside through db. Every query runs through it, and it is never disposed here.
        /// </summary>
        ServiceDb obj_db = null;
        private bool IsDisposed = false;
        public artworkfilecontent()
        {           
        }

        public ServiceDb db
        {
            get { return obj_db; }
            set { obj_db = value; }
        }
        private string selectedcolumns
        {
            get
            {
                string str_selectedcolumns = "";
                str_selectedcolumns = "contentlength,contenttype,content,extension,file_name,ROWGUID";
                return str_selectedcolumns;
            }
        }

        /// <summary>
        /// True only when the last load produced a first table with at least one row.
        /// </summary>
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

        public string filename
        {
            get
            {
                if (ifexists) return obj_dataset.Tables[0].Rows[0]["file_name"].ToString();
                else return null;
            }
        }

        public string extension
        {
            get
            {
                if (ifexists) return obj_dataset.Tables[0].Rows[0]["extension"].ToString();
                else return null;

            }
        }

        public string contenttype
        {
            get
            {
                if (ifexists) return obj_dataset.Tables[0].Rows[0]["contenttype"].ToString();
                else return null;
            }
        }


        /// <summary>
        /// The column text is parsed, giving 0 when no row is loaded or the value is not numeric.
        /// </summary>
        public int contentlength
        {
            get
            {
                string str_contentlength = "";
                int int_contentlength = 0;
                if (ifexists)
                {
                    str_contentlength = obj_dataset.Tables[0].Rows[0]["contentlength"].ToString();
                    Int32.TryParse(str_contentlength, out int_contentlength);
                    return int_contentlength;
                }
                else
                    return int_contentlength;
            }
        }
        
        /// <summary>
        /// Casts the content column directly to a byte array, so it relies on the loaded row
        /// holding binary data there.
        /// </summary>
        public byte[] content
        {
            get
            {
                if (ifexists) 
                {
                    return (byte[])obj_dataset.Tables[0].Rows[0]["content"];
                }
                else return null;
            }
        }

        public string ROWGUID
        {
            get
            {
                if (ifexists) return obj_dataset.Tables[0].Rows[0]["ROWGUID"].ToString();
                else return null;
            }
        }

        public int load(string str_contentid)
        {
            string str_sqlmain = "";
            int int_status = -1;
            try
            {
                str_sqlmain = "select " + selectedcolumns + " from artwork_filecontent " + obj_db.nolock + " where ROWGUID='" + str_contentid.Replace("'", "''") + "'";
                // Because the field is passed as an out argument, a completed call replaces
                // whatever was cached before.
                int_status = obj_db.GetDataSet(str_sqlmain, out obj_dataset);
            }
            catch (Exception)
            {
                int_status = -1;
            }
            return int_status;
        }

        public int Delete()
        {
            string str_sqlmain = "";
            int int_status = -1;
            try
            {
                // ROWGUID comes from the cached row. If nothing is loaded it is null, Replace
                // throws, and -1 is returned.
                str_sqlmain = "delete from artwork_filecontent where ROWGUID='" + ROWGUID.Replace("'","''") + "'";
                int_status = obj_db.Execute(str_sqlmain);
            }
            catch (Exception)
            {
                int_status = -1;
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
                    // Only the reference is dropped; the ServiceDb belongs to whoever assigned it.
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
        ~artworkfilecontent()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
    }
}
