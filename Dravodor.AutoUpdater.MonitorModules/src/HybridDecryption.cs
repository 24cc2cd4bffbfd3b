/*
 * Decrypts a hybrid-encrypted Base64 message: an RSA private key unwraps an AES key, which then
 * decrypts the payload to UTF-8 text. Decrypt parses the framing and checks each length, and
 * DecryptPrivate performs the two cipher steps.
 */
using System.Security.Cryptography;
using System.Text;

namespace Dravodor.AutoUpdater.MonitorModules
{
    internal static class HybridDecryption
    {
        /// <summary>
        /// The RSA step uses OAEP padding (the true argument), and the AES object keeps its
        /// defaults of CBC mode with PKCS7 padding, so the payload must have been produced the same
        /// way. A wrong key or bad padding throws CryptographicException.
        /// </summary>
        static string DecryptPrivate(byte[] encryptedData, byte[] encryptedAesKey, byte[] iv, string privateKey)
        {
            byte[] aesKey;

            // Decrypt the symmetric AES key with RSA
            using (var rsa = new RSACryptoServiceProvider(4096))
            {
                // The imported blob's key replaces the 4096-bit key the constructor asked for.
                rsa.ImportCspBlob(Convert.FromBase64String(privateKey));
                aesKey = rsa.Decrypt(encryptedAesKey, true);
            }

            // Decrypt the data with AES
            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = iv;

                using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                {
                    var decryptedData = decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);

                    return Encoding.UTF8.GetString(decryptedData);
                }
            }
        }

        /// <summary>
        /// After Base64 decoding, the layout is: three ASCII bytes INV, a 4-byte wrapped-key
        /// length, a 4-byte IV length, the wrapped key, the IV, then the ciphertext to the end.
        /// With a 512-byte wrapped key and a 16-byte IV, the header takes 11 bytes, the IV starts
        /// at offset 523 and the ciphertext at 539.
        /// </summary>
        public static string Decrypt(string encryptedBase64String, string privateKey)
        {
            using (var encryptedStream = new MemoryStream(Convert.FromBase64String(encryptedBase64String)))
            {
                var prefixBuffer = new byte[3];
                var prefixLength = encryptedStream.Read(prefixBuffer, 0, 3);

                if (prefixLength != 3 || Encoding.UTF8.GetString(prefixBuffer) != "INV")
                {
                    throw new InvalidOperationException("Incorrect format (1)");
                }

                var encryptedAesKeyLengthBuffer = new byte[4];
                var ivLengthBuffer = new byte[4];

                var encryptedAesKeyLengthReadLength = encryptedStream.Read(encryptedAesKeyLengthBuffer, 0, encryptedAesKeyLengthBuffer.Length);
                if (encryptedAesKeyLengthReadLength != encryptedAesKeyLengthBuffer.Length)
                {
                    throw new InvalidOperationException("Incorrect format (2)");
                }

                var ivLengthReadLength = encryptedStream.Read(ivLengthBuffer, 0, ivLengthBuffer.Length);
                if (ivLengthReadLength != ivLengthBuffer.Length)
                {
                    throw new InvalidOperationException("Incorrect format (3)");
                }

                // BitConverter reads the lengths in the machine's byte order. A negative length
                // makes the array allocation below throw OverflowException.
                var encryptedAesKeyLength = BitConverter.ToInt32(encryptedAesKeyLengthBuffer, 0);
                var ivLength = BitConverter.ToInt32(ivLengthBuffer, 0);

                var encryptedAesKeyBuffer = new byte[encryptedAesKeyLength];
                var ivBuffer = new byte[ivLength];

                var aesKeyReadLength = encryptedStream.Read(encryptedAesKeyBuffer, 0, encryptedAesKeyLength);
                if (aesKeyReadLength != encryptedAesKeyLength)
                {
                    throw new InvalidOperationException("Incorrect format (4)");
                }

                var ivReadLength = encryptedStream.Read(ivBuffer, 0, ivLength);
                if (ivReadLength != ivLength)
                {
                    throw new InvalidOperationException("Incorrect format (5)");
                }

                using (var encryptedMessage = new MemoryStream())
                {
                    var byteBuffer = new byte[4096];
                    int length;
                    while ((length = encryptedStream.Read(byteBuffer, 0, byteBuffer.Length)) > 0)
                    {
                        encryptedMessage.Write(byteBuffer, 0, length);
                    }

                    return DecryptPrivate(encryptedMessage.ToArray(), encryptedAesKeyBuffer, ivBuffer, privateKey);
                }
            }
        }
    }
}
