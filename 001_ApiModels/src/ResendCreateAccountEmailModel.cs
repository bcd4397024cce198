/*
 * Name, email and guid string used to resend an account email.
 */
using System;

namespace ApiModels
{
    public class ResendCreateAccountEmailModel
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Guid { get; set; }
    }
}
