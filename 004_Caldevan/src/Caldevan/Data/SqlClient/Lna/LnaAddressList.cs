using System;
using System.Collections;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// <p>
	/// LnaAddressList gives users flexibility to handle connection failover and
	/// connection load balancing. This class is not implemented correctly for .NET 
	/// because in the failover case it handles only a list of one address and the 
	/// load balance case handles only about three addresses. Like all the LNA .NET
	/// code, only a subset of the function needed for the .NET is implemented.
	/// 
	/// Version $Revision:   1.2.1.0  $ 
	/// </p>	
	/// </summary>
	internal class LnaAddressList
	{
		#region Fields

		internal const string footprint = "$Revision:   1.2.1.0  $";

        private bool m_loadBalance = false;
        private bool m_sourceRoute = false;
		private bool m_failover = true;
		private ArrayList m_addressList = new ArrayList ();
		
		#endregion

		#region Internals

		internal LnaAddressList (LnaValueInfo addressList)
		{
			foreach (String addrs in addressList.Values)
			{
				LnaValueInfo addrInfo = new LnaValueInfo (addrs);

				if (addrInfo.Equals ("ADDRESS"))
				{
					String host = null, port = null;
					foreach (String item in addrInfo.Values)
					{
						LnaValueInfo itemInfo = new LnaValueInfo (item);
						if (itemInfo.Equals ("HOST"))
						{
							host = itemInfo.Value;
						}
						else if (itemInfo.Equals ("PORT"))
						{
							port = itemInfo.Value;
						}
					}
					LnaAddress addr = new LnaAddress (host, port);
					m_addressList.Add (addr);
				}
				else if (addrInfo.Equals ("ADDRESS_LIST"))
				{
					LnaAddressList addrs2 = new LnaAddressList (addrInfo);
					m_addressList.Add (addrs2);
				}
				else if (addrInfo.Equals ("FAILOVER"))
				{
					m_failover = addrInfo.GetBoolValue ();
				}
				else if (addrInfo.Equals ("LOAD_BALANCE"))
				{
					m_loadBalance = addrInfo.GetBoolValue ();
				}
				else if (addrInfo.Equals ("SOURCE_ROUTE"))
				{
					m_sourceRoute = addrInfo.GetBoolValue ();
				}
			}
		}

		#endregion

		#region Properties

		internal bool Failover
		{
			get
			{
				return this.m_failover;
			}
		}

		internal bool LoadBalance
		{
			get
			{
				return this.m_loadBalance;
			}
		}

		internal ArrayList AddressList
		{
			get
			{
				return this.m_addressList;
			}
		}

		internal bool SourceRoute
		{
			get
			{
				return this.m_sourceRoute;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Get the first address in the list that has TCP as the protocol.
		/// </summary>
		/// <returns>The first TCP address, or null if there is none</returns>
		internal LnaAddress GetFirstTCPAddress ()
		{
			LnaAddress addr = null;

			foreach (Object obj in m_addressList)
			{
				if (obj is LnaAddressList)
				{
					LnaAddressList addrs = (LnaAddressList) obj;
					addr = addrs.GetFirstTCPAddress ();

					if (addr == null)
					{
						continue;
					}
					else
					{
						return addr;
					}
				}
				else
				{
					addr = (LnaAddress) obj;

					if (addr.Protocol == LnaProtocol.TCP)
					{
						return addr;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// If there are multiple addresses to choose from, then collect the list of
		/// connect descriptors in which to attempt the connection. If load balancing
		/// is not on then start processing in the order the addresses appear in the
		/// connect string, otherwise rotate the starting point in a round-robin 
		/// fashion.
		/// </summary>
		/// <param name="seed">Number to pick the starting address when loadbalance is on</param>
		/// <param name="connectData">The easly connect information</param>
		/// <param name="descriptors">Where the descriptors are collected</param>
		internal void CollectConnectDescriptors (int seed, LnaConnectData connectData, ArrayList descriptors)
		{
            // Retry is processed higher up the stack, so here our main
            // determination in the list of addresses is based upon failover and 
            // the presence of a source route flag.
			if (m_sourceRoute)
			{
				return;
			}

			int index = 0;
			int count = 0;
			if (m_loadBalance)
			{
				index = seed % m_addressList.Count;
			}

			int start = index;
			do
			{
				object addrs = m_addressList[index];
				int size = descriptors.Count;

				if (addrs is LnaAddressList)
				{
					LnaAddressList addresses = (LnaAddressList) addrs;
					addresses.CollectConnectDescriptors (seed, connectData, descriptors);
				}
				else
				{
					LnaAddress addr = (LnaAddress) addrs;

					if (addr.Protocol == LnaProtocol.TCP)
					{
						descriptors.Add (new LnaConnectDescriptor (addr, connectData));
					}
				}

				if (!m_failover && size != descriptors.Count)
				{
					return;
				}

				if (index + 1 == m_addressList.Count)
				{
					index = 0;
				}
				else
				{
					index++;
				}
				count ++;
			}
			while (count < m_addressList.Count);
		}
		#endregion
	}
}
