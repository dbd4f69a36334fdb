// Stand-in for the document-store framework (Karomi.* / Fendetec.*), the maker's own library: only
// the members this project calls, working over the store's tables (stubs/framework_schema.sql)
// through the OleDb stand-in. Its settings are read from serverconfig.xml in the folder that
// App.config's installeddirectory names. Each type is declared once; the Fendetec.* names at the end
// are the same types under the other family of namespaces.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Xml;

namespace Karomi.Util
{
    /// <summary>The store's server settings: one element per setting in serverconfig.xml.</summary>
    public class serverconfig
    {
        public const string FileName = "serverconfig.xml";
        readonly XmlDocument settings = new XmlDocument();

        public serverconfig(string installeddirectory)
        {
            settings.Load(Path.Combine(installeddirectory, FileName));
            tenantdbid = getnodevalue("tenantdbid");
        }

        public string tenantdbid { get; set; }

        public string getnodevalue(string name)
        {
            return settings.DocumentElement.SelectSingleNode(name)?.InnerText ?? "";
        }

        /// <summary>The settings of the installed directory that App.config names.</summary>
        public static serverconfig installed()
        {
            var section = (NameValueCollection)ConfigurationManager.GetSection("installedgroup/installedsection");
            return new serverconfig(section["installeddirectory"]);
        }
    }

    public class karomidb : IDisposable
    {
        bool logging;
        string tenant = "";

        public karomidb(string companyid, string installeddirectory) : this(companyid, "", installeddirectory) { }

        public karomidb(string companyid, string tenantdbid, string installeddirectory)
        {
            this.companyid = companyid;
            serverconfig = new serverconfig(installeddirectory);
            if (!string.IsNullOrEmpty(tenantdbid)) serverconfig.tenantdbid = tenantdbid;
        }

        public string companyid { get; }
        public serverconfig serverconfig { get; }
        public int source { get; set; }
        public string sessionconn => serverconfig.getnodevalue("connectionstring");
        public string dbtype => serverconfig.getnodevalue("dbtype");
        public OleDbConnection connection { get; private set; }

        // Every table sits in the one database of the connection string.
        public string datadb => "";
        public string configdb => "";
        public string nolock => " with (nolock) ";
        public string rowlock => " with (rowlock) ";

        public int open(string connectionstring, string dbtype)
        {
            connection = new OleDbConnection { ConnectionString = connectionstring };
            connection.Open();
            return 0;
        }

        /// <summary>From now on every statement is written to the debug log.</summary>
        public void logall() { logging = true; }

        /// <summary>Makes the tenant current if it exists and is activated; users load within it.</summary>
        public int loadtenantdetails(string tenantid)
        {
            DataTable tenantrow = Query("select tenant_id from tenant_master where tenant_id = ? and tenant_isactivated = 1", tenantid);
            if (tenantrow.Rows.Count == 0) return -1;
            tenant = tenantid;
            return 0;
        }

        internal string currenttenant => tenant;

        public int GetDataSet(string sql, ref DataSet dataset)
        {
            try
            {
                Trace(sql);
                dataset = new DataSet();
                new OleDbDataAdapter { SelectCommand = new OleDbCommand(sql, connection) }.Fill(dataset);
                return 0;
            }
            catch (Exception ex)
            {
                dataset = null;
                errorlogger.logerror(ex);
                return -1;
            }
        }

        public int GetSingleValue(string sql, int ordinal, ref string value)
        {
            try
            {
                Trace(sql);
                using (OleDbDataReader reader = new OleDbCommand(sql, connection).ExecuteReader())
                    value = reader.Read() ? reader.GetValue(ordinal).ToString() : "";
                return 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                return -1;
            }
        }

        public int Execute(string sql)
        {
            try
            {
                Trace(sql);
                new OleDbCommand(sql, connection).ExecuteNonQuery();
                return 0;
            }
            catch (Exception ex)
            {
                errorlogger.logerror(ex);
                return -1;
            }
        }

        // No transaction is ever begun through this stand-in, so there is nothing to end.
        public void committran() { }
        public void rollbacktran() { }

        public void close() { connection?.Close(); }
        public void Dispose() { connection?.Dispose(); }

        /// <summary>A statement of the stand-in's own, with its values as parameters.</summary>
        internal DataTable Query(string sql, params object[] values)
        {
            var dataset = new DataSet();
            new OleDbDataAdapter { SelectCommand = Command(sql, values) }.Fill(dataset);
            return dataset.Tables[0];
        }

        internal int Run(string sql, params object[] values) => Command(sql, values).ExecuteNonQuery();

        OleDbCommand Command(string sql, object[] values)
        {
            Trace(sql);
            OleDbCommand command = new OleDbCommand(sql, connection);
            foreach (object value in values) command.Parameters.AddWithValue("", value);
            return command;
        }

        void Trace(string sql)
        {
            if (logging) Log.Debug(sql);
        }
    }

    public static class Log
    {
        public static void Debug(string message)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "debug.log"), DateTime.Now + " " + message + Environment.NewLine);
        }
    }

    public class errorlogger
    {
        public static void logmessage(string message)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "errorlog.log"), DateTime.Now + " " + message + Environment.NewLine);
        }

        public static void logerror(Exception ex) { logmessage(ex.ToString()); }
    }
}

namespace Karomi.Security
{
    public class user
    {
        internal string kid;

        public Karomi.Util.karomidb db { get; set; }
        public string tenantid { get; private set; }

        /// <summary>Loads the user within the tenant the db has made current, if any.</summary>
        public int loaduser(string userid)
        {
            DataTable row = db.Query("select user_kid, tenant_id from portal_user where user_kid = ? and (tenant_id = ? or ? = '')",
                userid, db.currenttenant, db.currenttenant);
            if (row.Rows.Count == 0) return -1;
            kid = userid;
            tenantid = row.Rows[0]["tenant_id"].ToString();
            return 0;
        }
    }
}

