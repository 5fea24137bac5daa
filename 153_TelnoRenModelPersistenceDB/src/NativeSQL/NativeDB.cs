/*
 * Thin wrapper around a System.Data.SQLite connection that serializes calls on one instance with a
 * lock. It either opens and owns a connection from a connection string, which Close and Dispose
 * then close, or it borrows an existing connection, which they leave alone. The query helpers
 * return null or -1 when not connected instead of throwing. Connect only logs failures, so callers
 * must check Connected.
 */
using System;
using TelnoRen.Model.Persistence.DB.Interop;
using TelnoRen.Services.Logging;
using System.Data;
using System.Data.SQLite;

namespace TelnoRen.Model.Persistence.DB.NativeSQL
{
    public class NativeDB :  IDisposable
    {
        #region member variables

        private bool _disposed;
        private SQLiteConnection _connection;
        private bool _connected;
        /// <summary>
        /// Decides whether Close and Dispose act on the connection object or leave it to its owner.
        /// </summary>
        private bool _ownConnection;
        private readonly object SyncRoot = new object();

        #endregion

        #region constructors

        public NativeDB()
        {
            SQLiteLoader.Initialize();
        }

        #endregion

        #region properties

        public bool Connected
        {
            get { return _connected; }
            set { _connected = value; }
        }

        #endregion


        /// <summary>
        /// On failure the error is only logged and Connected stays false, but _ownConnection is
        /// already true and _connection may hold the unopened object, which Dispose will dispose.
        /// </summary>
        public void Connect(string dataSource)
        {
            lock (SyncRoot)
            {
                try
                {
                    _ownConnection = true;
                    _connection = new SQLiteConnection(dataSource);
                    _connection.Open();
                    _connected = true;
                }
                catch (Exception ex)
                {
                    Log.Model.Error("NativeDB.Connect failed\n" + ex);
                }
            }
        }
        
        /// <summary>
        /// Does not set Connected, so GetDataTable and ExecuteNonQuery return null and -1 until
        /// Connected is set through its setter.
        /// </summary>
        public void Connect(SQLiteConnection dbConnection)
        {
            _ownConnection = false;
            _connection = dbConnection;
        }

        /// <summary>
        /// A borrowed connection stays open; only the flag is cleared.
        /// </summary>
        public void Close()
        {
            lock (SyncRoot)
            {
                if (_ownConnection && _connection != null)
                {
                    _connection.Close();
                }
                _connected = false;
            }
        }
        
        /// <summary>
        /// DataTable.Load reads every row before the reader and command are disposed, so the
        /// returned table does not depend on the connection.
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            lock (SyncRoot)
            {
                if (!_connected)
                    return null;
                var dt = new DataTable();
                using (var c = new SQLiteCommand(_connection))
                {
                    c.CommandText = sql;
                    using (var dr = c.ExecuteReader())
                    {
                        dt.Load(dr);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Returns -1 when not connected; otherwise returns the value from
        /// SQLiteCommand.ExecuteNonQuery, which is the number of rows changed.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            lock (SyncRoot)
            {
                if (!_connected)
                    return -1;
                using (var c = new SQLiteCommand(_connection))
                {
                    c.CommandText = sql;
                    return c.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Does not check Connected. The lock covers only beginning the transaction, not its later
        /// use.
        /// </summary>
        public SQLiteTransaction GetTransaction()
        {
            lock (SyncRoot)
            {
                return _connection.BeginTransaction();
            }
        }
        
        /// <summary>
        /// The action runs inside the lock, so other calls on this instance wait for it. The
        /// command is disposed afterwards, so the action must not keep it.
        /// </summary>
        public void ExecuteUsingNewCommand(Action<SQLiteCommand> action)
        {
            lock (SyncRoot)
            {
                using (var cmd = new SQLiteCommand(_connection))
                {
                    action(cmd);
                }
            }
        }

        /// <summary>
        /// Close takes the same lock again; C# locks are reentrant on one thread, so this nested
        /// call does not block.
        /// </summary>
        public void Dispose()
        {
            lock (SyncRoot)
            {
                Close();
                if (_ownConnection && _connection != null)
                {
                    ((System.ComponentModel.IComponent)_connection).Dispose();
                }
                _disposed = true;
            }
        }
    }
}
