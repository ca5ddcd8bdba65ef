// Stand-in for Android.Database.ICursor (Mono.Android) and the rows a content query answers (a MatrixCursor).
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    sealed class RowsCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<string[]> _rows;
        int _position = -1;

        internal RowsCursor(string[] columns, List<string[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public int Count => _rows.Count;
        public bool MoveToFirst() => (_position = 0) < _rows.Count;
        public bool MoveToNext() => ++_position < _rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            var i = GetColumnIndex(columnName);
            return i >= 0 ? i : throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
        }

        /// <summary>
        /// Reading before MoveToFirst or past the end throws ArgumentOutOfRangeException here,
        /// where Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => _rows[_position][columnIndex];
        public void Close() { }
    }
}
