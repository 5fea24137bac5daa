/*
 * Adds a typed column only when no column of that name exists, so an existing column is kept with
 * its current type.
 */
using System.Data;

namespace MelraLin.MotionCatalyst.DomainModel.Utils;

public static class DataTableExtensions
{
    public static void AddColumnIfDontExists(this DataTable dataTable, string columnName, Type type)
    {
        if (!dataTable.Columns.Contains(columnName))
        {
            var column = new DataColumn();
            column.DataType = type;
            column.ColumnName = columnName;
            dataTable.Columns.Add(column);
        }
    }
}
