using System;
using System.Net.Sockets;
using System.IO;
using Caldevan.Data.SqlClient.Utilities;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary> This class implements the Environment class for LNA.</summary>
	internal class LnaEnvironment:LnaObject
	{
		internal LnaEnvironment(LnaSession session):base(session)
		{
		}
		
		internal override void  Close()
		{
			if (!(IsClosed()))
			{
				base.Close();
				try
				{
					this.m_session.Close();
				}
				catch(System.IO.IOException ex)
				{
					throw PsqlException.createLnaServerException(ex.ToString());
				}
			}
		}
		
		internal override bool IsClosed()
		{
			return this.m_session.IsClosed();
		}
		
		/// <summary> This method will connect thru a LNA session to the Psql
		///  server and allocate a database connection
		/// </summary>
		/// <param name="connString">database connection string
		/// </param>
		/// <returns>	The connection descriptor
		/// 
		/// </returns>
		/// <throws>  CaldevanException   </throws>
		/// <summary>  LnaException   </summary>
		internal virtual LnaConnection Connect(System.String connString)
		{
			
			this.m_errorsCleared = false;
			
			try
			{
                // Convert the connection string to bytes
				byte[] bytes = Encoding.GetBytes(connString);
				int length = bytes.Length;
				
				// Need to leave space for and fill in the LNA encrytion header,
				//  an expanded version v3.50-1.0 holds the current time of day
				//  in milliseconds, in the first two bytes of the buffer... .
				byte[] data = new byte[length + 2];
				long ms = ((System.DateTime.Now.Ticks - 621355968000000000) / 10000);
				data[0] = (byte) (ms & 0xff);
				data[1] = (byte) ((ms >> 8) & 0xff);

                // Copy the connection string into the encryption data
				System.Array.Copy(bytes, 0, data, 2, length);
				encrypt(data);
				
				// Create the request
				LnaRequest req = new LnaRequest((LnaObject) this);
				req.Function = 65;
				req.WriteBytes(data);
				req.Write(256);
				
				// Make the connect call
				LnaResponse resp = this.m_session.Request(req);

				// Create the connection descriptor
				LnaConnection connection = new LnaConnection(this);

				// Read the data
				connection.ReadFrom(resp);

				// Bad things can happen here, need to close on error			
				try
				{

					// Check for an error - need an error object, and we
					//  may need to close the connection as well.
					if (resp.ReturnCode == LnaConstants.LNA_ServerError)
						connection.CheckError(resp);
					this.CheckError(resp);

				}
				catch (LnaException e)
				{
					connection.Close();
					throw e;
				}
				catch (PsqlException x)
				{
					connection.Close();
					throw x;
				}
				return connection;
			}
			catch (System.IO.IOException ex)
			{
				throw PsqlException.createLnaServerException(ex.ToString());
			}
		}
		
		private static int gcd(int a, int b)
		{
			if (a == 0 || b == 0)
				return (a == 0)?b:a;
			if (a <= b)
				return gcd(a, b % a);
			return gcd(a % b, b);
		}
		
		private static byte munge(byte oc, int n)
		{
			System.Int32 c = (System.SByte) oc;

			return (byte) (c << ((c + n) & 7) | c >> (~(c + n) & 7));
		}
		
		private static void  encrypt(byte[] data)
		{
			int length = data.Length;
			for (int cycle = 1; cycle < length; ++ cycle)
			{
				if (gcd(cycle, length) <= 1)
				{
					for (int k = 0; ; )
					{
						int prev = k;
						k = (k + cycle) % length;
						if (k == 0)
							break;
						data[k] ^= munge(data[prev], k);
					}
				}
			}
			for (int i = 1; i < length; ++ i)
				data[0] ^= data[i];
		}
		
		internal static void  decrypt(byte[] data)
		{
			{
				int length = data.Length;
				for (int i = 1; i < length; ++ i)
					data[0] ^= data[i];
				for (int cycle = length - 1; cycle > 0; -- cycle)
				{
					if (gcd(cycle, length) <= 1)
					{
						for (int k = length - cycle; ; )
						{
							int j = k;
							if (j == 0)
								break;
							k = (k - cycle + length) % length;
							data[j] ^= munge(data[k], j);
						}
					}
				}
			}
		}
	}
}
