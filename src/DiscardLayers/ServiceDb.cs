/*
 * Wraps one OleDb connection, opened on construction and shared by every query method, with an
 * optional local transaction that those methods enlist their commands in. Callers run BeginTran,
 * then Execute, GetDataSet or GetSingleValue, then CommitTran or RollBackTran. Each query method
 * reopens the connection if it is closed and attaches the current transaction through
 * AssignTransaction. It returns 0 on success, or -1 after passing the exception to Log.Writelog
 * instead of throwing. Close, called directly or through Dispose, rolls back a still-active
 * transaction and releases the connection.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;

namespace DiscardLayers
{
    public class ServiceDb : IDisposable
    {

        #region Constants

        /// <summary>
        /// These are the values of the Transaction field. Only ACTIVE lets CommitTran and
        /// RollBackTran act, and COMMIT or ROLLBACK records which call ended the transaction.
        /// </summary>
        public const int TRANSACTION_INACTIVE = 0;
        public const int TRANSACTION_ACTIVE = 1;
        public const int TRANSACTION_ROLLBACK = 2;
        public const int TRANSACTION_COMMIT = 3;

        #endregion Constants

        #region Fields

        private OleDbConnection Obj_Con;
        private OleDbTransaction Obj_Tran = null;
        private int Transaction = TRANSACTION_INACTIVE;
        /// <summary>
        /// Set only by Close, and only when Close found the connection open; both Dispose(bool) and
        /// Close check it first.
        /// </summary>
        private bool IsDisposed = false;

        #endregion Fields

        #region constructors

        public ServiceDb(string ConnectionVal,string DbType)
        {
          
                // The status from Open is not kept, so a failed open is only logged. The
                // connection is then still Closed, and each query method calls Obj_Con.Open()
                // again on its first use.
                Open(ConnectionVal,DbType);
           
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns a table-hint fragment padded with spaces, for callers to append after a table
        /// name in query text, e.g. "select * from t" + nolock.
        /// </summary>
        public string nolock
        {
            get
            {
                string str_hint = "";
                str_hint = " with (nolock) ";
                return str_hint;
            }
        }

        public string rowlock
        {
            get
            {
                string str_hint = "";
                str_hint = " with (rowlock) ";
                return str_hint;
            }
        }

        public OleDbConnection connection
        {
            get { return Obj_Con; }
        }

        #endregion Properties

        #region Transaction Functions


        public void BeginTran()
        {
            // Throws if the connection is not open.
            Obj_Tran = Obj_Con.BeginTransaction();
            Transaction = TRANSACTION_ACTIVE;
        }
        public void CommitTran()
        {
            // Both checks must hold. After a commit or rollback the state is no longer ACTIVE, so
            // a repeated call does nothing and does not throw.
            if (Transaction == TRANSACTION_ACTIVE)
            {
                if (Obj_Tran != null)
                {
                    Obj_Tran.Commit();
                    Obj_Tran.Dispose();
                    // Clearing Obj_Tran makes AssignTransaction set null on later commands, so
                    // those commands run outside any transaction.
                    Obj_Tran = null;
                    Transaction = TRANSACTION_COMMIT;
                }
            }
        }
        public void RollBackTran()
        {
            if (Transaction == TRANSACTION_ACTIVE)
            {
                if (Obj_Tran != null)
                {
                    Obj_Tran.Rollback();
                    Obj_Tran.Dispose();
                    Obj_Tran = null;
                    Transaction = TRANSACTION_ROLLBACK;
                }
            }
        }
        /// <summary>
        /// Assign Transaction
        /// </summary>
        public void AssignTransaction(ref OleDbCommand Obj_Command)
        {
            // Every query method passes its command through here. While a transaction is pending
            // on the connection, OleDb rejects commands whose Transaction is not set to it.
            if (Obj_Tran != null)
                Obj_Command.Transaction = Obj_Tran;
            else
                Obj_Command.Transaction = null;
        }


        #endregion Transaction Functions

        #region Open And Close

        private int Open(string ConnectionVal,string DbType)
        {
            int Result = -1;
            // The connection is created new on each call, so the State checks below start from
            // Closed.
            Obj_Con = new OleDbConnection();

            try
            {
                if (Obj_Con.State == ConnectionState.Open)
                {
                    Obj_Con.Close();
                }
                if (Obj_Con.State != ConnectionState.Open)
                {

                    Obj_Con.ConnectionString = ConnectionVal;


                    Obj_Con.Open();
                }
                // 0 means success. -1 remains when the ConnectionString is rejected or Open
                // throws.
                Result = 0;

            }
            catch (Exception e1)
            {
                Log.Writelog("ServiceDb Open :" + e1.ToString());
            }

            return Result;
        }
        #endregion Open And Close

        #region Database Execution

        /// <summary>
        /// Runs the sql statement against the database.
        /// </summary>
        /// <param name="SqlQuery"></param>

        public int Execute(string SqlQuery)
        {

            int Result = -1;
            OleDbCommand Obj_Command = new OleDbCommand();

            try
            {
                // Reopens a connection left closed, for example after a failed first open. After
                // Close the field is null, so this line throws and the method returns -1.
                if (Obj_Con.State == ConnectionState.Closed)
                {
                    Obj_Con.Open();
                }
                Obj_Command.Connection = Obj_Con;
                Obj_Command.CommandText = SqlQuery;
                AssignTransaction(ref Obj_Command);
                // The affected-row count is discarded. 0 only means no exception occurred, so an
                // UPDATE that matches no rows still returns 0.
                Obj_Command.ExecuteNonQuery();
                Result = 0;


            }
            catch (Exception e1)
            {
                Log.Writelog("ServiceDb Execute :" + e1.ToString());
            }

            finally
            {
                Obj_Command.Dispose();
                Obj_Command = null;
            }

            return Result;
        }

        /// <summary>
        /// Runs the the sql statment and returns the data in a dataset.
        /// </summary>
        /// <param name="SqlQuery"></param>
        /// <param name="Obj_Dataset"></param>
        public int GetDataSet(string SqlQuery, out DataSet Obj_Dataset)
        {
            int Result = -1;
            // Set to null on every failure path, so callers must check Result or the DataSet
            // before using it.
            Obj_Dataset = null;
            OleDbCommand Obj_Command = null;
            OleDbDataAdapter Obj_Adapter = null;

            try
            {
                if (Obj_Con.State == ConnectionState.Closed)
                {
                    Obj_Con.Open();
                }
                Obj_Dataset = new DataSet();
                Obj_Command = new OleDbCommand(SqlQuery, Obj_Con);

                Obj_Command.CommandType = CommandType.Text;
                AssignTransaction(ref Obj_Command);
                Obj_Adapter = new OleDbDataAdapter();
                Obj_Adapter.SelectCommand = Obj_Command;

                Obj_Adapter.Fill(Obj_Dataset);
                // Disposed and nulled here so that finally sees null and skips them. On an
                // exception they are still set, and finally disposes them.
                Obj_Command.Dispose();
                Obj_Command = null;

                Obj_Adapter.Dispose();
                Obj_Adapter = null;

                Result = 0;

            }
            catch (Exception e1)
            {
                Obj_Dataset = null;
                Log.Writelog("ServiceDb GetDataSet :" + e1.ToString());
            }
            finally
            {
                if (Obj_Adapter != null)
                    Obj_Adapter.Dispose();

                Obj_Adapter = null;

                if (Obj_Command != null)
                    Obj_Command.Dispose();

                Obj_Command = null;
            }

            return Result;
        }






        /// <summary>
        /// Runs the sql query and returns the given column of the first row in the result set
        /// returned by the query. Additional rows are ignored.
        /// </summary>
        /// <param name="SqlQuery"></param>
        /// <param name="Ordinal"></param>
        /// <param name="ReturnVal"></param>

        public int GetSingleValue(string SqlQuery, int Ordinal, out string ReturnVal)
        {

            int Result = -1;
            OleDbCommand Obj_Command = new OleDbCommand();
            OleDbDataReader Obj_DataReader = null;
            // Stays "" when the query returns no rows or fails.
            ReturnVal = "";

            try
            {
                if (Obj_Con.State == ConnectionState.Closed)
                {
                    Obj_Con.Open();
                }

                Obj_Command.Connection = Obj_Con;
                Obj_Command.CommandText = SqlQuery;
                AssignTransaction(ref Obj_Command);
                Obj_DataReader = Obj_Command.ExecuteReader();

                if (Obj_DataReader.Read())
                {
                    // Only the first row is read. For example, rows (5, "a") and (6, "b") with
                    // Ordinal 1 give "a". An Ordinal past the last column throws, which is logged,
                    // and the method returns -1 with ReturnVal still "". A DBNull value becomes
                    // "".
                    ReturnVal = Obj_DataReader.GetValue(Ordinal).ToString();
                }

                if (Obj_DataReader != null)
                {
                    Obj_DataReader.Close();
                    Obj_DataReader.Dispose();
                    Obj_DataReader = null;
                }



                if (Obj_Command != null)
                {
                    Obj_Command.Dispose();
                    Obj_Command = null;
                }
                // The reader and command were released above and nulled, so the finally block only
                // disposes them when an exception skipped that step.
                Result = 0;

            }
            catch (Exception e1)
            {
                Log.Writelog("ServiceDb GetSingleValue :" + e1.ToString());
            }

            finally
            {
                if (Obj_DataReader != null)
                    Obj_DataReader.Dispose();
                Obj_DataReader = null;


                if (Obj_Command != null)
                    Obj_Command.Dispose();
                Obj_Command = null;
            }

            return Result;
        }

        #endregion Database Execution

        #region Dispose And Close
        protected virtual void Dispose(bool disposedStatus)
        {
            // The finalizer passes false, so it never touches the connection; only an explicit
            // Dispose or Close releases it.
            if (!this.IsDisposed)
            {
                if (disposedStatus)
                {
                    this.Close();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);
        }
        public int Close()
        {

            int Result = -1;

            try
            {
                if (!IsDisposed)
                {
                    if (Obj_Con != null)
                    {
                        // Only an open connection sets IsDisposed. A closed one is still disposed
                        // and nulled below, and a later Close then finds Obj_Con null and returns
                        // 0.
                        if (Obj_Con.State == ConnectionState.Open)
                        {
                            if (Obj_Tran != null)
                            {
                                // Closing with an active transaction rolls it back.
                                if (Transaction == TRANSACTION_ACTIVE)
                                    Obj_Tran.Rollback();
                                // The transaction is disposed whether or not it was rolled back.
                                // After CommitTran or RollBackTran, Obj_Tran is already null, so
                                // this step is skipped.
                                Obj_Tran.Dispose();

                            }
                            Obj_Con.Close();
                            IsDisposed = true;
                        }
                        Obj_Tran = null;
                        Obj_Con.Dispose();
                        Obj_Con = null;
                    }
                }

                // 0 is returned even when nothing was released; -1 only follows an exception from
                // rollback, close or dispose.
                Result = 0;
            }
            catch (Exception e1)
            {
                Log.Writelog("ServiceDb Close :" + e1.ToString());
            }

            return Result;
        }

        #endregion Dispose And Close



        #region Destructor
        ~ServiceDb()
        {
            Dispose(false);
        }
        #endregion Destructor

    }
}
