/*
 * Wraps a chat backend's REST endpoints as static async calls that serialize a request object to
 * JSON, POST it with a Basic Authorization header and deserialize the reply. SignUp and SignIn
 * store the phone, device info and app version in static fields and seed a shared session token
 * holder. Most later calls go through RunWithRetry, which stamps the current token onto the
 * request. On an expired token it refreshes the token by signing in again with those stored
 * fields, and on a null reply or WebException it decrements the Cancellation value and recurses.
 */
namespace Gem.Rest
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public static class RestApi
    {
        /// <summary>
        /// Used only as HttpClient.Timeout in PostJsonAsync: 20000 ms is 20 s per request.
        /// </summary>
        private const int restTimeout = 20000;

        // note for Rest repo only - if false then we use Test env otherwise Production one 
        public const bool ReleaseMode = true;

        #region Tech
        
        private const string api = "api/";
        private const string baseAdressProd = "https://chat-backend.example";

        private const string baseAdressTest = "https://chat-backend-test.example/";

        private const string baseApiProfiles = api + "Profiles/";

        private const string baseApiContacts = api + "Contacts/";

        private const string baseApiAuth = api + "Auth/";

        private const string baseApiPush = api + "PushNotifications/";

        private const string baseApiChat = api + "Chats/";

        public static AuthenticationHeaderValue Authorization
        {
            get
            {
                // A new header object is built on every read, so each HttpClient gets its own
                // instance.
                return new AuthenticationHeaderValue("Basic", "<BASIC_AUTH_CREDENTIALS>");
            }
        }

        private static string baseAdress
        {
            get
            {
                return Environment.GetEnvironmentVariable("GEM_API_URL") ?? (ReleaseMode ? baseAdressProd : baseAdressTest);
            }
        }

        /// <summary>
        /// Creates and disposes an HttpClient per call, rooted at baseAdress, so url is relative,
        /// e.g. "api/Chats/AddChat". The HTTP status is not checked: whatever body comes back is
        /// deserialized as TResponse. An HttpClient timeout surfaces as TaskCanceledException, an
        /// OperationCanceledException, which callers tell apart from real cancellation by checking
        /// ct.Token.
        /// </summary>
        private async static Task<TResponse> PostJsonAsync<TRequest, TResponse>(string url, TRequest data, CancellationToken token)
        {
            System.Diagnostics.Debug.WriteLine("    UrL {0}   Token {1} ,  ******************************************************:", url, token);

            var cts = new CancellationTokenSource(60000);
            using (var client = new HttpClient()
            {
                BaseAddress = new Uri(baseAdress),
                Timeout = TimeSpan.FromMilliseconds(restTimeout),
            })
            {
                client.DefaultRequestHeaders.Authorization = RestApi.Authorization;

                var t = JsonConvert.SerializeObject(data);

                var content = new StringContent(t, Encoding.UTF8, "application/json");
                var response =
                    await client.PostAsync(url, content, token);
                var text = await response.Content.ReadAsStringAsync();
                try
                {
                    return JsonConvert.DeserializeObject<TResponse>(text);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Exception.  Url: {0}. Ex: {1} ############################################  ", url, ex);
                    // Deserialization failures are logged with the URL before propagating to the
                    // caller.
                    throw ex;
                }
            }
        }

        private async static Task<TResponse> PostFormAsync<TResponse>(string url, CancellationToken token, params string[][] data)
        {
            var cts = new CancellationTokenSource(60000);
            // No BaseAddress is set here, so url must be absolute, and HttpClient's default
            // timeout applies instead of restTimeout.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = RestApi.Authorization;
                // Each inner array is a pair, with key at [0] and value at [1]; an array shorter
                // than two throws IndexOutOfRangeException.
                var content = new FormUrlEncodedContent(data.Select(it => new KeyValuePair<string, string>(it[0], it[1])));

                var response = await client.PostAsync(url, content, token);
                var text = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<TResponse>(text);
            }
        }



        #endregion

        #region UrlsForClient

        /// <summary>
        /// Every URL below is a relative path appended to baseAdress, e.g. SignInUrl yields
        /// "api/Auth/SingIn".
        /// </summary>
        static string SignInUrl { get { return baseApiAuth + "SingIn"; } }
        static string SignOutUrl { get { return baseApiAuth + "SingOut"; } }

        static string SignUpUrl { get { return baseApiAuth + "SignUp"; } }
        static string SendCodeUrl { get { return baseApiAuth + "SendCode"; } }
        static string RequestCodeUrl { get { return baseApiAuth + "RequestCode"; } }
        static string SignInWithCodeUrl { get { return baseApiAuth + "SignInWithCode"; } }

        static string CreateOrUpdateRegistrationAdress { get { return baseApiPush + "CreateOrUpdateRegistration"; } }

        static string UpdateProfileUrl { get { return baseApiProfiles + "UpdateProfile"; } }

        static string CheckProfileUrl { get { return baseApiProfiles + "CheckProfile"; } }

        static string GetProfileInfoUrl { get { return baseApiProfiles + "GetProfileInfo"; } }

        static string GetContactsUrl { get { return baseApiProfiles + "GetContacts"; } }

        static string SyncContactsUrl { get { return baseApiContacts + "SyncContacts"; } }

        static string AddChatUrl { get { return baseApiChat + "AddChat"; } }
        static string AddParticipantUrl { get { return baseApiChat + "AddParticipant"; } }
        static string DeleteParticipantUrl { get { return baseApiChat + "DeleteParticipant"; } }
        static string GetChatsParticipantsUrl { get { return baseApiChat + "GetChatsParticipants"; } }
        static string ChangeChatNameUrl { get { return baseApiChat + "ChangeChatName"; } }
        static string GetChatNameUrl { get { return baseApiChat + "GetChatName"; } }
        static string GetMyGroupChatsUrl { get { return baseApiChat + "GetMyGroupChats"; } }
        #endregion
        #region Requests
        /// <summary>
        /// Sends phoneNumber unchanged, unlike RequestCode.
        /// </summary>
        public static Task<RequestCode> SendSms(string phoneNumber, string countryCode, string appVersion, CancellationToken ct)
        {
            return PostJsonAsync<SendCodeRequest, RequestCode>(SendCodeUrl, new SendCodeRequest(phoneNumber, countryCode, appVersion), ct);
        }

        public static Task<RequestCode> RequestCode(string phoneNumber, string countryCode, string appVersion, CancellationToken ct)
        {
            // Prefixes the country code onto the number: countryCode "44" and phoneNumber "123"
            // send "44123".
            return PostJsonAsync<SendCodeRequest, RequestCode>(RequestCodeUrl, new SendCodeRequest(countryCode + phoneNumber, countryCode, appVersion), ct);
        }

        /// <summary>
        /// These three fields hold the values from the latest SignUp or SignIn, whichever ran last.
        /// RunWithRetry reuses them for token refresh, UpdateProfile sends Phone and
        /// GetMyGroupChats sends AppVersion.
        /// </summary>
        private static string DeviceInfo = string.Empty;

        private static string AppVersion = string.Empty;

        private static string Phone = string.Empty;

        /// <summary>
        /// Retries by recursion until a non-null reply arrives. On success the returned token
        /// becomes the shared session token. A cancellation exception becomes
        /// ConnectionTimeoutException only when ct.Token reports cancellation; otherwise, as after
        /// a WebException, the attempt counts as failed. Exception types other than these two
        /// propagate.
        /// </summary>
        public async static Task<SignUp> SignUp(string phoneNumber, string nickname, string deviceInfo, string appVersion, string phoneCode, string guid, Cancellation ct)
        {
            RestApi.DeviceInfo = deviceInfo;
            RestApi.AppVersion = appVersion;
            RestApi.Phone = phoneNumber;
            System.Diagnostics.Debug.WriteLine("Start SignUp >>");
            SignUp result = null;
            bool to_retry = false;
            try
            {
                result = await PostJsonAsync<SignUpRequest, SignUp>(SignUpUrl, new SignUpRequest(phoneNumber, nickname, deviceInfo, phoneCode, guid, appVersion), ct.Token);
            }
            catch (OperationCanceledException ex)
            {
                if (ct.Token.IsCancellationRequested)
                {
                    throw new ConnectionTimeoutException();
                }
            }
            catch (WebException ex)
            {
                to_retry = true;
            }

            if (to_retry)
            {
                System.Diagnostics.Debug.WriteLine("RestAPI warning: SignUp catched WebException, retry after 5 sec!");
                // Backs off 5 s after a network error; the delay takes no token, so cancellation
                // is only noticed on the next attempt.
                await Task.Delay(5000);
            }

            if (result != null)
            {
                System.Diagnostics.Debug.WriteLine("Finish SignUp << ");
                if (result.data != null)
                {
                    // Only replies carrying data update the token, but a reply without data is
                    // still returned as success.
                    tokenTask.SetToken(result.data.token);
                }
                return result;
            }

            // Decremented before every recursive attempt; no other bound on the recursion appears
            // here.
            ct--;

            var ret = await SignUp(phoneNumber, nickname, deviceInfo, appVersion, phoneCode, guid, ct);
            System.Diagnostics.Debug.WriteLine("Finish SignUp Recursion << ");
            return ret;
        }

        /// <summary>
        /// Same retry shape as SignUp, but authenticates with an existing token and stores the new
        /// token it returns.
        /// </summary>
        public async static Task<SignInResult> SignIn(string phone, string token, string deviceInfo, string appVersion, Cancellation ct)
        {
            RestApi.DeviceInfo = deviceInfo;
            RestApi.AppVersion = appVersion;
            RestApi.Phone = phone;
            System.Diagnostics.Debug.WriteLine("Start SignIn >>");
            SignInResult result = null;
            bool to_retry = false;
            try
            {
                result = await PostJsonAsync<SignInRequest, SignInResult>(SignInUrl, new SignInRequest(phone, token, deviceInfo, appVersion), ct.Token);
            }
            catch (OperationCanceledException ex)
            {
                if (ct.Token.IsCancellationRequested)
                {
                    throw new ConnectionTimeoutException();
                }
            }
            catch (WebException ex)
            {
                to_retry = true;
            }

            if (to_retry)
            {
                System.Diagnostics.Debug.WriteLine("RestAPI warning: SignIn catched WebException, retry after 5 sec!");
                await Task.Delay(5000);
            }

            if (result != null)
            {
                if (result.data != null)
                {
                    tokenTask.SetToken(result.data.token);
                }
                System.Diagnostics.Debug.WriteLine("Finish SignIn << ");
                return result;
            }

            ct--;

            var ret = await SignIn(phone, token, deviceInfo, appVersion, ct);
            System.Diagnostics.Debug.WriteLine("Finish SignIn Recursion << ");
            return ret;
        }

        /// <summary>
        /// Single-attempt overload used only by the token refresh in RunWithRetry. Errors propagate
        /// unhandled to the refresh task, and a reply without data leaves the stored token
        /// unchanged.
        /// </summary>
        private async static Task<SignInResult> SignIn(string phone, string token, string deviceInfo, string appVersion, CancellationToken ct)
        {
            RestApi.DeviceInfo = deviceInfo;
            RestApi.AppVersion = appVersion;
            RestApi.Phone = phone;
            var result = await PostJsonAsync<SignInRequest, SignInResult>(SignInUrl, new SignInRequest(phone, token, deviceInfo, appVersion), ct);
            if (result != null && result.data != null)
            {
                tokenTask.SetToken(result.data.token);
            }
            return result;
        }




        /// <summary>
        /// Holds the session token as a Task so callers can await a refresh that is still running.
        /// Its base TaskCompletionSource is never completed in this class; all state lives in the
        /// fields below.
        /// </summary>
        class TokenTask : TaskCompletionSource<string>
        {
            /// <summary>
            /// 0 when idle, 1 while ProcessToken is running a refresh; read and written only under
            /// sync.
            /// </summary>
            private int state;
            /// <summary>
            /// Null until SetToken or ProcessToken first assigns it. RunWithRetry and SignOut await
            /// GetToken, and awaiting null throws NullReferenceException, so a successful SignUp or
            /// SignIn must come first.
            /// </summary>
            private Task<string> tokenTask;
            private object sync = new object();

            public TokenTask()
            {

            }

            public Task<string> GetToken()
            {
                lock (sync)
                {
                    return tokenTask;
                }
            }
            public void SetToken(string tok)
            {
                lock (sync)
                {
                    // Task.Run wraps the plain string so later awaits yield tok.
                    tokenTask = System.Threading.Tasks.Task.Run<string>(() => { return tok; });
                }
            }

            /// <summary>
            /// Runs at most one refresh at a time. The first caller installs gettoken's task as the
            /// current token while still inside the lock, so any concurrent GetToken awaits that
            /// same refresh. A caller arriving while state is 1 changes nothing. Being async void,
            /// its exceptions never reach the caller; failures are handled inside.
            /// </summary>
            public async void ProcessToken(Func<Task<string>> gettoken)
            {
                Task<string> copy;
                Task<string> old;
                bool executing;
                lock (sync)
                {
                    copy = old = this.tokenTask;
                    executing = state != 0;
                    if (!executing) copy = this.tokenTask = gettoken();
                    this.state = 1;
                }

                if (!executing)
                {
                    try
                    {
                        // Replaces the in-flight task with a completed one holding the new token.
                        this.SetToken(await copy);
                    }
                    catch (Exception)
                    {
                        lock (sync)
                        {
                            // On failure, restores the token task that was current before the
                            // refresh, so later callers do not keep awaiting a faulted task.
                            this.tokenTask = old;
                        }
                    }
                    lock (sync)
                    {
                        // Reset even after a failure, so the next expired-token reply can start
                        // another refresh.
                        this.state = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Single shared holder for every request in the process.
        /// </summary>
        private static TokenTask tokenTask = new TokenTask();

        /// <summary>
        /// TResponse must be a BaseResponce, since the as-cast result is dereferenced. The method
        /// returns a successful reply at once and returns an unsuccessful one unless it reports an
        /// expired token. Expired tokens, null replies and WebExceptions lead to a recursive retry
        /// after ct is decremented.
        /// </summary>
        private async static Task<TResponse> RunWithRetry<TResponse>(string uri, IRequest request, Cancellation ct)
        {
            System.Diagnostics.Debug.WriteLine("Start RunWithRetry {0} >>", uri);
            // Overwrites the null token each public caller puts in its request; it is refreshed
            // again before any expired-token retry.
            request.token = await tokenTask.GetToken();
            TResponse result = default(TResponse);
            bool to_retry = false;
            try
            {
                result = await PostJsonAsync<IRequest, TResponse>(uri, request, ct.Token);
                if (result != null)
                {
                    var r = (result as BaseResponce);
                    if (r.isSuccess) { return result; }
                }
            }
            catch (OperationCanceledException ex)
            {
                if (ct.Token.IsCancellationRequested)
                {
                    throw new ConnectionTimeoutException();
                }
            }
            catch (WebException ex)
            {
                to_retry = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }


            if (to_retry)
            {
                System.Diagnostics.Debug.WriteLine("RestAPI warning: RunWithRetry {0} catched WebException, retry after 5 sec!", uri);
                await Task.Delay(5000);
            }

            if (result != null)
            {
                var r = (result as BaseResponce);
                if (r.isTokenExpired)
                {
                    try
                    {
                        // The refresh signs in again with the stored Phone, DeviceInfo and
                        // AppVersion, passing the token the server just rejected.
                        tokenTask.ProcessToken(async () =>
                            {
                                var data = await SignIn(Phone, request.token, DeviceInfo, AppVersion, ct.Token);
                                return data.data.token;
                            });
                        // GetToken now returns the refresh task that ProcessToken just installed,
                        // or one already running, so this await waits for the new token. If the
                        // refresh faults, request.token keeps its old value and the retry below
                        // reuses it.
                        request.token = await tokenTask.GetToken();
                    }
                    catch (OperationCanceledException ex)
                    {
                        if (ct.Token.IsCancellationRequested)
                        {
                            throw new ConnectionTimeoutException();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    // A non-success reply that is not about token expiry is returned as is;
                    // callers such as AddChat then report false.
                    return result;
                }
            }
            ct--;

            return await RunWithRetry<TResponse>(uri, request, ct);
        }


        /// <summary>
        /// Calls the endpoint once, without RunWithRetry, so there is no retry or token refresh,
        /// and ct.Token is the only cancellation used.
        /// </summary>
        public async static Task<BaseResponce> SignOut(string pnsId, Cancellation ct)
        {
            var uri = SignOutUrl;
            var token = tokenTask.GetToken();
            var request = new SignOutRequest(pnsId, await token);
            var ret = await PostJsonAsync<SignOutRequest, BaseResponce>(uri, request, ct.Token);
            uri = null;
            request = null;
            return ret;
        }

        public async static Task<ProfileInfo> GetProfileInfo(string phone, Cancellation ct)
        {
            return await RunWithRetry<ProfileInfo>(GetProfileInfoUrl, new ProfileInfoRequest(phone, null), ct);
        }

        public async static Task<UploadAvatar> UpdateProfile(string nickname, byte[] image, Cancellation ct)
        {
            // The phone number comes from the last SignUp or SignIn, not from a parameter.
            return await RunWithRetry<UploadAvatar>(UpdateProfileUrl, new ProfileRequest(Phone, nickname, image, null), ct);
        }

        public async static Task<SyncContacts> SyncContacts(ContactRequest[] contacts, Cancellation ct)
        {
            return await RunWithRetry<SyncContacts>(SyncContactsUrl, new SyncContactsRequest(contacts, null), ct);
        }
        /// <summary>
        /// True only when a reply arrived and its isSuccess flag is set; the other bool-returning
        /// calls below follow the same rule.
        /// </summary>
        public async static Task<bool> AddChat(string id, string name, Cancellation ct)
        {
            var ret = await RunWithRetry<BaseResponce>(AddChatUrl, new AddChatRequest(id, name, null), ct);
            return ret != null && ret.isSuccess;
        }
        public async static Task<bool> AddParticipant(string id, string[] phones, Cancellation ct)
        {
            var ret = await RunWithRetry<BaseResponce>(AddParticipantUrl, new AddParticipantsRequest(id, phones, null), ct);
            return ret != null && ret.isSuccess;
        }
        public async static Task<bool> DeleteParticipant(string id, string participantPhone, Cancellation ct)
        {
            var ret = await RunWithRetry<BaseResponce>(DeleteParticipantUrl, new DeleteParticipantsRequest(id, participantPhone, null), ct);
            return ret != null && ret.isSuccess;
        }
        public async static Task<ChatParticipants> GetChatsParticipants(string id, Cancellation ct)
        {
            return await RunWithRetry<ChatParticipants>(GetChatsParticipantsUrl, new GetParticipantsRequest(id, null), ct);
        }
        public async static Task<bool> ChangeChatName(string id, string name, Cancellation ct)
        {
            // Reuses the AddChatRequest payload shape, with id and the new name.
            var ret = await RunWithRetry<BaseResponce>(ChangeChatNameUrl, new AddChatRequest(id, name, null), ct);
            return ret != null && ret.isSuccess;
        }

        public async static Task<ChatNameResponce> GetChatName(string id, Cancellation ct)
        {
            return await RunWithRetry<ChatNameResponce>(GetChatNameUrl, new GetChatNameRequest(id, null), ct);
        }

        public async static Task<GetMyGroupChatsResponce> GetMyGroupChats(Cancellation ct)
        {
            // Sends the app version stored by the last SignUp or SignIn, which is empty before
            // either has run.
            return await RunWithRetry<GetMyGroupChatsResponce>(GetMyGroupChatsUrl, new GetMyGroupChatsRequest(AppVersion, null), ct);
        }


        public async static Task<CreateOrUpdateRegistration> CreateOrUpdateRegistration(string pnsId, string registrationId, string platform, string locale, Cancellation ct)
        {
            // Goes through RunWithRetry, so the push registration also gets the current session
            // token and expired-token handling.
            return await RunWithRetry<CreateOrUpdateRegistration>(CreateOrUpdateRegistrationAdress, new CreateOrUpdateRegistrationRequest(pnsId, registrationId, null, platform, locale), ct);
        }
        #endregion
    }
}
