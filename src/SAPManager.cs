/*
 * Stores and retrieves submissions through a persistence session held for the manager's lifetime.
 * Lookups by SUBID or APPNO validate the key, run a single-predicate query and return the first
 * match with its child references loaded, or null. CreateSAPApplication checks field lengths,
 * stamps keys and status, inserts the row, writes the application log and audit record, and
 * commits all of it in one transaction. It rolls back on a length failure or an exception, and
 * Dispose releases the session.
 */
using System;
using System.Collections;
using GALRENO.Modules.Domain;
using GALRENO.Persistence;
using GALRENO.Persistence.QueryObjects;
using GALRENO.CentralServices;
using GALRENO.CentralServices.CN;
using GALRENO.CentralServices.SC;
using GALRENO.CentralServices.SC.Authentication;
using GALRENO.UniformAppServices;
using GALRENO.UniformAppServices.LogService;
using System.Xml.Serialization;


namespace GALRENO.Modules.SAP
{
	/// <summary>
	/// This class is responsible for managing all aspects of the SAP
	/// and it's integration with the Submit-a-Plan facility
	/// </summary>
	public class SAPManager : IDisposable
	{
		/// <summary>
		/// Set after the first InternalDispose, so later calls do nothing.
		/// </summary>
		private bool disposed = false;

		private PersistenceSession mySession;
		private AuthenticationCredentials myAuthenticationCredentials;

		/// <summary>
		/// Screen name written on audit records; callers may change it through ScreenName before
		/// creating.
		/// </summary>
		private string myScreenName = "UNISAP";

		public string ScreenName
		{
			get
			{
				return myScreenName;
			}
			set
			{
				myScreenName = value;
			}
		}

		[CLSCompliant(false)]
		public SAPManager(AuthenticationCredentials authenticationCredentials)
		{
			myAuthenticationCredentials = authenticationCredentials;
			// This constructor opens its own session on the database named in the credentials.
			mySession = new PersistenceSession(myAuthenticationCredentials.DatabaseID);
		}

		[CLSCompliant(false)]
		public SAPManager(PersistenceSession session, AuthenticationCredentials authenticationCredentials)
		{
			myAuthenticationCredentials = authenticationCredentials;
			// Dispose still disposes the supplied session, so the manager takes ownership of it.
			mySession = session;
		}

		/// <summary>
		/// Use this method to retrieve an existing SAPApplication (in the Uniform database). 
		/// </summary>
		/// <param name="referenceValue">The reference value of the SAPApplication (e.g. BC05/123).</param>
		/// <returns>SAPApplication</returns>
		public SAPApplication GetSAPApplicationBySubID(string referenceValue)
		{			
			if (StringUtils.StringIsNullOrEmpty(referenceValue))
			{
				throw new ArgumentException("No Reference Value was specified.  Application retrieval cancelled.", "referenceValue");
			}
			
			// Mirrors the 20-character limit declared on SubID and APPNO.
			if (referenceValue.Length > 20)
			{
				throw new ArgumentException("Reference Value has a a maximum length of 20 characters.", "referenceValue");
			}

			SAPApplication[] retrievedApps = getSAPApplications("SUBID", referenceValue);

			if (retrievedApps.Length > 0)
			{
				// Only the first match is returned and has its child references loaded; any
				// further matches are ignored.
				mySession.RetrieveAllChildObjectReferences(retrievedApps[0], typeof(SAPApplication));
				return retrievedApps[0];
			}

			// no SAPApplication found 
			return null;
		}
		public SAPApplication GetSAPApplicationByAppNo(string referenceValue)
		{			
			if (StringUtils.StringIsNullOrEmpty(referenceValue))
			{
				throw new ArgumentException("No Reference Value was specified.  Application retrieval cancelled.", "referenceValue");
			}
			
			if (referenceValue.Length > 20)
			{
				throw new ArgumentException("Reference Value has a a maximum length of 20 characters.", "referenceValue");
			}

			SAPApplication[] retrievedApps = getSAPApplications("APPNO", referenceValue);

			if (retrievedApps.Length > 0)
			{
				mySession.RetrieveAllChildObjectReferences(retrievedApps[0], typeof(SAPApplication));
				return retrievedApps[0];
			}

			// no SAPApplication found 
			return null;
		}


