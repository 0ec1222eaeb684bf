using System;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Security.Permissions;
using System.Text;
using System.Transactions;
using System.Globalization;
using System.Data.Common;
using System.Net.Sockets;
using System.Net;

namespace MiviTra.Common 
{
	internal static class CommonUtility
	{
		internal const string footprint = "$Revision:   1.20.1.0  $";

		internal const string SchemaTableColumnCharacterSetName = "CharacterSetName";

		// Convert a boolean value (potentially coming from a connection string 
		// attribute) to a boolean.
		// Possible values (without regard to case):
		//   "true"  to convert to true
		//   "yes"   to convert to true
		//   "false" to convert to false
		//   "no"    to convert to false
		//   or Boolean.Parse() successfully converts (such as "TRUE" or "FALSE")
		internal static bool ConvertToBoolean(object value)
		{
			if(value is string)
			{
				string str = (string) value;
				if(StringComparer.InvariantCultureIgnoreCase.Equals(str, @"true")
					|| StringComparer.InvariantCultureIgnoreCase.Equals(str, @"yes"))
				{
					return true;
				}
				else if(StringComparer.InvariantCultureIgnoreCase.Equals(str, @"false")
					|| StringComparer.InvariantCultureIgnoreCase.Equals(str, @"no"))
				{
					return false;
				}
				string trimmedStr = str.Trim();
				if(StringComparer.InvariantCultureIgnoreCase.Equals(trimmedStr, @"true")
					|| StringComparer.InvariantCultureIgnoreCase.Equals(trimmedStr, @"yes"))
				{
					return true;
				}
				else if(StringComparer.InvariantCultureIgnoreCase.Equals(trimmedStr, @"false")
					|| StringComparer.InvariantCultureIgnoreCase.Equals(trimmedStr, @"no"))
				{
					return false;
				}
				return Boolean.Parse(str);
			}
			else
			{
				try
				{
					return Convert.ToBoolean(value);
				}
				catch(InvalidCastException)
				{
					throw CEM.Argument();
				}
			}
		}

		// Convert an integer value (potentially coming from a connection string 
		// attribute) to an integer.
		internal static int ConvertToInt32(object value)
		{
			try
			{
				return Convert.ToInt32(value);
			}
			catch(InvalidCastException)
			{
				throw CEM.Argument();
			}
		}

		// Convert a string value (potentially coming from a connection string
		// attribute) to a string.
		internal static string ConvertToString(object value)
		{
			try
			{
				return Convert.ToString(value);
			}
			catch(InvalidCastException)
			{
				throw CEM.Argument();
			}
		}

		// Creates the Schema Table for GetSchemaTable()
		internal static DataTable CreateSchemaTable(int columnCount)
		{
			DataTable schemaTable = new DataTable("SchemaTable");
			schemaTable.Locale = CultureInfo.InvariantCulture;
			schemaTable.MinimumCapacity = columnCount;

			// Create the new DataColumns
			DataColumn ColumnName = 
				new DataColumn(SchemaTableColumn.ColumnName, typeof(String));

			DataColumn ColumnOrdinal = 
				new DataColumn(SchemaTableColumn.ColumnOrdinal, typeof(Int32));

			DataColumn ColumnSize = 
				new DataColumn(SchemaTableColumn.ColumnSize, typeof(Int32));

			DataColumn NumericPrecision = 
				new DataColumn(SchemaTableColumn.NumericPrecision, typeof(Int16));

			DataColumn NumericScale = 
				new DataColumn(SchemaTableColumn.NumericScale, typeof(Int16));

			DataColumn DataType = 
				new DataColumn(SchemaTableColumn.DataType, typeof(System.Type));

			DataColumn ProviderType = 
				new DataColumn(SchemaTableColumn.ProviderType, typeof(Int32));

			DataColumn IsLong = 
				new DataColumn(SchemaTableColumn.IsLong, typeof(Boolean));

			DataColumn AllowDBNull = 
				new DataColumn(SchemaTableColumn.AllowDBNull, typeof(Boolean));

			DataColumn IsAliased = 
				new DataColumn(SchemaTableColumn.IsAliased, typeof(Boolean));

			DataColumn IsExpression = 
				new DataColumn(SchemaTableColumn.IsExpression, typeof(Boolean));

			DataColumn IsKey = 
				new DataColumn(SchemaTableColumn.IsKey, typeof(Boolean));

			DataColumn IsUnique = 
				new DataColumn(SchemaTableColumn.IsUnique, typeof(Boolean));

			DataColumn BaseSchemaName = 
				new DataColumn(SchemaTableColumn.BaseSchemaName, typeof(String));

			DataColumn BaseTableName = 
				new DataColumn(SchemaTableColumn.BaseTableName, typeof(String));

			DataColumn BaseColumnName =
				new DataColumn(SchemaTableColumn.BaseColumnName, typeof(String));

			DataColumn CharacterSetName =
				new DataColumn(SchemaTableColumnCharacterSetName, typeof(String));

			// Set default values for columns
			CharacterSetName.DefaultValue = DBNull.Value;
			ColumnOrdinal.DefaultValue = (Int32)0;
			IsLong.DefaultValue = (Boolean)false;

			DataColumnCollection Columns = schemaTable.Columns;

			// Add the columns to the DataColumnCollection
			Columns.Add(ColumnName);
			Columns.Add(ColumnOrdinal);
			Columns.Add(ColumnSize);
			Columns.Add(NumericPrecision);
			Columns.Add(NumericScale);
			Columns.Add(DataType);
			Columns.Add(ProviderType);
			Columns.Add(IsLong);
			Columns.Add(AllowDBNull);
			Columns.Add(IsAliased);
			Columns.Add(IsExpression);
			Columns.Add(IsKey);
			Columns.Add(IsUnique);
			Columns.Add(BaseSchemaName);
			Columns.Add(BaseTableName);
			Columns.Add(BaseColumnName);
			Columns.Add(CharacterSetName);

			// Lets set all of the columns to ReadOnly
			for(int i=0; i<Columns.Count; ++i)
			{
				Columns[i].ReadOnly = true;
			}

			return schemaTable;
		} // CreateSchemaTable

