namespace MiviTra.Common
{
	#region using

    using System;
    using System.Configuration;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Resources;
    using System.Security;
    using System.Security.Principal;
    using System.Security.Cryptography;
    using System.Security.Policy;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Data;
    using System.Data.Common;
    using System.Data.Metadata.Edm;

    #endregion using

	/// <summary>Logger Assembly Binding and Function Pointer Creation Factory Class</summary>
	/// <remarks>A set of classes designed to bind to the Enterprise Library Logger Application Block
	/// without us having to link to that block or Microsoft framework component.  It uses LCG (reflection)
	/// to bind a method pointer to various functions, mostly the Log function.  A set of C# implemented
	/// style log functions are overlaid on top as convenience.</remarks>
	internal class LabLogBridge
	{
        // Bitmask values
        internal const int FlagInformation = 0x00000001;
        internal const int FlagWarning = 0x00000002;
        internal const int FlagError = 0x00000008;
        internal const int FlagDetailed = 0x00000800;
        internal const int FlagTrace = 0x00000100;
        internal const int FlagDebug = 0x00000200;
        internal const int FlagVerbose = 0x00000400;
        internal const int FlagStatistics = 0x00001000;
        internal const int FlagProfile = 0x00000010;
        internal const int FlagDump = 0x00000004;

		// Category names in the LAB mapped from bitmasks in the .NET framework
		protected static string sqlOptimizationCategory      = "JalroNia SQL Optimization";
		protected static string errorCategory        = "JalroNia Error";
		protected static string informationCategory  = "JalroNia Information";
        protected static string detailedInformationCategory = "JalroNia Detailed Information";
        protected static string[] defaultCategories = new string[] { sqlOptimizationCategory, informationCategory };
        protected static string[] informationCategories = new string[] { informationCategory };
        protected static string[] detailedCategories = new string[] { detailedInformationCategory };
		protected static string[] errorCategories = new string[] { errorCategory };
		protected static string loggerName   = "JalroNia Logger";

		// Types for binding
		private static Assembly labAssembly;
		private static Type loggerType;
		private static MethodInfo writeMethod;
		private static Type logEntryType;
        private static ConstructorInfo logEntryConstructor;
        private static MethodInfo setMessageMethod;
        private static MethodInfo setTitleMethod;
		private static MethodInfo setSeverityMethod;
		private static MethodInfo getCategoriesMethod;
		private static PropertyInfo categoriesProperty;
		private static Type categoriesType;
		private static MethodInfo addCategoryMethod;
        private static bool isBound = false;

        // Names for binding
        private static Type[] emptyTypes = new Type[0];
		private static string writeMethodName = "Write";
		private static string setMessageName = "set_Message";
        private static string setTitleName = "set_Title";
		private static string setSeverityName = "set_Severity";
		private static string categoriesName = "Categories";
		private static string addName = "Add";

        private delegate void LogWriterDelegate(string p0, string p1, Int32 p2, string[] p3);

        private static LabLogBridge.LogWriterDelegate logWriter;

        /// <summary>Bind the function pointer to the LAB Log function</summary>
        private static void Bind()
        {
            try
            {
                // The assembly is located by its full display name from configuration, so the
                // version, culture and public key token must match an installed copy exactly. Any
                // load failure is rethrown as a provider error with the name attached.
                labAssembly = Assembly.Load(CommonSettings.LABAssemblyName,
                    null);
            }
            catch (Exception assemblyException)
            {
                throw Errors.loadAssemblyException(CommonSettings.LABAssemblyName,
                    assemblyException);
            }

            try
            {
                // Passing true makes GetType throw instead of returning null, so a wrong type name
                // reaches the catch block and is reported with the name that was asked for.
                loggerType = labAssembly.GetType(CommonSettings.LABLoggerTypeName,
                    true);
            }
            catch (Exception loggerTypeException)
            {
                throw Errors.loadTypeException(CommonSettings.LABLoggerTypeName,
                    loggerTypeException);
            }

            try
            {
                logEntryType = labAssembly.GetType(CommonSettings.LABLogEntryTypeName,
                    true);
            }
            catch (Exception logEntryTypeException)
            {
                throw Errors.loadTypeException(CommonSettings.LABLogEntryTypeName,
                    logEntryTypeException);
            }

            // Write is looked up by its exact signature, taking a single LogEntry argument. The
            // logger type may have other Write overloads, and a lookup by name alone could match
            // more than one.
            writeMethod = loggerType.GetMethod(writeMethodName, new Type[] { logEntryType });

            if (null == writeMethod)
            {
                throw Errors.loadMethodException(loggerType.Name, writeMethodName);
            }

            // The emitted method builds the entry with newobj, so a public parameterless
            // constructor is required.
            logEntryConstructor = logEntryType.GetConstructor(emptyTypes);

            if (null == logEntryConstructor)
            {
                throw Errors.loadMethodException(logEntryType.Name, CommonSettings.LABLogEntryTypeName);
            }

            // Property setters are bound by their compiler-generated accessor names, because the
            // emitted IL calls the setter methods directly.
            setMessageMethod = logEntryType.GetMethod(setMessageName);

            if (null == setMessageMethod)
            {
                throw Errors.loadMethodException(logEntryType.Name, setMessageName);
            }

            setTitleMethod = logEntryType.GetMethod(setTitleName);

            if (null == setTitleMethod)
            {
                throw Errors.loadMethodException(logEntryType.Name, setTitleName);
            }

            setSeverityMethod = logEntryType.GetMethod(setSeverityName);

            if (null == setSeverityMethod)
            {
                throw Errors.loadMethodException(logEntryType.Name, setSeverityName);
            }

            categoriesProperty = logEntryType.GetProperty(categoriesName);

            if (null == categoriesProperty)
            {
                throw Errors.loadMethodException(logEntryType.Name, categoriesName);
            }

            // The Categories getter is not checked for null. A write-only Categories property
            // would only fail when the IL is emitted or run.
            getCategoriesMethod = categoriesProperty.GetGetMethod();
            categoriesType = categoriesProperty.PropertyType;
            // Add is looked up by name on whatever type the Categories property declares, so that
            // collection type must have exactly one public Add method. Otherwise GetMethod throws
            // an ambiguity error.
            addCategoryMethod = categoriesType.GetMethod(addName);

            if (null == addCategoryMethod)
            {
                throw Errors.loadMethodException(categoriesType.Name, addName);
            }

            // isBound is set only after every lookup and the delegate have succeeded. A failed
            // Bind therefore leaves the bridge unbound, and the next Write tries the whole binding
            // again.
            logWriter = CreateLogWriter();
            isBound = true; // Hooked up, ready to write
        }
        
