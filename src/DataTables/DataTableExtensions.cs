/*
 * Copies a DataTable's Rows into a new List<DataRow>, either all of them or a window of up to y
 * rows starting at index x, clipped at the end of the table.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DataTables
{
    static class DataTableExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DataRow> ToList(this DataTable o)
        {
            List<DataRow> dataRows = new List<DataRow>();
            foreach (DataRow item in o.Rows)
            {
                dataRows.Add(item);
            }
            return dataRows;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DataRow> SliceTableRows(this DataTable o, int x, int y)
        {
            List<DataRow> data = new List<DataRow>();
            // A start index beyond the row count returns an empty list.
            if (x > o.Rows.Count)
            {
                return data;
            }

            // With 4 rows, x = 3 and y = 3 gives y = 1, so only row 3 is copied.
            if (x + y > o.Rows.Count)
            {
                y = o.Rows.Count - x;

            }
            for (int i = x; i < x + y; i++)
            {
                data.Add(o.Rows[i]);
            }

            return data;

        }
    }
}
