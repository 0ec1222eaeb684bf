/*
 * Scrambles byte arrays in place so the change can be undone, and as a chained resource it
 * disconnects its connection when flushed. Mix and ReverseMix are exact inverses: ReverseMix first
 * undoes the fold into byte 0, then replays each chain backwards in reverse step order.
 */
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class ByteMixer : ChainedResource
	{
		internal ByteMixer(ILnaConnection owner) : base(owner)
		{
		}

		internal override void Flush()
		{
			// IsFlushed reports whether the connection is disconnected, so this branch runs only
			// while it is connected.
			if (!IsFlushed()) {
				base.Flush();
				try {
					connection.Disconnect();
				}

				catch (IOException ex) {
					throw PsqlException.CreateFromMessage(ex.ToString());
				}
			}
		}

		internal override bool IsFlushed()
		{
			return !connection.IsConnected();
		}

		private static int Gcd(int first, int second)
		{
			if (first != 0) {
				if (0 != second) {
					if (first <= second)
						return Gcd(first, second % first);
					return Gcd(first % second, second);
				}
				return first;
			}
			return second;
		}

		private static byte Rotate(byte value, int shift)
		{
			sbyte signedValue = (sbyte)value;
			return (byte)((signedValue << ((signedValue + shift) & 7)) | ((signedValue >> ((~(signedValue + shift)) & 7))));
		}

		private static void Mix(byte[] data)
		{
			int length = data.Length;
			// Each step that shares no factor with the length walks 0, step, 2·step, … modulo the
			// length, visiting every nonzero position once; for length 4, steps 1 and 3 run and
			// step 2 is skipped.
			for (int step = 1; step < length; step++) {
				if (Gcd(step, length) <= 1) {
					int position = 0;
					do {
						int previous = position;
						position = (position + step) %length;
						if (position == 0)
							break;
						data[position] ^= Rotate(data[previous], position);
					} while (true);
				}
			}

			for (int i = 1; i < length; i++)
				data[0] ^= data[i];

		}

		internal static void ReverseMix(byte[] data)
		{
			int length = data.Length;
			for (int i = 1; i < length; i++)
				data[0] ^= data[i];


			for (int step = length - 1; step > 0; step--) {
				if (Gcd(step, length) <= 1) {
					// Starts at the last position the forward chain touched (length − step) and
					// walks backwards, so each byte is restored while its predecessor still holds
					// its mixed value.
					int position = length - step;
					do {
						int current = position;
						if (current == 0)
							break;
						position = (position - step + length) % length;
						data[current] ^= Rotate(data[position], current);
					} while (true);
				}
			}
		}
	}
}
