using System.Collections.Generic;

namespace DataModel
{
    /// <summary>
    /// A table as a DictionaryForm edits it: the table's name and the columns its grid shows. Rows
    /// are keyed by the table's id column, which is not listed.
    /// </summary>
    public class TableFormat
    {
        /// <summary>
        /// A column and its header; a column without a title is read and written but not shown.
        /// </summary>
        public class Column
        {
            public string Name { get; private set; }
            public string Title { get; private set; }

            public Column(string name, string title)
            {
                Name = name;
                Title = title;
            }
        }

        public string Name { get; private set; }
        public List<Column> Columns { get; private set; }

        public TableFormat(string name, params Column[] columns)
        {
            Name = name;
            Columns = new List<Column>(columns);
        }
    }
}