		// Create a TcpClient taking care of the fact that we cannot connect to IPv6 addresses
		// by simply specifying a TcpClient with a port and the hostname string.
		internal static TcpClient CreateTcpClient(string host, int port) 
		{
			IPAddress address = null;
			if (IPAddress.TryParse(host, out address)) 
			{
				TcpClient client = new TcpClient(address.AddressFamily);
				client.Connect(address, port);
				return client;
			} 
			else
			{
				return new TcpClient(host, port);
			}
		}

		internal static Delegate FindCommandBuilder(MulticastDelegate multiCastDelegate)
		{
			if (multiCastDelegate != null)
			{
				Delegate[] delegates;
				delegates = multiCastDelegate.GetInvocationList();

				for (int i = 0; i < delegates.Length; i++)
				{
					if (delegates[i].Target is DbCommandBuilder)
					{
						return delegates[i];
					}
				}
			}

			return null;
		}

		#region DataPerformance

		#region Member Variables
		static char[] Digits = new char[] { '0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F' };
		#endregion

		#region Methods

		/// <summary>
		/// This method will convert a array of bytes to string version.
		/// </summary>
		/// <param name="bytes">The buffer to convert</param>
		/// <param name="len">Length of buffer to convert</param>
		/// <returns>The string representation of byte array passed in.</returns>
		internal static string BytesToString(byte[] bytes, int len)
		{
			StringBuilder stringBuilder = new StringBuilder(len*2);

			for (int i= 0; i < len; i++)
			{
				stringBuilder.Append(Digits[(bytes[i] >> 4) & 0xF]);
				stringBuilder.Append(Digits[(bytes[i])      & 0xF]);
			}//for

			return stringBuilder.ToString();
		}

		internal static string BytesToString(byte[] bytes, int offset, int length, bool useSpaceBetweenBytes)
		{
			int				end			= offset + length;
			StringBuilder	stringBuilder		= new StringBuilder();

			for (int i= offset; i < end; i++)
			{
				stringBuilder.Append(Digits[(bytes[i] >> 4) & 0xF]);
				stringBuilder.Append(Digits[(bytes[i])      & 0xF]);

				if(useSpaceBetweenBytes)
				{
					stringBuilder.Append(" ");
				}
			}//for

			return stringBuilder.ToString();
		}

		internal static string ByteToHex(byte b)
		{
			char[] buf = new char[2];

			buf[0] = Digits[(b >> 4) & 0xF];
			buf[1] = Digits[(b)      & 0xF];

			return new String(buf);
		}

