using System;
using System.Collections;
using System.Data;

namespace Caldevan.Data.SqlClient {

    /// <summary>
    ///  This is the collection of input or output parameters of a Caldevan.Data.SqlClient SqlCommand object
    ///  <para>
    ///  This implements the core ADO.NET interfaces to support the development of Data Providers that provide
    ///  strongly typed DataParameters. 
    ///  </para>
    ///  <para>
    ///  It has several implementations that vary depending on the length of the collection.
    ///  The pre-extent is based on the length of the collection
    ///  </para>
    /// </summary>
    /// <remarks>
    /// This allocates the internal arrays inside of the PreparexxxObject class
    /// only when parameters are added to the collection.
    /// </remarks>
    internal class PsqlInternalParameterCollection : ArrayList {

        /// <summary>
        /// number rows of input array bind family of parameters
        /// <para>Zero -> not an array bind</para>
        /// </summary>
        private int m_arrayBindCount = 0;

        /// <summary>
        /// number rows of input array bind family of parameters when the params were created
        /// <para>Zero -> not an array bind</para>
        /// </summary>
        private int m_arrayBindCountInitial = 0;

        /// <summary>
        /// constructor that creates an empty collection
        /// </summary>
        internal PsqlInternalParameterCollection() {
        }  // constructor

        /// <summary>
        /// constructor that preallocates the preExtent given the specified parameter count
        /// </summary>
        /// <param name="paramCount">initial size of the collection (or 0 for a default)</param>            
        internal PsqlInternalParameterCollection(int paramCount) {

            // Fills the collection with empty placeholder parameters so callers can index every
            // position before the real binds exist.
            for (int i = 0; i < paramCount; i++) {
                PsqlInternalParameter param = new PsqlInternalParameter();
                this.Add(param);
            }
        }  // constructor

        /// <summary>
        /// Number of rows in an Array Bind operation
        /// </summary>
        internal int ArrayBindCount {
            get { return m_arrayBindCount; }
            set { m_arrayBindCount = value; }
        }

        /// <summary>
        /// Number of rows in an Array Bind operation when the parameters were created
        /// </summary>
        internal int ArrayBindCountInitial {
            get { return m_arrayBindCountInitial; }
            set { m_arrayBindCountInitial = value; }
        }

        /// <summary>
        /// access item in the collection
        /// </summary>
        /// <param name="i">position within the collection (0 based)</param>
        /// <returns>the forwardOnly parameter component object in the collection</returns>
        internal PsqlInternalParameter at(int i) {
            return (PsqlInternalParameter)this[i];
        }  // at

        /// <summary>
        /// Iterate over all of the input buffers and set the ArrayBind data buffer position
        /// </summary>
        /// <param name="currentRow">ArrayBind data buffer position</param>
        internal void setCurrentRow(int currentRow) {

            // for each forwardOnly parameter in the list
            foreach (PsqlInternalParameter param in this) {
                // Moves every parameter to the same array-bind row, so all buffers in one row are
                // read and written together.
                param.CurrentRow = currentRow;
            }
        }  // setCurrentRow

        /// <summary>
        /// Copy all of the out bind values in the parameters in the member collection
        /// over to the user's parameter buffers
        /// </summary>
        /// <param name="session">session handle</param>
        /// <param name="userParams">user's parameter collection</param>
        internal void copyBackOutputParams(PsqlSession       session, 
                                           PsqlParameterCollection userParams) {

            // for each internal param
            foreach (PsqlInternalParameter param in this) {

                // only store the output value if this is a user parameter
                if ((param.IsCursor == false) && (param.Direction != ParameterDirection.Input)) {

                    // get the corresponding user parameter
                    PsqlParameter userParam = userParams[param.UserParamOrdinal];
                    // Cursor parameters and input-only parameters are skipped. UserParamOrdinal
                    // must therefore be a valid index into userParams for every other parameter.
                    param.StoreOutputValues(userParam, session);
                }
            }

        }  // copyBackOutputParams

    }
}
