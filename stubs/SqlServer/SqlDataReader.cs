// Stand-in for SQL Server's System.Data.SqlClient (see SqlConnection.cs): a reader over MariaDB's
// rows that converts values the way the parts read them (COUNT as Int32, GUIDs from text, blobs as
// streams, column names in any case).
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : DbDataReader
    {
        private readonly MySqlDataReader inner;
        private Action onClose;

        internal SqlDataReader(MySqlDataReader inner, Action onClose)
        {
            this.inner = inner;
            this.onClose = onClose;
        }

        public override void Close()
        {
            if (inner.IsClosed) return;
            inner.Close();
            var pending = onClose;
            onClose = null;
            pending?.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                inner.Dispose();
            }
            base.Dispose(disposing);
        }

        public override int GetOrdinal(string name)
        {
            for (var i = 0; i < inner.FieldCount; i++)
                if (inner.GetName(i) == name) return i;
            for (var i = 0; i < inner.FieldCount; i++)
                if (string.Equals(inner.GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }

        /// <summary>
        /// SqlClient's GetString throws InvalidCastException when the column is not text and
        /// SqlNullValueException on a null; this one turns any value into text with the invariant
        /// culture, so a number gives its digits and DBNull gives an empty string.
        /// </summary>
        public override string GetString(int ordinal)
        {
            var value = GetValue(ordinal);
            return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// SqlClient reads a Guid only from a uniqueidentifier column; here a Guid value, a 16-byte
        /// array or any text Guid.Parse accepts will do, and other text throws FormatException.
        /// </summary>
        public override Guid GetGuid(int ordinal)
        {
            var value = GetValue(ordinal);
            if (value is Guid guid) return guid;
            if (value is byte[] bytes && bytes.Length == 16) return new Guid(bytes);
            return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Unlike SqlClient's, this wraps the whole value in a read-only MemoryStream at once, and
        /// a value that is not a byte array throws InvalidCastException.
        /// </summary>
        public override Stream GetStream(int ordinal) => new MemoryStream((byte[])GetValue(ordinal), false);

        /// <summary>
        /// SqlClient's typed getters do no conversion and throw InvalidCastException on another
        /// column type; these convert with the invariant culture, so a 64-bit COUNT reads through
        /// GetInt32, while a value too big for the type throws OverflowException.
        /// </summary>
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override int GetValues(object[] values) => inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override Task<bool> IsDBNullAsync(int ordinal, CancellationToken cancellationToken) => inner.IsDBNullAsync(ordinal, cancellationToken);
        public override bool NextResult() => inner.NextResult();
        public override bool Read() => inner.Read();
        public override Task<bool> ReadAsync(CancellationToken cancellationToken) => inner.ReadAsync(cancellationToken);
    }
}
