/*
 * Captures the running program's name, the machine name and the user name once, at construction,
 * and formats them into a fixed "(CID=...)" clause whenever ToString is called.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    using System;
    using System.Reflection;

    internal class ClientIdentity
    {
        private string programName;
        private string hostName;
        private string userName;

        internal ClientIdentity()
        {
            // The name falls back from the entry assembly's name to the current AppDomain's
            // friendly name, and to an empty string if neither gives one; GetEntryAssembly is null
            // when no managed entry assembly exists.
            string name = null;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                name = entryAssembly.GetName().Name;
            }
            if (string.IsNullOrEmpty(name))
            {
                AppDomain domain = AppDomain.CurrentDomain;
                if (domain != null)
                {
                    name = domain.FriendlyName;
                }
                else
                {
                    name = string.Empty;
                }
            }
            programName = name;
            hostName = Environment.MachineName;
            userName = Environment.UserName;
        }

        public override string ToString()
        {
            return string.Format("(CID=(PROGRAM={0})(HOST={1})(USER={2}))", programName, hostName, userName);
        }
    }
}
