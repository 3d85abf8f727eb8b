// Stand-in for the persistence framework, which can't be had: it maps objects to the tables named
// after their classes in a PostgreSQL database, through Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Npgsql;
using NullableTypes;
using GALRENO.Persistence.QueryObjects;

namespace GALRENO.Persistence
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DatabaseRulesAttribute : Attribute
	{
		public int MaxLength;
	}

	public class TrueFalseCharField
	{
		private readonly bool value;

		public TrueFalseCharField(string text)
		{
			value = string.Equals(text, "T", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString() { return value ? "T" : "F"; }
	}

	public static class SqlFormatter
	{
		public static string EscapeApostrophes(string value) { return value.Replace("'", "''"); }

		public static string WrapStringWithApostrophes(string value) { return "'" + value + "'"; }
	}

	public class PersistenceSession : IDisposable
	{
		private readonly NpgsqlConnection connection;
		private NpgsqlTransaction transaction;

		/// <summary>
		/// Connects to the database databaseID on the server that PGHOST, PGPORT and PGUSER name.
		/// </summary>
		public PersistenceSession(string databaseID)
		{
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
			builder.Host = Environment.GetEnvironmentVariable("PGHOST");
			builder.Username = Environment.GetEnvironmentVariable("PGUSER");
			builder.Database = databaseID;
			string port = Environment.GetEnvironmentVariable("PGPORT");
			if (!string.IsNullOrEmpty(port)) builder.Port = int.Parse(port);
			connection = new NpgsqlConnection(builder.ConnectionString);
			connection.Open();
		}

		public void BeginTransaction() { transaction = connection.BeginTransaction(); }

		public void CommitTransaction() { transaction.Commit(); transaction = null; }

		public void RollbackTransaction() { transaction.Rollback(); transaction = null; }

		internal NpgsqlCommand Command(string sql) { return new NpgsqlCommand(sql, connection, transaction); }

		/// <summary>
		/// Writes one row to the table named after the object's class: each column's value is read
		/// from the field or property of the same name, in any case.
		/// </summary>
		public void InsertObject(object obj)
		{
			Type type = obj.GetType();
			List<string> columns = new List<string>();
			using (NpgsqlCommand query = Command("SELECT column_name FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = @table ORDER BY ordinal_position"))
			{
				query.Parameters.AddWithValue("table", type.Name.ToLowerInvariant());
				using (NpgsqlDataReader reader = query.ExecuteReader())
				{
					while (reader.Read()) columns.Add(reader.GetString(0));
				}
			}
			using (NpgsqlCommand insert = Command("INSERT INTO " + type.Name + " (" + string.Join(", ", columns) + ") VALUES (@p" + string.Join(", @p", columns) + ")"))
			{
				foreach (string column in columns)
				{
					MemberInfo member = Member(type, column);
					if (member == null) throw new InvalidOperationException(type.Name + " has no member for column " + column);
					object value = member is FieldInfo ? ((FieldInfo) member).GetValue(obj) : ((PropertyInfo) member).GetValue(obj, BindingFlags.DoNotWrapExceptions, null, null, null);
					if (value is NullableDecimal) value = ((NullableDecimal) value).DbValue;
					if (value is NullableDateTime) value = ((NullableDateTime) value).DbValue;
					if (value is TrueFalseCharField) value = value.ToString();
					insert.Parameters.AddWithValue("p" + column, value ?? DBNull.Value);
				}
				insert.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Builds at most max objects of the given type from the statement's rows, setting each
		/// member that has a column.
		/// </summary>
		public ArrayList RetrieveObjectList(SelectStatement statement, Type type, int max)
		{
			ArrayList list = new ArrayList();
			using (NpgsqlCommand command = Command(statement.Sql))
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				while (list.Count < max && reader.Read())
				{
					object obj = Activator.CreateInstance(type);
					for (int i = 0; i < reader.FieldCount; i++)
					{
						SetMember(obj, reader.GetName(i), reader.GetValue(i));
					}
					list.Add(obj);
				}
			}
			return list;
		}

		public void RetrieveAllChildObjectReferences(object obj, Type type)
		{
			// An SAPApplication holds no child object references, so there is nothing to load.
		}

		/// <summary>
		/// Sets the field or writable property of that name, in any case, to a database value.
		/// </summary>
		internal static void SetMember(object obj, string name, object value)
		{
			MemberInfo member = Member(obj.GetType(), name);
			Type type = member is FieldInfo ? ((FieldInfo) member).FieldType : member is PropertyInfo && ((PropertyInfo) member).CanWrite ? ((PropertyInfo) member).PropertyType : null;
			if (type == null) return;
			if (value == DBNull.Value) value = type.IsValueType ? Activator.CreateInstance(type) : null;
			else if (type == typeof(TrueFalseCharField)) value = new TrueFalseCharField((string) value);
			else if (type == typeof(NullableDecimal)) value = (NullableDecimal) (decimal) value;
			else if (type == typeof(NullableDateTime)) value = (NullableDateTime) (DateTime) value;
			if (member is FieldInfo) ((FieldInfo) member).SetValue(obj, value);
			else ((PropertyInfo) member).SetValue(obj, value, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		private static MemberInfo Member(Type type, string name)
		{
			MemberInfo[] found = type.GetMember(name, MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			return found.Length > 0 ? found[0] : null;
		}

		public void Dispose()
		{
			if (transaction != null) transaction.Dispose();
			connection.Dispose();
		}
	}
}

namespace GALRENO.Persistence.QueryObjects
{
	public enum ValueComparisonOperator
	{
		EqualTo
	}

	public class SelectStatement
	{
		internal readonly string Sql;

		internal SelectStatement(string sql) { Sql = sql; }
	}

	public static class SelectStatementBuilder
	{
		/// <summary>
		/// The value stands in the SQL as the caller gave it, so the caller escapes and quotes it.
		/// </summary>
		public static SelectStatement BuildStatementWithNewBasicPredicate(Type type, string column, ValueComparisonOperator comparison, string value)
		{
			// EqualTo is the only comparison there is.
			return new SelectStatement("SELECT * FROM " + type.Name + " WHERE " + column + " = " + value);
		}
	}
}
