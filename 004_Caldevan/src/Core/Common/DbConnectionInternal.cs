/*
 * Loads a companion security helper assembly at run time and drives its SSPI, LSA and GSS service
 * types only through reflection. It also defines the common base for the per-credential connection
 * containers. SecurityProviderLoader caches the loaded assembly and the resolved types in static
 * fields and offers one static wrapper per helper method: callers create a service object, pass it
 * to the token or ticket calls, then close it. ConnectionContainer matches a key, endpoint and
 * credential, and moves connections into the pool under a lock on itself.
 */
namespace Core.Common
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Reflection;
  using System.Text;
  using System.Globalization;
  using System.Data;
  using System.Data.Common;
  using System.Transactions;


	/// <internalonly/>
	internal static class SecurityProviderLoader
	{
		/// <summary>
		/// These must hold values before LoadAssembly runs. String.Format writes a null as an empty
		/// string, so a missing value leaves that part of the assembly name empty.
		/// </summary>
		internal static string AssemblyName;
		internal static string PublicKeyToken;
		/// <summary>
		/// LoadAssembly caches this field, and each Create method reassigns it. The Type fields are
		/// filled lazily, one per service, and the Get and Close wrappers use them unchecked, so
		/// the matching Create method must run first.
		/// </summary>
		private static Assembly _assembly;
		private static Type _sspiType;
		private static Type _lsaType;
		private static Type _gssServicesType;
		private static Type _gssClientType;

		/// <summary>
		/// Loads the security helper assembly, if necessary.
		/// </summary>
		/// <internalonly/>
		internal static Assembly LoadAssembly()
		{
			if (_assembly == null)
			{
				string versionString = ServerEndpoint.None.GetType().Assembly.GetName().Version.ToString();
				string managedAssemblyName =
					 String.Format(CultureInfo.InvariantCulture, "{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", AssemblyName, versionString, PublicKeyToken);

				try
				{
					_assembly = Assembly.Load(managedAssemblyName);	// returns assembly or throws
				}
				catch (Exception e)
				{
					// Any exception from Assembly.Load is rethrown as the helper-not-found error,
					// with the original exception attached.
					throw CommonHelper.HelperNotFound(AssemblyName, versionString, e);
				}

				if (_assembly == null)
				{
					throw CommonHelper.HelperNotFound(AssemblyName, versionString);
				}
				if (TraceLog.TraceLevel > 0) TraceLog.WriteMessage("Loaded: " + _assembly.FullName, new object[0]);
				if (TraceLog.TraceLevel > 0) TraceLog.WriteMessage("", new object[0]);
			}
			return _assembly;
		}

		/// <summary>
		/// Reflection wrapper used by the GSS calls. It unwraps TargetInvocationException so
		/// callers see the exception thrown inside the helper method itself; a
		/// TargetInvocationException without an inner exception is rethrown as it is.
		/// </summary>
		internal static object InvokeMember(Type type, string methodName, BindingFlags flags, Binder binder, object target, object[] parameters)
		{
			object retParameter = null;
			try
			{
				retParameter = type.InvokeMember(methodName, flags, binder, target, parameters, CultureInfo.InvariantCulture);
			}
			catch (TargetInvocationException e)
			{
				if (e.InnerException != null)
				{
					throw e.InnerException;
				}
				throw;
			}
			return retParameter;
		}

		/// <summary>
		/// Resolves the SSPI type once, then builds a fresh instance on every call and initializes
		/// it with the client name and init string. The returned object is the handle that
		/// GetSspiToken and CloseSspi expect.
		/// </summary>
		internal static object CreateSspi(string sspiClientName, string initString) {
			if (_sspiType == null) {
				_assembly = LoadAssembly();
				// load private type
				_sspiType = _assembly.GetType("MiviTra.Security.SspiServices");
			}

			object ssInner = _assembly.CreateInstance("MiviTra.Security.SspiServices");
            // This calls Type.InvokeMember directly rather than the InvokeMember helper, so an
            // exception from Initialize reaches the caller wrapped in TargetInvocationException.
            // The same holds for the other SSPI and LSA wrappers.
            _sspiType.InvokeMember("Initialize",BindingFlags.Instance|BindingFlags.Public|BindingFlags.InvokeMethod,null, ssInner, new object [] { sspiClientName, initString }, CultureInfo.InvariantCulture);

			return ssInner;

		}
		/// <summary>
		/// Sends inputToken and timeout to the helper's GetSecurityToken on the given object and
		/// returns its byte array. ss must come from CreateSspi, which is also what sets _sspiType.
		/// </summary>
		internal static byte[] GetSspiToken(object ss, byte[] inputToken, int timeout) {
            return (byte[])_sspiType.InvokeMember("GetSecurityToken",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ss,
                                                 new object[] { inputToken, timeout },
                                                 CultureInfo.InvariantCulture);
        }
        internal static void CloseSspi(object ss) {
            _sspiType.InvokeMember("Close",
                                  BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                  null,
                                  ss,
                                  null,
                                  CultureInfo.InvariantCulture);
        }

		/// <summary>
		/// Same pattern as CreateSspi, applied to the LSA type: resolve it once, create a new
		/// instance, initialize it with initString, and return it as the handle for the LSA
		/// wrappers below.
		/// </summary>
		internal static object CreateLsaServices(string initString)
        {
			if (_lsaType == null)
			{
				_assembly = LoadAssembly();
				_lsaType = _assembly.GetType("MiviTra.Security.LsaServices");
			}

			object ws = _assembly.CreateInstance("MiviTra.Security.LsaServices");
            _lsaType.InvokeMember("Initialize",BindingFlags.Instance|BindingFlags.Public|BindingFlags.InvokeMethod,null, ws, new object [] { initString }, CultureInfo.InvariantCulture);

			return ws;
		}
		/// <summary>
		/// Each LSA wrapper forwards one call to the object from CreateLsaServices and casts the
		/// result. A result of another type fails with InvalidCastException, and a null result in
		/// GetTicketGrantingTicketKeyType fails the int unboxing with NullReferenceException.
		/// </summary>
		internal static byte[] GetKerberosTicket(object ws, int timeout)
        {
            return (byte[])_lsaType.InvokeMember("GetKerberosTicket",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ws,
                                                 new object[] { timeout },
                                                 CultureInfo.InvariantCulture);
        }
        internal static byte[] GetSessionKey(object ws)
        {
            return (byte[])_lsaType.InvokeMember("GetSessionKey",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ws,
                                                 null,
                                                 CultureInfo.InvariantCulture);
        }
        internal static byte[] GetTicketGrantingTicket(object ws)
        {
            return (byte[])_lsaType.InvokeMember("GetTicketGrantingTicket",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ws,
                                                 null,
                                                 CultureInfo.InvariantCulture);
        }
        internal static byte[] GetTicketGrantingTicketKey(object ws)
        {
            return (byte[])_lsaType.InvokeMember("GetTicketGrantingTicketKey",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ws,
                                                 null,
                                                 CultureInfo.InvariantCulture);
        }
        internal static int GetTicketGrantingTicketKeyType(object ws)
        {
            return (int)_lsaType.InvokeMember("GetTicketGrantingTicketKeyType",
                                              BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                              null,
                                              ws,
                                              null,
                                              CultureInfo.InvariantCulture);
        }
        internal static long[] GetTicketGrantingTicketTimes(object ws)
        {
            return (long[])_lsaType.InvokeMember("GetTicketGrantingTicketTimes",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ws,
                                                 null,
                                                 CultureInfo.InvariantCulture);
        }
        internal static string GetDomainName(object ws)
        {
            return (string)_lsaType.InvokeMember("GetDomainName",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ws,
                                                 null,
                                                 CultureInfo.InvariantCulture);
        }
        internal static string GetClientName(object ws)
        {
            return (string)_lsaType.InvokeMember("GetClientName",
                                                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                 null,
                                                 ws,
                                                 null,
                                                 CultureInfo.InvariantCulture);
        }
        internal static void CloseLsa(object ws)
        {
            _lsaType.InvokeMember("Close",
                                  BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                  null,
                                  ws,
                                  null,
                                  CultureInfo.InvariantCulture);
        }

		/// <summary>
		/// Holds one GssClient per principal name, shared by every GssServices object created for
		/// that principal. Nothing in this class removes entries, so clients stay for the process's
		/// lifetime.
		/// </summary>
		static Hashtable _gssClients = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Unlike the SSPI and LSA paths, both GSS types are resolved together. Their instances are
		/// built through non-default constructors: GssClient takes the principal name, and
		/// GssServices takes the cached client.
		/// </summary>
		internal static object CreateGssServices(string principalName, string authService) {
			if (_gssServicesType == null) {
				_assembly = LoadAssembly();
				_gssServicesType = _assembly.GetType("MiviTra.Security.GssServices");
				_gssClientType = _assembly.GetType("MiviTra.Security.GssClient");
			}
			// The lookup and the Add run under the table's lock, so only one client is created
			// per principal.
			object gs;
			lock (_gssClients.SyncRoot) {
				gs = _gssClients[principalName];
				if (gs == null) {
					gs = _assembly.CreateInstance("MiviTra.Security.GssClient",
												false, BindingFlags.Instance|BindingFlags.Public,
												null, new object [] { principalName }, null, null);
					InvokeMember(_gssClientType,"Initialize",BindingFlags.Instance|BindingFlags.Public|BindingFlags.InvokeMethod,null, gs, null);
					_gssClients.Add(principalName, gs);
				}
			}

			object ws = _assembly.CreateInstance("MiviTra.Security.GssServices",
					false, BindingFlags.Instance|BindingFlags.Public,
					null, new object [] { gs }, null, null);

			// The service name reaches the helper as bytes in Encoding.Default, whose code page
			// depends on the runtime and the machine.
			byte[] nameString = Encoding.Default.GetBytes(authService);
			InvokeMember(_gssServicesType,"Initialize",BindingFlags.Instance|BindingFlags.Public|BindingFlags.InvokeMethod,null, ws, new object [] { nameString });
			return ws;

		}
		/// <summary>
		/// Returns the helper's output token for inputToken. Because this goes through
		/// InvokeMember, exceptions from the helper arrive unwrapped.
		/// </summary>
		internal static byte[] GetGssToken(object ws, byte[] inputToken) {
			return (byte[])InvokeMember(_gssServicesType,"GetSecurityToken",BindingFlags.Instance|BindingFlags.Public|BindingFlags.InvokeMethod,null, ws, new object [] { inputToken });
       }
       internal static void CloseGss(object ws) {
			InvokeMember(_gssServicesType,"Close",BindingFlags.Instance|BindingFlags.Public|BindingFlags.InvokeMethod,null, ws, null);
       }

		/// <summary>
		/// Loads a named assembly at this assembly's version and key token, and returns the value
		/// of a non-public static field named Instance on type gType. The token passed in is not
		/// used, because it is recomputed below.
		/// </summary>
		internal static object GetStaticInstance(string assemblyName, string assemblyKeyPublicToken, string gType) {
			Assembly retAssembly = null;
			string versionString = ServerEndpoint.None.GetType().Assembly.GetName().Version.ToString();
			// The helper is built and signed with this assembly, so it carries this assembly's key token ("null" when unsigned).
			byte[] ownToken = ServerEndpoint.None.GetType().Assembly.GetName().GetPublicKeyToken();
			// The token bytes become lowercase hex with no separators: bytes 0xB7, 0x7A go through
			// "B7-7A" to "b77a", matching the PublicKeyToken= syntax.
			assemblyKeyPublicToken = ownToken == null || ownToken.Length == 0 ? "null" : BitConverter.ToString(ownToken).Replace("-", "").ToLowerInvariant();
			string managedAssemblyName =
				String.Format(CultureInfo.InvariantCulture, "{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblyName, versionString, assemblyKeyPublicToken);
			try {
                retAssembly = Assembly.Load(managedAssemblyName);
				if (TraceLog.TraceLevel > 0) TraceLog.WriteMessage("Loaded: " + retAssembly.FullName, new object[0]);
				if (TraceLog.TraceLevel > 0) TraceLog.WriteMessage("", new object[0]);
			} catch (Exception e) {
				// Only exceptions that CommonHelper.IsRecoverable accepts are wrapped as
				// helper-not-found; all others propagate unchanged.
				if (CommonHelper.IsRecoverable(e)) {
					throw CommonHelper.HelperNotFound(assemblyName, versionString, e);
				}
				throw;
			}
			Type gssType = retAssembly.GetType(gType);
			// GetField with a null target reads the static field. A field that is not found makes
			// Type.InvokeMember throw MissingFieldException.
			object gss = InvokeMember(gssType,"Instance",BindingFlags.Static|BindingFlags.NonPublic|BindingFlags.GetField,null, null, null);
			return gss;
		}
	}

	/// <qualifier>abstract</qualifier>
	internal abstract partial class ConnectionContainer
	{
		protected          int                pendingCount;
		protected          bool               isReleasing;

		/// <summary>
		/// key, identity and credential together identify the container. Matches compares all
		/// three, while MatchesKey compares only the key.
		/// </summary>
		protected readonly ConnectionOptionsBase key;
		protected readonly ServerEndpoint     identity;
		protected readonly ConnectionPool     pool;
		protected readonly CommonCounters     counters;

		/// <summary>
		/// activeConnections holds connections handed out to callers; Detach removes a connection
		/// from this list before putting it back in the pool.
		/// </summary>
		private readonly TransactionConnectionMap transactionMap;
		private readonly List<PooledConnection>   activeConnections;
		private readonly CommonCredential         credential;
		private          PooledConnection[]       buffer;
		internal         object                   tag;

        /// <summary>
        /// The storage policy is left to subclasses, such as a list with a chosen insert order or a
        /// list sorted by expiry.
        /// </summary>
        protected abstract   int               GetCount();
		protected abstract   void              ClearConnections();
		protected abstract   void              InsertConnection(PooledConnection connection);
		protected abstract   bool              RemoveConnection(PooledConnection connection);
		protected abstract   PooledConnection  TakeConnection(object sspiSN);
		protected abstract   int               CopyConnections(PooledConnection[] inner);

		/// <summary>
		/// key and credential are compared with ==, and identity with Equals called on
		/// outerConnection, so outerConnection must not be null.
		/// </summary>
		internal bool Matches(ConnectionOptionsBase providerForPool, ServerEndpoint outerConnection, CommonCredential userCredential) {
			// Returns true if this is the pool manager for the requested info.
			if (  (key == providerForPool)
				&& (outerConnection.Equals(identity))
				&& (credential == userCredential)
				)
			{
				return true;
			}
			return false;
		}

		internal bool MatchesKey(ConnectionOptionsBase providerForPool) {
			if (key == providerForPool)
			{
				return true;
			}
			return false;
		}

		internal PooledConnection GetConnection(Transaction transaction) {
			return GetConnection(transaction, null);
		}

		/// <summary>
		/// Removing the connection from the active list and adding it to the pool happen in one
		/// locked step. The counters rise only when AddToPool reports success, and they are updated
		/// after the lock is released.
		/// </summary>
		internal bool Detach(PooledConnection connection) {
			bool result;

			// lock the connection containers and remove it from the out bound list
			lock (this) {
				activeConnections.Remove(connection);
				result = AddToPool(connection);	// prepare for pool and add it.
			}

			if (result)
			{
				counters.PooledConnectionCounter.IncrementCounter();
				counters.PeakConnectionCounter.MergeMaxRawValue(counters.PooledConnectionCounter);
			}
			return result;
		}

		/// <summary>
		/// Works like Detach but leaves the active list alone. RefreshConnections uses it to put
		/// reactivated idle connections back.
		/// </summary>
		internal void ReturnConnection(PooledConnection connection) {
			bool result;

			lock (this) {
				result = AddToPool(connection);	// prepare for pool and add it.
			}

			if (result)
			{
				counters.PooledConnectionCounter.IncrementCounter();
				counters.PeakConnectionCounter.MergeMaxRawValue(counters.PooledConnectionCounter);
			}
		}

		internal TransactionConnectionMap TransactionMap {
			get { return transactionMap; }
		}

        /// <summary>
        /// Each idle connection is taken under the lock, but Activate runs outside it, and
        /// ReturnConnection takes the lock again by itself. Returns true when at least one idle
        /// connection was taken, whether or not it survived activation.
        /// </summary>
        private bool RefreshConnections() {
			bool triedAtLeastOne = false;

			PooledConnection inner;
			// The loop ends when no idle connection is left. A connection whose Activate fails is
			// closed and no longer counted, not returned to the pool.
			do {
				inner = null;
				lock (this) {
					inner = TakeIdleConnection();
				}

				if (inner != null) {
					try {
						inner.Activate();
						ReturnConnection(inner);
					} catch (Exception) {
						lock (this) {
							DestroyConnection(inner);
						}
					}
					triedAtLeastOne = true;
				}
			} while (inner != null);
			return triedAtLeastOne;
		}

        internal int Count {
            get { return GetCount(); }
        }
	}
}
