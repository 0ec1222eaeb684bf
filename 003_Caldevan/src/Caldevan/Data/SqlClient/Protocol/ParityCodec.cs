/*
 * Pairs a root handler whose Flush stops the statement's stream with two static byte routines.
 * Flush does anything only while the statement reports no rows. In that case it runs the base
 * Flush, then calls Stop, and turns an IOException into an error built from the exception's text.
 * Scramble mixes an array in place by XOR along index cycles, and Unscramble undoes those steps in
 * reverse order.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
	using System.IO;
	using System.Resources;

	internal class ParityCodec : ChainedHandler
	{

		internal ParityCodec(ILnaStatement statement) : base(statement)
		{

		}

		internal override void Flush()
		{
            if(!IsComplete())
            {
                base.Flush();
                try
                {
                    this.Stream.Stop();

                }
                catch (IOException eIO)
                {
                    throw PsqlException.a(eIO.ToString());

                }
            }
		}

		internal override bool IsComplete()
		{
			return this.Stream.HasRows();
		}

		private static int GreatestCommonDivisor(int first, int second)
		{
			// Works by repeated remainders. For 4 and 6: since 4 < 6 it moves to (4, 2), then
			// since 4 > 2 to (0, 2), and returns 2.
			return (first == 0) ? second : ((second == 0) ? first : ((first > second) ? ParityCodec.GreatestCommonDivisor(first % second, second) : ParityCodec.GreatestCommonDivisor(first, second % first)));
		}

		private static byte RotateByte(byte value, int shift)
		{
			sbyte b = (sbyte)value;
			// Worked example with value 1 and shift 2: (1 + 2) & 7 is 3, so 1 << 3 is 8; ~3 & 7 is
			// 4, so 1 >> 4 is 0; the result is 8. The sbyte cast sign-extends, so for bytes of 128
			// and up the right shift fills with ones.
			return (byte)(b << (b + shift & 7) | b >> (~(b + shift) & 7));
		}

		private static void Scramble(byte[] data)
		{
			for (int i = data.Length, j = 1; j < i; j++)
			{
				if (ParityCodec.GreatestCommonDivisor(j, i) <= 1)
				{
					int num = 0;
					while (true)
					{
						int num2 = num;
						num = (num + j) % i;
						if (num == 0)
						{
							break;
						}
						data[num] ^= ParityCodec.RotateByte(data[num2], num);
					}
				}
			}
			for (int k = 1; k < data.Length; k++)
			{
				data[0] ^= data[k];
			}
		}

		internal static void Unscramble(byte[] data)
		{
			// Reverses the final fold into data[0] first, because every other byte is still in its
			// scrambled state at that point. It then walks step sizes downward and each cycle
			// backward.
			for (int i = data.Length, j = 1; j < i; j++)
			{
				data[0] ^= data[j];
			}
			int length = data.Length;
			for (int num = length - 1; num > 0; num--)
			{
				if (ParityCodec.GreatestCommonDivisor(num, length) <= 1)
				{
					int num2 = length - num;
					while (true)
					{
						int num3 = num2;
						if (num3 == 0)
						{
							break;
						}
						num2 = (num2 - num + length) % length;
						data[num3] ^= ParityCodec.RotateByte(data[num2], num3);
					}
				}
			}
		}
	}
}
