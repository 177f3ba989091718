/*
 * Hashes the UTF-8 bytes of a string with one shared MD5 instance and returns lowercase hex.
 */
using System.Text;
using System.Security.Cryptography;

namespace pellaNo.Utilities {
    public class gtMd5 {
        private static MD5 hasher = MD5.Create();

        public static string GetHash(string data) {
            byte[] md5 = hasher.ComputeHash(Encoding.UTF8.GetBytes(data));

            StringBuilder builder = new StringBuilder();

            for(int i = 0; i < md5.Length; i++) {
                // "x2" gives two digits per byte, so 16 bytes become 32 characters.
                builder.Append(md5[i].ToString("x2"));
            }

            return builder.ToString();
        }
    }
}
