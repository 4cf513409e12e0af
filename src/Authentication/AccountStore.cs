/*
 * Keeps the signed-in account in one lazily created instance. Load reads the serialized account
 * from secure storage once, gives its access token to the shared client and makes sure a picture
 * token is available. SaveAccount and UpdateAccount do the same for a new or refreshed account and
 * write it back, and Clear removes it. Roles are fetched on the first IsInRole call and kept until
 * the account is saved again, and the Developer flag is read from storage once and then served
 * from memory.
 */
using System;
using System.Linq;
using System.Net.Http;
using NorvoTro.Models;
using NorvoTro.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorvoTro.Authentication
{
    public class AccountStore
    {
        /// <summary>
        /// Private, so the only instance is the one handed out by Default.
        /// </summary>
        private AccountStore() { }

        /// <summary>
        /// Set only after a stored account was read and its picture token loaded; while true, Load
        /// returns true without reading storage again.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Returns false when storage holds no account or when any step throws; the error goes to
        /// Crashes, and fields set before the failure keep their new values.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Load()
        {
            if (isInitialized) return true;

            try
            {
                var json = await SecureStorage.GetAsync(TorsavexAccountKey);

                if (!string.IsNullOrWhiteSpace(json))
                {
                    account = JsonConvert.DeserializeObject<Account>(json);
                    TorsavexClient.Default.SetAccessToken(account.AccessToken);
                    App.HasAccount = true;
                    await LoadPictureToken();
                    isInitialized = true;
                    return true;
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
            
            return false;
        }

        /// <summary>
        /// Acts only when no token is in memory. It tries the data service cache first, which gives
        /// null when the entry is missing or expired, then a server request whose answer is cached.
        /// </summary>
        private async System.Threading.Tasks.Task LoadPictureToken()
        {
            if (string.IsNullOrEmpty(PictureToken))
            {
                var dataService = new TorsavexDataService();
                PictureToken = dataService.GetPictureToken();
                
                if (string.IsNullOrEmpty(PictureToken) && account != null)
                {
                    var token = await TorsavexClient.Default
                        .PostAuthenticatedAsync<string>("permissions/picture_token", new StringContent(""), account?.AccessToken);

                    PictureToken = token;
                    dataService.SavePictureToken(PictureToken);
                }
            }
        }

        /// <summary>
        /// Drops the picture token, which belongs to this account; leaves the roles and
        /// isInitialized as they are.
        /// </summary>
        public bool Clear()
        {
            account = null;
            PictureToken = null;
            App.HasAccount = false;
            return SecureStorage.Remove(TorsavexAccountKey);
        }

        /// <summary>
        /// Sets the client's access token first, so calls made from here on use this account;
        /// secure storage is written last.
        /// </summary>
        public async System.Threading.Tasks.Task SaveAccount(Account account)
        {
            this.account = account;
            TorsavexClient.Default.SetAccessToken(account.AccessToken);
            await LoadPictureToken();
            // Serialized only now: a refresh during the picture token request has updated the tokens.
            var json = JsonConvert.SerializeObject(account);
            
            // Cleared so the next IsInRole call fetches roles for this account.
            roles = null;
            App.HasAccount = true;
            await Application.Current.SavePropertiesAsync();
            await SecureStorage.SetAsync(TorsavexAccountKey, json);
        }

        /// <summary>
        /// With no account held, the given one is saved as it is; otherwise only the three token
        /// fields are copied, keeping the stored user name, identity token and scopes.
        /// </summary>
        public System.Threading.Tasks.Task UpdateAccount(Account account)
        {
            if (this.account == null) return SaveAccount(account: account);
            this.account.AccessToken = account.AccessToken;
            this.account.RefreshToken = account.RefreshToken;
            this.account.ValidUntil = account.ValidUntil;
            roles = null;
            return SaveAccount(account: this.account);
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance once, even when several threads
        /// read it first.
        /// </summary>
        public static AccountStore Default => accountStore.Value;
        private static readonly Lazy<AccountStore> accountStore = new Lazy<AccountStore>(valueFactory: () => new AccountStore());

        public bool AccountLoaded => account != null;

        private const string TorsavexAccountKey = "TorsavexAccount";
        private Account account;
        

        /// <summary>
        /// The first read blocks on secure storage, and a missing or unparsable value counts as
        /// false. The setter writes True or False and blocks until it is stored.
        /// </summary>
        public bool Developer
        {
            get
            {
                if (!developer.HasValue)
                {
                    var storedValue = SecureStorage.GetAsync(key: "Developer").Result;
                    developer = bool.TryParse(value: storedValue, out bool isDeveloper) && isDeveloper;
                }

                return developer.Value;
            }

            set
            {
                developer = value;
                SecureStorage.SetAsync(key: "Developer", value: developer.ToString()).Wait();
            }
        }

        private bool? developer;

        /// <summary>
        /// A failed fetch returns false and leaves roles null, so the next call tries again. The
        /// match is exact and case-sensitive.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> IsInRole(string role)
        {
            if (roles == null)
            {
                try
                {
                    roles = await TorsavexClient.Default.GetAuthenticatedAsync<string[]>(endpoint: "permissions/roles");
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    return false;
                }
            }
            return roles.Contains(role);
        }

        private string[] roles;
        public string GetRefreshToken() => account?.RefreshToken;
        public string Username => account?.Username;

        public string PictureToken { get; private set; }
    }
}