		/// <summary>
		/// Creates a SAPApplication within the Uniform database.
		/// </summary>
		public string CreateSAPApplication(SAPApplication newSAPAppl)
		{
			if (newSAPAppl == null)
			{
				throw new ArgumentNullException("newSAPAppl");
			}

			// wrap the following update actions in a transaction
			mySession.BeginTransaction();
			try
			{
				//First of all need to check length of string fields
				string message = newSAPAppl.CheckFieldLengths();
                // An empty message means every field fits. Any other message is logged as a
                // warning and the transaction is rolled back.
                if (message == String.Empty)
                {
                    // Must come before the insert, because it fills the keys and sets status NEW,
                    // which the log item then copies.
                    populateSAPApplicationValuesForInsert(newSAPAppl);

                    mySession.InsertObject(newSAPAppl);

                    // generate application log item
                    ApplicationLogManager.GenerateApplicationLog(newSAPAppl, true, mySession);

                    // audit the creation of the new object
                    AuditManager.SaveAuditRecord(newSAPAppl, myScreenName, myAuthenticationCredentials.CurrentUniformUser.Name, AuditActionType.Create, mySession);

                    // commit the transaction
                    mySession.CommitTransaction();

                    LogService.ProcessScopedLog.Info("A new BC Submit-A-Plan application (REFVAL: " + newSAPAppl.APPNO + " has been created");

                    // Callers get APPNO on success and an empty string when the field-length check
                    // failed.
                    return newSAPAppl.APPNO;
                }
                else
                {
                    LogService.ProcessScopedLog.Warn("One or more fields exceeded their field limits:\n" + message);
                    mySession.RollbackTransaction();
                    return string.Empty;
                }
			}
			catch(Exception e)
			{
				LogService.ProcessScopedLog.Error(e.Message);
				// There was a problem, roll everything back
				mySession.RollbackTransaction();
				// Rethrown after the rollback, keeping the original stack trace.
				throw;
			}
		}

		#region UTILITY METHODS

		private SAPApplication[] getSAPApplications(string keyField, string keyValue)
		{
			if (keyField == null)
			{
				throw new ArgumentNullException("keyField");
			}

			if (keyValue == null)
			{
				throw new ArgumentNullException("keyValue");
			}

			// Apostrophes are escaped before the value is wrapped in quotes, so the wrapping
			// quotes themselves stay unescaped in the predicate.
			keyValue = SqlFormatter.EscapeApostrophes(keyValue);

			// retrieve the SAPApplication for this sub id
			SelectStatement selectStatement = SelectStatementBuilder.BuildStatementWithNewBasicPredicate(
				typeof(SAPApplication), 
				keyField, 
				ValueComparisonOperator.EqualTo, 
				SqlFormatter.WrapStringWithApostrophes(keyValue));

			ArrayList sapApplList = mySession.RetrieveObjectList(selectStatement, typeof(SAPApplication), 200);
			return (SAPApplication[]) sapApplList.ToArray(typeof (SAPApplication));
		}

		private void populateSAPApplicationValuesForInsert(SAPApplication newSAPAppl)
		{
			newSAPAppl.populateSAPApplicationValuesForInsert(mySession, myAuthenticationCredentials);			
		}

		#endregion

		#region IDisposable Members

		~SAPManager()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			InternalDispose(true);
			// Nothing is left for the finalizer after an explicit dispose.
			GC.SuppressFinalize(this);
		}
		protected void InternalDispose(bool disposing)
		{
			if (!disposed)
			{
				// On the finalizer path the session is left alone, because managed objects may
				// already have been finalized.
				if (disposing) 
				{
					//Managed clean up.
					mySession.Dispose();
				}			
			}
			disposed = true;
		}
		#endregion
	}
}