        /// <summary>Create a run-time dynamic method to bind to the LAB logger</summary>
        /// <returns>The function which can serve as a function pointer to the LAB logger Log function</returns>
        /// <remarks>The IL is written by hand: it creates a LAB LogEntry, sets its message, title and severity,
        /// adds each category and passes the entry to the LAB write function.</remarks>
        private static LabLogBridge.LogWriterDelegate CreateLogWriter()
        {
            // Set up the new method
            DynamicMethod method = new DynamicMethod("Log",
                typeof(void),
                new Type[4] { typeof(string), typeof(string), typeof(Int32), typeof(string[]) });
            // The dynamic method takes message, title, severity and categories in that order. The
            // Ldarg_0 to Ldarg_3 opcodes below depend on this order.
            ILGenerator il = method.GetILGenerator();

			#region Manually writing out IL code that constructs and calls a Logger object

			// Alias the two labels we need to store values in
			Label loopStart = il.DefineLabel();
			Label loopEnd = il.DefineLabel();

            // Assign local variable slots
            LocalBuilder logEntry = il.DeclareLocal(logEntryType); // LAB LogEntry
            // The counter and the cached length are kept in locals, so the array length is read
            // only once per call.
            LocalBuilder counter = il.DeclareLocal(typeof(int)); // loop counter
            LocalBuilder count = il.DeclareLocal(typeof(int)); // categories

			// Call the LAB LogEntry constructor
			il.Emit(OpCodes.Newobj, logEntryConstructor); 
			// Assign the value on the top of the stack we created to the first local variable
			il.Emit(OpCodes.Stloc, logEntry.LocalIndex);
			// Load the value we just created back on top of the stack so we can use it in the call below
			il.Emit(OpCodes.Ldloc, logEntry.LocalIndex);
			// Push the first argument to the function to the top of the stack so we can pass it as the sole argument in the call below
			il.Emit(OpCodes.Ldarg_0);
			// Call the Message property setter
			il.EmitCall(OpCodes.Call, setMessageMethod, null);
			// Push the value back on the top of the stack again
			il.Emit(OpCodes.Ldloc, logEntry.LocalIndex);
            // Push the second function argument to the top of the stack and call the Title property setter
            il.Emit(OpCodes.Ldarg_1);
            // Each setter call consumes the entry reference and the argument, which is why the
            // entry is reloaded from its local before every call.
            il.EmitCall(OpCodes.Call, setTitleMethod, null);
            // Push the value back on the top of the stack again
			il.Emit(OpCodes.Ldloc, logEntry.LocalIndex);
			// Push the third function argument to the top of the stack and call the Severity property setter
			il.Emit(OpCodes.Ldarg_2);
			// The setters are called with call rather than callvirt. That works only because they
			// were resolved on the concrete LogEntry type.
			il.EmitCall(OpCodes.Call, setSeverityMethod, null);

			// Work on a loop to implement the category list add loop
			// for(int i = 0; i < categories.length; i++)
			//          entry.Categories.Add(categories[i]);
			// First, set i = 0
			il.Emit(OpCodes.Ldc_I4, 0);
			// The categories array must not be null. Ldlen on a null reference throws
			// NullReferenceException from inside the dynamic method.
			il.Emit(OpCodes.Stloc, counter.LocalIndex);

			// Put the category list to the top of the stack
			il.Emit(OpCodes.Ldarg_3);
            // Get its length
			il.Emit(OpCodes.Ldlen);
			// Ldlen pushes a native unsigned int. Storing it into the int32 local narrows it,
			// which is harmless for any array length a caller can build.
			il.Emit(OpCodes.Stloc, count.LocalIndex);

			// Check to see if the length is zero, if it is jump to the end
			il.Emit(OpCodes.Ldloc, count.LocalIndex);
			il.Emit(OpCodes.Ldc_I4_0);
			il.Emit(OpCodes.Ceq);
			// An empty array skips the loop completely. Without this check the body would run once
			// and read element 0 of an empty array.
			il.Emit(OpCodes.Brtrue, loopEnd);

			// Mark the top of the loop
			il.MarkLabel(loopStart);

			// Load the logEntry on to the top of the stack then call the Categories property getter
			il.Emit(OpCodes.Ldloc, logEntry.LocalIndex);
			// The getter result is used on the spot as the target of Add, so each iteration
			// fetches the collection again instead of keeping it in a local.
			il.EmitCall(OpCodes.Callvirt, getCategoriesMethod, null);
			
			// Load the categories array then the node i on top of the stack, get the
			// node on top of the stack, then call the Add function
			il.Emit(OpCodes.Ldarg_3);
			il.Emit(OpCodes.Ldloc, counter.LocalIndex);
			il.Emit(OpCodes.Ldelem_Ref);
			// callvirt is used because Add may be an interface or virtual method on the declared
			// collection type.
			il.EmitCall(OpCodes.Callvirt, addCategoryMethod, null);

			// Check if we are done
			// i = i + 1;
			il.Emit(OpCodes.Ldloc, counter.LocalIndex);
			il.Emit(OpCodes.Ldc_I4_1);
			il.Emit(OpCodes.Add);
			il.Emit(OpCodes.Stloc, counter.LocalIndex);

			// if(i != categories.Length)
			il.Emit(OpCodes.Ldloc, counter.LocalIndex);
			il.Emit(OpCodes.Ldloc, count.LocalIndex);
			il.Emit(OpCodes.Ceq);
			// The loop is bottom-tested and exits only when the counter equals the length. This is
			// correct only because the zero-length case was already skipped above. For example,
			// with 2 categories the body runs for i = 0 and i = 1 and exits when i becomes 2.
			il.Emit(OpCodes.Brfalse, loopStart);

			// Set the label so we can jump to it - which means ignore the loop
			il.MarkLabel(loopEnd);

			// Push the instance of the created LAB LogEntry on top to prepare for the last call
			il.Emit(OpCodes.Ldloc, logEntry.LocalIndex);
			// Call the LAB write function
			il.EmitCall(OpCodes.Call, writeMethod, null);
			// Finish up in IL
			il.Emit(OpCodes.Ret);
			#endregion

			// The delegate signature must match the DynamicMethod parameter list exactly (string,
			// string, Int32, string[]), or CreateDelegate throws.
			return (LabLogBridge.LogWriterDelegate)(method.CreateDelegate(typeof(LabLogBridge.LogWriterDelegate)));
		}

