/*
 * Turns a connection string into typed driver options. The static constructor registers every
 * accepted key and its synonyms with the base options class. The instance constructor lets the
 * base parse the string, then ValidateConnectionString reads each key with a per-key default, maps
 * the enum-like ones through the static Validate helpers, enforces the parameter-mode and
 * database-name/server-DSN rules, and builds the server list. Callers read the results through
 * read-only properties, a bitmask test for work-arounds and a permission set built from these
 * options.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
	//*****************
	// PsqlConnectionOptions
	//*****************
	internal sealed class PsqlConnectionOptions : CommonConnectionOptions
	{
		/// <summary>
		/// Values that ValidateConnectionString passes to the converters when a key is absent; each
		/// Validate helper also compares its input against the matching string here and returns the
		/// default enum member directly on an exact match.
		/// </summary>
		internal sealed class Default {
			internal const string AlternateServers = "";
			internal const string DatabaseName = "";
			internal const string Encoding = "";
			internal const string Encrypt = "IfNeeded";
			internal const string Encryption = "Medium";
			internal const bool Enlist = true;
			internal const string Host = "";
			internal const string InitializationString = "";
			internal const bool LoadBalancing = false;
			internal const int Port = 1583;
			internal const string SchemaOptions = "0x00";
			internal const string ServerDSN = "DEMODATA";
			internal const string Timestamp = "DateTime";
			internal const string TimeType = "DateTime";
			internal const string PVTranslate = "Nothing";
			internal const int WorkArounds = 0;
		}

		/// <summary>
		/// Canonical key names registered in the static constructor; the synonyms added there
		/// resolve alternate spellings to these names.
		/// </summary>
		internal sealed class KeyName {
			internal const string AlternateServers = "alternate servers";
			internal const string DatabaseName = "database name";
			internal const string Encoding = "encoding";
			internal const string Encrypt = "encrypt";
			internal const string Encryption = "encryption";
			internal const string Enlist = "enlist";
			internal const string Host = "host";
			internal const string InitializationString = "initialization string";
			internal const string LoadBalancing = "load balancing";
			internal const string Port = "port";
			internal const string ServerDSN = "server dsn";
			internal const string Timestamp = "timestamp";
			internal const string TimeType = "Time Type";
			internal const string PVTranslate = "PVTranslate";
			internal const string WorkArounds = "work arounds";
		}

		internal const string footprint = "$Revision:   1.16.1.1  $";
		
		/// <summary>
		/// Element 0 is always the primary host and port; any further elements come from the
		/// "alternate servers" value, in the order written.
		/// </summary>
		private PsqlAlternateServer[] m_alternateServers;
		private string m_databaseName;
		private string m_encoding;
		private PsqlEncrypt m_encrypt;
		private PsqlEncryption m_encryption;
		private string m_initializationString;
		private bool m_loadBalancing;
		private bool m_enlist;
		private CommonParameterMode m_parmlist;
		private string m_serverDSN;
		private PsqlTimestampType m_timestamp;
		private PsqlTimeType m_timetype;
		private PsqlPVTranslate m_pvtranslate;
		private int m_workArounds;

		/// <summary>
		/// A static constructor runs before the first instance is created, so the key and synonym
		/// tables are filled before any connection string is parsed.
		/// </summary>
		static PsqlConnectionOptions()
		{
			s_defaultSchemaOptions = Default.SchemaOptions;
			AddKey(KeyName.AlternateServers);
			AddKey(KeyName.DatabaseName);
			AddKey(KeyName.Encoding);
			AddKey(KeyName.Encrypt);
			AddKey(KeyName.Encryption);
			AddKey(KeyName.Host);
			AddKey(KeyName.InitializationString);
			AddKey(KeyName.LoadBalancing);
			AddKey(KeyName.Port);
			AddKey(KeyName.ServerDSN);
			AddKey(KeyName.Timestamp);
			AddKey(KeyName.TimeType);
			AddKey(KeyName.PVTranslate);
			AddKey(KeyName.WorkArounds);

			// Several spellings lead to one canonical key, so "database", "dbq" and "databasename"
			// all set the database name, and "server", "servername" and "server name" all set the
			// host.
			AddSynonym("alternateservers", KeyName.AlternateServers);
			AddSynonym("server", KeyName.Host);
			AddSynonym("initializationstring", KeyName.InitializationString);
			AddSynonym("loadbalancing", KeyName.LoadBalancing);
			AddSynonym("serverdsn", KeyName.ServerDSN);
			AddSynonym("servername", KeyName.Host);
			AddSynonym("server name", KeyName.Host);
			AddSynonym("databasename", KeyName.DatabaseName);
			AddSynonym("database", KeyName.DatabaseName);
			AddSynonym("dbq", KeyName.DatabaseName);
			AddSynonym("timetype", KeyName.TimeType);
			AddSynonym("time type", KeyName.TimeType);
			AddSynonym("TimeType", KeyName.TimeType);
			AddSynonym("pvtranslate", KeyName.PVTranslate);
			AddSynonym("workarounds", KeyName.WorkArounds);

		}

		/// <summary>
		/// The base constructor parses the string, then validation runs here; any bad value throws
		/// out of the constructor, so a constructed instance holds only validated fields.
		/// </summary>
		internal PsqlConnectionOptions(string connectionString)
			: base(connectionString)
		{ 
			ValidateConnectionString();
		}

		protected override void ValidateConnectionString()
		{
			base.ValidateConnectionString();

			// An absent key yields its Default value; enum-typed options then pass through the
			// Validate helpers, which throw on unrecognized text.
			m_encoding = ConvertValueToString(KeyName.Encoding, Default.Encoding);
			m_encrypt = ValidateEncrypt(ConvertValueToString(KeyName.Encrypt, Default.Encrypt));
			m_encryption = ValidateEncryption(ConvertValueToString(KeyName.Encryption, Default.Encryption)); 
			m_initializationString = ConvertValueToString(KeyName.InitializationString, Default.InitializationString);
			m_loadBalancing = ConvertValueToBoolean(KeyName.LoadBalancing, Default.LoadBalancing);
			m_timestamp = ValidateTimestampType(ConvertValueToString(KeyName.Timestamp, Default.Timestamp));
			m_timetype = ValidateTimeType(ConvertValueToString(KeyName.TimeType, Default.TimeType));
			m_pvtranslate = ValidatePVTranslate(ConvertValueToString(KeyName.PVTranslate, Default.PVTranslate));
			m_workArounds = ConvertValueToInt32(KeyName.WorkArounds, Default.WorkArounds);
			m_databaseName = ConvertValueToString(KeyName.DatabaseName, Default.DatabaseName);
			// Read with an empty default rather than Default.ServerDSN so the check below can tell
			// whether a DSN was given explicitly.
			m_serverDSN = ConvertValueToString(KeyName.ServerDSN, "");
			m_enlist = ConvertValueToBoolean(KeyName.Enlist, Default.Enlist);

			// Only named parameter mode is accepted; any other mode reported by the base class
			// makes construction fail.
			m_parmlist = this.ParameterMode;
			if (m_parmlist != CommonParameterMode.PARAM_NAMED)
			{
				throw CEM.NotSupported();
			}
			// Database name and server DSN exclude each other; with neither given, for example an
			// empty connection string, the server DSN falls back to Default.ServerDSN, while
			// "database=X" alone leaves the DSN empty.
			if (m_databaseName.Length != 0 && m_serverDSN.Length != 0)
			{
				// can't set both serverDSN and databasename
				throw CEM.Argument();
			}
			else if (m_databaseName.Length == 0 && m_serverDSN.Length == 0)
			{
				m_serverDSN = Default.ServerDSN;
			}

			// Null defaults let an absent host, port or server list reach
			// GenerateAlternateServersList as null instead of an empty string.
			string host = ConvertValueToString(KeyName.Host, null);
			string port = ConvertValueToString(KeyName.Port, null);
			string alternateServers = ConvertValueToString(KeyName.AlternateServers, null);

			GenerateAlternateServersList(host, port, alternateServers);
		}

		/// <summary>
		/// Splits the list on ',' and each entry on ';' into key=value pairs. Example:
		/// "host=a;port=1,host=b" gives alternateCount 2 and an array of 3: the primary, then (a,
		/// "1"), then (b, null).
		/// </summary>
		private void GenerateAlternateServersList(string host, string portStr, string alternateServers)
		{
			int alternateCount = 0;

			string[] serverArray = null;
			if (alternateServers != null)
			{
				// An empty string still splits into one empty item, which produces an entry with
				// null host and port.
				serverArray = alternateServers.Split(new char[] { ',' });
				alternateCount = serverArray.Length;
			}

			m_alternateServers = new PsqlAlternateServer[alternateCount + 1];

			m_alternateServers[0] = new PsqlAlternateServer(host, portStr);
			for (int i = 1; i <= alternateCount; i++)
			{
				string[] pairs = serverArray[i - 1].Split(new char[] { ';' });
				// Reset for each entry so an entry lacking host or port does not carry over the
				// previous entry's value.
				host = null;
				portStr = null;
				foreach (string keyvalue in pairs)
				{
					if (keyvalue.Trim() == string.Empty)
					{
						continue;
					}
					// Pairs without '=' are skipped, keys are trimmed and lower-cased before
					// comparison, and values are used untrimmed, so "host = a" gives the host "
					// a"; only the text between the first and second '=' is kept.
					string[] strs = keyvalue.Split(new char[] {'='});
					if (strs.Length < 2)
					{
						continue;
					}
					string key = strs[0].Trim().ToLower();
					if (key == "host")
					{
						host = strs[1];
					}
					else if (key == "port")
					{
						portStr = strs[1];
					}
				}
				m_alternateServers[i] = new PsqlAlternateServer(host, portStr);
			}
		}

		/// <summary>
		/// An exact match on the default text returns DateTime; anything else is parsed
		/// case-insensitively by Enum.Parse, and its ArgumentException for unknown names is
		/// rethrown as an invalid-option error.
		/// </summary>
		internal static PsqlTimestampType ValidateTimestampType(string strValue)
		{
			if (strValue == PsqlConnectionOptions.Default.Timestamp)
			{
				return PsqlTimestampType.DateTime; // default
			}

			try
			{
				return (PsqlTimestampType)Enum.Parse(typeof(PsqlTimestampType), strValue, true);

			}
			catch (ArgumentException)
			{
				throw CEM.InvalidConnectionOptionValue(strValue);
			}
		}

		/// <summary>
		/// Apart from the exact default, only text containing "auto" or "Auto" is accepted, so
		/// "Automatic" maps to Auto while "AUTO" or "nothing" throws.
		/// </summary>
		internal static PsqlPVTranslate ValidatePVTranslate(string strValue)
		{
			if (strValue == PsqlConnectionOptions.Default.PVTranslate)
			{
				return PsqlPVTranslate.Nothing; // default
			}

			try
			{
				if (strValue.Contains("auto") || strValue.Contains("Auto"))
				{
					return PsqlPVTranslate.Auto;
				}
				else
				{
					throw CEM.InvalidConnectionOptionValue(strValue);
				}
			}
			catch (ArgumentException)
			{
				throw CEM.InvalidConnectionOptionValue(strValue);
			}
		}

		/// <summary>
		/// Case-sensitive substring tests, checked in order: text containing "DateTime" wins even
		/// if it also contains "TimeSpan", and "timespan" throws.
		/// </summary>
		internal static PsqlTimeType ValidateTimeType(string strValue)
		{
			if (strValue == PsqlConnectionOptions.Default.TimeType)
			{
				return PsqlTimeType.DateTime; // default
			}

			try
			{
				if (strValue.Contains("DateTime"))
				{
					return PsqlTimeType.DateTime;
				}
				else if (strValue.Contains("TimeSpan"))
				{
					return PsqlTimeType.TimeSpan;
				}
				else
				{
					throw CEM.InvalidConnectionOptionValue(strValue);
				}
			}
			catch (ArgumentException)
			{
				throw CEM.InvalidConnectionOptionValue(strValue);
			}
		}

		/// <summary>
		/// Same pattern as ValidateTimestampType: exact default short-circuits, otherwise
		/// case-insensitive Enum.Parse.
		/// </summary>
		internal static PsqlEncrypt ValidateEncrypt(string strValue)
		{
			if (strValue == PsqlConnectionOptions.Default.Encrypt)
			{
				return PsqlEncrypt.IfNeeded; // default
			}

			try
			{
				return (PsqlEncrypt)Enum.Parse(typeof(PsqlEncrypt), strValue, true);
			}
			catch (ArgumentException)
			{
				throw CEM.InvalidConnectionOptionValue(strValue);
			}
		}

		/// <summary>
		/// Same pattern again, with Medium returned for the exact default text.
		/// </summary>
		internal static PsqlEncryption ValidateEncryption(string strValue)
		{
			if (strValue == PsqlConnectionOptions.Default.Encryption)
			{
				return PsqlEncryption.Medium; // default
			}

			try
			{
				return (PsqlEncryption)Enum.Parse(typeof(PsqlEncryption), strValue, true);
			}
			catch (ArgumentException)
			{
				throw CEM.InvalidConnectionOptionValue(strValue);
			}
		}
	

		// internal properties
		internal PsqlAlternateServer[] AlternateServers
		{
			get { return m_alternateServers; }
		}

		internal string DatabaseName
		{
			get { return m_databaseName; }
		}

		internal string Encoding
		{
			get { return m_encoding; }
		}

		internal PsqlEncrypt Encrypt
		{
			get { return m_encrypt; }
		}

		internal PsqlEncryption Encryption
		{
			get { return m_encryption; }
		}

		internal override bool Enlist
		{
			get { return m_enlist; }
		}

		internal string InitializationString
		{
			get { return m_initializationString; }
		}

		internal bool LoadBalancing
		{
			get { return m_loadBalancing; }
		}

		internal string ServerDSN
		{
			get { return m_serverDSN; }
		}

		internal PsqlTimestampType TimestampType
		{
			get { return m_timestamp; }
		}

		internal PsqlTimeType TimeType
		{
			get { return m_timetype; }
		}

		internal PsqlPVTranslate PVTranslate
		{
			get { return m_pvtranslate; }
		}

		internal int WorkArounds
		{
			get { return m_workArounds; }
		}

		/// <summary>
		/// True when none of the bits in workAroundId are set in the configured mask; with
		/// WorkArounds=5, id 4 gives 5&amp;4=4 and returns false, while id 2 gives 0 and returns
		/// true.
		/// </summary>
		internal bool IsWorkAroundOff(int workAroundId)
		{
			if ((m_workArounds & workAroundId) == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts from an empty permission set and adds one permission built from these options.
		/// </summary>
		protected internal override PermissionSet CreatePermissionSet()
		{
			PermissionSet manager = new PermissionSet(PermissionState.None);
			manager.AddPermission(new PsqlPermission(this));
			return manager;
		}
	}
}
