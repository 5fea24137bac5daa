/*
 * Base for readers of Access database files over OLE DB. It opens a read-only connection, trying
 * one provider and then another. Its field readers turn a DBNull or a failed conversion into a
 * fixed fallback value, logging the failure, so one bad cell does not stop a row from being read.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Windows.Persistence.Export;

public abstract class BaseMDBParser
{
    /// <summary>
    /// Set from the connection state after each Open that succeeds, and it keeps the value of the
    /// last attempt, so callers check it right after Connect.
    /// </summary>
    public bool IsConnected;

    /// <summary>
    /// If the Jet provider fails for any reason, the ACE provider is tried. An exception from that
    /// second attempt is not caught here and reaches the caller.
    /// </summary>
    protected OleDbConnection? Connect(string filepath)
    {
        try
        {
            const string provider = "Microsoft.Jet.OLEDB.4.0";
            return Connect(filepath, provider);
        }
        catch (Exception ex)
        {
            Log.General.Info(ex, "Failed to use Microsoft.Jet.OLEDB.4.0, trying Microsoft.ACE.OLEDB.12.0");
            const string provider = "Microsoft.ACE.OLEDB.12.0";
            return Connect(filepath, provider);
        }
    }

    protected bool GetBool(OleDbDataReader reader, string columnName)
    {
        try
        {
            return reader.IsDBNull(reader.GetOrdinal(columnName)) ? false : Convert.ToBoolean(reader[columnName]);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to convert {columnName} field to bool");
            return false;
        }
    }

    protected DateTime? GetDateTime(OleDbDataReader reader, string columnName)
    {
        try
        {
            // The cell is unboxed directly, so a cell holding anything other than a DateTime
            // throws, is logged and yields null.
            return reader.IsDBNull(reader.GetOrdinal(columnName))
                       ? default(DateTime?)
                       : (DateTime)reader[columnName];
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to convert {columnName} field to DateTime?. Returning null");
            return default;
        }
    }

    protected double? GetDouble(OleDbDataReader reader, string columnName)
    {
        try
        {
            // A DBNull cell yields 0.0 rather than null, so callers cannot tell an empty cell from
            // a stored zero.
            return reader.IsDBNull(reader.GetOrdinal(columnName))
                       ? (double?)0.0
                       : Convert.ToDouble(reader[columnName]);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to convert {columnName} field to double");
            return 0.0;
        }
    }

    protected int? GetInt(OleDbDataReader reader, string columnName)
    {
        try
        {
            // DBNull and conversion failures both yield -1, so an empty Age cell, for example, is
            // read as -1.
            return reader.IsDBNull(reader.GetOrdinal(columnName))
                       ? -1
                       : Convert.ToInt32(reader[columnName]);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to convert {columnName} field to int");
            return -1;
        }
    }

    protected string GetString(OleDbDataReader reader, string columnName)
    {
        try
        {
            return reader.IsDBNull(reader.GetOrdinal(columnName))
                       ? string.Empty
                       : Convert.ToString(reader[columnName]);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to convert {columnName} to string");
            return string.Empty;
        }
    }

    private OleDbConnection? Connect(string filepath, string provider)
    {
        // For a file a.mdb and the Jet provider this gives
        // "Provider=Microsoft.Jet.OLEDB.4.0;Mode=Read;Data Source=a.mdb".
        var connectionString = $"Provider={provider};Mode=Read" + $";Data Source={filepath}";
        var connection = new OleDbConnection(connectionString);
        connection.Open();
        IsConnected = connection.State == ConnectionState.Open;
        return connection;
    }
}