		/// <summary>Factory for the C#-implemented log entry calls</summary>
		/// <param name="message">The message our code is passing to the LAB</param>
		/// <param name="title">The title we want the logger to use</param>
		/// <param name="type">The type of message we want sent.  Different from the ADO.NET
		/// definitions, this corresponds to the .NET definitions</param>
		/// <param name="categories">The list of categories we want sent</param>
		internal static void Write(string message, string title, Int32 type, string[] categories)
		{
			// Bind to the LAB on first use
			if(!isBound)
			{
				// Binding is deferred until the first write, so an application that never logs
				// does not need the logging assembly to be present.
				Bind();
			}

			// The type value is passed through unchanged to the LogEntry Severity setter. It must
			// be a value that setter accepts.
			logWriter(message, title, type, categories);
		}

		/// <summary>The most basic format implemented for LAB logger.  Logs to the default category</summary>
		/// <remarks>To work around the lack of default properties in C# we need use an overload instead of a default parameter</remarks>
		internal static void Write(string message)
		{
			// The single-argument overload always logs with FlagError severity, the logger name as
			// the title, and the default categories (SQL optimization and information).
			Write(message, LabLogBridge.loggerName, (int)LabLogBridge.FlagError, LabLogBridge.defaultCategories);
		}

		/// <summary>Log the parameters of a command to the LAB</summary>
		/// <param name="parameters">A description of the command's parameters</param>
		internal static void LogParameters(DbParameterCollection parameters)
		{
			StringBuilder parametersLog = new StringBuilder();

			parametersLog.AppendLine("Paramters={");

			// An empty collection still produces the enclosing braces, so an empty parameter list
			// shows up as "{" followed by "}".
			for (int i = 0; i < parameters.Count; i++)
			{
				parametersLog.AppendLine("  Parameters[" + i + "]={");
				parametersLog.AppendLine(FormatParameter(parameters[i], "    "));
				parametersLog.AppendLine("  }");
			}

			parametersLog.AppendLine("}");
			// Parameter dumps go to the detailed information category only.
			Write(parametersLog.ToString(), LabLogBridge.loggerName, (int)LabLogBridge.FlagError, LabLogBridge.detailedCategories);
		}

		private static string FormatParameter(DbParameter parameter, string indent)
		{
			StringBuilder result = new StringBuilder();

			result.AppendLine(indent + "ParamterName: " + parameter.ParameterName);
			result.AppendLine(indent + "DbType: " + parameter.DbType);
			result.AppendLine(indent + "Direction: " + parameter.Direction);
			result.AppendLine(indent + "SourceColumn: " + parameter.SourceColumn);
			result.AppendLine(indent + "SourceColumnNullMapping: " + parameter.SourceColumnNullMapping);
			result.AppendLine(indent + "SourceVersion: " + parameter.SourceVersion);
			result.AppendLine(indent + "Size: " + parameter.Size);
			result.AppendLine(indent + "Value: " + FormatValue(parameter.Value));

			return result.ToString();
		}

		private static string FormatValue(object value)
		{
			if (value == null)
			{
				return "<null>";
			}

            string stringValue = value.ToString();

            if (value is string)
            {
                if (stringValue.Length > 255)
                {
                    // Strings longer than 255 characters are cut to 255: the first 249 characters,
                    // then "...", then the 3 characters at positions 252 to 254. For a
                    // 300-character string the result is characters 0 to 248, then "...", then
                    // characters 252 to 254.
                    stringValue = stringValue.Substring(0, 249) + "..." + stringValue.Substring(252, 3);
                }

                // The bracketed count is taken after truncation, so any string longer than 255
                // characters shows [255].
                stringValue = "\"" + stringValue + "\"[" + stringValue.Length + "]";
            }
            else if (value is char)
            {
                stringValue = "'" + stringValue + "'";
            }
            else if (value is byte[])
            {
                byte[] binaryValue = value as byte[];
                // The whole array is converted to hex first and then shortened. Very large arrays
                // therefore still cost a full conversion.
                stringValue = CommonUtilities.BytesToHex(binaryValue, binaryValue.Length);

                if (stringValue.Length > 254)
                {
                    // Hex text longer than 254 characters is cut to 254: the first 250 characters,
                    // "..", then the 2 characters at positions 252 and 253.
                    stringValue = stringValue.Substring(0, 250) + ".." + stringValue.Substring(252, 2);
                }

                // Unlike the string case, the bracketed count here is the original number of
                // bytes, not the length of the hex text.
                stringValue = "\"" + stringValue + "\"[" + binaryValue.Length + "]";
            }
            else if(value is byte)
            {
                stringValue = CommonUtilities.ByteToHex((byte)value);
            }

            // Every value is prefixed with its full runtime type name, for example
            // System.Int32={42}.
            return value.GetType().ToString() + "={" + stringValue + "}";
		}

