using System;
using System.Reflection;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// <p>
	/// Keeps track of the client program name, the host, and the domail/user name
	/// connecting to the server.
	/// 
	/// Version $Revision:   1.1.1.0  $ 
	/// </p>	
	/// </summary>
	internal class LnaCID
	{
		#region Fields

		internal const string footprint = "$Revision:   1.1.1.0  $";

		#region private fields

		private String m_program;
		private String m_host;
		private String m_user;

		#endregion

		#endregion

		internal LnaCID ()
		{
			String name = null;
			Assembly assembly = Assembly.GetEntryAssembly ();
			if (assembly != null)
			{
				name = assembly.GetName ().Name;
			}
			
			if (name == null || name == String.Empty)
			{
				// must be Cassini for ASP.NEt. If this doesn't work, then try the default
				AppDomain domain = AppDomain.CurrentDomain;
				if (domain != null)
				{
					name = domain.FriendlyName;
				}
				else
				{
					name = String.Empty;
				}
			}
			this.m_program = name;
			this.m_host = System.Environment.MachineName;
			this.m_user = System.Environment.UserName;
		}

		public override String ToString ()
		{
			return String.Format ("(CID=(PROGRAM={0})(HOST={1})(USER={2}))", m_program, m_host, m_user);
		}
	}
}
