/*
 * Provides an inspector dropdown of the signed-in user's organization accounts, leaving out those
 * with a learner role. When the inspector opens with nothing selected, it picks a default: the
 * account last chosen here, or else the account matching the JWT's last organization ID. Picking a
 * different account switches the user to it using the JWT refresh token, then raises
 * AccountSelected and remembers the account in _lastAccount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriraDor.Unity.Elements.Editor.Core;
using BriraDor.Unity.Elements.Editor.Core.Auth;
using BriraDor.Unity.Elements.Runtime.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Sirenix.OdinInspector;
using UnityEngine;
#pragma warning disable 4014

namespace BriraDor.Unity.Elements.Editor
{
    [Serializable]
    [HideReferenceObjectPicker, HideLabel, HideMonoScript]
    public class SelectRemoteAccountList
    {
        [HideInInspector]
        public Action<Account> AccountSelected;

        [ShowInInspector] [LabelText("Organization")] [LabelWidth(125)] [ValueDropdown("AccountsList")] [OnValueChanged("OnAccountChange")]
        public Account SelectedAccount;
        [HideInInspector]
        private Account _lastAccount;
        /// <summary>
        /// An account counts as selected only if it exists and has a non-empty Name.
        /// </summary>
        [HideInInspector]
        public bool IsAccountSelected => SelectedAccount is not null && !SelectedAccount.Equals(null) &&
                                         !string.IsNullOrEmpty(SelectedAccount.Name);

        [OnInspectorInit]
        private void SetLastAccount()
        {
            if (SelectedAccount is null)
            {
                SetDefaultAccount();
            }
        }

        private List<Account> FilterAccounts(List<Account> accounts)
        {
            // The role check ignores case, so "Learner" and "LEARNER" are excluded too.
            return accounts.Where(account => !account.Role.Equals("learner", StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public void SetDefaultAccount()
        {
            // Nothing is chosen until accounts are loaded. AccountsList asks for them when the
            // list is empty.
            if (CurrentUser.Auth?.Accounts == null || CurrentUser.Auth?.Accounts.Count <= 0)
            {
                return;
            }

            // The remembered account takes priority. The JWT lookup below runs only if nothing is
            // selected yet, and it leaves SelectedAccount null when no organization ID matches.
            if (_lastAccount is not null)
            {
                SelectedAccount = _lastAccount;
            }

            //Get Last JWT account
            if (JwtFile.JwtClaims?.LastOrganizationID != null && SelectedAccount is null)
            {
                SelectedAccount =
                    CurrentUser.Auth?.Accounts.FirstOrDefault(account =>
                        account.OrganizationID == JwtFile.JwtClaims.LastOrganizationID);
            }
        }

        private ValueDropdownList<Account> AccountsList()
        {
            var accountList = new ValueDropdownList<Account>();
            if (CurrentUser.Auth?.Accounts == null || CurrentUser.Auth?.Accounts.Count <= 0)
            {
                // The retrieval is started but not awaited, so the list below is built from
                // whatever Accounts holds at this moment.
                CurrentUser.Auth?.RetrieveAccounts();
            }

            var accountNames = FilterAccounts(CurrentUser.Auth?.Accounts ?? new List<Account>()).Select(i => new ValueDropdownItem<Account>(i.Name, i));
            accountList.AddRange(accountNames);
            return accountList;
        }

        private async void OnAccountChange()
        {
            if (!CurrentUser.IsAuthenticated || JwtFile.JwtToken is null)
            {
                return;
            }

            // Reselecting the current account does not trigger another switch.
            if (SelectedAccount is null || string.IsNullOrEmpty(SelectedAccount.Name) || SelectedAccount == _lastAccount)
            {
                return;
            }

            // Subscribers are notified, and _lastAccount is updated, only after the account update
            // has finished.
            await CurrentUser.Auth.UpdateAccount(JwtFile.JwtToken.RefreshToken, SelectedAccount);
            AccountSelected?.Invoke(SelectedAccount);
            _lastAccount = SelectedAccount;
        }
    }
}
