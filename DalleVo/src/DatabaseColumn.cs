using System;
using System.Collections.Generic;

namespace DalleVo
{
    /// <summary>
    /// A column of a table: its name, its type and its position in the table
    /// </summary>
    public class DatabaseColumn : IComparer<DatabaseColumn>
    {
        public enum ColumnType
        {
            COLUMNTYPE_BOOLEAN,
            COLUMNTYPE_DATE,
            COLUMNTYPE_DATETIME,
            COLUMNTYPE_DECIMAL,
            COLUMNTYPE_INTEGER,
            COLUMNTYPE_STRING,
            COLUMNTYPE_TIME
        }

        public string name;
        public ColumnType type;
        public int order;

        public DatabaseColumn(string name, ColumnType type, int order)
        {
            this.name = name;
            this.type = type;
            this.order = order;
        }

        // columns are sorted by their position in the table
        public int Compare(DatabaseColumn x, DatabaseColumn y)
        {
            return x.order.CompareTo(y.order);
        }
    }
}