		/// <summary>Dump exceptions to the logger in a format similar to java exceptions</summary>
		/// <param name="toLog">The exception to write to the logger</param>
		internal static void LogException(Exception toLog)
		{
			StringBuilder logEntry = new StringBuilder();
			string indent = string.Empty;

			while(null != toLog)
			{
				logEntry.AppendLine(indent + "Message: " + toLog.Message);
				logEntry.AppendLine(indent + "StackTrace: " + toLog.StackTrace);
				logEntry.AppendLine(indent + "Source: " + toLog.Source);
				logEntry.AppendLine(indent + "Data: ");

				// Data keys are cast to string by the foreach. An exception whose Data holds a
				// non-string key throws InvalidCastException here, and that exception replaces the
				// log entry being written.
				foreach(string key in toLog.Data.Keys) 
				{
					logEntry.AppendLine(indent + "  " + key + "=" + toLog.Data[key]);
				}

				logEntry.AppendLine();

				// Each inner exception is indented two more spaces than its parent, so the nesting
				// depth can be read from the indentation.
				indent += "  ";
				toLog = toLog.InnerException; 
			}
			// Exception chains are written with FlagWarning severity to the error category.
			LabLogBridge.Write(logEntry.ToString(),
				LabLogBridge.loggerName,
				(int)LabLogBridge.FlagWarning,
				LabLogBridge.errorCategories);
		}
	}
}

namespace MiviTra.Common
{
	#region using

	using System;
	using System.Configuration;

	#endregion using

	/// <summary> Sets a custom configuration via app.config or *.exe.config</summary>
	public class CommonSettings : ConfigurationSection
	{

        #region Properties
        /// <summary>
        /// The property collection is static and shared by every CommonSettings instance, and by
        /// derived section types that do not override Properties.
        /// </summary>
        protected static ConfigurationPropertyCollection s_properties;

        /// <summary>
        /// These static caches are filled on first read from whatever Instance holds at that
        /// moment. Assigning a new Instance later does not refresh any value that has already been
        /// read.
        /// </summary>
        private static string schemaList = null;
        /// <summary>
        /// SchemaList needs its own loaded flag because null is a valid cached value. The other
        /// string caches use null to mean "not read yet", so they read again each time while the
        /// value stays null.
        /// </summary>
        private static bool schemaListLoaded = false;
        private static string labAssemblyName = null;
        private static string labLoggerTypeName = null;
        private static string labLogEntryTypeName = null;
        /// <summary>
        /// enableLoggingState has three values: -1 means not yet resolved, 0 means disabled and 1
        /// means enabled.
        /// </summary>
        private static int enableLoggingState = -1;
        private static string defaultSchemaName = null;
        private static StoreEdmMappingCollection storeEdmMappings = null;
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes the static members of the CommonSettings class.
        /// </summary>
        static CommonSettings()
        {
            // Each setting is registered twice. The camelCase names carry the defaults, and the
            // TitleCase names default to null so that GetSettingHelper can tell that they were not
            // set.
            s_properties = new ConfigurationPropertyCollection();

            // Add old configuration properties.
            s_properties.Add(new ConfigurationProperty("defaultSchemaName",
                typeof(string),
                SettingDefaults.DefaultSchemaNameDefault));
            s_properties.Add(new ConfigurationProperty("enableLoggingApplicationBlock",
                typeof(bool),
                SettingDefaults.EnableLoggingDefault,
                ConfigurationPropertyOptions.None));
            s_properties.Add(new ConfigurationProperty("labAssemblyName",
                typeof(string),
                SettingDefaults.LabAssemblyNameDefault));
            s_properties.Add(new ConfigurationProperty("labLogEntryTypeName",
                typeof(string),
                SettingDefaults.LabLogEntryTypeNameDefault));
            s_properties.Add(new ConfigurationProperty("labLoggerTypeName",
                typeof(string),
                SettingDefaults.LabLoggerTypeNameDefault));
            s_properties.Add(new ConfigurationProperty("schemaList",
                typeof(string),
                SettingDefaults.SchemaListDefault));
            s_properties.Add(new ConfigurationProperty(LegacySettingKeys.StoreEdmMappingsKey,
                typeof(StoreEdmMappingCollection),
                SettingDefaults.defaultStoreEdmMappings));

            // Add new configuration properties.
            s_properties.Add(new ConfigurationProperty("EnableLoggingApplicationBlock",
                typeof(bool?),
                null));
            s_properties.Add(new ConfigurationProperty("LABAssemblyName",
                typeof(string),
                null));
            s_properties.Add(new ConfigurationProperty("LABLogEntryTypeName",
                typeof(string),
                null));
            s_properties.Add(new ConfigurationProperty("LABLoggerTypeName",
                typeof(string),
                null));
            s_properties.Add(new ConfigurationProperty("SchemaList",
                typeof(string),
                null));
        }

        #endregion Constructors

