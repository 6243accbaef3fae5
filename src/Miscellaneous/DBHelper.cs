/*
 * Wraps one SQL Server connection and runs text or stored-procedure commands on it, returning
 * scalars, affected-row counts, readers, DataTables or objects built from rows. Every execute
 * method goes through PrepareMethodForExecute, which opens the connection if needed and replaces
 * the shared _cmd, so calls on one instance run one after another. GetObject and GetObjectsList
 * build on GetDataTable, turning each row into XML through an XmlDataDocument and handing that XML
 * to a deserializer. The connection stays open between calls until Disconnect or Dispose closes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Miscellaneous
{
    /// <summary>
    /// Owns its connection: Dispose closes and releases it, while Disconnect only closes it so that
    /// Connect can reopen the same object.
    /// </summary>
    public class DBHelper : IDisposable
    {
        private IDbConnection _connection;
        /// <summary>
        /// Holds the most recent command; it is null until the first execute call and is replaced
        /// on each later one.
        /// </summary>
        private IDbCommand _cmd;
        public ConnectionState ConnectionStatus { get { return _connection.State; } }
        public string ConnectionString { get { return _connection.ConnectionString; } }
        /// <summary>
        /// With autoConnect true the connection is opened at once; a failed open is logged by
        /// Connect rather than thrown, so the constructor still returns.
        /// </summary>
        public DBHelper(string connectionString, bool autoConnect)
        {
            _connection = CreateConnection(connectionString);
            if (autoConnect)
                Connect();
        }
        public DBHelper(string connectionString)
            : this(connectionString, false)
        {
            // disconnected Ctor
        }
        /// <summary>
        /// Setting _connection to null after disposing makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection.Dispose();
                _connection = null;
            }
        }
        private static IDbConnection CreateConnection(string connectionString)
        {
            // Declaring IDbConnection instead of SqlConnection or OleDbConnection
            return new SqlConnection(connectionString);
        }
        private static IDbCommand CreateCommand(IDbConnection connection)
        {
            return connection.CreateCommand();
        }
        /// <summary>
        /// The command is cast to SqlCommand, matching the SqlConnection that CreateConnection
        /// builds.
        /// </summary>
        private static IDbDataAdapter CreateAdapter(IDbCommand command)
        {
            return new SqlDataAdapter(command as SqlCommand);
        }
        /// <summary>
        /// Returns true without reopening when the connection is already open; any exception from
        /// Open is logged and reported as false instead of propagating.
        /// </summary>
        public bool Connect()
        {
            if (_connection.State == ConnectionState.Open)
                return true;
            try
            {
                _connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                DradaTra.Helpers.MilelixLogger.LOGGER.ErrorException("DBHelper.Connect exception ", ex);
                return false;
            }
        }

        /// <summary>
        /// Closing leaves the connection object usable, so a later execute call reopens it through
        /// Connect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _connection.Close();
            }
            catch (Exception ex)
            {
                DradaTra.Helpers.MilelixLogger.LOGGER.ErrorException("DBHelper.Disconnect exception", ex);
            }
        }
        /// <summary>
        /// A null parameter array becomes an empty one so the loop below needs no null check, and
        /// the query text is trimmed before it is set on the command.
        /// </summary>
        private void PrepareMethodForExecute(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters)
        {
            if (IDbDataParameters == null)
                IDbDataParameters = new IDbDataParameter[] { };
            Connect();
            // A new command replaces _cmd on every call, so one instance cannot serve overlapping
            // or concurrent queries. The previous command lets go of its parameters, so the same
            // parameter objects can be passed again.
            _cmd?.Parameters.Clear();
            _cmd = CreateCommand(_connection);
            _cmd.CommandType = sqlCommandType;
            _cmd.CommandText = sqlQuery.Trim();
            _cmd.Parameters.Clear();
            for (int i = 0; i < IDbDataParameters.Length; i++)
            {
                // The previous command's collection was cleared above, so the parameter itself is
                // passed instead of a clone (using Clone())
                _cmd.Parameters.Add(IDbDataParameters[i]);
            }
        }
        /// <summary>
        /// Equality depends only on the connection string, not on connection state or the current
        /// command.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            DBHelper db = obj as DBHelper;
            if (db == null)
                return false;
            // Surrounding whitespace and case are ignored, so " Server=A " and "server=a" count as
            // the same helper.
            return _connection.ConnectionString.Trim().ToLower() == db._connection.ConnectionString.Trim().ToLower();
        }
        /// <summary>
        /// Hashes the same normalized string that Equals compares, so equal helpers give equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            return _connection.ConnectionString.Trim().ToLower().GetHashCode();
        }
        public T ExecuteScalar<T>(string sqlQuery)
        {
            return ExecuteScalar<T>(sqlQuery, CommandType.Text, null);
        }
        /// <summary>
        /// The result is converted with Convert.ChangeType, so a scalar of another numeric type is
        /// widened or narrowed to T; for example a COUNT(*) returning 5 as Int32 with T as long
        /// yields 5L. A value that cannot be converted, such as DBNull for a numeric T, throws to
        /// the caller.
        /// </summary>
        public T ExecuteScalar<T>(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters)
        {
            PrepareMethodForExecute(sqlQuery, sqlCommandType, IDbDataParameters);
            object retObj = _cmd.ExecuteScalar();
            T ret;
            Type target = typeof(T);
            // Create instance in case T is a struct type
            if (target.IsValueType)
                ret = (T)Activator.CreateInstance(target);
            else
                ret = default(T);
            try
            {
                ret = (T)Convert.ChangeType(retObj, target);
            }
            catch (Exception)
            { throw; }
            return ret;
        }
        public int ExecuteNonQuery(string sqlQuery)
        {
            return ExecuteNonQuery(sqlQuery, CommandType.Text, null);
        }

        public int ExecuteNonQuery(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters)
        {
            PrepareMethodForExecute(sqlQuery, sqlCommandType, IDbDataParameters);
            return _cmd.ExecuteNonQuery();
        }
        public IDataReader ExecuteReader(string sqlQuery)
        {
            return ExecuteReader(sqlQuery, CommandType.Text, null);
        }
        /// <summary>
        /// The reader runs on the helper's shared connection, so that connection must stay open
        /// until the caller finishes reading.
        /// </summary>
        public IDataReader ExecuteReader(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters)
        {
            PrepareMethodForExecute(sqlQuery, sqlCommandType, IDbDataParameters);
            return _cmd.ExecuteReader();
        }
        public DataTable GetDataTable(string sqlQuery)
        {
            return GetDataTable(sqlQuery, CommandType.Text, null, string.Empty);
        }
        public DataTable GetDataTable(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters)
        {
            return GetDataTable(sqlQuery, sqlCommandType, IDbDataParameters, string.Empty);
        }
        /// <summary>
        /// tableName names the DataSet, not the filled table; Fill adds the result set as the
        /// DataSet's first table, which is what is returned. A null, empty or all-space name falls
        /// back to an unnamed DataSet.
        /// </summary>
        public DataTable GetDataTable(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters, string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = string.Empty;
            tableName = tableName.Trim();
            PrepareMethodForExecute(sqlQuery, sqlCommandType, IDbDataParameters);
            // A DataSet cannot have an empty name, so the default overloads get the default one.
            DataSet ds = tableName.Length == 0 ? new DataSet() : new DataSet(tableName);
            IDbDataAdapter da = CreateAdapter(_cmd);
            da.Fill(ds);
            return ds.Tables[0];
        }
        public List<T> GetObjectsList<T>(string sqlQuery) where T : class
        {
            return GetObjectsList<T>(sqlQuery, CommandType.Text, null);
        }
        /// <summary>
        /// Each row becomes an XML element through the XmlDataDocument, with child elements named
        /// after the columns; that element's outer XML is deserialized into one T, so T's shape
        /// must match those columns. Objects are added in the query's row order.
        /// </summary>
        public List<T> GetObjectsList<T>(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters) where T : class
        {
            List<T> headers = new List<T>();
            // The table stays in the DataSet that GetDataTable creates, named after T.
            System.Data.DataSet headerDs = GetDataTable(sqlQuery, sqlCommandType, IDbDataParameters, typeof(T).ToString()).DataSet;
            XmlDataDocument headerXmlDoc = new XmlDataDocument(headerDs);
            for (int i = 0; i < headerXmlDoc.DataSet.Tables[0].Rows.Count; i++)
            {
                DataRow row = headerXmlDoc.DataSet.Tables[0].Rows[i];
                XmlElement xmlHeader = headerXmlDoc.GetElementFromRow(row);
                headers.Add(SerializatorHelper.DeserializeObject<T>(xmlHeader.OuterXml));
            }
            return headers;
        }
        public T GetObject<T>(string sqlQuery) where T : class
        {
            return GetObject<T>(sqlQuery, CommandType.Text, null);
        }
        /// <summary>
        /// Only the first row is turned into a T; any further rows are ignored, and an empty result
        /// gives null.
        /// </summary>
        public T GetObject<T>(string sqlQuery, CommandType sqlCommandType, IDbDataParameter[] IDbDataParameters) where T : class
        {
            System.Data.DataSet headerDs = GetDataTable(sqlQuery, sqlCommandType, IDbDataParameters, typeof(T).ToString()).DataSet;
            XmlDataDocument headerXmlDoc = new XmlDataDocument(headerDs);
            if (headerXmlDoc.DataSet.Tables[0].Rows.Count > 0)
            {
                DataRow row = headerXmlDoc.DataSet.Tables[0].Rows[0];
                XmlElement xmlHeader = headerXmlDoc.GetElementFromRow(row);
                return SerializatorHelper.DeserializeObject<T>(xmlHeader.OuterXml);
            }
            else
            {
                return null;
            }
        }
    }
}
