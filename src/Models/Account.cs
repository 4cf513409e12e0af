/*
 * Holds an OAuth2 token set with the user name, and builds one from a token response's key-value
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace NorvoTro.Models
{
    public class Account
    {
        public string AccessToken { get; set; }
        public string IdentityToken { get; set; }
        public string RefreshToken { get; set; }
        public string Username { get; set; }
        public DateTimeOffset ValidUntil { get; set; }
        public string[] Scopes { get; set; }


        /// <summary>
        /// Every key read must be present or the indexer throws KeyNotFoundException, and the scope
        /// is split on spaces. Example: expires_in 3600 gives a ValidUntil 3590 seconds from now.
        /// Username is not set here.
        /// </summary>
        public static Account FromProperties(Dictionary<string, string> dictionary)
        {
            var account = new Account();
            account.AccessToken = dictionary["access_token"];
            account.IdentityToken = dictionary["id_token"];
            account.Scopes = dictionary["scope"].Split(' ');
            // Don't forget to remove 10 seconds to give some room to login
            account.ValidUntil = DateTimeOffset.UtcNow.AddSeconds(int.Parse(dictionary["expires_in"]) - 10);
            account.RefreshToken = dictionary["refresh_token"];
            return account;
        }
    }
}