        /// <summary>
        /// Gets the configuration properties of this configuration section.
        /// </summary>
        /// <value>The properties.</value>
        /// <returns>The <see cref="T:System.Configuration.ConfigurationPropertyCollection"/> of properties for this configuration section.</returns>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return s_properties;
            }
        }

        #region Setting Properties

        #region Instance

        internal static CommonSettings Instance { get; set; }

        #endregion Instance

        internal static string SchemaList
        {
            get
            {
                if (!schemaListLoaded)
                {
                    // Instance must already be set, normally by LoadSettings. If it is still null,
                    // this read throws NullReferenceException.
                    schemaList = Instance.UserDefinedListInternal;
                    schemaListLoaded = true;
                }

                return schemaList;
            }
        }

        internal static string LABAssemblyName
        {
            get
            {
                if (null == labAssemblyName)
                {
                    labAssemblyName = Instance.LABAssemblyNameInternal;
                }

                return labAssemblyName;
            }
        }

        internal static string LABLoggerTypeName
        {
            get
            {
                if (null == labLoggerTypeName)
                {
                    labLoggerTypeName = Instance.LABLoggerTypeNameInternal;
                }

                return labLoggerTypeName;
            }
        }

        internal static string LABLogEntryTypeName
        {
            get
            {
                if (null == labLogEntryTypeName)
                {
                    labLogEntryTypeName = Instance.LABLogEntryTypeNameInternal;
                }

                return labLogEntryTypeName;
            }
        }

        internal static bool EnableLoggingApplicationBlock
        {
            get
            {
                if (-1 == enableLoggingState)
                {
                    bool enableLAB;
                    // An environment value of "true" or "false" (in any letter case) overrides the
                    // configuration file. Any other value, or an unset variable, falls back to the
                    // configuration setting.
                    if (!CommonSettings.TryReadEnvironmentFlag("JalroNia_Enable_Logging_Application_Block", out enableLAB))
                    {
                        enableLAB = Instance.EnableLoggingApplicationBlockInternal;
                    }

                    // The result is cached for the life of the process, so changing the
                    // environment variable or the configuration file afterwards has no effect.
                    enableLoggingState = enableLAB ? 1 : 0;
                }

                return 1 == enableLoggingState;
            }
        }

        internal static string DefaultSchemaName
        {
            get
            {
                if (null == defaultSchemaName)
                {
                    defaultSchemaName = Instance.DefaultSchemaNameInternal;
                }

                return defaultSchemaName;
            }
        }

        internal static StoreEdmMappingCollection StoreEdmMappings
        {
            get
            {
                // Unlike the other settings, an empty collection counts as not loaded, so mappings
                // added through CommonSettingsExtensions after the first read are still picked up.
                // Once a non-empty collection is cached, later changes to the extension list are
                // not seen.
                if ((null == storeEdmMappings) ||
                    (0 == storeEdmMappings.Count))
                {
                    storeEdmMappings = Instance.StoreEdmMappingsInternal;
                }

                return storeEdmMappings;
            }
        }
        #endregion Setting Properties

        #region CommonSettingMethods

        #region Get settings from environment variables

        /// <summary>
        /// Gets the environment setting as a Boolean value.
        /// </summary>
        /// <param name="settingName">The name of the environment variable containing the setting.</param>
        /// <param name="valueToReturn">The value of <paramref name="settingName" /> if found.</param>
        /// <returns>True if the setting was found.</returns>
        /// <remarks>If the environment variable was not set or was empty string, returns false.</remarks>
        internal static bool TryReadEnvironmentFlag(string settingName, out bool valueToReturn)
        {
            // Boolean.TryParse returns false for null, empty or unrecognized text, so an unset
            // variable is reported as "not found" rather than as false.
            return Boolean.TryParse(Environment.GetEnvironmentVariable(settingName), out valueToReturn);
        }
        #endregion Get settings from environment variables

        /// <summary>
        /// Loads the configuration settings from app.config in an application or server.
        /// </summary>
        /// <typeparam name="TConfigurationType">The type of the configuration type.</typeparam>
        internal static void LoadSettings<TConfigurationType>() where TConfigurationType : CommonSettings, new()
        {
            // First try to find a section with the FQN of the TConfigurationType.
            string cfgSectionName = GetSectionName<TConfigurationType>();
            // The as cast yields null both when the section is missing and when it is declared
            // with a different handler type. Both cases go on to the next lookup.
            TConfigurationType cfg = ConfigurationManager.GetSection(cfgSectionName) as TConfigurationType;

            // if it can't find the FQN, try to find it with the major and minor version tacked on.
            if (null == cfg)
            {
                cfg = ConfigurationManager.GetSection(cfgSectionName + "." + GetMajorMinorVersion<TConfigurationType>()) as TConfigurationType;

                // last-ditch, create a new, empty version
                if (null == cfg)
                {
                    // If neither section exists, a default instance is created, so Instance is
                    // never null after LoadSettings and every setting takes its registered
                    // default.
                    cfg = new TConfigurationType();
                }
            }

            // Initialize the settings.
            Instance =  cfg;
            // Need to set this value to initialize logging.
            bool ignore = EnableLoggingApplicationBlock;
        }

        private static string GetSectionName<TConfigurationType>() where TConfigurationType : class
        {
            // Attributes are searched with inherit set to true, so a derived settings type can use
            // the section name declared on its base class.
            object[] typeCustomAttributes = typeof(TConfigurationType).GetCustomAttributes(typeof(SettingsSectionAttribute), true);

            foreach (object typeCustomAttribute in typeCustomAttributes)
            {
                SettingsSectionAttribute dataAssemblyVersionAttribute = typeCustomAttribute as SettingsSectionAttribute;
                if (null != dataAssemblyVersionAttribute)
                {
                    return dataAssemblyVersionAttribute.SectionName;
                }
            }

            // Could not find FQN because it wasn't set at compile time...
            return typeof(TConfigurationType).Assembly.GetName().Name.ToLowerInvariant();
        }

        private static string GetMajorMinorVersion<TConfigurationType>() where TConfigurationType : class
        {
            // Return the major and minor version
            Version assemblyVersion = typeof(TConfigurationType).Assembly.GetName().Version;
            return string.Concat(assemblyVersion.Major, ".", assemblyVersion.Minor);
        }

        #endregion CommonSettingMethods

        #region Implementation

        /// <summary> Get the value of a given connection property with backwards compatibility.</summary>
        /// <param name="propertyName">The camelCase name of the property</param>
        /// <param name="propertyAliasName">The TitleCase name of the property</param>
        /// <returns>The value of the property</returns>
        protected T GetSettingHelper<T>(String propertyName, String propertyAliasName)
        {
            // first try the new property name, because if there is a conflict
            // we should use the new value as opposed to the old one.
            Object value = this[propertyAliasName];

            // if the new value was not set
            if (null == value)
            {
                // check to see if the old value was set
                value = this[propertyName];
            }

            // and if nothing was set, it will return the default value, 
            // since we explicitly set a default value and String is nullable.
            return (T)value;
        }

        #region Private Configuration Settings

        [ConfigurationProperty(PascalSettingKeys.SchemaListProperty,
            IsRequired = false)]
        private string UserDefinedListInternal
        {
            get
            {
                // Despite its name, this property reads the schema list setting, with "user" as
                // its default.
                return GetSettingHelper<string>(LegacySettingKeys.SchemaListKey,
                    PascalSettingKeys.SchemaListProperty);
            }
        }

        private StoreEdmMappingCollection StoreEdmMappingsInternal
        {
            get
            {
                // First try the extension
                StoreEdmMappingCollection config = CommonSettingsExtensions.GetStoreEdmMappings();

                // If there isn't an extension, read the old config
                if (null == config)
                {
                    // storeEdmMappings is registered in s_properties with an empty default.
                    config = (StoreEdmMappingCollection)this[LegacySettingKeys.StoreEdmMappingsKey];
                }

                return config;
            }
        }

        [ConfigurationProperty(PascalSettingKeys.LabAssemblyNameProperty,
            IsRequired = false)]
        private string LABAssemblyNameInternal
        {
            get
            {
                return GetSettingHelper<string>(LegacySettingKeys.LabAssemblyNameKey,
                    PascalSettingKeys.LabAssemblyNameProperty);
            }
        }

        [ConfigurationProperty(PascalSettingKeys.LabLoggerTypeNameProperty,
            IsRequired = false)]
        private string LABLoggerTypeNameInternal
        {
            get
            {
                return GetSettingHelper<string>(LegacySettingKeys.LabLoggerTypeNameKey,
                    PascalSettingKeys.LabLoggerTypeNameProperty);
            }
        }
        
        [ConfigurationProperty(PascalSettingKeys.LabLogEntryTypeNameProperty,
            IsRequired = false)]
        private string LABLogEntryTypeNameInternal
        {
            get
            {
                return GetSettingHelper<string>(LegacySettingKeys.LabLogEntryTypeNameKey,
                    PascalSettingKeys.LabLogEntryTypeNameProperty);
            }
        }

        [ConfigurationProperty(PascalSettingKeys.EnableLoggingProperty,
            IsRequired = false)]
        private bool EnableLoggingApplicationBlockInternal
        {
            get
            {
                return GetSettingHelper<Boolean>(LegacySettingKeys.EnableLoggingKey,
                    PascalSettingKeys.EnableLoggingProperty);
            }
        }

        [ConfigurationProperty(LegacySettingKeys.DefaultSchemaNameKey,
            DefaultValue = SettingDefaults.DefaultSchemaNameDefault,
            IsRequired = false)]
        private string DefaultSchemaNameInternal
        {
            get
            {
                // DefaultSchemaName has no TitleCase alias and is read only under its camelCase
                // name.
                return (string)this[LegacySettingKeys.DefaultSchemaNameKey];
            }
        }
        
        #endregion Private Configuration Settings

        #endregion Implementation

        /// <summary>
        /// Defines the camelCase configuration attribute names.
        /// </summary>
        internal sealed class LegacySettingKeys
        {
            internal const string LabAssemblyNameKey = "labAssemblyName";
            internal const string LabLoggerTypeNameKey = "labLoggerTypeName";
            internal const string LabLogEntryTypeNameKey = "labLogEntryTypeName";
            internal const string EnableLoggingKey = "enableLoggingApplicationBlock";
            internal const string DefaultSchemaNameKey = "defaultSchemaName";
            internal const string StoreEdmMappingsKey = "storeEdmMappings";
            internal const string SchemaListKey = "schemaList";
            
            private LegacySettingKeys()
            {
            }
        }

        /// <summary>
		/// Defines the TitleCase configuration attribute names.
        /// </summary>
        internal sealed class PascalSettingKeys
        {
            internal const string LabAssemblyNameProperty = "LABAssemblyName";
            internal const string LabLoggerTypeNameProperty = "LABLoggerTypeName";
            internal const string LabLogEntryTypeNameProperty = "LABLogEntryTypeName";
            internal const string EnableLoggingProperty = "EnableLoggingApplicationBlock";
            internal const string SchemaListProperty = "SchemaList";

            private PascalSettingKeys()
            {
            }
        }

        /// <summary>
        /// Valid environment variables.
        /// </summary>
        internal sealed class LoggingEnvironmentKeys
        {
            /// <summary>
            /// This must match the literal read in EnableLoggingApplicationBlock.
            /// </summary>
            internal const string EnableLoggingEnvironmentVariable = "JalroNia_Enable_Logging_Application_Block";

            public LoggingEnvironmentKeys()
        {
            }
        }

        /// <summary>
        /// Defines the default values of the settings.
        /// </summary>
        internal sealed class SettingDefaults
        {
            /// <summary>
            /// The strong name pins one exact version of the logging assembly. Using a different
            /// version requires overriding labAssemblyName or LABAssemblyName in configuration.
            /// </summary>
            internal const string LabAssemblyNameDefault = "Microsoft.Practices.EnterpriseLibrary.Logging, Version=5.0.414.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35, processorArchitecture=MSIL";
            internal const string LabLoggerTypeNameDefault = "Microsoft.Practices.EnterpriseLibrary.Logging.Logger";
            internal const string LabLogEntryTypeNameDefault = "Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry";
            internal const bool EnableLoggingDefault = false;
            internal const string DefaultSchemaNameDefault = "";
            internal const string SchemaListDefault = "user";

            private SettingDefaults()
            {
            }

            internal static StoreEdmMappingCollection defaultStoreEdmMappings = new StoreEdmMappingCollection();
        }
    }
}

