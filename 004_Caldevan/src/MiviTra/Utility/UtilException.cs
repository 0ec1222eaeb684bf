/*
 * Defines an exception that stores a UtilExceptionReason and builds its message from a resource
 * string named after that reason, with optional detail text formatted into it or an inner
 * exception attached.
 */
using System;
using System.Resources;
using Caldevan.Data.SqlClient;

namespace MiviTra.Utility
{
	internal class UtilException : System.Exception
	{

        internal const String footprint = "$Revision:   1.12  $";

        /// <summary>
        /// One manager shared by all instances; if no resources exist under this base name in the
        /// assembly, GetString throws MissingManifestResourceException.
        /// </summary>
        static ResourceManager m_resourceManager = new ResourceManager("JalroNia.Utility.UtilityStrings", typeof(UtilException).Assembly);

        UtilExceptionReason m_eReason;

        internal UtilException(UtilExceptionReason eReason)
            : base(getReasonMessage(eReason))
        {
            m_eReason = eReason;
        }

        internal UtilException(UtilExceptionReason eReason, System.Exception exception)
            : base(getReasonMessage(eReason), exception)
        {
            m_eReason = eReason;
        }

        internal UtilException(UtilExceptionReason eReason, string messageInfo) :
            base(getReasonMessage(eReason, messageInfo))
        {
            m_eReason = eReason;
        }

        internal UtilExceptionReason Reason
        {
            get { return m_eReason; }
        }

        /// <summary>
        /// Formats messageInfo into the {0} placeholder of the looked-up text, so "Read failed:
        /// {0}" with "x" gives "Read failed: x".
        /// </summary>
        static private String getReasonMessage(UtilExceptionReason eReason, string messageInfo)
        {
            return String.Format(getReasonMessage(eReason), messageInfo);
        }

        static private String getReasonMessage(UtilExceptionReason eReason)
        {
            // The member name, such as "END_OF_STREAM", is the resource key, so renaming a member
            // also requires renaming its resource entry.
            String stringResourceName = (eReason).ToString();           

            String legendString = m_resourceManager.GetString(stringResourceName);

            return legendString;
            
        }
    }
}
