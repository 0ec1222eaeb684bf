using System;
using System.Collections;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// This class holds information about the end result of name
	/// lookup for a LNA Net service.
	/// </summary>
	internal class LnaDescription
	{
		#region secrets
		/// <summary>
        /// A static final revision marker common to all ADO.Net files.
		/// </summary>
        internal const System.String footprint = "$Revision:   1.4.1.0  $";

		/// <summary>
		/// A flag indicating whether to perform failover. 
		/// </summary>
		private System.Boolean m_failover = true;

		/// <summary>
		/// A flag indicating whether load balancing is required.
		/// </summary>
		private System.Boolean m_loadBalance;

		/// <summary>
		/// A flag indicating whether the client should control the 
		/// sequence in which connection attempts are made.
		/// </summary>
		private System.Boolean m_sourceRoute;

		/// <summary>
		/// This is the maximum length in characters that can be exchanged 
		/// between clients and servers. 
		/// </summary>
		private System.Int32 m_sdu = 2048;

		private LnaConnectData m_connectData;

		/// <summary>
		/// The addresses of the end nodes whereto the connect has to be made.
		/// </summary>
		private System.Collections.ArrayList m_addressList = new System.Collections.ArrayList();

		#endregion

		/// <summary>
		/// </summary>
		/// <returns>flag indicating whether to perform failover</returns>
		internal System.Boolean Failover
		{
			get
			{
				return this.m_failover;
			}
		}

		/// <summary>
		/// </summary>
		/// <returns>flag indicating whether load balancing is required</returns>
		internal System.Boolean LoadBalance
		{
			get
			{
				return this.m_loadBalance;
			}
		}

		/// <summary>
		/// </summary>
		/// <returns>addresslist of end nodes whereto the connect has to be
		/// made</returns>
		internal System.Collections.ArrayList AddressList
		{
			get
			{
				return this.m_addressList;
			}
		}

		/// <summary>
		/// </summary>
		/// <returns>flag indicating whether the client should control the
		/// sequence in which connection attempts are made</returns>
		internal System.Boolean SourceRoute
		{
			get
			{
				return this.m_sourceRoute;
			}
		}

		/// <summary>
		/// </summary>
		/// <returns>the connect data used for the connect descriptors</returns>
		internal LnaConnectData ConnectData
		{
			get
			{
				return this.m_connectData;
			}
		}

		/// <summary>
		/// </summary>
		/// <returns>
		/// the maximum length in characters that can be exchanged between
		/// clients and servers.
		/// </returns>
		internal System.Int32 SDU
		{
			get
			{
				return this.m_sdu;
			}
		}

		/// <summary>
		/// Add LnaConnectDescriptors to a list according to the rules
		/// expressed by LnaDescription.
		/// </summary>
		/// <param name="seed"> randomizes load balancing </param>
		/// <param name="descriptors"> list to which descriptors will be added </param>
		internal void CollectConnectDescriptors(System.Int32 seed, ArrayList descriptors)
		{
			if (m_sourceRoute)
			{

				//
				// Leave the connection stack with no descriptors.  LnaSession will connect to
				// the name service and will ask the service to query its LDAP server for a
				// list of connection descriptors.
				//
				return;
			}

			//
			// Choose the starting point in the address list based on
			// load balancing requirement
			//
			System.Int32 start = 0;
			System.Int32 count = 0;
			if (m_loadBalance)
			{
				start = seed % m_addressList.Count;
			}

			//
			// now collect the connect descriptors
			//
			System.Int32 i = start;
			do
			{
				System.Object obj = m_addressList[i];
				System.Int32 before = descriptors.Count;

				if (obj is LnaAddressList)
				{
					LnaAddressList addrList = (LnaAddressList) obj;
					addrList.CollectConnectDescriptors(seed, m_connectData, descriptors);

				}
				else
				{
					LnaAddress addr = (LnaAddress) obj;
					if (addr.Protocol == LnaAddress.TCP)
					{
						descriptors.Add(new LnaConnectDescriptor(addr, m_connectData));
					}
				}

				if (!m_failover && before != descriptors.Count)
				{
					break;
				}

				i = (i + 1 == m_addressList.Count)?0:i+1;
				count++;

			}while(count < m_addressList.Count);

		}

	}
}
