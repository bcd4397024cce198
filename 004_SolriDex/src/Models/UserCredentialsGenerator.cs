/*
 * Supplies credentials by marking the user as logged out and retail, then opening the login
 * dialog.
 */
using ApiModels2.Helpers;
using System;
using System.Threading.Tasks;
using SolriDex.Helpers;

namespace SolriDex.Models
{
    public class UserCredentialsGenerator : IUserCredentialsGenerator
    {
        public async Task<IUserCredentials> GetUserCredentials()
        {
            StorageHelper.SetIsLoggedIn(false);
            StorageHelper.SetIsRetail(true);
            // A null dialog result becomes an empty UserCredentials, so callers never get null.
            return await AccountHelper.OpenLoginDialogCreds()
                        ?? new UserCredentials();
        }
    }
}
