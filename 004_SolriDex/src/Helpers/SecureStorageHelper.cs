/*
 * Saves, reads, checks and deletes a username and a password in CrossSecureStorage under two fixed
 * keys. SetCredentials and GetCredentials move both values at once through IUserCredentials, while
 * HasCredentials needs both keys to be present.
 */
using ApiModels2.Helpers;
using Plugin.SecureStorage;

namespace SolriDex.Helpers
{
    public static class SecureStorageHelper
    {
        /// <summary>
        /// Fixed storage keys; changing either one leaves previously saved values unreachable.
        /// </summary>
        private const string USERNAME_KEY = "42d0e57e-e07d-4d17-8b9e-70a6d49c0e86";
        private const string PASSWORD_KEY = "e4652aff-5322-42b8-8d91-8aabf3c0b317";
        public static void SetCredentials(IUserCredentials creds)
        {
            SetUsername(creds.Username);
            SetPassword(creds.Password);
        }


        public static bool HasCredentials()
        {
            return HasPassword() && HasUsername();
        }
        /// <summary>
        /// Builds credentials from whatever is stored without checking the keys, so call
        /// HasCredentials first.
        /// </summary>
        public static IUserCredentials GetCredentials()
        {
            return new UserCredentials
            {
                Username = GetUsername(),
                Password = GetPassword()
            };
        }

        public static string GetUsername()
        {
            return CrossSecureStorage.Current.GetValue(USERNAME_KEY);
        }

        public static string GetPassword()
        {
            return CrossSecureStorage.Current.GetValue(PASSWORD_KEY);

        }

        public static bool HasUsername()
        {
            return CrossSecureStorage.Current.HasKey(USERNAME_KEY);
        }

        public static bool HasPassword()
        {
            return CrossSecureStorage.Current.HasKey(PASSWORD_KEY);
        }

        /// <summary>
        /// Username and password are deleted separately; removing only one of them already makes
        /// HasCredentials false.
        /// </summary>
        public static void DeleteUsername()
        {
            CrossSecureStorage.Current.DeleteKey(USERNAME_KEY);
        }

        public static void DeletePassword()
        {
            CrossSecureStorage.Current.DeleteKey(PASSWORD_KEY);
        }

        public static void SetUsername(string username)
        {
            CrossSecureStorage.Current.SetValue(USERNAME_KEY, username);
        }

        public static void SetPassword(string password)
        {
            CrossSecureStorage.Current.SetValue(PASSWORD_KEY, password);
        }
    }
}
