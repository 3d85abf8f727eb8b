// Stand-in for the central services framework, which can't be had: key generation, the
// application log and the audit trail write to PostgreSQL through the caller's PersistenceSession.
// Sign-in is not rebuilt: AuthenticationCredentials is a plain holder that the caller fills.
using System;
using GALRENO.Persistence;
using GALRENO.CentralServices.SC;

namespace GALRENO.CentralServices
{
	public static class PrimaryKeyGenerator
	{
		/// <summary>
		/// Sets each generated key of the object's table to its prefix and next number, and moves
		/// the number on. The update locks the key rows until the session's transaction ends.
		/// </summary>
		public static void PopulatePrimaryKeyValues(object obj, PersistenceSession session, UniformUser user)
		{
			using (Npgsql.NpgsqlCommand command = session.Command("UPDATE PrimaryKey SET NextNumber = NextNumber + 1 WHERE TableName = @table RETURNING ColumnName, Prefix || (NextNumber - 1)"))
			{
				command.Parameters.AddWithValue("table", obj.GetType().Name);
				using (Npgsql.NpgsqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read()) PersistenceSession.SetMember(obj, reader.GetString(0), reader.GetString(1));
				}
			}
		}
	}
}

namespace GALRENO.CentralServices.CN
{
	public interface IAuditable
	{
		string EntityName { get; }
		string ReferenceValue { get; }
		string UniqueIdentifier { get; }
	}

	public interface IGeneratesApplicationLog
	{
		ApplicationLogItem GetApplicationLogItem();
		ApplicationPropertyLink GetApplicationPropertyLink();
	}

	public class ApplicationLogItem
	{
		public string KeyVal;
		public string RefVal;
		public string Details;
		public string Description;
		public string Status;
		public DateTime CreatedDate;
		public string SysID;
		public string Subsys;
	}

	public class ApplicationPropertyLink
	{
	}

	public enum AuditActionType
	{
		Create
	}

	public static class ApplicationLogManager
	{
		public static void GenerateApplicationLog(IGeneratesApplicationLog source, bool newApplication, PersistenceSession session)
		{
			session.InsertObject(source.GetApplicationLogItem());
		}
	}

	public static class AuditManager
	{
		public static void SaveAuditRecord(IAuditable auditable, string screenName, string userName, AuditActionType action, PersistenceSession session)
		{
			AuditRecord record = new AuditRecord();
			record.EntityName = auditable.EntityName;
			record.ReferenceValue = auditable.ReferenceValue;
			record.UniqueIdentifier = auditable.UniqueIdentifier;
			record.ScreenName = screenName;
			record.UserName = userName;
			record.Action = action.ToString();
			record.AuditDate = DateTime.Now;
			session.InsertObject(record);
		}
	}

	/// <summary>
	/// One row of the AuditRecord table.
	/// </summary>
	internal class AuditRecord
	{
		public string EntityName;
		public string ReferenceValue;
		public string UniqueIdentifier;
		public string ScreenName;
		public string UserName;
		public string Action;
		public DateTime AuditDate;
	}
}

namespace GALRENO.CentralServices.SC
{
	public class UniformUser
	{
		public string Name;
	}
}

namespace GALRENO.CentralServices.SC.Authentication
{
	public class AuthenticationCredentials
	{
		public string DatabaseID;
		public UniformUser CurrentUniformUser;
	}
}
