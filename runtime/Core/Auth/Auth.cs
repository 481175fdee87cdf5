using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using Cfg = BriraDor.Unity.Elements.Runtime.Core.Config.Config;

namespace BriraDor.Unity.Elements.Runtime.Core.Auth
{
    /// <summary>
    /// The user's session: sign-in and out against the sign-in service, the user's details from
    /// the token, and the organisation accounts the user can work in.
    /// </summary>
    public class Auth
    {
        public bool IsAuthenticated => JwtFile.JwtToken != null && JwtFile.JwtClaims != null && !JwtFile.JwtClaims.IsExpired;

        public string Email => JwtFile.JwtClaims?.Email;

        public string FirstName => JwtFile.JwtClaims?.FirstName;

        public string LastName => JwtFile.JwtClaims?.LastName;

        private Task<List<Account>> _retrieving;

        /// <summary>
        /// Empty until retrieved (sign-in retrieves them) and when signed out.
        /// </summary>
        public List<Account> Accounts => (IsAuthenticated ? JwtFile.JwtToken.Accounts : null) ?? new List<Account>();

        /// <summary>
        /// False for wrong credentials or an unreachable server.
        /// </summary>
        public async Task<bool> LoginAsync(string email, string password)
        {
            try
            {
                var token = await API.PostAsync<JwtToken>(Cfg.URIs.AuthURI + "/login", new { Email = email, Password = password }).ConfigureAwait(false);
                JwtFile.Save(token);
                await RetrieveAccounts().ConfigureAwait(false);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Login failed: " + e.Message);
                return false;
            }
        }

        public void Logout()
        {
            JwtFile.Delete();
        }

        /// <summary>
        /// Fetches the user's accounts and keeps them with the session; a call while one is under
        /// way joins it.
        /// </summary>
        public Task<List<Account>> RetrieveAccounts()
        {
            if (_retrieving == null || _retrieving.IsCompleted)
            {
                _retrieving = FetchAccounts();
            }

            return _retrieving;
        }

        private async Task<List<Account>> FetchAccounts()
        {
            if (!IsAuthenticated)
            {
                return null;
            }

            var accounts = await API.GetAsync<List<Account>>(Cfg.URIs.AuthURI + "/accounts").ConfigureAwait(false);
            var token = JwtFile.JwtToken;
            if (token != null)
            {
                token.Accounts = accounts;
                JwtFile.Save(token);
            }

            return accounts;
        }

        /// <summary>
        /// Switches the session to the account's organisation: the server issues a new token for it.
        /// </summary>
        public async Task UpdateAccount(string refreshToken, Account account)
        {
            var accounts = Accounts;
            var token = await API.PostAsync<JwtToken>(Cfg.URIs.AuthURI + "/account",
                new { RefreshToken = refreshToken, account.OrganizationID }).ConfigureAwait(false);
            token.Accounts = accounts;
            JwtFile.Save(token);
        }
    }
}
