/*
 * Checks that deserializing a Files array of id and file pairs into FilesViewModel yields the
 * numeric ids and the decrypted config text. The test encrypts each config the way
 * Tools.CryptoHandler.DecryptThis reads it back.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using _VelbeVia;
using _VelbeVia.Models;
using Newtonsoft.Json;
using Xunit;

namespace VelbeVia.Tests
{
    public class ServerFilesTests
    {
        /// <summary>
        /// Encrypts as the server does: Base64 of the IV followed by the AES-CBC ciphertext.
        /// </summary>
        private static string Encrypt(string plain)
        {
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Tools.CryptoHandler.Key));
                // A random IV on each call, so the same text gives different Base64; decryption
                // takes the IV from the first 16 bytes.
                aes.GenerateIV();
                var data = Encoding.UTF8.GetBytes(plain);
                using (var encryptor = aes.CreateEncryptor())
                {
                    // E.g. the 35-byte config pads to 48 bytes of ciphertext, and the 16-byte IV
                    // in front makes 64 bytes, or 88 Base64 characters.
                    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
                }
            }
        }

        [Fact]
        public void FileListGivesThePlainConfigs()
        {
            var config = "client\nremote vpn.example 1194 udp\n";
            var json = JsonConvert.SerializeObject(new { Files = new[] { new { id = 7, file = Encrypt(config) }, new { id = 8, file = Encrypt("--cfon") } } });

            var files = JsonConvert.DeserializeObject<FilesViewModel>(json);

            Assert.Equal(7, files.List[0].Id);
            Assert.Equal(config, files.List[0].File);
            Assert.Equal("--cfon", files.List[1].File);
        }
    }
}
