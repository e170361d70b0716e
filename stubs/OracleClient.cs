// Stand-in for System.Data.OracleClient, whose Oracle client library and Oracle server cannot be had
// here: the types and members that PatSearch calls, handing its SQL on, unchanged, to PostgreSQL
// through Npgsql. Column names come back in upper case, as Oracle reports them; parameter values go
// untyped, so the server converts them as Oracle would; a text column with no length has size 0.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.OracleClient
{
	public class OracleConnection
	{
		private NpgsqlConnection connection;

		// Oracle's "Data Source=host[:port]/database;User Id=user;Password=password".
		public OracleConnection(string connectionString)
		{
			var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
			string[] source = ((string)given["Data Source"]).Split('/');
			string[] host = source[0].Split(':');
			var npgsql = new NpgsqlConnectionStringBuilder { Host = host[0], Database = source[1],
				Username = (string)given["User Id"], Password = (string)given["Password"] };
			if (host.Length > 1)
				npgsql.Port = int.Parse(host[1]);
			connection = new NpgsqlConnection(npgsql.ConnectionString);
		}

		public void Open() { connection.Open(); }

		public void Close() { connection.Close(); }

		/// <summary>
		/// In the stub, Parameters is a plain List of OracleParameter. The real OracleCommand has
		/// an OracleParameterCollection there, with Add overloads that take a name and an
		/// OracleType.
		/// </summary>
		public OracleCommand CreateCommand() { return new OracleCommand(connection.CreateCommand()); }
	}

	public class OracleCommand
	{
		private NpgsqlCommand command;

		internal OracleCommand(NpgsqlCommand command) { this.command = command; }

		public string CommandText { get; set; }

		public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

		public OracleDataReader ExecuteReader()
		{
			command.CommandText = CommandText;
			foreach (OracleParameter parameter in Parameters)
				command.Parameters.Add(new NpgsqlParameter(parameter.Name, NpgsqlDbType.Unknown) { Value = parameter.Value });
			return new OracleDataReader(command.ExecuteReader());
		}
	}

	public class OracleParameter
	{
		internal string Name;
		internal object Value;

		public OracleParameter(string name, object value) { Name = name; Value = value; }
	}

	public class OracleDataReader
	{
		private NpgsqlDataReader reader;

		internal OracleDataReader(NpgsqlDataReader reader) { this.reader = reader; }

		public bool HasRows { get { return reader.HasRows; } }

		public int FieldCount { get { return reader.FieldCount; } }

		public bool Read() { return reader.Read(); }

		public void Close() { reader.Close(); }

		public string GetName(int i) { return reader.GetName(i).ToUpperInvariant(); }

		public DataTable GetSchemaTable()
		{
			DataTable schema = reader.GetSchemaTable();
			foreach (DataRow row in schema.Rows)
			{
				row["ColumnName"] = ((string)row["ColumnName"]).ToUpperInvariant();
				if (row["ColumnSize"] is DBNull || (int)row["ColumnSize"] < 0)
					row["ColumnSize"] = 0;
			}
			return schema;
		}

		public OracleString GetOracleString(int i)
		{
			return reader.IsDBNull(i) ? new OracleString() : new OracleString(reader.GetString(i));
		}

		public OracleNumber GetOracleNumber(int i)
		{
			return reader.IsDBNull(i) ? new OracleNumber { IsNull = true } : new OracleNumber { Value = reader.GetDecimal(i) };
		}

		public OracleDateTime GetOracleDateTime(int i)
		{
			return reader.IsDBNull(i) ? new OracleDateTime() : new OracleDateTime(reader.GetDateTime(i));
		}
	}

	public struct OracleString
	{
		private string value;

		public OracleString(string value) { this.value = value; }

		public bool IsNull { get { return value == null; } }

		public override string ToString() { return value ?? ""; }

		public static explicit operator OracleString(string value) { return new OracleString(value); }
	}

	public struct OracleNumber
	{
		public bool IsNull { get; internal set; }

		public decimal Value { get; internal set; }

		public override string ToString() { return Value.ToString(CultureInfo.InvariantCulture); }
	}

	public struct OracleDateTime
	{
		private DateTime? value;

		public OracleDateTime(DateTime value) { this.value = value; }

		public bool IsNull { get { return value == null; } }

		public int Year { get { return value.Value.Year; } }

		public int Month { get { return value.Value.Month; } }

		public int Day { get { return value.Value.Day; } }
	}
}
