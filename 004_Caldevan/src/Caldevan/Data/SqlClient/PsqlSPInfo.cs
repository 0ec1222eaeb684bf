using System;
using System.Data;
using System.Collections;
using System.Text;

using Caldevan.Data.SqlClient.Lna;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Parses a stored procedure call, resolves its name through the server, reads its arguments
    /// from the catalog, and builds the native anonymous block and internal parameter list used to
    /// run it.
    /// </summary>
    internal class PsqlSPInfo
    {
        /// <summary>
        /// States of the call-text scanner in parseProcedureCall; START and END are never entered
        /// as a target except START initially.
        /// </summary>
        private enum ES 
        {
            START,
            END,
            IDEN_SEP,
            IDEN,
            IDEN_SPACE,
            ARGUMENT,
            COMMA
        };

        internal const String footprint = "$Revision:   1.10.1.0  $";

        private System.Collections.Specialized.StringCollection m_identifiers;
        private string m_procedureName;
        private string m_packageName;
        private string m_schemaName;
        private ArrayList m_arguments;
        private PsqlSession m_session;
        private PsqlCursor m_cursor;
        private int m_cursorCount;
        // Return value is usually ":rtn".  For functions, the text is used to determine
        // the presence of a return value. 
        private string m_returnValue;
        private bool m_returnCursor;
        private int m_objectID;
        private int m_nameType;

        public PsqlSPInfo(PsqlSession session, PsqlCursor cursor)
        {
            m_session = session;
            m_cursor = cursor;
            m_identifiers = new System.Collections.Specialized.StringCollection();
            m_arguments = new ArrayList();
        }

        /// <summary>
        /// Returns false only when parsing fails; the parser as written always succeeds, so
        /// resolution and catalog lookup always run.
        /// </summary>
        internal bool initialize(string cmdText)
        {
            if (!parseProcedureCall(cmdText))
            {
                return false;
            }

            // If procedure isn't specified in my command text, lookup details and store them 
            // so we can substitute them into command text
            nameResolve();

            // Find out more info about the procedure.  This code might have problems with
            // cases in which the procedure is overloaded wich the same number of arguments
            gatherProcedureParameterInfo();

            return true;
        }

        /// <summary>
        /// Returns null when no user parameters were given and no cursor is expected. Otherwise the
        /// user parameters must line up, in order and direction, with the USER_PARAMETER arguments,
        /// or a count or direction mismatch is thrown.
        /// </summary>
        internal PsqlInternalParameterCollection createInternalParameterCollection(PsqlParameterCollection userParams)
        {
            // If the stored procedure does not have a return value, the userParams will likely
            // be empty.
            if ((userParams == null || userParams.Count == 0) && m_cursorCount == 0)
            {
                return null;
            }

            // The userParameterIndex is used to keep a running index of parameters the user passed.
            // The userParams collection currently does not contain the return value, so userParameterIndex
            // is used to keep track of where we are in the userParams collection when we copy over the
            // Parameter attributes.
            int userParameterIndex = 0;
            PsqlInternalParameterCollection collection = new PsqlInternalParameterCollection();
            PsqlInternalParameter parameter = null;

            // m_returnValue being set implies userParams is non-null here only if the earlier null
            // check let it through; a null collection with a cursor count above zero would fail on
            // this dereference.
            if (m_returnValue != null)
            {
                // The sproc actually has a return value.
                PsqlParameter returnValue = userParams.ReturnValueParameter;
                if (returnValue == null)
                {
                    if (m_returnCursor)
                    {
                        // If the user didn't supply a return value parameter, but 
                        // the cursor needs one, create an implicit one now.
                        parameter = new PsqlInternalParameter(ParameterDirection.ReturnValue, ":rtn");
                        collection.Add(parameter);
                    }
                    else
                    {
                        // But the user didn't supply one, so we need to note this fact now.
                        m_returnValue = null;
                    }
                }
                else
                {
                    parameter = new PsqlInternalParameter(returnValue, m_session, userParams.getParameterOrdinal(returnValue), 3, 0);
                    parameter.ParameterName = m_returnValue;
                    collection.Add(parameter);
                }
            }

            for (int argumentIndex = 0; argumentIndex < ArgumentCount; argumentIndex++)
            {
                PsqlArgument argument = getArgument(argumentIndex);
                switch (argument.Type)
                {
                    case PsqlArgumentType.USER_PARAMETER:
                        // Copy the current user's parameter info into the internal parameter.
                        if (userParameterIndex >= userParams.Count)
                        {
                            throw PsqlException.create(PsqlExceptionReason.CALDEVAN_SP_PARAMETER_COUNT_MISMATCH);
                        }
                        PsqlParameter param = userParams.getNthNonReturnValueParameter(userParameterIndex);
                        if (param == null)
                        {
                            throw PsqlException.create(PsqlExceptionReason.CALDEVAN_SP_PARAMETER_COUNT_MISMATCH);
                        }
                        if (param.Direction != argument.Direction)
                        {
                            // The PARAMETER for the sp varies from what we passed
                            throw PsqlException.create(PsqlExceptionReason.CALDEVAN_BAD_PARAMETER_DIRECTION);
                        }
                        parameter = new PsqlInternalParameter(param, m_session, userParams.getParameterOrdinal(param), 3, 0);
                        // Argument text is rewritten to a bind name, so the generated call text
                        // depends on this method having run first; user parameter 0 becomes ":v0",
                        // 1 becomes ":v1", and so on.
                        argument.Text = ":v" + userParameterIndex.ToString();
                        parameter.ParameterName = argument.Text;
                        collection.Add(parameter);
                        userParameterIndex++;
                        break;
                    // Cursor arguments keep the text given at construction and always get an
                    // implicit parameter, whatever the user supplied.
                    case PsqlArgumentType.CURSOR_PARAMETER:
                        // User has to use syscursor to get back a cursor,
		                // So ignore the cursor parameters in the SP call specified
		                // By the user, and explicitly create it here
                        parameter = new PsqlInternalParameter(argument.Direction, argument.Text);
                        collection.Add(parameter);
                        break;
                    // Literal expressions are written into the call text as is, so they can only
                    // feed inputs.
                    case PsqlArgumentType.EXPRESSION:
                        if (argument.Direction != ParameterDirection.Input)
                        {
                            throw PsqlException.create(PsqlExceptionReason.CALDEVAN_LITERAL_FOR_INPUT_ONLY);
                        }
                        break;
                    default:
                        break;
                }
            }

            return collection;
        }

        // generateUserParameters() will take the stored procedure name and generate 
        // the appropriate parameter collection.  This is useful mainly in instances
        // where the CommandBuilder.DeriveParameters functionality is called or something
        // like it.
        internal void generateUserParameters(PsqlCommand command)
        {
            if (command.CommandType != CommandType.StoredProcedure)
            {
                throw PsqlException.create(PsqlExceptionReason.CALDEVAN_COMMAND_TYPE_NOT_SP);
            }
            if (!parseProcedureCall(command.CommandText))
            {
                throw PsqlException.create(PsqlExceptionReason.CALDEVAN_COMMAND_TEXT_NOT_SP);
            }

            ColumnInfoSet columns = new ColumnInfoSet();
            LnaStatement statement = command.Connection.Session.m_conn.GetProcedureColumns(columns, null, null, command.CommandText, null);
            string[] names = new String[PsqlMessage.MAX_NUM_PARAMETERS + 1];
            string[] types = new String[PsqlMessage.MAX_NUM_PARAMETERS + 1];
            short[] sqlTypes = new short[PsqlMessage.MAX_NUM_PARAMETERS + 1];
            int[] scale = new int[PsqlMessage.MAX_NUM_PARAMETERS + 1];
            int[] precision = new int[PsqlMessage.MAX_NUM_PARAMETERS + 1];
            short param;
            // This array is one shorter than the others, so a procedure with MAX_NUM_PARAMETERS +
            // 1 non-cursor columns would overflow it first.
            ParameterDirection[] directions = new ParameterDirection[PsqlMessage.MAX_NUM_PARAMETERS];
            
            ResultCache results = new ForwardReadResultCache(statement, columns);
            if (results.ColInfoSet.Count > 0)
            {
                results.Open();
            }
            int count = 0;
            while (results.Relative(1, true)) 
            {
                // Column 4 is the parameter kind; rows of kind 3 (cursor) get no user parameter.
                if (results.GetObject(4).ToString() != "3")
                {
                    names[count] = results.GetObject(3).ToString();
                    types[count] = results.GetObject(6).ToString();
                    // 0 = return value
                    // 1 = input
                    // 2 = input/output
                    // 3 = cursor 
                    // 4 = output
                    param = (short)results.GetObject(4);
                    scale[count] = (int)results.GetObject(8);
                    precision[count] = (int)results.GetObject(7);
                    switch (param)
                    {
                        case 1:
                            directions[count] = ParameterDirection.Input;
                            break;
                        case 2:
                            directions[count] = ParameterDirection.InputOutput;
                            break;
                        case 4:
                            directions[count] = ParameterDirection.Output;
                            break;
                        // Return values (0) and any unknown kind fall back to Input.
                        default:
                            directions[count] = ParameterDirection.Input;
                            break;
                    }
                    sqlTypes[count] = (short)results.GetObject(14);
                    count++;
                }
            }
            results.Close();

            PsqlColumnInfo[] sysTableColumns;

            string cmdText = generateSystemTableCommand(true, out sysTableColumns);
            // The result of this query is not read here; it only leaves the cursor positioned on
            // the extended argument query.
            m_cursor.ExecuteQuery(cmdText, sysTableColumns);

            command.Parameters.Clear();
            for(int i=0;i<count;i++) 
            {
                PsqlParameter param2 = new PsqlParameter(names[i], sqlTypes[i], types[i], scale[i], precision[i], 0, directions[i], 255);
                command.Parameters.Add(param2);
            }
        }

        internal string ProcedureName 
        { 
            get
            {
                return m_procedureName;
            } 
            set
            {
                m_procedureName = value;
            } 
        }

        internal string PackageName
        { 
            get
            {
                return m_packageName;
            } 
            set
            {
                m_packageName = value;
            } 
        }

        internal string SchemaName
        { 
            get
            {
                return m_schemaName;
            } 
            set
            {
                m_schemaName = value;
            } 
        }

        internal int ArgumentCount
        {
            get
            {
                return m_arguments.Count;
            }
        }

        internal PsqlArgument getArgument(int argumentIndex)
        {
            return (PsqlArgument) m_arguments[argumentIndex];
        }

        internal int CursorCount
        {
            get
            {
                return m_cursorCount;
            }
        }

        private void addIdentifier(string identifier)
        {
            string normalizedIdentifier;
            if (identifier.StartsWith("\"") &&
                identifier.EndsWith("\"") &&
                identifier.Length > 2)
            {
                // For quoted identifiers strip off the quotes and 
                // maintain case
                normalizedIdentifier = identifier.Substring(1, identifier.Length - 2);
            }
            else
            {
                // Upcase non-quoted identifiers
                normalizedIdentifier = identifier.ToUpper();
            }
            m_identifiers.Add(normalizedIdentifier);
        }

        private void addArgument(string argumentText)
        {
            PsqlArgument argument = new PsqlArgument(argumentText);
            m_arguments.Add(argument);
        }

        /// <summary>
        /// position is the 1-based catalog position; inserting at position - 1 shifts later parsed
        /// arguments right. Cursor numbers start at 1 because m_cursorCount is pre-incremented.
        /// </summary>
        private void addCursorArgument(int position, ParameterDirection direction)
        {
            // Add one to count so that user's are one based
            PsqlArgument argument = new PsqlArgument(++m_cursorCount, direction);
            // Position is one based, so subtract one before using it to index
            // the collection
            m_arguments.Insert(position - 1, argument);
        }

        /// <summary>
        /// Reads catalog rows ordered by POSITION and sets each argument's direction, adding "?"
        /// placeholders for trailing arguments the call text left out and inserting cursor
        /// arguments where the catalog has REF CURSORs.
        /// </summary>
        private void gatherProcedureParameterInfo()
        {
            // Get Column info necessary to process DataReader        
            PsqlColumnInfo[] columnInfoArray;

            string cmdText = generateSystemTableCommand(false, out columnInfoArray);
            m_cursor.ExecuteQuery(cmdText, columnInfoArray);

            bool returnValueParsed = false;

            while (m_cursor.Read())
            {
                int position = m_cursor.Columns[0].getInt32(0);
                string dataType = (string) m_cursor.Columns[1].getData(0);
                string inOut = (string) m_cursor.Columns[2].getData(0);
                bool dataIsRefCursor = (dataType.CompareTo("REF CURSOR") == 0);

                // A position 0 row marks a function; its return goes into ":rtn", and a REF CURSOR
                // return counts as one cursor.
                if (position == 0)
                {
                    // Position 0 is the return value
                    m_returnValue = ":rtn";
                    if (dataIsRefCursor)
                    {
                        // A ref cursor cannot be retrieved as anything but the return value
                        m_returnCursor = true;
                        m_cursorCount++;
                    }
                }
                else
                {
                    if (position == 1)
                    {
                        // Seeing position 1 twice means more than one overload matched, which
                        // cannot be told apart here.
                        if (returnValueParsed)
                        {
                            throw PsqlException.create(PsqlExceptionReason.CALDEVAN_SP_AMBIGOUS);
                        }
                        returnValueParsed = true;
                    }

                    ParameterDirection direction = determineParameterDirection(position, inOut);

                    if (dataIsRefCursor)
                    {
                        direction = ParameterDirection.InputOutput;
                        addCursorArgument(position, direction);
                    }
                    else
                    {
                        // Set the direction of the parameter argument.  We should really check
                        // to see what our data type is as well.  This will be important if we ever
                        // support implicit conversions
                        if (position > m_arguments.Count)
                        {
                            // With DBASE_OPTIONS = READ_DEFAULT we can have 
                            // a procedure call that is missing some of the trailing
                            // arguments and the return value is still null
                            // also add a ?'s for any missing return value
                            addArgument("?");
                        }
                        PsqlArgument argument = getArgument(position - 1);
                        argument.Direction = direction;
                    }
                }
            }
        }

        /// <summary>
        /// Position 0 is always ReturnValue. Otherwise the IN_OUT text is searched: "IN/OUT" gives
        /// InputOutput, "IN" Input, "OUT" Output, and text with neither stays Output.
        /// </summary>
        private ParameterDirection determineParameterDirection(int position, string paramType)
        {
            ParameterDirection direction = ParameterDirection.Output;
            if (position == 0)
            {
                direction = ParameterDirection.ReturnValue;
            }
            else
            {
                bool inParam = (paramType.IndexOf("IN")  >= 0);
                bool outParam = (paramType.IndexOf("OUT")  >= 0);

                if ((inParam) && (outParam))
                {
                    direction = ParameterDirection.InputOutput;
                }
                else if (inParam)
                {
                    direction = ParameterDirection.Input;
                }
                else if (outParam)
                {
                    direction = ParameterDirection.Output;
                }
            }
            return direction;
        }

        /// <summary>
        /// Splits "a.b.c arg1,arg2" into identifiers (split on '.' until the first space) and
        /// arguments (split on ','). Spaces only separate identifiers from arguments; quotes,
        /// parentheses and spaces inside arguments are kept as text. Always returns true.
        /// </summary>
        internal bool parseProcedureCall(string cmdText)
        {
            ES state = ES.START;

            int i;
            int length = cmdText.Length;
            int tokenStart = 0;
            int tokenLength = 0;
            m_identifiers.Clear();
            m_arguments.Clear();

            for(i=0; i < length; i++)
            {
                char currentChar = cmdText[i];
                switch (state) 
                {
                case ES.START:
                    if (currentChar == ' ')
                    {
                        // Eat white space
                        continue;
                    }
                    tokenStart = i;
                    tokenLength = 1;
                    state = ES.IDEN;
                    break;
                case ES.IDEN_SEP:
                    // The character after a '.' starts the next identifier even if it is a space.
                    tokenStart = i;
                    tokenLength = 1;
                    state = ES.IDEN;
                    break;
                case ES.IDEN:
                    if (currentChar == '.')
                    {
                        addIdentifier(cmdText.Substring(tokenStart,tokenLength));
                        state = ES.IDEN_SEP;
                    }
                    else if (currentChar == ' ')
                    {
                        addIdentifier(cmdText.Substring(tokenStart,tokenLength));
                        state = ES.IDEN_SPACE;
                    }
                    else
                    {
                        tokenLength++;
                    }
                    break;
                case ES.IDEN_SPACE:
                    if (currentChar == ' ')
                    {
                        // Eat white space
                        continue;
                    }
                    state = ES.ARGUMENT;
                    tokenStart = i;
                    tokenLength = 1;
                    break;
                case ES.ARGUMENT:
                    if (currentChar == ',')
                    {
                        addArgument(cmdText.Substring(tokenStart,tokenLength));
                        state = ES.COMMA;
                        // The comma becomes the first character of a token that COMMA immediately
                        // replaces, so argument text never includes it.
                        tokenStart = i;
                        tokenLength = 1;
                    }
                    else 
                    {
                        tokenLength++;
                    }
                    break;
                case ES.COMMA:
                    state = ES.ARGUMENT;
                    tokenStart = i;
                    tokenLength = 1;
                    break;
                default:
                    break;
                }
            }
	        // Clean up state - the last identifier may not have hit a 
	        // space state yet
            if (state == ES.IDEN)
            {
                addIdentifier(cmdText.Substring(tokenStart, tokenLength));
            }
	        else if (state == ES.ARGUMENT)
            {
                // Final argument may not have hit the comma that
                // indicates the start of the next argument.  Note
                // that if the final argument is an empty string,
                // the argument will not be recorded -- this is the
                // desired behavior, since the functionality is for
                // signaling that there are no further arguments.
                addArgument(cmdText.Substring(tokenStart, tokenLength));
            }

            return true;
        }

        /// <summary>
        /// Wraps the call in BEGIN ... END; with each name part double-quoted, e.g. BEGIN :rtn :=
        /// "S"."P"."F"(:v0,5); END;. Argument text must already hold bind names from
        /// createInternalParameterCollection.
        /// </summary>
        internal string generateNativeProcedureCall()
        {
            StringBuilder builder = new StringBuilder();

            // PSQL2K-3967 Oracle error while executing SP through ADO.NET shall 
            // display complete message.  
            builder.Append("BEGIN ");

            if (m_returnValue != null)
            {
                builder.Append(m_returnValue);
                builder.Append(" := ");
            }

            string s; 
            s = SchemaName; if (s != null) 
            {
                builder.Append("\"");
                builder.Append(s);
                builder.Append("\".");
            }
            s = PackageName; if (s != null) 
            {
                builder.Append("\"");
                builder.Append(s);
                builder.Append("\".");
            }
            builder.Append("\"");
            builder.Append(ProcedureName);
            builder.Append("\"");
            builder.Append("(");

            for (int i = 0; i < ArgumentCount; i++)
            {
                if (i != 0)
                {
                    builder.Append(",");
                }
                builder.Append(getArgument(i).Text);
            }

            builder.Append("); END;");

            return builder.ToString();
        }

        /// <summary>
        /// Builds the catalog query on SYS.ALL_ARGUMENTS for m_objectID ordered by POSITION; column
        /// descriptions match the selected columns one to one, so the two lists must change
        /// together.
        /// </summary>
        private string generateSystemTableCommand(bool extendedInfo, out PsqlColumnInfo[] columnsInfo)
        {
            int count;
            if (extendedInfo) {
                count = 6;
            }
            else
            {
                count = 3;
            }
            columnsInfo = new PsqlColumnInfo[count];

            columnsInfo[0] = new PsqlColumnInfo("POSITION", (short)3, 17);
            columnsInfo[1] = new PsqlColumnInfo("DATA_TYPE", m_session, 30);
            columnsInfo[2] = new PsqlColumnInfo("IN_OUT", m_session, 9);
            if (extendedInfo) 
            {
                columnsInfo[3] = new PsqlColumnInfo("DATA_LENGTH", (short)3, 17);
                columnsInfo[4] = new PsqlColumnInfo("DATA_PRECISION", (short)3, 17);
                columnsInfo[5] = new PsqlColumnInfo("DATA_SCALE", (short)3, 17);
            }

            StringBuilder builder = new StringBuilder();

            builder.Append("SELECT POSITION, DATA_TYPE, IN_OUT");
            if (extendedInfo) 
            {
                builder.Append(", DATA_LENGTH, DATA_PRECISION, DATA_SCALE");
            }
            builder.Append(" FROM SYS.ALL_ARGUMENTS WHERE DATA_LEVEL=0 ");
            builder.Append("AND OBJECT_ID = " + m_objectID.ToString());
            // SP with two parameters may give us 3 items, 2, where the NameType = S (SUB_PROGRAM)
            // and 0 which represents the procedure itself.  The 0 I think is the return value.  
            // To avoid this we pay attention to the Name_type passed back in name_resolve()
            if(m_nameType == 9) // 9 == S, the SUB_PROGRAM indicator
            {
                string procedureName = ProcedureName;
                builder.Append(" AND OBJECT_NAME = '" + (procedureName == null ? null : procedureName.Replace("'", "''")) + "'");
            }

            builder.Append(" ORDER BY POSITION");
            
            return builder.ToString();
        }

        /// <summary>
        /// Resolves the dotted identifiers into schema, package and procedure via
        /// dbms_utility.name_resolve and stores the name type and object id used by the catalog
        /// query.
        /// </summary>
        private void nameResolve()
        {
            StringBuilder builder = new StringBuilder();
            PsqlParameterCollection outputParams = new PsqlParameterCollection();
            PsqlInternalParameterCollection internalParams;

            builder.Append("begin dbms_utility.name_resolve ('");

            ColumnInfoSet columns = new ColumnInfoSet();
            LnaStatement statement = m_session.m_conn.GetProcedureColumns(columns, null, null, m_procedureName, null);
            ResultCache results = new ForwardReadResultCache(statement, columns);
            if (results.ColInfoSet.Count > 0)
            {
                results.Open();
            }
            int length = 0;
            while (results.Relative(1, true)) 
            {
                length++;
            }
            results.Close();
            // Cleared before any argument is read; a return value is recorded only when the
            // catalog reports one.
            m_returnValue = null;

            bool first = true;

            foreach (string identifier in m_identifiers)
            {
                if (!first)
                {
                    builder.Append(".");
                }
                // Identifiers are embedded in a quoted literal, so single quotes are doubled.
                builder.Append(identifier.Replace("'", "''"));
                first = false;
            }

            builder.Append("',1,:schema,:package,:procedure,:dblink,:part1type,:objectnum); end;");

            // Six outputs in the order of the bind names: schema, package, procedure, dblink, part
            // type, object number.
            outputParams.Add(String.Empty, PsqlDbType.VarChar).Direction = ParameterDirection.Output;
            outputParams.Add(String.Empty, PsqlDbType.VarChar).Direction = ParameterDirection.Output;
            outputParams.Add(String.Empty, PsqlDbType.VarChar).Direction = ParameterDirection.Output;
            outputParams.Add(String.Empty, PsqlDbType.VarChar).Direction = ParameterDirection.Output;
            outputParams.Add(String.Empty, PsqlDbType.Integer).Direction = ParameterDirection.Output;
            outputParams.Add(String.Empty, PsqlDbType.Integer).Direction = ParameterDirection.Output;

            internalParams = outputParams.createInternalParameterCollection(
                m_session, 
                6,
            	3, 
				0);

            m_cursor.Execute(builder.ToString(), false, CommandType.StoredProcedure, internalParams, null, CommandBehavior.Default, false);
            internalParams.copyBackOutputParams(m_session, outputParams);

            // Evaluated output params:
            // 0 : Schema
            // 1 : Package
            // 2 : Subprog
            // 3 : Link
            // 4 : Type
            // 5 : Object_ID

            m_nameType = (int) outputParams[4].Value;

            // Some of these can be nulls.
            // 9 is the valid SUB_PROGRAM id.

            if (outputParams[0].Value != System.DBNull.Value)
            {
                // Null parts leave the previously stored names unchanged.
                m_schemaName = (String)outputParams[0].Value;
            }
            if (outputParams[1].Value != System.DBNull.Value)
            {
                m_packageName = (String)outputParams[1].Value;
            }
            if (outputParams[2].Value != System.DBNull.Value)
            {
                m_procedureName = (String)outputParams[2].Value;
            }
            // The object id stored is the objectnum output.
            m_objectID = (int) outputParams[5].Value;
        }
    }
}
