/*
 * Opens Access database files read-only over OLE DB and reads typed column values for derived
 * parsers. A derived parser calls Connect, which tries the Jet 4.0 provider and falls back to ACE
 * 12.0 if Jet fails, then reads rows through the Get helpers. Each helper turns a DB null, an
 * unknown column or a failed conversion into a fixed default and logs the failure, so one bad
 * field does not stop a row.
 */
using System;
using System.Data;
using System.Data.OleDb;

using MotionCatalyst.Logging;

namespace TelnoRen.Model.Persistence.Export
{
    public abstract class BaseMDBParser
    {
        /// <summary>
        /// Set only after a successful Open, from the connection's reported state; a failed open
        /// leaves the previous value in place.
        /// </summary>
        public bool IsConnected;

        protected OleDbConnection Connect(string filepath)
        {
            // Any exception from the Jet attempt, such as the provider not being registered,
            // triggers exactly one retry with ACE; an exception from the ACE attempt reaches the
            // caller.
            try
            {
                const string provider = "Microsoft.Jet.OLEDB.4.0";
                return Connect(filepath, provider);
            }
            catch (Exception e)
            {
                Log.General.Info(e, "Failed to use Microsoft.Jet.OLEDB.4.0, trying Microsoft.ACE.OLEDB.12.0");
                const string provider = "Microsoft.ACE.OLEDB.12.0";
                return Connect(filepath, provider);
            }
        }

        protected bool GetBool(OleDbDataReader reader, string columnName)
        {
            try
            {
                // GetOrdinal throws for a column name the reader lacks, and the catch below turns
                // that into false, the same as a DB null.
                if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                {
                    return false;
                }

                return Convert.ToBoolean(reader[columnName]);
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to convert {columnName} field to bool");
                return false;
            }
        }

        protected DateTime? GetDateTime(OleDbDataReader reader, string columnName)
        {
            try
            {
                if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                {
                    return null;
                }

                // A direct cast, not a conversion: a stored value that is not a DateTime throws
                // InvalidCastException and yields null through the catch.
                return (DateTime)reader[columnName];
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to convert {columnName} field to DateTime?. Returning null");
                return null;
            }
        }

        protected double? GetDouble(OleDbDataReader reader, string columnName)
        {
            try
            {
                if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                {
                    // A DB null comes back as 0 rather than null, so callers cannot tell an empty
                    // field from a stored zero.
                    return 0;
                }

                return Convert.ToDouble(reader[columnName]);
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to convert {columnName} field to double");
                return 0;
            }
        }

        protected int? GetInt(OleDbDataReader reader, string columnName)
        {
            try
            {
                if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                {
                    // A DB null or failed conversion yields -1, which looks the same as a stored
                    // -1.
                    return -1;
                }

                return Convert.ToInt32(reader[columnName]);
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to convert {columnName} field to int");
                return -1;
            }
        }

        protected string GetString(OleDbDataReader reader, string columnName)
        {
            try
            {
                if (reader.IsDBNull(reader.GetOrdinal(columnName)))
                {
                    return string.Empty;
                }

                return Convert.ToString(reader[columnName]);
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, $"Failed to convert {columnName} to string");
                return string.Empty;
            }
        }

        private OleDbConnection Connect(string filepath, string provider)
        {
            var builder = new OleDbConnectionStringBuilder { Provider = provider, DataSource = filepath };
            // Mode=Read opens the database for reading only, so parsing cannot write to the file.
            builder["Mode"] = "Read";
            string arguments = builder.ConnectionString;

            var connection = new OleDbConnection(arguments);
            connection.Open();
            IsConnected = (connection.State == ConnectionState.Open);
            return connection;
        }
    }
}
