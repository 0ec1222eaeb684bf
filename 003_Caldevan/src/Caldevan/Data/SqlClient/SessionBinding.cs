/*
 * Pairs a server connection with a command session, and creates an empty name collection and an
 * empty item list alongside them.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Caldevan.Data.SqlClient
{
	internal class SessionBinding
	{
		internal const string RevisionTag = "$Revision$";

		private StringCollection names;
        private ArrayList items;
		private ServerConnection connection;
		private CommandSession session;

		public SessionBinding(ServerConnection conn, CommandSession csr)
		{
			connection = conn;
			session = csr;
			names = new StringCollection();
			items = new ArrayList();
		}
	}
}
