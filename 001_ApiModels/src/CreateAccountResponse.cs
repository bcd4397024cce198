/*
 * Outcome of creating an account: sender and recipient emails, a response type, the new user's
 * guid string and full name.
 */
using System;

namespace ApiModels
{
    public class CreateAccountResponse
    {
        public string ToEmail { get; set; }
        public string FromEmail { get; set; }
        public CreateAccountResponseType Type { get; set; }

        public string UserGuid { get; set; }
        public string FullName { get; set; }
    }
}
