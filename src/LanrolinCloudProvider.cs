/*
 * Talks to a cloud REST API through UnityWebRequest: it logs in with credentials or as a guest,
 * registers users, loads the profile and exhibition list, looks up invites by code or hash, and
 * posts avatar updates and visit metrics. A successful login stores the returned token, then loads
 * the profile, then the exhibitions. The profile, exhibition, invite, avatar and metric calls put
 * that token in their query string. Every request helper passes a shared static throttle: four
 * concurrent slots and at least 150 ms between request starts. Errors travel back through the
 * instance field _errorMessage, which each helper clears on entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class LanrolinCloudProvider : MonoBehaviour
{
    /// <summary>
    /// Static, so the four-slot limit is shared by every instance; each wait on it must be matched
    /// by exactly one Release, or slots run out and later requests wait forever.
    /// </summary>
    private static readonly SemaphoreSlim _httpSemaphore = new SemaphoreSlim(4, 4);
    /// <summary>
    /// UTC ticks of the most recent request start, read and written through Interlocked so
    /// concurrent throttles see a whole 64-bit value.
    /// </summary>
    private static long _lastRequestTicks = 0;
    private const int MIN_REQUEST_INTERVAL_MS = 150;
    /// <summary>
    /// Exhibition detail requests go out in groups of this size, with BATCH_DELAY_MS between
    /// groups; for example 12 exhibitions give batches 0–4, 5–9 and 10–11, with two pauses.
    /// </summary>
    private const int BATCH_SIZE = 5;
    private const int BATCH_DELAY_MS = 800;

    private int _exhibitionsLoadTotal;
    private int _exhibitionsLoadCurrent;

    /// <summary>
    /// CompareExchange with equal values is an atomic read that never changes the field, so
    /// progress can be polled while load callbacks increment it.
    /// </summary>
    public int ExhibitionsLoadTotal => Interlocked.CompareExchange(ref _exhibitionsLoadTotal, 0, 0);
    public int ExhibitionsLoadCurrent => Interlocked.CompareExchange(ref _exhibitionsLoadCurrent, 0, 0);

    private string _cloudApiAccesToken = string.Empty;

    private string _errorMessage = string.Empty;

    private UserProfile _userProfile;
    public string Token => _cloudApiAccesToken;
    public UserProfile LocalUserProfile => _userProfile;

    private List<ExhibitionData> _avaliableExhibitions = new List<ExhibitionData>();
    public List<ExhibitionData> AvaliableExhibitions => _avaliableExhibitions;

    /// <summary>
    /// The error is cleared first, so the returned message belongs only to this attempt.
    /// </summary>
    public async Task<(bool, string)> TryAuthorization(string login, string password)
    {
        _errorMessage = string.Empty;
        var result = await RequestAuthorizationPOST(login, password);
        return (result, _errorMessage);
    }

    public async Task<(bool, string)> RegisterNewUser(string mail, string password, string fName, string lName)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", mail);
        form.AddField("username", mail);
        form.AddField("password", password);
        form.AddField("first_name", fName);
        form.AddField("last_name", lName);
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}register/";

        // A null result covers both a transport error and a body that did not parse; otherwise the
        // server's own status and message are passed through.
        RegistrationResponce result = await PostApiRequest<RegistrationResponce>(requestLink, form);
        if (result == null) return (false, "Connection error");
        return (result.status, result.message);
    }

    /// <summary>
    /// Follows the same token, profile, exhibitions chain as RequestAuthorizationPOST but sends
    /// only names; on full success the message is null.
    /// </summary>
    public async Task<(bool, string)> TryAuthorizationAsGuestPOST(string firstName, string lastName)
    {
        _errorMessage = string.Empty;
        WWWForm form = new WWWForm();
        form.AddField("first_name", firstName);
        form.AddField("last_name", lastName);
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}fetchguesttoken/";

        AuthorizationResponce result = await PostApiRequest<AuthorizationResponce>(requestLink, form);
        if (result == null)
        {
            _errorMessage = "No responce from the server";
            return (false, _errorMessage);
        }
        if (result.status)
        {
            // The token must be stored before TryGetProfile and TryGetExhibitions run, because
            // both build their URLs from it.
            _cloudApiAccesToken = result.data["token"];
            var profileLoaded = await TryGetProfile();
            if (profileLoaded)
            {
                var exhibitionsLoaded = await TryGetExhibitions();
                if (exhibitionsLoaded)
                {
                    return (true, null);
                }
                else
                    return (false, _errorMessage);
            }
            else
                return (false, _errorMessage);
        }
        else
        {
            _errorMessage = result.message;
            return (false, _errorMessage);
        }
    }

    /// <summary>
    /// Any failing step leaves its message in _errorMessage for TryAuthorization to return. The
    /// token stays set even when the profile or exhibition step fails.
    /// </summary>
    private async Task<bool> RequestAuthorizationPOST(string login, string password)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login);
        form.AddField("password", password);
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}fetchtoken/";

        AuthorizationResponce result = await PostApiRequest<AuthorizationResponce>(requestLink, form);
        if (result == null)
        {
            _errorMessage = "No responce from the server";
            return false;
        }
        Debug.Log(result.message);
        if (result.status)
        {
            _cloudApiAccesToken = result.data["token"];
            var profileLoaded = await TryGetProfile();
            if (profileLoaded)
            {
                var exhibitionsLoaded = await TryGetExhibitions();
                if (exhibitionsLoaded)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
        else
        {
            _errorMessage = result.message;
            return false;
        }
    }

    /// <summary>
    /// On success the profile is replaced and initialized with the current token; on failure
    /// _userProfile keeps its previous value.
    /// </summary>
    private async Task<bool> TryGetProfile()
    {
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}profile/?access-token={_cloudApiAccesToken}";
        var result = await GetApiRequest<ProfileResponce>(requestLink);

        if (result != null && result.status)
        {
            _userProfile = result.data;
            _userProfile.Initialize(_cloudApiAccesToken);
            return true;
        }
        else
        {
            // A missing or unparsed response gets a fixed message; otherwise the server's message
            // is kept.
            _errorMessage = result?.message ?? "No responce from the server";
            return false;
        }
    }

    /// <summary>
    /// The list and both counters are reset first, so a failed reload leaves an empty list and 0/0
    /// progress.
    /// </summary>
    public async Task<bool> TryGetExhibitions()
    {
        _avaliableExhibitions.Clear();
        Interlocked.Exchange(ref _exhibitionsLoadTotal, 0);
        Interlocked.Exchange(ref _exhibitionsLoadCurrent, 0);
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}exhibitions/?access-token={_cloudApiAccesToken}";

        var result = await GetApiRequest<DemoUserExhibitionsResponce>(requestLink);

        var sw = new System.Diagnostics.Stopwatch();
        sw.Start();

        if (result != null && result.status)
        {
            // The total is published before any batch starts, so progress readers see the
            // denominator from the first poll.
            int total = result.data.Count;
            Interlocked.Exchange(ref _exhibitionsLoadTotal, total);
            int loaded = 0;

            for (int batchStart = 0; batchStart < total; batchStart += BATCH_SIZE)
            {
                int batchEnd = Math.Min(batchStart + BATCH_SIZE, total);
                int batchCount = batchEnd - batchStart;
                int batchDone = 0;

                for (int i = batchStart; i < batchEnd; i++)
                {
                    // Each detail load is started without awaiting it. Completion is counted
                    // through the callback, which TryGetExhibitionInfo runs in its finally block
                    // whether the item loaded, was rejected or threw.
                    TryGetExhibitionInfo(result.data[i], () =>
                    {
                        Interlocked.Increment(ref batchDone);
                        Interlocked.Increment(ref loaded);
                        Interlocked.Increment(ref _exhibitionsLoadCurrent);
                    }).CatchErrors();
                }

                // Polls every 200 ms until every callback of the batch has run. Failures also call
                // back, so a batch always ends. Failed items are not added, so the list can end
                // shorter than total, and the method still returns true.
                while (batchDone < batchCount)
                {
                    await Task.Delay(200);
                }

                Debug.Log($"[Throttle] Loaded {loaded}/{total} exhibitions (batch {batchStart/BATCH_SIZE + 1})");

                // The pause is skipped after the last batch.
                if (batchEnd < total)
                {
                    await Task.Delay(BATCH_DELAY_MS);
                }
            }

            var totalMs = sw.ElapsedMilliseconds;
            Debug.Log($"[Throttle] All exhibitions loaded in {totalMs / 1000f}s");

            // Loads finish in arbitrary order, so the list is sorted by ExhibitionType and then by
            // Id to give a stable order.
            _avaliableExhibitions.Sort((ex1, ex2) =>
            {
                var typeComparation = ex1.ExhibitionType.CompareTo(ex2.ExhibitionType);
                if (typeComparation != 0)
                    return typeComparation;
                return ex1.Id.CompareTo(ex2.Id);
            });
            return true;
        }
        else
        {
            _errorMessage = result?.message ?? "No responce from the server";
            return false;
        }
    }

    /// <summary>
    /// Returns the filled data, or null on failure; TryGetExhibitions ignores this value and relies
    /// on the list and the callback.
    /// </summary>
    private async Task<ExhibitionData> TryGetExhibitionInfo(ExhibitionData data, Action onCompleted)
    {
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}exhibitiondata/?access-token={_cloudApiAccesToken}&id={data.Id}";
        // The callback runs in finally, so a load that throws still counts as done.
        try
        {
            var result = await GetApiRequest<ExhibitionInfoResponce>(requestLink);
            if (result != null && result.status)
            {
                await data.FillAdditionalData(result.data);
                // The lock serializes adds coming from loads of the same batch.
                lock (_avaliableExhibitions) _avaliableExhibitions.Add(data);
                return data;
            }
            else
            {
                var errorMsg = result?.message ?? "null response";
                Debug.LogWarning($"[Exhibitions] Failed to load exhibition id={data.Id} name={data.Name}: {errorMsg}");
                DiagnosticLogger.Log("EXHIBITION_LOAD_FAIL", $"id={data.Id} name={data.Name} error={errorMsg}");
                // A per-item failure overwrites the shared error message but does not make the
                // whole exhibition load fail.
                _errorMessage = errorMsg;
                return null;
            }
        }
        finally
        {
            onCompleted?.Invoke();
        }
    }

    /// <summary>
    /// Three outcomes: no parsed response gives "not found"; status false returns the server
    /// message and stores it in _errorMessage; status true with null data gives "not found".
    /// </summary>
    public async Task<(ExhibitionData, string)> TryInviteToExhibitionByCode(string code)
    {
        var requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}exhibitiondatabycode/?access-token={_cloudApiAccesToken}&code={code}";
        var result = await GetApiRequest<ExhibitionInfoResponce>(requestLink);
        if (result != null)
        {
            if (result.status)
            {
                if (result.data == null)
                    return (null, $"Exhibition was not found");

                return (result.data, null);
            }
            else
            {
                _errorMessage = result.message;
                return (null, _errorMessage);
            }
        }
        else
        {
            return (null, "Exhibition was not found");
        }
    }

    /// <summary>
    /// Same three-way result as TryInviteToExhibitionByCode, keyed by link hash instead of code.
    /// </summary>
    public async Task<(ExhibitionInviteData, string)> TryGetExhibitionInviteByHash(string hash)
    {
        var requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}exhibitiondatabyhash/?access-token={_cloudApiAccesToken}&link_hash={hash}";
        var result = await GetApiRequest<InviteByHashResponce>(requestLink);
        if (result != null)
        {
            if (result.status)
            {
                if (result.data == null)
                    return (null, $"Exhibition was not found");

                return (result.data, null);
            }
            else
            {
                _errorMessage = result.message;
                return (null, _errorMessage);
            }
        }
        else
        {
            return (null, "Exhibition was not found");
        }
    }

    /// <summary>
    /// The local profile takes the new recipe before the post, so it keeps that value even if the
    /// upload fails. The string is compressed before sending. Being async void, callers cannot
    /// await it or see failures.
    /// </summary>
    public async void UpdateAvatar(string recipeString)
    {
        _userProfile.avatar_data = recipeString;
        WWWForm form = new WWWForm();
        form.AddField("data", StringCompressor.CompressString(recipeString));
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}updateavatar/?access-token={_cloudApiAccesToken}";

        await PostApiRequest(requestLink, form);
    }

    public async Task RefreshProfile()
    {
        await TryGetProfile();
    }

    /// <summary>
    /// Fire-and-forget visit metric; the post's success flag is ignored.
    /// </summary>
    public async void Metric_ExhibitionEnter(int exhibitionID)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", exhibitionID);
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}visit/?access-token={_cloudApiAccesToken}";

        await PostApiRequest(requestLink, form);
    }

    /// <summary>
    /// Exit counterpart of Metric_ExhibitionEnter, posting the same id to a different endpoint.
    /// </summary>
    public async void Metric_ExhibitionExit(int exhibitionID)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", exhibitionID);
        string requestLink = $"{ApplicationBehaviour.CLOUD_API_LINK}leave/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(requestLink, form);
    }

    /// <summary>
    /// Only builds the request. It neither sends nor throttles, so the caller must send and dispose
    /// it, and take an HTTP slot if the shared limit should apply.
    /// </summary>
    public UnityWebRequest ConfigureGetRequestHTTPS(string uri)
    {
        var getRequest = UnityWebRequest.Get(uri);
        getRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        return getRequest;
    }

    /// <summary>
    /// Takes a slot, then waits out the rest of the 150 ms gap. For example, 40 ms since the last
    /// start gives a 110 ms delay. It then records the new start time. It returns still holding the
    /// slot, which the caller must release.
    /// </summary>
    private static async Task ThrottleBeforeRequest()
    {
        await _httpSemaphore.WaitAsync();
        var timeSinceLastRequest = (DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastRequestTicks)) / TimeSpan.TicksPerMillisecond;
        if (timeSinceLastRequest < MIN_REQUEST_INTERVAL_MS)
        {
            await Task.Delay((int)(MIN_REQUEST_INTERVAL_MS - timeSinceLastRequest));
        }
        Interlocked.Exchange(ref _lastRequestTicks, DateTime.UtcNow.Ticks);
    }

    /// <summary>
    /// Lets code outside this class share the same limit; each call must be paired with one
    /// ReleaseHttpSlot.
    /// </summary>
    public static async Task AcquireHttpSlot()
    {
        await ThrottleBeforeRequest();
    }

    public static void ReleaseHttpSlot()
    {
        _httpSemaphore.Release();
    }

    /// <summary>
    /// Transport errors are not checked here; the body is parsed regardless, and a parse failure is
    /// logged and yields null.
    /// </summary>
    private async Task<T> GetApiRequest<T>(string uri) where T : class
    {
        _errorMessage = string.Empty;
        await ThrottleBeforeRequest();
        try
        {
            using (UnityWebRequest getRequest = UnityWebRequest.Get(uri))
            {
                getRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
                await getRequest.SendWebRequest();

                // Splitting at '?' keeps the query string, which carries the access token, out of
                // the log.
                Debug.Log(uri.Split('?')[0] + "\n" + getRequest.downloadHandler.text);

                T result = null;
                try
                {
                    result = JsonConvert.DeserializeObject<T>(getRequest.downloadHandler.text);
                }
                catch(Exception)
                {
                    Debug.LogError($"Error while parsing responce: \n {getRequest.downloadHandler.text}");
                }

                return result;
            }
        }
        finally
        {
            // Released in finally so an exception during the send or the logging still returns the
            // slot.
            _httpSemaphore.Release();
        }
    }

    /// <summary>
    /// Reports only whether the transport succeeded; the response body is logged but not parsed.
    /// </summary>
    private async Task<bool> PostApiRequest(string uri, WWWForm form)
    {
        _errorMessage = string.Empty;
        await ThrottleBeforeRequest();
        try
        {
            using (UnityWebRequest postRequest = UnityWebRequest.Post(uri, form))
            {
                postRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
                await postRequest.SendWebRequest();
                Debug.Log(uri.Split('?')[0] + "\n" + postRequest.downloadHandler.text);

                bool result = false;
                // Success depends only on an empty error string, whatever the body says.
                if (string.IsNullOrEmpty(postRequest.error))
                    result = true;

                postRequest.Dispose();
                return result;
            }
        }
        finally
        {
            _httpSemaphore.Release();
        }
    }

    private async Task<T> PostApiRequest<T>(string uri, WWWForm form) where T : class
    {
        _errorMessage = string.Empty;
        await ThrottleBeforeRequest();
        try
        {
            using (UnityWebRequest postRequest = UnityWebRequest.Post(uri, form))
            {
                postRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
                await postRequest.SendWebRequest();
                // A transport error stores its text in _errorMessage and returns null before the
                // body is logged or parsed.
                if (!string.IsNullOrEmpty(postRequest.error))
                {
                    _errorMessage = postRequest.error;
                    return null;
                }
                Debug.Log(uri.Split('?')[0] + "\n" + postRequest.downloadHandler.text);

                T result = null;
                try
                {
                    // A malformed body is logged and yields null, the same result callers get from
                    // a transport failure.
                    result = JsonConvert.DeserializeObject<T>(postRequest.downloadHandler.text);
                }
                catch(Exception)
                {
                    Debug.LogError($"Error while parsing responce: \n {postRequest.downloadHandler.text}");
                }

                postRequest.Dispose();
                return result;
            }
        }
        finally
        {
            // Released in finally, matching the slot taken by ThrottleBeforeRequest, on both the
            // early null return and the normal path.
            _httpSemaphore.Release();
        }
    }
}
