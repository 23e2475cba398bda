/*
 * InputData holds one parsed row: group name, table name, protected flag and package.
 * InputDataCollection wraps an ArrayList, accepts only non-null InputData through Add, and casts
 * back on indexing. Load replaces the contents with rows parsed from a UTF-8 text file.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

namespace Melvolin.DictionaryItemEnumGenerator
{
    public class InputData
    {
        public string DictionaryItemGroupName { get; set; }
        public string TableName { get; set; }
        public bool Protected { get; set; }
        public string Package { get; set; }
    }

    public class InputDataCollection : IEnumerable
    {
        private readonly ArrayList _set = new ArrayList();
        public int Count => _set.Count;

        public void Add(InputData value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            _set.Add(value);
        }

        public void Clear()
        {
            _set.Clear();
        }

        public InputData this[int index] => (InputData)_set[index];

        public IEnumerator GetEnumerator()
        {
            return _set.GetEnumerator();
        }

        public void Load(string filename)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));
            if (File.Exists(filename))
            {
                // Contents are cleared only after the existence check, so a missing file leaves
                // earlier rows in place.
                Clear();
                var fs = File.OpenRead(filename);
                var b = new byte[fs.Length];
                fs.Read(b, 0, b.Length);
                var str = Encoding.UTF8.GetString(b);
                // Splitting on '\n' and later trimming '\r' handles both LF and CRLF line endings.
                var rows = str.Split('\n');

                // Rows without a semicolon, such as blank lines, are skipped. "Grp;Tbl;true;Pkg"
                // yields Protected = true; fields past the fourth are ignored. Fewer than four
                // fields throws IndexOutOfRangeException, and a third field other than true or
                // false (any case) throws FormatException. Rows before a bad row have already been
                // added.
                foreach (InputData item in rows.Where(row => row.IndexOf(";", StringComparison.Ordinal) > -1).Select(row => row.TrimEnd('\r', '\n').Split(';')).Select(values => new InputData()
                {
                    DictionaryItemGroupName = values[0],
                    TableName = values[1],
                    Protected = Convert.ToBoolean(values[2]),
                    Package = values[3]
                }))
                {
                    Add(item);
                }
            }
            else
            {
                throw new FileNotFoundException(filename);
            }
        }
    }
}
