// Stand-in for SQL Server's System.Data.SqlClient (see SqlConnection.cs): parameters kept as the
// callers give them and handed to MariaDB when a command runs.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter : DbParameter
    {
        private SqlDbType? sqlDbType;

        public SqlParameter() { }

        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SqlParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public SqlParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType)
        {
            Size = size;
        }

        /// <summary>
        /// SqlClient infers SqlDbType from Value and keeps it in step with DbType; here it is a
        /// separate field that reads NVarChar until it is set, whatever the Value.
        /// </summary>
        public SqlDbType SqlDbType
        {
            get => sqlDbType ?? SqlDbType.NVarChar;
            set => sqlDbType = value;
        }

        internal bool HasSqlDbType => sqlDbType.HasValue;

        /// <summary>The name without its @ prefix, as MariaDB's procedures name their parameters.</summary>
        internal string BareName => (ParameterName ?? string.Empty).TrimStart('@');

        /// <summary>
        /// Not tied to SqlDbType here: setting one leaves the other as it was.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => sqlDbType = null;

        /// <summary>
        /// An output value read back from MariaDB, typed as the parameter says, else as the
        /// procedure declares it (session variables come back as 64-bit numbers).
        /// </summary>
        internal void SetOutput(object value, string declaredType)
        {
            if (value == null || value is DBNull)
            {
                Value = DBNull.Value;
                return;
            }
            var type = HasSqlDbType ? SqlDbType.ToString().ToLowerInvariant() : declaredType;
            Value = type switch
            {
                "bigint" => Convert.ToInt64(value),
                "int" => Convert.ToInt32(value),
                "smallint" => Convert.ToInt16(value),
                "bit" => Convert.ToBoolean(value),
                _ => value
            };
        }
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        private readonly List<SqlParameter> items = new List<SqlParameter>();

        internal IReadOnlyList<SqlParameter> Items => items;

        public SqlParameter Add(SqlParameter parameter)
        {
            items.Add(parameter);
            return parameter;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size) => Add(new SqlParameter(parameterName, sqlDbType, size));

        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));

        /// <summary>Finds a parameter by name, with or without @, in any case.</summary>
        internal SqlParameter Find(string name)
        {
            var bare = name.TrimStart('@');
            return items.LastOrDefault(p => string.Equals(p.BareName, bare, StringComparison.OrdinalIgnoreCase));
        }

        public override int Count => items.Count;
        public override object SyncRoot => ((ICollection)items).SyncRoot;
        public override int Add(object value) { items.Add((SqlParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains((SqlParameter)value);
        public override bool Contains(string value) => Find(value) != null;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((SqlParameter)value);
        public override int IndexOf(string parameterName) => items.IndexOf(Find(parameterName));
        public override void Insert(int index, object value) => items.Insert(index, (SqlParameter)value);
        public override void Remove(object value) => items.Remove((SqlParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        /// <summary>
        /// A name not in the collection removes nothing here, where SqlClient's collection throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override void RemoveAt(string parameterName) => items.Remove(Find(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        /// <summary>
        /// A name not in the collection gives null here, where SqlClient's collection throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName) => Find(parameterName);
        protected override void SetParameter(int index, DbParameter value) => items[index] = (SqlParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (SqlParameter)value;
    }
}
