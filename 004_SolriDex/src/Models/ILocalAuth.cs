/*
 * Runs local authentication with success, failure and always callbacks, reports the authentication
 * type and can cancel.
 */
using System;
using SolriDex.Helpers;

namespace SolriDex.Models
{
    public interface ILocalAuth
    {
        void Authenticate(Action onSuccess, Action onFailure, Action always);

        LocalAuthHelper.LocalAuthType GetLocalAuthType();

        void Cancel();
    }
}
