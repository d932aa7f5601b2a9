using System.Security.Cryptography;
using System.Text;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public static class Sha256Service
    {
        /// <summary>
        /// The SHA-256 of the UTF-8 text as lower-case hex, e.g. for an account number in a web
        /// link.
        /// </summary>
        public static string Sha256Hash(string value)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(value));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
