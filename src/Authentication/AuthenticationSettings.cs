/*
 * Constants for the OAuth2 sign-in: the client credentials, the identity server's discovery,
 * authorize and token endpoints, the requested scopes and a redirect URI per platform.
 */
using Xamarin.Forms;

namespace NorvoTro.Authentication
{
    public class AuthenticationSettings
    {
        public const string TorsavexAccountKey = "torsavex-account";
        // Access
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";
        
        public const string DiscoveryEndpoint = "https://identity.school.example/.well-known/openid-configuration";
        public const string AuthorizeUrl = "https://identity.school.example/connect/authorize";
        public const string TokenUrl = "https://identity.school.example/connect/token";

        /// <summary>
        /// offline_access asks the identity server for a refresh token, which
        /// Account.FromProperties reads.
        /// </summary>
        public static readonly string[] Scopes = new string[] { "torsavex", "torsavex_personal", "torsavex_private", "openid", "offline_access" };

        /// <summary>
        /// Picked by Device.RuntimePlatform: iOS and Android each get their own custom-scheme URI,
        /// and reading it on any other platform throws PlatformNotSupportedException.
        /// </summary>
        public static string RedirectUri 
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "example.school.mobile.ios://code/";
                    case Device.Android:
                        return "example.school.mobile.android://auth/";
                    default:
                        throw new System.PlatformNotSupportedException("Authorization on this platform is not implemented");
                }
            }
        }
    }
}
