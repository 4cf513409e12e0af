using Xamarin.Auth;

namespace NorvoTro.Authentication
{
    /// <summary>
    /// Holds the active authenticator for the redirect callback.
    /// </summary>
    public class AuthenticationState
    {
        // We need to store the authentiator to make the callback work
        public static OAuth2Authenticator Authenticator;
    }
}
