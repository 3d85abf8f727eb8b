/*
 * Holds one building-control submission read from an incoming XML document and prepares it for
 * storage. CreateFromXML renames the known root elements to DGSAP, deserializes the document and
 * records the document type in APPLICATION_TYPE. populateSAPApplicationValuesForInsert then stamps
 * keys, receipt time and status before the manager inserts the object. Raw yes/no and cost values
 * arrive as strings in the xml-prefixed fields and are exposed through typed properties, while
 * name and address properties are rebuilt from their parts on every read. Optional text properties
 * go through SetWithDefault, which substitutes a default for null and trims and length-checks
 * strings, throwing when a limit is exceeded.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using NullableTypes;

using GALRENO.Persistence;

using GALRENO.CentralServices;
using GALRENO.CentralServices.SC;
using GALRENO.CentralServices.SC.Authentication;
using CN = GALRENO.CentralServices.CN;

using GALRENO.Modules.Domain;

using GALRENO.UniformAppServices;
using GALRENO.UniformAppServices.LogService;

namespace GALRENO.Modules.SAP
{
	/// <summary>
	/// Every incoming variant is renamed to this root element before deserialization. The class
	/// also supplies its own application log item and audit identity.
	/// </summary>
	[XmlRoot("DGSAP")]
	public class SAPApplication : DomainObject, CN.IAuditable, CN.IGeneratesApplicationLog
	{
		/// <summary>
		/// SubID and APPNO are the two keys the manager queries on, and the log item and audit
		/// identity reuse them.
		/// </summary>
		[DatabaseRules(MaxLength = 20)]
		public string SubID;
		[DatabaseRules(MaxLength = 20)]
		public string APPNO;

		[DatabaseRules(MaxLength = 60)]
		public string APP_TITLE;
		[DatabaseRules(MaxLength = 60)]
		public string APP_FORENAME;
		[DatabaseRules(MaxLength = 60)]
		public string APP_SURNAME;
		
		[DatabaseRules(MaxLength = 100)]
		public string APP_ADD1;
		[DatabaseRules(MaxLength = 100)]
		public string APP_ADD2;
		[DatabaseRules(MaxLength = 100)]
		public string APP_ADD3;
		[DatabaseRules(MaxLength = 100)]
		public string APP_ADD4;
		[DatabaseRules(MaxLength = 8)]
		public string APP_POSTCODE;
		
		[DatabaseRules(MaxLength = 30)]
		public string APP_TEL;
		[DatabaseRules(MaxLength = 30)]
		public string APP_FAX;
		
		[DatabaseRules(MaxLength = 100)]
		public string APP_EMAIL;
		
		[DatabaseRules(MaxLength = 60)]
		public string AGE_TITLE;
		[DatabaseRules(MaxLength = 60)]
		public string AGE_FORENAME;
		[DatabaseRules(MaxLength = 60)]
		public string AGE_SURNAME;

		[DatabaseRules(MaxLength = 100)]
		public string AGE_ADD1;
		[DatabaseRules(MaxLength = 100)]
		public string AGE_ADD2;
		[DatabaseRules(MaxLength = 100)]
		public string AGE_ADD3;
		[DatabaseRules(MaxLength = 100)]
		public string AGE_ADD4;
		[DatabaseRules(MaxLength = 8)]
		public string AGE_POSTCODE;

		[DatabaseRules(MaxLength = 30)]
		public string AGE_TEL;
		[DatabaseRules(MaxLength = 30)]
		public string AGE_FAX;
		
		[DatabaseRules(MaxLength = 100)]
		public string AGE_EMAIL;

		[DatabaseRules(MaxLength = 100)]
		public string LOC_ADD1;
		[DatabaseRules(MaxLength = 100)]
		public string LOC_ADD2;
		[DatabaseRules(MaxLength = 100)]
		public string LOC_ADD3;
		[DatabaseRules(MaxLength = 100)]
		public string LOC_ADD4;
		[DatabaseRules(MaxLength = 8)]
		public string LOC_POSTCODE;

		[DatabaseRules(MaxLength = 30)]
		public string LOC_TEL;
		[DatabaseRules(MaxLength = 30)]
		public string LOC_FAX;
		[DatabaseRules(MaxLength = 100)]
		public string LOC_EMAIL;

		[DatabaseRules(MaxLength = 2000)]
		public string WORK_DESC;

		/// <summary>
		/// Backing value for USE when the application type is not RC; PRESENT_USE plays that role
		/// for RC.
		/// </summary>
		private string m_use;
		public string PRESENT_USE;

		/// <summary>
		/// Serialized raw text behind LANTAC; the typed property is XmlIgnore, so only this string
		/// travels in XML.
		/// </summary>
		[XmlElement("LANTAC")]
		public string xmlLANTAC;
		[XmlElement("FIREACT")]
		public string xmlFIREACT;
		[XmlElement("CONSENT")]
		public string xmlCONSENT;
		/// <summary>
		/// Raw cost text, which may carry a pound sign and thousands separators that EST_COST
		/// strips.
		/// </summary>
		[XmlElement("EST_COST")]
		public string xmlESTCOST;

		private string m_addinfo;

		[XmlElement("NEW_BUILDING")]
		public string xmlNEW_BUILDING;

		public DateTime DATETIMERECEIVED;
		[DatabaseRules(MaxLength = 6)]
		public string BCSPSTAT;
		public NullableDecimal NUMBER_STOREYS;
		public NullableDateTime COMMENCEMENT_DATE;
		public NullableDateTime WORK_DATE;

		
		/// <summary>
		/// XmlSerializer neither writes nor reads private fields, so these values travel through
		/// their public wrapper properties.
		/// </summary>
		private string m_previousUse;

		private string m_servicesWater;
		private string m_servicesFoul;
		private string m_servicesSurface;

		[XmlElement("PLANNING_PERMISSION")]
		public string xmlPLANNING_PERMISSION;
		private string m_planningNumber;
		
		private string m_glazingType;
		private string m_glazingGap;
		private string m_glazingGapGas;
		/// <summary>
		/// Set from the numeric document type in CreateFromXML, for example 3 becomes "RC"; USE
		/// branches on it.
		/// </summary>
		public string APPLICATION_TYPE;

		public string SAP = "SAP";


		/// <summary>
		/// Rebuilt from its parts on every read. The empty setter only lets XmlSerializer treat the
		/// property as read/write, so any incoming value is dropped.
		/// </summary>
		public string APP_NAME 
		{

			get
			{
				// Null parts concatenate as empty, so an unset name reads as two spaces. Example:
				// an empty title, a 20-character forename and a 40-character surname give
				// 1+20+1+40 = 62 characters and throw.
				string APP_NAME = APP_TITLE + " " + APP_FORENAME + " " + APP_SURNAME;
				if (APP_NAME.Length > 60)
				{
					throw (new Exception("Combined APP_NAME exceeds 60 characters"));
				}
				return APP_NAME;
			}
			set
			{
				//do nothing
			}
		}
		/// <summary>
		/// Joined from the applicant address lines and postcode; as with APP_NAME, the setter
		/// discards values.
		/// </summary>
		public string APP_ADDRESS
		{
			get
			{
				return formatAddress("APP_ADDRESS", APP_ADD1, APP_ADD2, APP_ADD3, APP_ADD4, APP_POSTCODE); 
			}
			set
			{
				//do nothing
			}
		}

		public string AGE_NAME
		{
			get
			{
				string AGE_NAME = AGE_TITLE + " " + AGE_FORENAME + " " + AGE_SURNAME;
				if (AGE_NAME.Length > 60)
				{
					throw (new Exception("Combined AGE_NAME exceeds 60 characters"));
				}
				return AGE_NAME;
			}
			set
			{
				//do nothing
			}
		}
		
		public string AGE_ADDRESS
		{
			get
			{
				return formatAddress("AGE_ADDRESS",AGE_ADD1,AGE_ADD2,AGE_ADD3,AGE_ADD4,AGE_POSTCODE);
			}
			set
			{
				//do nothing
			}
		}
		
		public string LOC_ADDRESS
		{
			get
			{
				return formatAddress("LOC_ADDRESS",LOC_ADD1,LOC_ADD2,LOC_ADD3,LOC_ADD4,LOC_POSTCODE);
			}
			set
			{
				//do nothing
			}
		}

		public string USE
		{
			get
			{
				string use;
				// RC reads PRESENT_USE and every other type reads m_use, though the setter always
				// writes m_use.
				if(APPLICATION_TYPE == "RC")
				{
					// Trimmed and capped at 60 characters; null becomes a single space. Example: "
					// Office  " reads as "Office".
					use = SetWithDefault("USE",PRESENT_USE," ",60).ToString();
				}
				else
				{
					use = SetWithDefault("USE",m_use," ",60).ToString();
				}
				return use;
			}
			set
			{
				this.m_use = value;
			}
		}
		
		[XmlIgnore]
		public TrueFalseCharField LANTAC
		{
			get
			{
				// A null raw value defaults to "F". The two-argument overload neither trims nor
				// length-checks, so an empty string is passed on unchanged.
				return new TrueFalseCharField(SetWithDefault(this.xmlLANTAC,"F").ToString());
			}
			set
			{
				this.xmlLANTAC = value.ToString();
			}
		}
		[XmlIgnore]
		public TrueFalseCharField FIREACT
		{
			get
			{
				return new TrueFalseCharField(SetWithDefault(this.xmlFIREACT,"F").ToString());
			}
			set
			{
				this.xmlFIREACT = value.ToString();
			}
		}
		[XmlIgnore]
		public TrueFalseCharField CONSENT
		{
			get
			{
				return new TrueFalseCharField(SetWithDefault(this.xmlCONSENT,"F").ToString());
			}
			set
			{
				this.xmlCONSENT = value.ToString();
			}
		}
		[XmlIgnore]
		public NullableDecimal EST_COST
		{
			get
			{
				// A missing or empty cost is null, as the other optional fields default.
				if (string.IsNullOrWhiteSpace(this.xmlESTCOST))
					return new NullableDecimal();
				// Pound signs and commas are removed before conversion, so "£1,250.50" yields
				// 1250.50. Any other non-numeric text makes Convert.ToDecimal throw, and parsing
				// follows the current culture.
				return (NullableDecimal) Convert.ToDecimal(this.xmlESTCOST.Replace("£","").Replace(",",""));
			}
			set
			{
				this.xmlESTCOST = value.ToString();
			}
		}


		public string ADD_INFO
		{
			get
			{
				// Same default and trimming as USE, but allows up to 2000 characters after
				// trimming.
				return SetWithDefault("ADD_INFO", this.m_addinfo," ",2000).ToString();
			}
			set
			{
				this.m_addinfo = value;
			}
		}

		[XmlIgnore]
		public TrueFalseCharField NEW_BUILDING
		{
			get
			{
				return new TrueFalseCharField(SetWithDefault(this.xmlNEW_BUILDING,"F").ToString());
			}
			set
			{
				this.xmlNEW_BUILDING = value.ToString();
			}
		}
		
		public string PREVIOUS_USE
		{
			get
			{
				return SetWithDefault("PREVIOUS_USE", this.m_previousUse," ",60).ToString();
			}
			set
			{
				this.m_previousUse = value;
			}
		}
		public string SERVICES_WATER
		{
			get
			{
				return SetWithDefault("SERVICES_WATER", this.m_servicesWater," ",60).ToString();
			}
			set
			{
				this.m_servicesWater = value;
			}
		}
		public string SERVICES_FOUL
		{
			get
			{
				return SetWithDefault("SERVICES_FOUL", this.m_servicesFoul," ",60).ToString();
			}
			set
			{
				this.m_servicesFoul = value;
			}
		}
		public string SERVICES_SURFACE_WATER
		{
			get
			{
				return SetWithDefault("SERVICES_SURFACE_WATER", this.m_servicesSurface," ",60).ToString();
			}
			set
			{
				this.m_servicesSurface = value;
			}
		}

		[XmlIgnore]
		public TrueFalseCharField PLANNING_PERMISSION
		{
			get
			{
				return new TrueFalseCharField(SetWithDefault(this.xmlPLANNING_PERMISSION,"F").ToString());
			}
			set
			{
				this.xmlPLANNING_PERMISSION = value.ToString();
			}
		}
		public string PLANNING_NUMBER
		{
			get
			{
				return SetWithDefault("PLANNING_NUMBER", this.m_planningNumber," ",20).ToString();
			}
			set
			{
				this.m_planningNumber = value;
			}
		}
		public string GLAZING_TYPE
		{
			get
			{
				// Unlike the other text properties, the glazing properties default to a word
				// rather than a space when unset.
				return SetWithDefault("GLAZING_TYPE", this.m_glazingType,"Single",60).ToString();
			}
			set
			{
				this.m_glazingType = value;
			}
		}
		public string GLAZING_GAP
		{
			get
			{
				return SetWithDefault("GLAZING_GAP", this.m_glazingGap,"None",60).ToString();
			}
			set
			{
				this.m_glazingGap = value;
			}
		}
		public string GLAZING_GAP_GAS
		{
			get
			{
				return SetWithDefault("GLAZING_GAP_GAS", this.m_glazingGapGas,"Air",60).ToString();
			}
			set
			{
				this.m_glazingGapGas = value;
			}
		}

		
		public static SAPApplication CreateFromXML(string xmlString, int numType)
		{	
			SAPDocumentType sapType = (SAPDocumentType) numType;
			SAPApplication myApp;
			try
			{
				// Each replacement matches both the opening and the closing tag, since both end in
				// the name followed by '>', turning every variant into the DGSAP root that XmlRoot
				// expects. An opening tag that carries attributes keeps its old name.
				xmlString = xmlString.Replace("DGSAPReplacementDoorsAndWindows1_0>","DGSAP>");
				xmlString = xmlString.Replace("DGSAPRegularisationCertificate1_0>","DGSAP>");
				xmlString = xmlString.Replace("DGSAPBuildingNotice1_0>","DGSAP>");
				xmlString = xmlString.Replace("DGSAPApplication1_0>","DGSAP>");
				XmlSerializer mySerial = new XmlSerializer(typeof (SAPApplication));
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				// A null resolver stops the reader from fetching external resources such as
				// referenced DTDs or entities.
				readerSettings.XmlResolver = null;
				myApp = (SAPApplication) mySerial.Deserialize(XmlReader.Create(new StringReader(xmlString), readerSettings));
				// Values outside 1 to 4 still cast, and ToString then gives the digits; for
				// example, 7 becomes "7".
				myApp.APPLICATION_TYPE = sapType.ToString();
			}
			catch(Exception e)
			{
				// Any failure, including a null xmlString, surfaces as a UniformException that
				// wraps the cause.
				throw (new UniformException("Unable to deserialize XML successfully",e));
			}
			return myApp;
		}


		/// <summary>
		/// The member names are the strings stored in APPLICATION_TYPE.
		/// </summary>
		private enum SAPDocumentType
		{
			FP = 1,
			BN = 2,
			RC = 3,
			RWD = 4
		}


		public void populateSAPApplicationValuesForInsert(PersistenceSession session, AuthenticationCredentials credentials)
		{
			// The central generator fills the key values using the current user before the receipt
			// time and status are stamped.
			CentralServices.PrimaryKeyGenerator.PopulatePrimaryKeyValues(this, session,	credentials.CurrentUniformUser);
			DATETIMERECEIVED = DateTime.Now;
			// GetApplicationLogItem copies this status, so this must run before the log item is
			// generated.
			BCSPSTAT = "NEW";
		}

		
		/// <summary>
		/// Joins the non-empty parts with CRLF, trimming each one. Example: "A ", null and "B" give
		/// "A\r\nB", which is 4 characters. A part made only of spaces passes the test and adds an
		/// empty line. The 240 limit applies to the joined text, line breaks included.
		/// </summary>
		private string formatAddress(string fieldName, params string[] addressPartsArray)
		{
			string addressString = string.Empty;
			if (addressPartsArray.Length > 0)
			{
				bool firstElement = true;

				foreach (string addressPart in addressPartsArray)
				{
					if (addressPart != null && addressPart.Length > 0)
					{
						if (firstElement)
						{
							addressString = addressPart.Trim();
							firstElement = false;
						}
						else
						{
							addressString += "\r\n" + addressPart.Trim();
						}
					}
				}
			}
			
			if (addressString.Length > 240)
			{
				throw new Exception(fieldName + " has exceeded 240 characters");
			}

			return addressString;
		}

		private static object SetWithDefault(object valObject, object defObject)
		{
			return SetWithDefault(null, valObject, defObject,0);
		}

		/// <summary>
		/// A Length of 0 skips both the trimming and the length check, and a non-string value is
		/// returned as is. An empty but non-null string is not replaced by the default.
		/// </summary>
		private static object SetWithDefault(string fieldName, object valObject, object defObject, int Length)
		{
			if (valObject == null) return defObject;

			if (valObject is string)
			{
				string s = (string) valObject;

				if (Length > 0)
				{
					s = s.Trim();

					if (s.Length > Length)
					{
						throw (new Exception(fieldName + " exceeds " + Length.ToString() + " characters"));
					}
				}

				return s;
			}

			return valObject;
		}

		#region IGeneratesApplicationLog Members

		[CLSCompliant(false)]
		public CN.ApplicationLogItem GetApplicationLogItem()
		{
			CN.ApplicationLogItem logItem = new CN.ApplicationLogItem();

			// The key and reference mirror UniqueIdentifier and ReferenceValue, so the log entry
			// and the audit record point at the same submission.
			logItem.KeyVal = this.SubID;
			logItem.RefVal = this.APPNO;
			logItem.Details = "SubmitAPlan Connector";
			logItem.Description = "BCSBPLAN";
			logItem.Status = this.BCSPSTAT;
			logItem.CreatedDate = DateTime.Now;
			logItem.SysID = "BC";
			logItem.Subsys = "BC";
			return logItem;
		}

		[CLSCompliant(false)]
		public CN.ApplicationPropertyLink GetApplicationPropertyLink()
		{
			// No property link is supplied for these submissions.
			return null;		
		}

		#endregion
		#region IAuditable Members
		public string EntityName
		{
			get
			{
				// The same name the log item uses as its description.
				return "BCSBPLAN";
			}
		}
		public string ReferenceValue
		{
			get
			{                
				return this.APPNO;
			}
		}
		public string UniqueIdentifier
		{
			get
			{
				return this.SubID;
			}
		}
		#endregion
	}
}
