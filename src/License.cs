using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TelePrompter
{
    /// <summary>
    /// Trial and activation state: a trial of 30 days from the install date, or an activation
    /// code that matches this computer and the licence code.
    /// </summary>
    static class License
    {
        private const int trialDays = 30;

        public static bool IsActivated;
        public static bool IsExpired;

        /// <summary>
        /// The trial days left, below 0 once the trial has run out; a stored install date that
        /// does not decrypt counts as a trial that has run out.
        /// </summary>
        public static int DaysLeft
        {
            get
            {
                DateTime installDate;
                try
                {
                    byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(Data.installDateEncrypted), null, DataProtectionScope.CurrentUser);
                    installDate = DateTime.FromBinary(BitConverter.ToInt64(data, 0));
                }
                catch
                {
                    return 0;
                }
                return trialDays - (DateTime.Now.Date - installDate.Date).Days;
            }
        }

        public static void Validate()
        {
            // the first run stores the install date, which InOut saves with the settings
            if (string.IsNullOrEmpty(Data.installDateEncrypted))
            {
                byte[] data = ProtectedData.Protect(BitConverter.GetBytes(DateTime.Now.ToBinary()), null, DataProtectionScope.CurrentUser);
                Data.installDateEncrypted = Convert.ToBase64String(data);
            }

            IsActivated = !string.IsNullOrEmpty(Data.activationCode) && Data.activationCode == CalculatedActivationKey;
            IsExpired = !IsActivated && DaysLeft < 1;
        }

        /// <summary>
        /// An id of this computer, its user and the licence code, the same on every run.
        /// </summary>
        public static string ComputerId(string licenseCode = null)
        {
            return Hash(Environment.MachineName + "|" + Environment.UserName + "|" + (licenseCode ?? Data.licenseCode));
        }

        public static string CalculatedActivationKey
        {
            get
            {
                return Hash(Data.licenseCode + "|" + ComputerId());
            }
        }

        /// <summary>
        /// The text's SHA-256 written like Data.emptyCode: eight groups of four hex digits.
        /// </summary>
        private static string Hash(string text)
        {
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
            string hex = string.Concat(hash.Take(16).Select(b => b.ToString("X2")));
            return string.Join("-", Enumerable.Range(0, 8).Select(i => hex.Substring(i * 4, 4)));
        }
    }
}
