/*
 * Defines an exception that carries a UtilExceptionReason and takes its message from a resource
 * table. The name of the reason's enum member is the lookup key in the UtilityStrings resources of
 * this assembly. The reason stays readable through Reason, so callers can branch on it without
 * parsing the message.
 */
using System;
using System.Resources;

namespace MiviTra.Utility
{
    internal class UtilException : Exception
    {
        internal const string footprint = "$Revision:   1.15.5.0  $";

        static ResourceManager m_resourceManager = new ResourceManager("JalroNia.Utility.UtilityStrings",
            typeof(UtilException).Assembly);

        UtilExceptionReason m_eReason;

        internal UtilException(UtilExceptionReason eReason) : base(GetReasonMessage(eReason))
        {
            m_eReason = eReason;
        }

        internal UtilException(UtilExceptionReason eReason, Exception exception) : base(GetReasonMessage(eReason), exception)
        {
            m_eReason = eReason;
        }

        /// <summary>
        /// The message is formatted before the base constructor runs. If the key is missing,
        /// GetString returns null and String.Format throws ArgumentNullException instead of
        /// creating this exception.
        /// </summary>
        internal UtilException(UtilExceptionReason eReason, String messageInfo) : base(getReasonMessage(eReason, messageInfo))
        {
            m_eReason = eReason;
        }

        internal UtilExceptionReason Reason
        {
            get
            {
                return m_eReason;
            }
        }

        static string getReasonMessage(UtilExceptionReason eReason, String messageInfo)
        {
            String message = GetReasonMessage(eReason);
            // messageInfo fills {0} of the looked-up text.
            return String.Format(message, messageInfo);
        }

        internal static String GetReasonMessage(UtilExceptionReason eReason)
        {
            String resKey = eReason.ToString();
            String message = m_resourceManager.GetString(resKey);
            return message;
        }

    }
}
