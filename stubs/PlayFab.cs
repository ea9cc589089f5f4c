// STAND-IN for the PlayFab client SDK (cloud saves), which no registry here serves. It offers only
// the client calls that PlayfabManager makes: a sign-in with a Kongregate user ID and token, and
// that player's user data. In the browser that data is kept in its local storage, under a key of
// the stand-in's own, so that the cloud copy outlives a reload; elsewhere it is kept in memory for
// the life of the process. No server is reached.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.JavaScript;
using System.Text.Json;
using System.Threading.Tasks;
using PlayFab.ClientModels;

namespace PlayFab
{
    public class PlayFabError
    {
        public string ErrorMessage { get; set; }
    }

    public class PlayFabResult<T>
    {
        public T Result { get; set; }
        public PlayFabError Error { get; set; }
    }

    public static partial class PlayFabClientAPI
    {
        private static readonly Dictionary<string, Dictionary<string, UserDataRecord>> userData = new Dictionary<string, Dictionary<string, UserDataRecord>>();
        private static string signedInPlayer;
        private const string storageKey = "PlayFabStandIn.UserData.";

        [JSImport("globalThis.localStorage.getItem")]
        private static partial string GetStoredItem(string key);

        [JSImport("globalThis.localStorage.setItem")]
        private static partial void SetStoredItem(string key, string value);

        public static Task<PlayFabResult<LoginResult>> LoginWithKongregateAsync(LoginWithKongregateRequest request)
        {
            // Any non-empty ticket is accepted here; the real service checks it with Kongregate
            // and rejects an invalid one.
            if (string.IsNullOrEmpty(request.KongregateId) || string.IsNullOrEmpty(request.AuthTicket))
            {
                return Task.FromResult(new PlayFabResult<LoginResult> { Error = new PlayFabError { ErrorMessage = "Invalid Kongregate user or ticket." } });
            }
            // The real service returns its own PlayFabId, whereas this stub builds the ID from the
            // Kongregate ID.
            signedInPlayer = "kongregate-" + request.KongregateId;
            // CreateAccount is ignored: an unknown player always gets a new empty record. The real
            // service reports an error instead when CreateAccount is false and no account exists.
            if (!userData.ContainsKey(signedInPlayer))
            {
                string stored = OperatingSystem.IsBrowser() ? GetStoredItem(storageKey + signedInPlayer) : null;
                userData[signedInPlayer] = stored == null ? new Dictionary<string, UserDataRecord>() : JsonSerializer.Deserialize<Dictionary<string, UserDataRecord>>(stored);
            }
            return Task.FromResult(new PlayFabResult<LoginResult> { Result = new LoginResult { PlayFabId = signedInPlayer } });
        }

        public static Task<PlayFabResult<UpdateUserDataResult>> UpdateUserDataAsync(UpdateUserDataRequest request)
        {
            if (signedInPlayer == null)
            {
                return Task.FromResult(new PlayFabResult<UpdateUserDataResult> { Error = new PlayFabError { ErrorMessage = "Not signed in." } });
            }
            foreach (var pair in request.Data)
            {
                userData[signedInPlayer][pair.Key] = new UserDataRecord { Value = pair.Value };
            }
            if (OperatingSystem.IsBrowser())
            {
                SetStoredItem(storageKey + signedInPlayer, JsonSerializer.Serialize(userData[signedInPlayer]));
            }
            return Task.FromResult(new PlayFabResult<UpdateUserDataResult> { Result = new UpdateUserDataResult() });
        }

        public static Task<PlayFabResult<GetUserDataResult>> GetUserDataAsync(GetUserDataRequest request)
        {
            if (signedInPlayer == null)
            {
                return Task.FromResult(new PlayFabResult<GetUserDataResult> { Error = new PlayFabError { ErrorMessage = "Not signed in." } });
            }
            return Task.FromResult(new PlayFabResult<GetUserDataResult> { Result = new GetUserDataResult { Data = new Dictionary<string, UserDataRecord>(userData[signedInPlayer]) } });
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithKongregateRequest
    {
        public string KongregateId { get; set; }
        public string AuthTicket { get; set; }
        public bool CreateAccount { get; set; }
    }

    public class LoginResult
    {
        public string PlayFabId { get; set; }
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data { get; set; }
    }

    public class UpdateUserDataResult
    {
    }

    public class GetUserDataRequest
    {
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data { get; set; }
    }

    public class UserDataRecord
    {
        public string Value { get; set; }
    }
}
