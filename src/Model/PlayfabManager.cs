/*
 * Wraps three PlayFab client calls for cloud saving. TryLogin signs in with Kongregate
 * credentials, creating an account if needed, and records success in IsConnected. Save writes the
 * whole save text under one user-data key, and LoadData reads it back. Both rely on an earlier
 * successful login.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PlayFab;
using PlayFab.ClientModels;

namespace Quepland
{
    /// <summary>Cloud saves through the PlayFab client API, signed in with the Kongregate user.</summary>
    public class PlayfabManager
    {
        private const string saveKey = "Save";

        public bool IsConnected { get; private set; }

        public async Task TryLogin(string userID, string token)
        {
            var result = await PlayFabClientAPI.LoginWithKongregateAsync(new LoginWithKongregateRequest { KongregateId = userID, AuthTicket = token, CreateAccount = true });
            IsConnected = result.Error == null;
        }

        public async void Save(string data)
        {
            await PlayFabClientAPI.UpdateUserDataAsync(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { saveKey, data } } });
        }

        public async Task<string> LoadData()
        {
            var result = await PlayFabClientAPI.GetUserDataAsync(new GetUserDataRequest());
            // Result and the "Save" key are read directly, so a failed call or an account with no
            // save throws.
            return result.Result.Data[saveKey].Value;
        }
    }
}
