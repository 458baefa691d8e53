// Replacement for the BlowFishCS library, handing on to BouncyCastle: Blowfish in CBC mode with zero padding to
// 8 bytes, the key being the UTF-8 bytes of the given string.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCS
{
	public class BlowFish
	{
		readonly byte[] key;
		byte[] iv = new byte[8];

		public BlowFish(string key) { this.key = System.Text.Encoding.UTF8.GetBytes(key); }

		public void SetRandomIV() { iv = System.Security.Cryptography.RandomNumberGenerator.GetBytes(8); }
		public string GetHexIV() { return Convert.ToHexString(iv).ToLower(); }
		public void SetIV(byte[] iv) { this.iv = iv; }

		public byte[] Encrypt_CBC(byte[] plain) { return Run(true, plain); }
		public byte[] Decrypt_CBC(byte[] cipher) { return Run(false, cipher); }

		byte[] Run(bool encrypt, byte[] input)
		{
			var data = new byte[(input.Length + 7) / 8 * 8];
			Array.Copy(input, data, input.Length);
			var cipher = new CbcBlockCipher(new BlowfishEngine());
			cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
			for (int i = 0; i < data.Length; i += 8) cipher.ProcessBlock(data, i, data, i);
			return data;
		}
	}
}
