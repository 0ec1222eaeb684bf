using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Block cipher of the wire encryption, over BouncyCastle's BlowfishEngine. Each call works
	/// block by block (8 bytes, no chaining) on length bytes of the input, from inOffset, into the
	/// output from outOffset; the callers pad their data to whole blocks.
	/// </summary>
	internal class Blowfish
	{
		private readonly BlowfishEngine encryptor = new BlowfishEngine();

		private readonly BlowfishEngine decryptor = new BlowfishEngine();

		internal Blowfish(byte[] key)
		{
			encryptor.Init(true, new KeyParameter(key));
			decryptor.Init(false, new KeyParameter(key));
		}

		internal void Encrypt(byte[] input, byte[] output, int inOffset, int outOffset, int length)
		{
			Process(encryptor, input, output, inOffset, outOffset, length);
		}

		internal void Decrypt(byte[] input, byte[] output, int inOffset, int outOffset, int length)
		{
			Process(decryptor, input, output, inOffset, outOffset, length);
		}

		private static void Process(BlowfishEngine engine, byte[] input, byte[] output, int inOffset, int outOffset, int length)
		{
			int size = engine.GetBlockSize();
			for (int done = 0; done + size <= length; done += size)
			{
				engine.ProcessBlock(input, inOffset + done, output, outOffset + done);
			}
		}
	}
}