namespace Fendetec.DMS
{
    public static class glbfunctions
    {
        /// <summary>1 when serverconfig.xml's dbdebugmode is 1: then every statement is logged.</summary>
        public static int dbdebugmode()
        {
            int mode;
            int.TryParse(Karomi.Util.serverconfig.installed().getnodevalue("dbdebugmode"), out mode);
            return mode;
        }

        public static string getFileExtension(string filename) => Path.GetExtension(filename);

        public static string getcontenttype(string extension)
        {
            switch (extension.TrimStart('.').ToLowerInvariant())
            {
                case "pdf": return "application/pdf";
                case "png": return "image/png";
                default: return "application/octet-stream";
            }
        }
    }
}

namespace Fendetec.DMS.SqlStorage
{
    using Karomi.Security;
    using Karomi.Util;

    public class sqlfileversion : IDisposable
    {
        DataRow row;

        public karomidb db { get; set; }
        public user loggedinuser { get; set; }

        public int load(string versionid)
        {
            DataTable rows = db.Query("select v.versionid, v.fileid, v.metadataxml, v.contenttypeid, f.title, fo.boxid, fo.vpath " +
                "from kb_version v join kb_file f on f.fileid = v.fileid join kb_folder fo on fo.folderid = f.folderid where v.versionid = ?", versionid);
            row = rows.Rows.Count > 0 ? rows.Rows[0] : null;
            return 0;
        }

        public bool ifexists => row != null;
        public string id => row?["versionid"].ToString();
        public string fileid => row?["fileid"].ToString();
        public string title => row?["title"].ToString();
        public string boxid => row?["boxid"].ToString();
        public string foldervpath => row?["vpath"].ToString();
        public string metadataxml => row?["metadataxml"].ToString();
        public string contenttypeid => row?["contenttypeid"].ToString();

        /// <summary>Stores the bytes as this version's hidden content of the given type.</summary>
        public int updatehidden(string contenttype, byte[] content)
        {
            db.Run("delete from kb_hiddencontent where versionid = ? and contenttype = ?", id, contenttype);
            return db.Run("insert into kb_hiddencontent (versionid, contenttype, content) values (?, ?, ?)", id, contenttype, content) == 1 ? 0 : -1;
        }

        public void Dispose() { row = null; }
    }

    public class sqlfolder : IDisposable
    {
        DataRow row;

        public karomidb db { get; set; }
        public user loggedinuser { get; set; }
        public bool ifexists => row != null;

        public int loadfolderbyvpath(string boxid, string vpath)
        {
            DataTable rows = db.Query("select folderid, boxid, vpath from kb_folder where boxid = ? and vpath = ?", boxid, vpath);
            row = rows.Rows.Count > 0 ? rows.Rows[0] : null;
            return 0;
        }

        public int addchildfolder(string name, string description, ref sqlfolder child)
        {
            string vpath = row["vpath"] + "/" + name;
            db.Run("insert into kb_folder (folderid, boxid, parentid, name, vpath, description) values (?, ?, ?, ?, ?, ?)",
                Guid.NewGuid().ToString("N"), row["boxid"], row["folderid"], name, vpath, description);
            child = new sqlfolder { db = db, loggedinuser = loggedinuser };
            return child.loadfolderbyvpath(row["boxid"].ToString(), vpath);
        }

        /// <summary>Adds a file with its first version; a name already in the folder is added again.</summary>
        public int addfile(string name, string comment, string contenttype, string metadataxml, int nameconflictoption, ref sqlfile file)
        {
            string fileid = Guid.NewGuid().ToString("N"), versionid = Guid.NewGuid().ToString("N");
            db.Run("insert into kb_file (fileid, folderid, title, addedby, currentversionid) values (?, ?, ?, ?, ?)",
                fileid, row["folderid"], name, loggedinuser.kid, versionid);
            db.Run("insert into kb_version (versionid, fileid, metadataxml, contenttypeid, checkin_comment) values (?, ?, ?, ?, ?)",
                versionid, fileid, metadataxml, contenttype, comment);
            file = new sqlfile(db, loggedinuser, versionid);
            return 0;
        }

        public void Dispose() { row = null; }
    }

    public class sqlfile
    {
        internal sqlfile(karomidb db, user loggedinuser, string versionid)
        {
            currentversion = new sqlfileversion { db = db, loggedinuser = loggedinuser };
            currentversion.load(versionid);
        }

        public sqlfileversion currentversion { get; }
        public bool ifexists => currentversion.ifexists;

        public int updatecontent(byte[] content, long length, string contenttype)
        {
            string rowguid = Guid.NewGuid().ToString();
            currentversion.db.Run("insert into kb_content (rowguid, content, contentlength, contenttype) values (?, ?, ?, ?)", rowguid, content, length, contenttype);
            return currentversion.db.Run("update kb_version set contentguid = ? where versionid = ?", rowguid, currentversion.id) == 1 ? 0 : -1;
        }

        public int checkin(string comment)
        {
            return currentversion.db.Run("update kb_version set checkin_comment = ? where versionid = ?", comment, currentversion.id) == 1 ? 0 : -1;
        }
    }
}

namespace Fendetec.Util
{
    public class karomidb : Karomi.Util.karomidb
    {
        public karomidb(string companyid, string installeddirectory) : base(companyid, installeddirectory) { }
        public karomidb(string companyid, string tenantdbid, string installeddirectory) : base(companyid, tenantdbid, installeddirectory) { }
    }

    public class errorlogger : Karomi.Util.errorlogger { }
}

namespace Fendetec.Security
{
    public class user : Karomi.Security.user { }
}