namespace MiviTra.Common
{
    #region using

    using System;
    using System.Configuration;
    using System.Text;
    using System.Data.Metadata.Edm;

    #endregion using

    public class StoreEdmMappingCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// The element collection exposes no properties of its own, so it has an empty, shared
        /// property collection.
        /// </summary>
        static ConfigurationPropertyCollection s_properties = new ConfigurationPropertyCollection();


        /// <summary>
        /// Element keys are compared case-insensitively, so keys that differ only in letter case
        /// refer to the same mapping.
        /// </summary>
        public StoreEdmMappingCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }


        public void Add(StoreEdmMappingElement mapping)
        {
            BaseAdd(mapping);
        }


        protected override void BaseAdd(int index, ConfigurationElement element)
        {
            if (index == -1)
            {
                // With index -1, the element is added with throwIfExists set to false, so adding
                // an element whose key already exists does not throw.
                base.BaseAdd(element, false);
            }
            else
            {
                base.BaseAdd(index, element);
            }
        }


        public void Clear()
        {
            BaseClear();
        }


        protected override ConfigurationElement CreateNewElement()
        {
            return new StoreEdmMappingElement();
        }


        /// <summary>
        /// The key is the element's ToString text. Two elements that produce the same text count as
        /// duplicates even if other fields differ.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((StoreEdmMappingElement)element).Key;
        }


        public int IndexOf(StoreEdmMappingElement mapping)
        {
            return BaseIndexOf(mapping);
        }


        public void Remove(StoreEdmMappingElement mapping)
        {
            // Removal goes through the computed key, so a mapping changed after it was added may
            // no longer be found under its old key.
            if (BaseIndexOf(mapping) >= 0)
            {
                BaseRemove(mapping.Key);
            }
        }


        public void Remove(string name)
        {
            BaseRemove(name);
        }


        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }


        public new StoreEdmMappingElement this[string name]
        {
            get
            {
                return (StoreEdmMappingElement)BaseGet(name);
            }
        }


        public StoreEdmMappingElement this[int index]
        {
            get
            {
                return (StoreEdmMappingElement)BaseGet(index);
            }

            set
            {
                if (BaseGet(index) != null)
                {
                    // Setting by index removes the existing element first and then inserts the new
                    // one at the same position.
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }


        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return s_properties;
            }
        }
    }

    public class StoreEdmMappingElement : ConfigurationElement
    {
        protected static ConfigurationPropertyCollection s_properties = new ConfigurationPropertyCollection();

        internal sealed class ElementKeys
        {
            internal const string StoreTypeNameKey = "storeTypeName";
            internal const string PrimitiveTypeKindKey = "primitiveTypeKind";
            internal const string IsDefaultEdmMappingKey = "isDefaultEdmMapping";
            internal const string IsDefaultStoreMappingKey = "isDefaultStoreMapping";
            internal const string MinimumPrecisionKey = "minimumPrecision";
            internal const string MaximumPrecisionKey = "maximumPrecision";
            internal const string MinimumScaleKey = "minimumScale";
            internal const string MaximumScaleKey = "maximumScale";
            internal const string MinimumLengthKey = "minimumLength";
            internal const string MaximumLengthKey = "maximumLength";
            internal const string TrueValueKey = "trueValue";
            internal const string FalseValueKey = "falseValue";


            private ElementKeys()
            {
            }
        }


        internal sealed class ElementDefaults
        {
            private ElementDefaults()
            {
            }
            internal static string StoreTypeNameDefault = null;
            internal static PrimitiveTypeKind PrimitiveTypeKindDefault = PrimitiveTypeKind.String;
            internal static bool? IsDefaultEdmMappingDefault = false;
            internal static bool? IsDefaultStoreMappingDefault= false;
            internal static byte? MinimumPrecisionDefault = null;
            internal static byte? MaximumPrecisionDefault = null;
            internal static byte? MinimumScaleDefault = null;
            internal static byte? MaximumScaleDefault = null;
            internal static int? MinimumLengthDefault = null;
            internal static int? MaximumLengthDefault = null;
            internal static string TrueValueDefault = null;
            internal static string FalseValueDefault = null;
        }


        static StoreEdmMappingElement()
        {
            // Add property values
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.StoreTypeNameKey,
                typeof(string),
                StoreEdmMappingElement.ElementDefaults.StoreTypeNameDefault,
                ConfigurationPropertyOptions.IsRequired));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.PrimitiveTypeKindKey,
                typeof(PrimitiveTypeKind),
                StoreEdmMappingElement.ElementDefaults.PrimitiveTypeKindDefault,
                ConfigurationPropertyOptions.IsRequired));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.IsDefaultEdmMappingKey,
                typeof(bool?),
                StoreEdmMappingElement.ElementDefaults.IsDefaultEdmMappingDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.IsDefaultStoreMappingKey,
                typeof(bool?),
                StoreEdmMappingElement.ElementDefaults.IsDefaultStoreMappingDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.MinimumPrecisionKey,
                typeof(byte?),
                StoreEdmMappingElement.ElementDefaults.MinimumPrecisionDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.MaximumPrecisionKey,
                typeof(byte?),
                StoreEdmMappingElement.ElementDefaults.MaximumPrecisionDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.MinimumScaleKey,
                typeof(byte?),
                StoreEdmMappingElement.ElementDefaults.MinimumScaleDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.MaximumScaleKey,
                typeof(byte?),
                StoreEdmMappingElement.ElementDefaults.MaximumScaleDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.MinimumLengthKey,
                typeof(int?),
                StoreEdmMappingElement.ElementDefaults.MinimumLengthDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.MaximumLengthKey,
                typeof(int?),
                StoreEdmMappingElement.ElementDefaults.MaximumLengthDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.TrueValueKey,
                typeof(string),
                StoreEdmMappingElement.ElementDefaults.TrueValueDefault));
            s_properties.Add(new ConfigurationProperty(StoreEdmMappingElement.ElementKeys.FalseValueKey,
                typeof(string),
                StoreEdmMappingElement.ElementDefaults.FalseValueDefault));
        }


        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return s_properties;
            }
        }


        /// <summary>
        /// Defaults come from the static property collection, so a new element has
        /// PrimitiveTypeKind String and null bounds.
        /// </summary>
        public StoreEdmMappingElement()
        {
        }


        public string StoreTypeName
        {
            get
            {
                return (string)this["storeTypeName"];
            }

            set
            {
                this["storeTypeName"] = value;
            }
        }


        public PrimitiveTypeKind PrimitiveTypeKind
        {
            get
            {
                return (PrimitiveTypeKind)this["primitiveTypeKind"];
            }

            set
            {
                this["primitiveTypeKind"] = value;
            }
        }


        public bool? IsDefaultEdmMapping
        {
            get
            {
                return (bool?)this["isDefaultEdmMapping"];
            }

            set
            {
                this["isDefaultEdmMapping"] = value;
            }
        }


        public bool? IsDefaultStoreMapping
        {
            get
            {
                return (bool?)this["isDefaultStoreMapping"];
            }

            set
            {
                this["isDefaultStoreMapping"] = value;
            }
        }


        public byte? MinimumPrecision
        {
            get
            {
                return (byte?)this["minimumPrecision"];
            }

            set
            {
                this["minimumPrecision"] = value;
            }
        }


        public byte? MaximumPrecision
        {
            get
            {
                return (byte?)this["maximumPrecision"];
            }

            set
            {
                this["maximumPrecision"] = value;
            }
        }


        public byte? MinimumScale
        {
            get
            {
                return (byte?)this["minimumScale"];
            }

            set
            {
                this["minimumScale"] = value;
            }
        }


        public byte? MaximumScale
        {
            get
            {
                return (byte?)this["maximumScale"];
            }

            set
            {
                this["maximumScale"] = value;
            }
        }


        public int? MinimumLength
        {
            get
            {
                return (int?)this["minimumLength"];
            }

            set
            {
                this["minimumLength"] = value;
            }
        }


        public int? MaximumLength
        {
            get
            {
                return (int?)this["maximumLength"];
            }

            set
            {
                this["maximumLength"] = value;
            }
        }


        public string TrueValue
        {
            get
            {
                return (string)this["trueValue"];
            }

            set
            {
                this["trueValue"] = value;
            }
        }


        public string FalseValue
        {
            get
            {
                return (string)this["falseValue"];
            }

            set
            {
                this["falseValue"] = value;
            }
        }


        /// <summary>
        /// The key is recomputed on every read. Changing a property of an element already in a
        /// collection changes its key.
        /// </summary>
        public object Key
        {
            get
            {
                return this.ToString();
            }
        }


        /// <summary>
        /// The key has the form Kind=storeType(bounds), followed by the optional true and false
        /// values. For example, String=varchar(1..4000), or Decimal=decimal(1..38, 0..10) when both
        /// precision and scale ranges are set.
        /// </summary>
        public override string ToString()
        {
            StringBuilder key = new StringBuilder(100);

            key.Append(this.PrimitiveTypeKind.ToString());
            key.Append("=");
            key.Append(this.StoreTypeName);

            // Parentheses appear only if a length, precision or scale bound is set.
            if (this.MinimumLength != null ||
                this.MaximumLength != null ||
                this.MinimumPrecision != null ||
                this.MaximumPrecision != null ||
                this.MinimumScale != null ||
                this.MaximumScale != null)
            {
                key.Append("(");

                // For the string case
                if (this.MaximumLength != null)
                {
                    if (this.MinimumLength != null)
                    {
                        // When the minimum equals the maximum, only the single value is written.
                        // For example, lengths 10 and 10 give "(10)", while lengths 1 and 10 give
                        // "(1..10)".
                        if (this.MinimumLength != this.MaximumLength)
                        {
                            key.Append(this.MinimumLength.Value);
                            key.Append("..");
                        }
                    }

                    key.Append(this.MaximumLength.Value);
                }
                // for the decimal case
                else
                {
                    // The precision and scale part is written only when no maximum length is set.
                    // If scale is set without a maximum precision, the result is empty parentheses
                    // "()".
                    if (this.MaximumPrecision != null)
                    {
                        if (this.MinimumPrecision != null)
                        {
                            if (this.MinimumPrecision != this.MaximumPrecision)
                            {
                                key.Append(this.MinimumPrecision.Value);
                                key.Append("..");
                            }
                        }

                        key.Append(this.MaximumPrecision.Value);

                        if (this.MaximumScale != null)
                        {
                            key.Append(", ");

                            if (this.MinimumScale != null)
                            {
                                if (this.MinimumScale != this.MaximumScale)
                                {
                                    key.Append(this.MinimumScale.Value);
                                    key.Append("..");
                                }
                            }

                            key.Append(this.MaximumScale.Value);
                        }
                    }
                }

                key.Append(")");
            }

            // The true and false values are appended without labels, so a key cannot show which of
            // the two was given when only one is set.
            if (this.TrueValue != null)
            {
                key.Append(", ");
                key.Append(this.TrueValue);
            }

            if (this.FalseValue != null)
            {
                key.Append(", ");
                key.Append(this.FalseValue);
            }

            return key.ToString();
        }
    }
}

