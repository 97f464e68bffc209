/*
 * Integer account-state codes; sign-in admits only Active, registration assigns Registered.
 */
using System;
using System.Security.Cryptography;

namespace PRIPO_v02.Class
{
    /// <summary>
    /// Salted PBKDF2 password hash stored as "iterations:salt:hash" (Base64)
    /// </summary>
    public class PasswordHash
    {
        private const int SaltBytes = 24;
        private const int HashBytes = 24;
        private const int Iterations = 1000;

        public static string CreateHash(string password)
        {
            var salt = new byte[SaltBytes];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }
            var hash = Pbkdf2(password, salt, Iterations, HashBytes);
            return Iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        public static bool ValidatePassword(string password, string correctHash)
        {
            // A null hash becomes an empty string that splits into one part, so it returns false
            // like any string without exactly three parts.
            var parts = (correctHash ?? string.Empty).Split(':');
            if (password == null || parts.Length != 3)
                return false;
            var hash = Convert.FromBase64String(parts[2]);
            // Stored count and key length are reused, so hashes made with other settings still
            // validate; a non-numeric count or bad Base64 throws instead of returning false.
            var testHash = Pbkdf2(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0]), hash.Length);
            return Convert.ToBase64String(testHash) == parts[2];
        }

        private static byte[] Pbkdf2(string password, byte[] salt, int iterations, int outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return pbkdf2.GetBytes(outputBytes);
            }
        }
    }
}
