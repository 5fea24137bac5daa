using System;
using System.Data;

namespace TelnoRen.Model.ExportRawData;

public static class DataTableExtensions {

    /// <summary>
    /// Adds <paramref name="columnName"/> of <paramref name="type"/> to <paramref name="dataTable"/>. Does nothing if it already exists.
    /// </summary>
    public static void AddColumnIfDontExists( this DataTable dataTable, string columnName, Type type ) {
        // Columns.Contains compares names without regard to case, so "Speed" counts as already
        // present when "speed" exists.
        if ( dataTable.Columns.Contains( columnName ) ) {
            // An existing column keeps its original data type even when a different type is passed
            // in.
            return;
        }

        var column = new DataColumn {
            DataType   = type,
            ColumnName = columnName
        };

        dataTable.Columns.Add( column );
    }
}
