namespace GarraLia.ServiceCommon.Services
{
	using System.IO;
	using RemotingSharedLib.Business;
	using System.Security.Cryptography;

	/// <summary>
	/// Two encryption families: the Local pair protects values kept on this machine, and the Server
	/// pair is symmetric. Decrypt with the same family that encrypted, since the output of one pair
	/// is not meant to be read by the other. The ICryptoService returned by CreateCryptoService
	/// compresses before it encrypts, so data written with CompressAndEncrypt is read back with
	/// DecryptAndDecompress and the same salt. The partial-buffer overload covers count bytes from
	/// offset, so offset plus count must stay within the buffer. HashLength gives the byte size of
	/// what Hash returns, and callers size fixed hash fields from it rather than assuming a length.
	/// </summary>
	public interface ICryptoManager
    {
        /// <summary>Encrypts a password on-disk before storing it in the registry</summary>
        /// <param name="plainText">The password</param>
        /// <returns>The user protected encrypted password</returns>
        string LocalEncrypt(string plainText);

        /// <summary>Encrypts a password on-disk before storing it in the registry</summary>
        /// <param name="plainBuffer">The password</param>
        /// <returns>The user protected encrypted password</returns>
        byte[] LocalEncrypt(byte[] plainBuffer);

        /// <summary>Decrypt a password on-disk before accessing it in the registry</summary>
        /// <param name="cipherText">Encrypted string</param>
        /// <returns>The decrypted password</returns>
        string LocalDecrypt(string cipherText);

        /// <summary>Decrypt a password on-disk before accessing it in the registry</summary>
        /// <param name="plainBuffer">Encrypted buffer</param>
        /// <returns>The decrypted password</returns>
        byte[] LocalDecrypt(byte[] plainBuffer);

        /// <summary>Symetric encryption/decryption functions</summary>
        /// <param name="txt">String to encrypt/Decrypt</param>
        /// <returns>Encrypted/Decrypted string</returns>
        string ServerEncrypt(string txt);

        /// <summary>Symetric encryption/decryption functions</summary>
        /// <param name="encrypted">String to encrypt/Decrypt</param>
        /// <returns>Encrypted/Decrypted string</returns>
        string ServerDecrypt(string encrypted);

        /// <summary>
        /// Create a crypto service that can be used to encrypt the backup
        /// </summary>
        /// <param name="cypherKey"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        ICryptoService CreateCryptoService(string cypherKey, BackupConfig config);
    }

	/// <summary>
	/// CryptoService allow to encrypt/decrypy data
	/// </summary>
	public interface ICryptoService
	{
		/// <summary>
		/// Compress then encrypt sized buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="salt"></param>
		/// <returns></returns>
		byte[] CompressAndEncrypt(byte[] buffer, byte[] salt);

		/// <summary>
		/// Compress then encrypt partial buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <param name="salt"></param>
		/// <returns></returns>
		byte[] CompressAndEncrypt(byte[] buffer, int offset, int count, byte[] salt);

		/// <summary>
		/// Decrypt then decompress buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="salt"></param>
		/// <returns></returns>
		byte[] DecryptAndDecompress(byte[] buffer, byte[] salt);

		/// <summary>
		/// Buffer hash
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		byte[] Hash(byte[] buffer);

		/// <summary>
		/// Part of buffer hash
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		byte[] Hash(byte[] buffer, int offset, int count);

		/// <summary>
		/// Hash stream or part of stream (stream length is changed)
		/// </summary>
		byte[] Hash(Stream buffer);

		/// <summary>
		/// Hash algorithm length
		/// </summary>
		int HashLength { get; }

		/// <summary>
		/// Create hash algorithm
		/// </summary>
		/// <returns></returns>
		HashAlgorithm GetHashAlgorithm();

		/// <summary>
		/// Create a stream with compressor
		/// </summary>
		Stream GetCompressorStream(Stream stream);

		/// <summary>
		/// Create a stream with decompressor
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		Stream GetDecompressorStream(Stream stream);
	}
}
