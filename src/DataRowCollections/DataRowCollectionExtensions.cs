/*
 * Copies rows of a DataRowCollection into a new List<DataRow>, either every row in enumeration
 * order or a window of up to y rows starting at index x. The list is separate from the collection,
 * so adding or removing list entries does not change the collection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DataRowCollections
{
    static class DataRowCollectionExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DataRow> ToList(this DataRowCollection o)
        {
            List<DataRow> dataRows = new List<DataRow>();

            foreach (DataRow item in o)
            {
                dataRows.Add(item);
            }
            return dataRows;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DataRow> SliceRows(this DataRowCollection o, int x, int y)
        {
            List<DataRow> data = new List<DataRow>();
            // A start index beyond the row count returns an empty list.
            if (x > o.Count)
            {
                return data;
            }

            // Clips the count to the rows left: with 10 rows, x = 8 and y = 5 gives y = 2, so rows
            // 8 and 9 are returned.
            if (x + y > o.Count)
            {
                y = o.Count - x;

            }
            for (int i = x; i < x + y; i++)
            {
                data.Add(o[i]);
            }

            return data;

        }
    }
}
