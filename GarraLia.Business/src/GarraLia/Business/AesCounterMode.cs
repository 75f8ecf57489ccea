/*
 * Wraps an AES cipher set to ECB mode with no padding, and hands it to a counter-mode transform
 * together with a key and a private copy of a 16-byte counter, for both encryption and decryption;
 * key generation is passed straight to the wrapped AES.
 */
using System;
using System.Security.Cryptography;

namespace GarraLia.Business
{
    public class AesCounterMode : SymmetricAlgorithm
    {
		#region Members & constructor

		private readonly AesManaged _aes;
		
		public AesCounterMode()
            {
                // ECB with no padding turns the cipher into a raw single-block operation, which is
                // the primitive counter mode builds its keystream from.
                _aes = new AesManaged { Mode = CipherMode.ECB, Padding = PaddingMode.None };
            }
		
		#endregion
		#region Public API
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] counter)
		{
			// The encryptor and the decryptor are built the same way, with the same shared AES
			// instance.
			return new CounterModeCryptoTransform(_aes, rgbKey, CopyCounter(counter));
		}
		
		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] counter)
		{
			return new CounterModeCryptoTransform(_aes, rgbKey, CopyCounter(counter));
		}

	    public override void GenerateKey()
	    {
		    _aes.GenerateKey();
	    }

	    public override void GenerateIV()
	    {
			//Useless for AES ECB, this abstract method must be overriden in Mono
	    }

	    #endregion
		#region Private operations

		private byte[] CopyCounter(byte[] counter)
		{
			if (counter == null)
			{
				throw new ArgumentNullException("counter");
			}
			if (counter.Length != 16)//AesManaged.BlockSize is 128 and not 16
			{
				throw new ArgumentException(String.Format("Counter size must be same as block size (actual: {0}, expected: {1})", counter.Length, 16));
			}

			// Cloning keeps later changes the caller makes to its array out of the transform's
			// counter, and the reverse.
			return (byte[])counter.Clone();
		}
	    #endregion
	}
}
