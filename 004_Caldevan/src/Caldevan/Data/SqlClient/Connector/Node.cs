/*
 * Holds a node's settings, item list and connection data behind read-only properties; the fields
 * start at the defaults shown, such as a limit of 2048, and the properties only read them.
 */
using System.Collections;


namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class Node
	{
		internal const string RevisionTag = "$Revision$";

		private bool firstOption = true;


		internal bool FirstOption {
			get {
				return firstOption;
			}
		}


		private bool secondOption = false;


		internal bool SecondOption {
			get {
				return secondOption;
			}
		}


		private bool thirdOption = true;


		internal bool ThirdOption {
			get {
				return thirdOption;
			}
		}


		private int limit = 2048;


		internal int Limit {
			get {
				return limit;
			}
		}


		private ArrayList items = new ArrayList();


		internal ArrayList Items {
			get {
				return items;
			}
		}


		private ConnectData connectData;


		internal ConnectData ConnectInfo {
			get {
				return connectData;
			}
		}
	}
}
