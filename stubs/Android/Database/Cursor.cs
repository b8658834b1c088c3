// Stand-in for Android.Database ICursor and MatrixCursor (Mono.Android): rows held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int ColumnCount { get; }
        int Position { get; }
        bool IsClosed { get; }
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetColumnName(int columnIndex);
        string[] GetColumnNames();
        bool MoveToPosition(int position);
        bool MoveToFirst();
        bool MoveToLast();
        bool MoveToNext();
        bool MoveToPrevious();
        bool IsNull(int columnIndex);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        double GetDouble(int columnIndex);
        void Close();
    }

    // A cursor over rows given in memory (also what RawQuery and the content resolver return).
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new List<object[]>();
        int position = -1;

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames ?? new string[0];
        }

        public void AddRow(IEnumerable columnValues)
        {
            var row = new object[columns.Length];
            int i = 0;
            foreach (var v in columnValues)
            {
                if (i == row.Length)
                {
                    throw new ArgumentException("more values than columns");
                }
                row[i++] = v;
            }
            rows.Add(row);
        }

        public int Count { get { return rows.Count; } }
        public int ColumnCount { get { return columns.Length; } }
        public int Position { get { return position; } }
        public bool IsClosed { get; private set; }

        public int GetColumnIndex(string columnName)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                if (string.Equals(columns[i], columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            int i = GetColumnIndex(columnName);
            if (i < 0)
            {
                throw new ArgumentException("column '" + columnName + "' does not exist");
            }
            return i;
        }

        public string GetColumnName(int columnIndex) { return columns[columnIndex]; }
        public string[] GetColumnNames() { return (string[])columns.Clone(); }

        public bool MoveToPosition(int position)
        {
            this.position = Math.Clamp(position, -1, rows.Count);
            return this.position >= 0 && this.position < rows.Count;
        }

        public bool MoveToFirst() { return MoveToPosition(0); }
        public bool MoveToLast() { return MoveToPosition(rows.Count - 1); }
        public bool MoveToNext() { return MoveToPosition(position + 1); }
        public bool MoveToPrevious() { return MoveToPosition(position - 1); }

        object Value(int columnIndex)
        {
            // Android throws CursorIndexOutOfBoundsException here, with the same message.
            if (position < 0 || position >= rows.Count)
            {
                throw new IndexOutOfRangeException("Index " + position + " requested, with a size of " + rows.Count);
            }
            var v = rows[position][columnIndex];
            return v is DBNull ? null : v;
        }

        public bool IsNull(int columnIndex) { return Value(columnIndex) == null; }

        public string GetString(int columnIndex)
        {
            var v = Value(columnIndex);
            if (v is byte[] b)
            {
                return System.Text.Encoding.UTF8.GetString(b);
            }
            return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public long GetLong(int columnIndex)
        {
            var v = Value(columnIndex);
            if (v == null)
            {
                return 0;
            }
            // Android's MatrixCursor parses text with Long.parseLong and throws on text that is
            // not a number; this stub parses it as a double and truncates, so "12.9" gives 12 and
            // "abc" gives 0.
            if (v is string s)
            {
                // as SQLite: the leading number of the text, else 0
                double d;
                return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : 0;
            }
            return Convert.ToInt64(v, CultureInfo.InvariantCulture);
        }

        public int GetInt(int columnIndex) { return unchecked((int)GetLong(columnIndex)); }

        public double GetDouble(int columnIndex)
        {
            var v = Value(columnIndex);
            if (v == null)
            {
                return 0;
            }
            // Android's MatrixCursor throws on text that is not a number; here such text gives 0.
            if (v is string s)
            {
                double d;
                return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
            return Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            IsClosed = true;
        }

        protected override void Dispose(bool disposing)
        {
            IsClosed = true;
            base.Dispose(disposing);
        }
    }
}
