namespace Core.Common {
	using System;
	using System.Collections;
	using System.Security;
	using System.Text;

	internal abstract partial class ConnectionOptionsBase {
		/// <summary>
		/// Fills the parameter table from the connection string, one key=value pair at a time.
		/// Every key must be a registered keyword or alias; a hidden key is refused like an
		/// unknown one. A pair with an empty value counts as absent, so its default applies.
		/// The string is kept as given (GetDefaultName(false)) and without its password pairs
		/// (GetDefaultName(true)). A credential, when given, supplies the user id and password.
		/// </summary>
		internal void Parse(string connectionString, CommonCredential credential) {
			try {
				if (null == connectionString) {
					connectionString = "";
				}
				_defaultName = connectionString;
				_parameters = new Hashtable();
				_parseError = null;
				_userID = string.Empty;
				_passwordSecure = null;

				StringBuilder builder = new StringBuilder(connectionString.Length);
				ConnectionStringParser parser = new ConnectionStringParser(connectionString);

				for (int startPosition = 0; startPosition < connectionString.Length; ) {
					bool isPassword = false;
					int length = parser.ParsePair(startPosition);
					string key = parser.Key;

					if (0 != key.Length) {
						string keyword = GetRegisteredKeyword(key);
						if (null == keyword || IsHiddenKey(keyword)) {
							throw CommonHelper.KeywordNotSupported(key);
						}

						string value = parser.Value;
						isPassword = IsPasswordKey(keyword);
						if (0 != value.Length) {
							this[keyword] = value;
							if (IsUserIdKey(keyword)) {
								_userID = value;
							}
							else if (isPassword) {
								_passwordSecure = ToSecureString(value);
							}
						}
					}

					if (!isPassword) {
						builder.Append(connectionString, startPosition, length);
					}
					startPosition += length;
				}
				_alternateDefaultName = builder.ToString();

				if (null != credential) {
					ApplyCredential(credential);
				}
			}
			catch (Exception exception) {
				_parseError = exception;
				throw;
			}
		}

		/// <summary>
		/// Parses a new connection string; derived options read their own settings afterwards.
		/// </summary>
		internal virtual void ApplyConnectionString(string connectionString, CommonCredential credential) {
			Parse(connectionString, credential);
		}

		/// <summary>
		/// The connection string as given, or without its password when friendly is true.
		/// </summary>
		internal string GetConnectionString(bool friendly) {
			return GetDefaultName(friendly);
		}

		internal virtual bool IsDsnEncrypted {
			get { return false; }
		}

		private static SecureString ToSecureString(string value) {
			SecureString secure = new SecureString();
			foreach (char ch in value) {
				secure.AppendChar(ch);
			}
			secure.MakeReadOnly();
			return secure;
		}
	}
}
