using System.Resources;
using System.Text;
using Caldevan.Data.Common;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    internal class MessageLookup
    {
        internal const string Revision = "$Revision$";

        internal const int FirstLimit = 86;

        internal const int SecondLimit = 7;
        internal const int ThirdLimit = 7;
        internal const int FourthLimit = 11;
        internal const int FifthLimit = 50;

        internal const int SixthLimit = 17;

        /// <summary>
        /// Provider strings are checked first, then the common strings, and finally the key itself
        /// is returned, so the result is never null. The culture is the thread's CurrentUICulture,
        /// not CaldevanStrings.Culture.
        /// </summary>
        internal static string GetLocalizedString(string key)
        {
            string text;
            text = CaldevanStrings.ResourceManager.GetString(key);

            if (text == null)
            {
                text = Caldevan.Data.Common.CommonStrings.ResourceManager.GetString(key);
                if (text == null)
                    text = key;
            }

            return text;
        }
    }
}