namespace MiviTra.Common
{
    #region using

    using System;

    #endregion using

	/// <summary>An assembly level custom attribute which defines a prefix for and assembly's sections through full qualification.</summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
	internal class SettingsSectionAttribute:Attribute
	{
		string sectionName;

		internal SettingsSectionAttribute(string name)
		{
			// The section name is stored as given. GetSectionName uses it without lower-casing it,
			// unlike the assembly-name fallback.
			SectionName = name;
		}

		internal string SectionName
		{
			get
			{
				return sectionName;
			}
			set
			{
				sectionName = value;
			}
		}
	}
}

namespace MiviTra.Common
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Data.Metadata.Edm;

    public static class CommonSettingsExtensions
    {
        /// <summary>
        /// This list is process-wide static state shared by every caller. It stays null until the
        /// first mapping is added.
        /// </summary>
        private static StoreEdmMappingCollection storeEdmMappings = null;

        public static void AddStoreEdmMapping(StoreEdmMappingElement mapping)
        {
            // Create the collection on first use
            if (storeEdmMappings == null)
            {
                // The collection is created on the first add, so GetStoreEdmMappings returns null
                // rather than an empty collection until a mapping has been added.
                storeEdmMappings = new StoreEdmMappingCollection();
            }

            // A mapping with the same key as an existing one does not throw, because the
            // collection adds with throwIfExists set to false.
            storeEdmMappings.Add(mapping);
        }

        public static StoreEdmMappingCollection GetStoreEdmMappings()
        {
            return storeEdmMappings;
        }

        public static void ClearStoreEdmMappings()
        {
            // Setting the list back to null makes StoreEdmMappingsInternal fall back to the
            // configuration file again. A non-empty collection already cached in CommonSettings is
            // not affected.
            storeEdmMappings = null;
        }
    }
}
