using System;
using System.Collections;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// This class represents a list of LnaDescriptions for naming contexts.
	/// </summary>
	internal class LnaDescriptionList
	{
		#region secrets
		/// <summary>
        /// A static final revision marker common to all ADO.Net files.
		/// </summary>
        internal const System.String footprint = "$Revision:   1.3.1.0  $";

		/// <summary>
		/// a flag indicating whether to perform failover 
		/// </summary>
		private System.Boolean m_failover = true;

		/// <summary>
		/// a flag indicating whether load balancing is required 
		/// </summary>
		private System.Boolean m_loadBalance = true;

		/// <summary>
		/// a flag indicating whether the client should control the sequence in
		/// which connect attempts are to be made
		/// </summary>
		private System.Boolean m_sourceRoute;

        /// <summary>
        /// Contains an ArrayList of LnaDescription objects
        /// </summary>
		private System.Collections.ArrayList m_descriptorList = new System.Collections.ArrayList();
		#endregion

		/// <summary>
		/// Create a LnaDescriptionList from a LnaDescription
		/// </summary>
		/// <param name="descriptor"> initial element for this list </param>
		internal LnaDescriptionList(LnaDescription descriptor)
		{
			m_descriptorList.Add(descriptor);
		}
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
		/// <returns>listContaining the LnaDescription definitions for this
		///list</returns>
		internal System.Collections.ArrayList DescriptorList
		{
			get
			{
				return this.m_descriptorList;
			}
		}

		/// <summary>
		/// </summary>
		/// <returns>flag indicating whether the client should control the
		/// sequence in which connect attempts are to be made</returns>
		internal System.Boolean SourceRoute
		{
			get
			{
				return this.m_sourceRoute;
			}
		}

		/// <summary>
		/// Create a list of connect descriptors based on contents of a descriptor
		/// list. 'The core of connect processing'.
		/// </summary>
		/// <param name="seed">
		/// used to choose to first element in a circular list if failover is 
		/// enabled. Normally this will be generated randomly, but must also be 
		/// controlled externally to allow for repeatable tests.
		/// </param>
		/// <param name="descriptors">the list of connect descriptors</param>
		/// <param name="netServiceName">the net service name, used in the error
		/// raised when no descriptor was found</param>
		internal void CollectConnectDescriptors(System.Int32 seed, ArrayList descriptors, System.String netServiceName)
		{

			if (m_sourceRoute)
			{

				//
				// act so that LnaSession will not connect to the net service
				//
				return;
			}

			//
			// Choose the starting point in the descriptor list based on
			// load balancing requirement
			//
			System.Int32 start = 0;
			System.Int32 count = 0;
			if (m_loadBalance)
			{
				start = seed % m_descriptorList.Count;
			}

			//
			// now process the descriptors
			//
			System.Int32 i = start;
			do
			{
				LnaDescription desc = (LnaDescription) m_descriptorList[i];
				System.Int32 before = descriptors.Count;

				desc.CollectConnectDescriptors(seed, descriptors);

				if (!m_failover && before != descriptors.Count)
				{
					break;
				}

				i = (i + 1 == m_descriptorList.Count)?0:i+1;
				count++;
			}while(count < m_descriptorList.Count);

			//
			// at end of successful life, let us make sure we attempted to connect somewhere
			//
			if (descriptors.Count == 0)
			{
				throw PEM.NoTcpAddressFound(netServiceName);
			}
		}
	}
}