		/// <summary>
		/// A useful function to find the index of the first non-whitespace char.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>Index of first non-whitespace char.  If not found, return -1.</returns>
		internal static int IndexOfFirstNonWhitespaceChar(string str)
		{
			for (int i=0; i<str.Length; ++i)
			{
				if (!Char.IsWhiteSpace(str[i]))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Finds the first non-whitespace char in a string.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>The first non-whitespace char.</returns>
		internal static char GetFirstNonWhiteSpaceChar(string str)
		{
			for (int i=0; i<str.Length; ++i)
			{
				char charAt = str[i];
				if (!Char.IsWhiteSpace(charAt))
				{
					return charAt;
				}
			}

			return '\0';
		}

		/// <summary>
		/// Find the searchFor array in searchIn starting at searchInOffset.
		/// </summary>
		/// <param name="searchIn">Array to be searched in.</param>
		/// <param name="searchInOffset">Offset to start searching from.</param>
		/// <param name="searchFor">Array to be searched for.</param>
		/// <param name="searchForLen">Bytes of searchFor to use.</param>
		/// <returns>Position at which searchFor is found.</returns>
		internal static int ByteArrayFind(byte[] searchIn,
										  int searchInOffset,
										  byte[] searchFor,
										  int searchForLen)
		{
			if (searchForLen <= 0)
			{
				return -1;
			}
			else
			{
				for (int i=searchInOffset; i<searchIn.Length; ++i)
				{
					if (searchIn[i] == searchFor[0])
					{
						bool found = true;
						int j=1;
						while (found && j<searchForLen)
						{
							if (i+j < searchIn.Length && searchIn[i+j] == searchFor[j])
							{
								++j;
							}
							else
							{
								found = false;
							}
						}
						if (found)
						{
							return i;
						}
					}
				}
			}

			return -1;
		}
		#endregion

		/// <summary>
		/// Used to map various known IDataReader implementations to specific CommonDataReaderType types.
		/// This can be used by other components to provide "magic" based upon the type of the
		/// reader that is used.
		/// </summary>
		/// <param name="reader">The reader to check.</param>
		/// <returns>The CommonDataReaderType of the reader.</returns>
		internal static CommonDataReaderType GetDataReaderType(IDataReader reader)
		{
			string					readerTypeName;
			CommonDataReaderType	readerType;

			readerTypeName = reader.ToString();

			readerType = CommonDataReaderType.Unknown;

			switch (readerTypeName)
			{
				case "JalroNia.Data.Common.CsvDataReader":
					readerType = CommonDataReaderType.JalroNiaBulkDataFileReader;
					break;
				
				case "JalroNia.Oracle.OracleDataReader":
				case "JalroNia.Oracle.OracleSynchronizedDataReader":
					readerType = CommonDataReaderType.JalroNiaOracle;
					break;
				
				case "JalroNia.DB2.DB2DataReader":
					readerType = CommonDataReaderType.JalroNiaDB2;
					break;

				case "JalroNia.Sybase.SybaseDataReader":
					readerType = CommonDataReaderType.JalroNiaSybase;
					break;
				
				case "JalroNia.SQLServer.SQLServerDataReader":
					readerType = CommonDataReaderType.JalroNiaSQLServer;
					break;

				case "IBM.Data.DB2.DB2DataReader":
					readerType = CommonDataReaderType.IBMDB2;
					break;

				case "System.Data.SqlClient.SqlDataReader":
					readerType = CommonDataReaderType.MSSqlClient;
					break;

				case "Oracle.DataAccess.OracleDataReader":
				case "Oracle.DataAccess.Client.OracleDataReader":
					readerType = CommonDataReaderType.OracleODP;
					break;

				case "CoreLab.Oracle.OracleDataReader":
				case "CoreLab.Data.Oracle.OracleDataReader":
				case "Devart.Data.Oracle.OracleDataReader":
				case "Devart.Data.Oracle.OracleArrayDataReader":
						readerType = CommonDataReaderType.CoreLabsOracle;
					break;

				case "Sybase.AdoNet2.AseClient.AseDataReader":
					readerType = CommonDataReaderType.SybaseAseClient;
					break;

				case "System.Data.OdbcDataReader":
					readerType = CommonDataReaderType.MSOdbc;
					break;

				case "System.Data.OleDbDataReader":
					readerType = CommonDataReaderType.MSOleDb;
					break;

				case "System.Data.OracleClient.OracleDataReader":
					readerType = CommonDataReaderType.MSOracle;
					break;

				case "Caldevan.Data.SqlClient.PsqlDataReader":
					readerType = CommonDataReaderType.JalroNiaMilevik;
					break;

				case "JalroNia.Shadow.ShadowDataReader":
					readerType = CommonDataReaderType.JalroNiaShadow;
					break;
			}

			return readerType;
		}



		#region Encryption Methods                 
		internal static string GetEncryptString(string stringToEncrypt)
		{        
			// Convert the string into an array of unicode bytes.
			// Any change in the encoding will result in un-decryptable strings,
			// so the encoding type is forced here.
			UnicodeEncoding utf16 = Encoding.Unicode as UnicodeEncoding;

			byte[] c_data = utf16.GetBytes(stringToEncrypt);
			int n = c_data.Length;

			// Auxiliary variables.
			byte sum;
			int m;
			byte delta = 0x9E;
			int i;
			byte[] Keys = new byte[16]{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
									   0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

			if(n == 1)
			{
				c_data[0] = (byte)(c_data[0] ^ Keys[0]);
			}
			else
			{
				for(i = 0; i < n; i += 2)
				{
					sum = 0;
					for(m = 0; m < 32; m++)
					{
						sum += delta;

						// Ciphering Process of the couple.
						if(i + 1 == n)
						{
							c_data[i] += (byte)(((c_data[i] << 4) + Keys[0]) ^ (c_data[i] + (sum ^ (c_data[i] >> 5)) + Keys[1]));
							c_data[i] += (byte)(((c_data[i] << 4) + Keys[2]) ^ (c_data[i] + sum) ^ ((c_data[i] >> 5) + Keys[3]));
						}
						else
						{
							c_data[i] += (byte)(((c_data[i + 1] << 4) + Keys[0]) ^ (c_data[i + 1] + sum) ^ ((c_data[i + 1] >> 5) + Keys[1]));
							c_data[i + 1] += (byte)(((c_data[i] << 4) + Keys[2]) ^ (c_data[i] + sum) ^ ((c_data[i] >> 5) + Keys[3]));
						}
					}
				}
			}

			// C/C++ implementation of the next line: sprintf(str, "%2.2X", *c_data) for all n.
			return CommonConvert.ConvertBytesToHex(c_data, 0, c_data.Length);
		}

		/// <summary>
		/// Provides the functionality to decode hex encoded encrypted strings.
		/// </summary>
		/// <param name="stringtoDecrypt">Encrypted string</param>
		/// <returns>Decrypted string</returns>
		internal static string GetDecryptString(string stringtoDecrypt)
		{
			// Get the bytes out of the hex string.
			byte[] c_data = 
				CommonConvert.ConvertHexToBytes(stringtoDecrypt.ToCharArray(), 
				0, stringtoDecrypt.ToCharArray().Length);

			// Length of the encrypted string.
			int n = c_data.Length;

			// Auxiliary variables.
			byte sum;
			int m;
			byte delta = 0x9E;
			int i;
			byte[] keys = new byte[16]{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
									  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

			if(n == 1)
			{
				c_data[0] = (byte)(c_data[0] ^ keys[0]);
			}
			else
			{
				for(i = ((n - 1) / 2) * 2; i >= 0; i -= 2)
				{
					sum = (byte)(delta << 5);

					for(m = 0; m < 32; m++)
					{
						// Deciphering Process of the couple.
						if(i + 1 == n)
						{
							c_data[i] -= (byte)(((c_data[i] << 4) + keys[2]) ^ (c_data[i] + sum) ^ ((c_data[i] >> 5) + keys[3]));
							c_data[i] -= (byte)(((c_data[i] << 4) + keys[0]) ^ (c_data[i] + sum) ^ ((c_data[i] >> 5) + keys[1]));
						}
						else
						{
							c_data[i + 1] -= (byte)(((c_data[i] << 4) + keys[2]) ^ (c_data[i] + sum) ^ ((c_data[i] >> 5) + keys[3]));
							c_data[i] -= (byte)(((c_data[i + 1] << 4) + keys[0]) ^ (c_data[i + 1] + sum) ^ ((c_data[i + 1] >> 5) + keys[1]));
						}                        
						sum -= delta;
					}
				}
			}

			// Any change in the encoding will result in un-decryptable strings,
			// so the encoding type is forced here.
			UnicodeEncoding utf16 = Encoding.Unicode as UnicodeEncoding;

			return utf16.GetString(c_data);
		}
		#endregion
		#endregion
		internal static string CombinePaths(params string[] paths) 
		{

			if (paths==null)
				return null;
			string result = paths[0];
			for (int i=1; i<paths.Length; i++)
				result=Path.Combine(result, paths[i]);
			return result;
		}		
		
	}


}
