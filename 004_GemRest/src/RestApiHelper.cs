/*
 * Wraps the backend's HTTP API for auth, file upload, chats, profiles, emoticons, push
 * registration, referrals, Wi-Fi scan results and stickers. Every method builds its own HttpClient
 * against baseAdress, sends a form-encoded, JSON or multipart POST (one GET for referrals) to a
 * route made from a prefix constant plus an action name, and deserializes the body with
 * Newtonsoft.Json. The synchronous methods block on the tasks and turn any exception into a null
 * result. The async methods let exceptions reach the caller instead. Nothing is kept between calls
 * except the singleton instance, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Gem.Rest
{
    /// <summary>
    /// The instance holds no fields of its own. Every request reads only the constants, the
    /// Authorization property and the environment, so the shared Instance and directly constructed
    /// objects behave the same.
    /// </summary>
    public class RestApiHelper
    {
        #region API Definitions
        private const string api = "api/";
        /// <summary>
        /// Route prefixes are relative, with a trailing slash, so an action name can be appended
        /// directly. They resolve against baseAdress when each request is sent; for example,
        /// baseApiChat plus "AddChat" posts to api/Chats/AddChat on the configured host.
        /// </summary>
        private const string baseApiContacts = "api/Contacts/";
        private const string baseApiAuth = "api/Auth/";
        private const string baseApiBlobs = "api/Blobs/";
        private const string baseApiChat = "api/Chats/";
        private const string baseApiEmoticons = "api/Emoticons/";
        private const string baseApiPush = "api/PushNotifications/";
        private const string baseApiReferal = "api/Referals/";
        private const string baseApiProfiles = "api/Profiles/";
        private const string baseApiScanResults = "api/ScanResults/";
        private const string baseApiSticker = "api/Sticker/";
        /// <summary>
        /// A static monitor object that serializes access to _instance, so two threads reading
        /// Instance at the same time cannot each create a helper.
        /// </summary>
        private static readonly Object _lockPad = new Object();
        /// <summary>
        /// Created lazily by Instance on first access and then kept for the life of the process.
        /// </summary>
        private static RestApiHelper _instance;

        
        #endregion
        #region .ctor
        /// <summary>
        /// The constructor is public, so callers can bypass Instance; this is harmless because the
        /// class keeps no per-object state.
        /// </summary>
        public RestApiHelper()
        {
        }

        /// <summary>
        /// Every read takes the lock, including reads after the instance exists; the first caller
        /// creates the helper and later callers receive the same reference.
        /// </summary>
        public static RestApiHelper Instance
        {
            get
            {
                lock (_lockPad)
                {
                    if (_instance == null)
                    {
                        _instance = new RestApiHelper();
                    }
                    return _instance;
                }
            }
        }
        #endregion
        #region request
        public const bool ReleaseMode = true;
        

        private const string baseAdressTest = "https://dev-test.chat-backend.example/"; //test
        /// <summary>
        /// This is the fallback host when the GEM_API_URL environment variable is not set. It has
        /// no trailing slash, but because it has no path, relative routes such as
        /// "api/Auth/SendCode" still resolve to the host root.
        /// </summary>
        private const string baseAdressProd = "https://prod.chat-backend.example";      //prod

        /// <summary>
        /// The environment variable is read again on every access, so changing it takes effect on
        /// the next request. A value that is not an absolute URI makes new Uri throw. Sync methods
        /// then return null, and async methods fault their task. If the value has a path, it needs
        /// a trailing slash, because Uri resolution replaces the last path segment otherwise.
        /// </summary>
        public string baseAdress { get { return Environment.GetEnvironmentVariable("GEM_API_URL") ?? baseAdressProd; } }

        
        /// <summary>
        /// Shared JSON POST used by CheckWiFiAsync and UpdateWifiAsync. It serializes data with
        /// Newtonsoft, sends it as UTF-8 application/json with the Basic header, and deserializes
        /// the reply into TResponse. The status code is not checked, so an error page body is
        /// parsed like a normal one. Exceptions are not caught.
        /// </summary>
        private async Task<TResponse> PostJsonAsync<TRequest, TResponse>(string url, TRequest data)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                httpClient.DefaultRequestHeaders.Authorization = Authorization;
                // The serialized request object is the whole body; its JSON property names come
                // from TRequest's members and any Newtonsoft attributes on them.
                var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(url, content);
                var res = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<TResponse>(res);
            }
        }

        /// <summary>
        /// Shared form POST used by MapWiFiSquareAsync. Each params entry is a two-element array
        /// read as {key, value}. For example, new[] {"token", t} becomes the form field token=t.
        /// Extra elements are ignored; an entry with fewer than two elements throws
        /// IndexOutOfRangeException, which reaches the caller.
        /// </summary>
        private async Task<TResponse> PostFormAsync<TResponse>(string url, params string[][] data)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                httpClient.DefaultRequestHeaders.Authorization = Authorization;
                // Pairs keep their argument order in the encoded body, and FormUrlEncodedContent
                // percent-encodes keys and values.
                var content = new FormUrlEncodedContent(data.Select(it => new KeyValuePair<string, string>(it[0], it[1])));
                var response = await httpClient.PostAsync(url, content);
                var res = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<TResponse>(res);
            }
        }
        #endregion
        #region Auth
        /// <summary>
        /// Builds a fresh header value on each read with the Basic scheme and a fixed credential
        /// string, so no state is shared between requests. Most methods attach it; the sign-in,
        /// sign-out, code-request, referral and GetReferals calls send no Authorization header.
        /// </summary>
        public System.Net.Http.Headers.AuthenticationHeaderValue Authorization
        {
            get
            {
                return new AuthenticationHeaderValue("Basic",
                "BASIC_AUTH_TOKEN_PLACEHOLDER");

            }
        }
        //api/Auth/SingIn
        string SignInUrl
        {
            // The route text is spelled "SingIn" and must match the server's action name exactly,
            // so it should not be changed on the client side alone; SignOutUrl below uses the same
            // spelling.
            get { return baseApiAuth + "SingIn"; }
        }
        string SignOutUrl
        {
            get { return baseApiAuth + "SingOut"; }
        }
        string SignUpUrl
        {
            // SignUp, SendCode, RequestCode and SignInWithCode all share the Auth prefix and
            // differ only in their action segment.
            get { return baseApiAuth + "SignUp"; }
        }
        string SendCodeUrl
        {
            get { return baseApiAuth + "SendCode"; }
        }
        string RequestCodeUrl
        {
            get { return baseApiAuth + "RequestCode"; }
        }
        string SignInWithCodeUrl
        {
            get { return baseApiAuth + "SignInWithCode"; }
        }
        /// <summary>
        /// Posts phoneNumber, countryCode and appVersion as a form with the Basic header and
        /// returns the parsed RequestCode. Any failure returns null, including a bad base address,
        /// a network error or malformed JSON. An HTTP error status does not return null by itself;
        /// its body is parsed as usual.
        /// </summary>
        public RequestCode SendCode(string phone, string countryCode, string appVersion)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("phoneNumber", phone),
                        new KeyValuePair<string, string>("countryCode", countryCode),
                        new KeyValuePair<string, string>("appVersion", appVersion)
                    });
                    // Blocking on .Result makes the method synchronous. A failure inside the task
                    // surfaces as an AggregateException, which the bare catch below absorbs.
                    var response = httpClient.PostAsync(SendCodeUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<RequestCode>(res);
                }
            }
            catch
            {
                // Returning null lets the caller tell "no usable response" from a parsed reply;
                // callers must null-check before reading any fields.
                return null;
            }
        }
        /// <summary>
        /// The device description is sent under the form key "resource", not "deviceInfo"; SignUp
        /// uses the same key, while SignInWithCode uses "deviceInfo". Unlike SendCode, no
        /// Authorization header is attached here.
        /// </summary>
        public SignInResult SignIn(string phone, string deviceInfo, string deviceId, string appVersion)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("phone", phone),
                        new KeyValuePair<string, string>("appVersion", appVersion),
                        new KeyValuePair<string, string>("resource", deviceInfo),
                        new KeyValuePair<string, string>("deviceId", deviceId)
                    });
                    var response = httpClient.PostAsync(SignInUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<SignInResult>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Posts only the token as a form field, without the Basic header. It returns the parsed
        /// BaseResponce, or null if anything throws.
        /// </summary>
        public BaseResponce SignOut(string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(SignOutUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Sends the seven registration fields as a form with the Basic header. Besides the parsed
        /// SignUp, it hands back the raw response text through responce, so callers can inspect
        /// bodies that do not map onto the SignUp type.
        /// </summary>
        public SignUp SignUp(string phoneNumber, string nickname, string deviceInfo, string deviceId, string appVersion
        , string phoneCode, string guid, out string responce)
        {
            // The out parameter must be assigned on every path. Setting it empty first means a
            // failure before the body arrives leaves it empty rather than unassigned.
            responce = String.Empty;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("phoneNumber",phoneNumber ),
                        new KeyValuePair<string, string>("nickname", nickname),
                        new KeyValuePair<string, string>("resource", deviceInfo),
                        new KeyValuePair<string, string>("deviceId", deviceId),
                        new KeyValuePair<string, string>("phoneCode", phoneCode),
                        new KeyValuePair<string, string>("guid", guid),
                        new KeyValuePair<string, string>("appVersion", appVersion)
                    });
                    var response = httpClient.PostAsync(SignUpUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    // The raw text is stored before deserialization. If the JSON is malformed, the
                    // method returns null but responce still holds the body that failed to parse.
                    responce = res;
                    return JsonConvert.DeserializeObject<SignUp>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Same route family as SendCode but a different action. It also sends deviceId and omits
        /// the Authorization header. Failures return null.
        /// </summary>
        public RequestCode RequestCode(string phone, string countryCode, string deviceId, string appVersion)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("phoneNumber", phone),
                        new KeyValuePair<string, string>("appVersion", appVersion),
                        new KeyValuePair<string, string>("countryCode", countryCode),
                        new KeyValuePair<string, string>("deviceId", deviceId)
                    });
                    var response = httpClient.PostAsync(RequestCodeUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<RequestCode>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Posts the verification code together with guid and phone number. The trailing comma in
        /// the array initializer is legal C# and adds no extra pair. The result type is
        /// SignInResult, the same one SignIn returns.
        /// </summary>
        public SignInResult SignInWithCode(string phone, string deviceInfo, string phoneCode, string guid, string appVersion)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);


                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("phoneNumber", phone),
                        new KeyValuePair<string, string>("deviceInfo", deviceInfo),
                        new KeyValuePair<string, string>("phoneCode", phoneCode),
                        new KeyValuePair<string, string>("guid", guid),
                        new KeyValuePair<string, string>("appVersion", appVersion),
                    });
                    var response = httpClient.PostAsync(SignInWithCodeUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<SignInResult>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region BlobsAPI

        string UploadFileUrl
        {
            get { return baseApiBlobs + "UploadFile"; }
        }



        /// <summary>
        /// Target of every chunk POST made by UploadOneFileChunkAsync; UploadFileUrl is a separate
        /// action under the same Blobs prefix.
        /// </summary>
        string UploadFileChunksUrl
        {
            get { return baseApiBlobs + "UploadFileChunks"; }
        }

        

        /// <summary>
        /// Sends one chunk as multipart/form-data with the Basic header. The response is parsed as
        /// UploadFileUploadFileChunks and only its data member is returned. A null parse gives null
        /// rather than an exception because of the ?. operator. Network and JSON exceptions are not
        /// caught and fault the returned task.
        /// </summary>
        private async Task<UploadFileUploadFileChunksResponce> UploadOneFileChunkAsync(
            string fileName,
            byte[] chunkBytes,
            int chunkSize,
            int chunkIndex,
            string containerName,
            string storageName,
            string token,
            bool isComplete)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                httpClient.DefaultRequestHeaders.Authorization = Authorization;
                // The whole array passed in becomes the chunkFile part. The separate chunkSize
                // field carries the count of meaningful bytes, which the caller sets from the
                // bytes actually read.
                var chunkByteArrayContent = new ByteArrayContent(chunkBytes);
                // Field names are the form keys the server reads. isComplete.ToString() yields
                // "True" or "False", and int ToString gives plain digits such as "0" or "20480".
                var form = new MultipartFormDataContent
                 {
                     {new StringContent(fileName), "fileName"},
                     {new StringContent(chunkSize.ToString()), "chunkSize"},
                     {chunkByteArrayContent, "chunkFile"},
                     {new StringContent(chunkIndex.ToString()), "chunkIndex"},
                     {new StringContent(containerName), "containerName"},
                     {new StringContent(storageName), "storageName"},
                     {new StringContent(token), "token"},
                     {new StringContent(isComplete.ToString()), "isComplete"}
                 };


                // The chunk route is relative, so it resolves against BaseAddress the same way as
                // the other endpoints.
                var response = await httpClient.PostAsync(this.UploadFileChunksUrl, form);
                var responseString = await response.Content.ReadAsStringAsync();

                var result = JsonConvert.DeserializeObject<UploadFileUploadFileChunks>(responseString);


                // Only the inner payload reaches UploadFileChunksAsync, which keeps the one from
                // the final chunk as its result.
                return result?.data;
            }
        }

        /// <summary>
        /// Splits the stream into 20480-byte chunks and uploads them one after another, awaiting
        /// each before reading the next. Only the last chunk is flagged isComplete, and its server
        /// reply is the method's result. For example, 50000 bytes give chunkCount 3: chunks of
        /// 20480, 20480 and 9040 bytes with indexes 0, 1 and 2. A zero-length stream sends nothing
        /// and returns null.
        /// </summary>
        public async Task<UploadFileUploadFileChunksResponce> UploadFileChunksAsync(
            Stream stream,
            string fileName,
            Action<Int32> progress, 
            string containerName,
            string storageName,
            string token)
        {
            // Reading Length requires a stream that supports seeking; the final-chunk branch also
            // seeks, so a forward-only stream throws NotSupportedException here.
            long fileSize = stream.Length;

            var uploaded = 0;

            int chunkSize = 20480;
            // Integer ceiling division. For example, (50000 + 20479) / 20480 = 3. An exact
            // multiple such as 40960 gives (40960 + 20479) / 20480 = 2, with no empty trailing
            // chunk.
            int chunkCount = (int)((fileSize + chunkSize - 1) / chunkSize);
            // One buffer is reused for every non-final chunk, which is safe only because each
            // upload is awaited before the next Read overwrites it.
            byte[] buffer = new byte[chunkSize];


            UploadFileUploadFileChunksResponce result = null;
            // Disposing the BinaryReader also disposes the wrapped stream, so the caller's stream
            // is closed when this method returns or throws.
            using (var binaryReader = new BinaryReader(stream))
            {
                int numBytesRead;

                int idx = 0;
                // The loop ends when Read returns 0 at end of stream. Because each upload is
                // awaited inside the loop, chunks reach the server strictly in index order.
                while ((numBytesRead = binaryReader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    uploaded += numBytesRead;
                    // The percentage counts bytes read, and it is reported before that chunk is
                    // sent. With 50000 bytes the callback sees 40, 81 and 100, since the cast
                    // truncates 40.96 and 81.92. fileSize is never zero here, because an empty
                    // stream never enters the loop.
                    var progressPercent = (uploaded * 100.0) / fileSize;
                    System.Diagnostics.Debug.WriteLine("uploaded: {0} / {1} = {2}", uploaded, fileSize, progressPercent);
                    // The callback runs on whatever context the method is resumed on, and a null
                    // progress delegate throws NullReferenceException on the first chunk.
                    progress((int)progressPercent);
                    // Every chunk before index chunkCount - 1 is sent from the shared buffer with
                    // isComplete false; for 3 chunks that means indexes 0 and 1.
                    if (idx < chunkCount - 1)
                    {
                        result = await this.UploadOneFileChunkAsync(fileName, buffer, numBytesRead, idx, containerName, storageName, token, false);
                        System.Diagnostics.Debug.WriteLine("result from web-api: {0}", result);
                    }
                    else
                    {
                        // The final chunk is copied into an array sized exactly to the bytes read,
                        // so the multipart part carries no stale bytes from the previous chunk.
                        // For the 50000-byte example that is 9040 bytes.
                        var last_buffer = new byte[numBytesRead];

                        // Rewinds to the start of the last chunk, 2 * 20480 = 40960 in the
                        // example, and reads those bytes again into last_buffer. Afterwards the
                        // position is back at the end, so the next Read in the while condition
                        // returns 0.
                        stream.Seek(idx * chunkSize, SeekOrigin.Begin);
                        stream.Read(last_buffer, 0, numBytesRead);

                        // Passing true for isComplete marks this as the last part of the file for
                        // the server, and its reply replaces the earlier chunk results.
                        result = await this.UploadOneFileChunkAsync(fileName, last_buffer, numBytesRead, idx, containerName, storageName, token, true);
                        System.Diagnostics.Debug.WriteLine("result from web-api: {0}", result);
                    }
                    ++idx;
                }
            }

            // Holds the reply to the final chunk, or null if the stream was empty or the last
            // reply had no data.
            return result;
        }
        #endregion BlobsAPI

        

        #region ChatAPI

        /// <summary>
        /// Chat routes share the Chats prefix; every chat call below posts to one of these actions
        /// with the Basic header attached.
        /// </summary>
        string AddChatUrl
        {
            get { return baseApiChat + "AddChat"; }
        }

        string AddParticipantUrl
        {
            get { return baseApiChat + "AddParticipant"; }
        }

        string DeleteParticipantUrl
        {
            get { return baseApiChat + "DeleteParticipant"; }
        }

        string GetChatsParticipantsUrl
        {
            get { return baseApiChat + "GetChatsParticipants"; }
        }

        string ChangeChatNameUrl
        {
            get { return baseApiChat + "ChangeChatName"; }
        }

        string GetChatNameUrl
        {
            get { return baseApiChat + "GetChatName"; }
        }

        string GetMyGroupChatsUrl
        {
            get { return baseApiChat + "GetMyGroupChats"; }
        }

        /// <summary>
        /// Creates or names a chat on the server, identified by the caller-supplied chatId. The
        /// result is the generic BaseResponce, or null on any exception.
        /// </summary>
        public BaseResponce AddChat(string id, string name, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("chatId", id),
                        new KeyValuePair<string, string>("name", name),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(AddChatUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses a JSON body instead of a form, because the phones array is serialized inside
        /// AddParticipantsRequest together with the chat id and token.
        /// </summary>
        public BaseResponce AddParticipant(string id, string[] phones, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new AddParticipantsRequest(id, phones, token);
                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(AddParticipantUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes a single phone from a chat, sent as form fields chatId, phone and token;
        /// failures return null.
        /// </summary>
        public BaseResponce DeleteParticipant(string id, string phone, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("chatId", id),
                        new KeyValuePair<string, string>("phone", phone),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(DeleteParticipantUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Posts chatId and token and parses the reply as ChatParticipants; any exception returns
        /// null.
        /// </summary>
        public ChatParticipants GetChatsParticipants(string id, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("chatId", id),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(GetChatsParticipantsUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<ChatParticipants>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same form fields as AddChat but sent to the ChangeChatName action.
        /// </summary>
        public BaseResponce ChangeChatName(string id, string name, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("chatId", id),
                        new KeyValuePair<string, string>("name", name),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(ChangeChatNameUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Posts chatId and token and returns a ChatNameResponce, or null on failure.
        /// </summary>
        public ChatNameResponce GetChatName(string id, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("chatId", id),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(GetChatNameUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<ChatNameResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the token and appVersion only; which chats come back is decided by the server from
        /// the token.
        /// </summary>
        public GetMyGroupChatsResponce GetMyGroupChats(string token, string appVersion)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token),
                        new KeyValuePair<string, string>("appVersion", appVersion),
                    });
                    var response = httpClient.PostAsync(GetMyGroupChatsUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<GetMyGroupChatsResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region ProfilesAPI

        string GetProfileInfoUrl
        {
            get { return baseApiProfiles + "GetProfileInfo"; }
        }

        /// <summary>
        /// Uses the Contacts prefix although it sits among the profile routes, so the request goes
        /// to api/Contacts/SyncContacts.
        /// </summary>
        string SyncContactsUrl
        {
            get { return baseApiContacts + "SyncContacts"; }
        }

        string UploadAvatarUrl
        {
            get { return baseApiProfiles + "UploadAvatar"; }
        }

        string UpdateProfileUrl
        {
            get { return baseApiProfiles + "UpdateProfile"; }
        }

        string UploadPictureUrl
        {
            get { return baseApiProfiles + "UploadPicture"; }
        }

        /// <summary>
        /// Sends the whole contact array and the token as one JSON body through
        /// SyncContactsRequest, then parses the reply into SyncContacts; any failure returns null.
        /// </summary>
        public SyncContacts SyncContacts(ContactRequest[] contacts, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new SyncContactsRequest(contacts, token);
                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(SyncContactsUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<SyncContacts>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Catches Exception explicitly, which in practice behaves the same as the bare catch
        /// blocks elsewhere: any failure yields null.
        /// </summary>
        public ProfileInfo GetProfile(string phone, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("phoneNumber", phone),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(GetProfileInfoUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<ProfileInfo>(res);
                }
            }
            catch (Exception)
            {
                return null;
            }
            
            
        }
        /// <summary>
        /// The image bytes travel inside a JSON body; Newtonsoft writes a byte[] as a base64
        /// string, so the request is about a third larger than the raw image.
        /// </summary>
        public UploadAvatar UploadAvatar(string phone, byte[] image, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new ProfilePhotoRequest(phone, image, token);
                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(UploadAvatarUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<UploadAvatar>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Like SignUp, it exposes the raw reply through responce, set before parsing so a
        /// malformed body is still visible when null is returned. The reply is parsed as
        /// UploadAvatar, the same type UploadAvatar returns.
        /// </summary>
        public UploadAvatar UpdateProfile(string phone, string nickname, byte[] image, string token, out string responce)
        {
            responce = string.Empty;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new ProfileRequest(phone, nickname, image, token);
                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(UpdateProfileUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    responce = res;
                    return JsonConvert.DeserializeObject<UploadAvatar>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Same JSON pattern as UploadAvatar, but with PictureRequest and the UploadPicture action
        /// and result type.
        /// </summary>
        public UploadPicture UploadPicture(string phone, byte[] image, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new PictureRequest(phone, image, token);
                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(UploadPictureUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<UploadPicture>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        #endregion
        #region Emoticons

        string AddEmoticonUrl
        {
            get { return baseApiEmoticons + "AddEmoticon"; }
        }

        string DeleteEmoticonUrl
        {
            get { return baseApiEmoticons + "DeleteEmoticon"; }
        }

        string ListEmoticonsUrl
        {
            get { return baseApiEmoticons + "ListEmoticons"; }
        }
        /// <summary>
        /// Async counterpart of AddEmoticon with the same JSON body and route. It has no try/catch,
        /// so network, URI and JSON errors fault the returned task instead of producing null.
        /// </summary>
        public async Task<AddEmoticon> AddEmoticonAsync(byte[] image, string token)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                httpClient.DefaultRequestHeaders.Authorization = Authorization;
                var data = new EmoticonRequest(image, token);

                var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(AddEmoticonUrl, content);
                var res = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<AddEmoticon>(res);
            }
        }

        /// <summary>
        /// Kept for synchronous callers; it blocks on the request and maps any exception to null,
        /// while the async version propagates errors.
        /// </summary>
        [Obsolete("use AddEmoticonAsync instead")]
        public AddEmoticon AddEmoticon(byte[] image, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new EmoticonRequest(image, token);

                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(AddEmoticonUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<AddEmoticon>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        

        /// <summary>
        /// The path argument is sent under the form key "emoticonName"; the server identifies the
        /// emoticon by that value.
        /// </summary>
        public BaseResponce DeleteEmoticon(string path, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("emoticonName", path),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(DeleteEmoticonUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Posts only the token; the server decides which emoticons are listed.
        /// </summary>
        public ListEmoticons ListEmoticons(string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(ListEmoticonsUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<ListEmoticons>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Push

        /// <summary>
        /// Push routes share the PushNotifications prefix and are used by the three registration
        /// methods below.
        /// </summary>
        string ManualHubRegisterAdress
        {
            get { return baseApiPush + "ManualHubRegister"; }
        }

        string DeleteByGcmIdAdress
        {
            get { return baseApiPush + "DeleteByGcmId"; }
        }

        string CreateOrUpdateRegistrationAdress
        {
            get { return baseApiPush + "CreateOrUpdateRegistration"; }
        }
        /// <summary>
        /// Posts only gcmId, with the Basic header and no user token; returns null on any failure.
        /// </summary>
        public BaseResponce DeleteByGcmId(string gcmId)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("gcmId", gcmId),
                    });
                    var response = httpClient.PostAsync(DeleteByGcmIdAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;

                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Registers a device id for the token's user, sending the device description under
        /// "deviceInfo" together with the app version.
        /// </summary>
        public ManualHubRegistration ManualHubRegister(string gcmId, string token, string deviceInfo, string appVersion)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("gcmId", gcmId),
                        new KeyValuePair<string, string>("token", token),
                        new KeyValuePair<string, string>("deviceInfo", deviceInfo),
                        new KeyValuePair<string, string>("appVersion", appVersion),
                    });
                    var response = httpClient.PostAsync(ManualHubRegisterAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;

                    return JsonConvert.DeserializeObject<ManualHubRegistration>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// All five values go as plain form fields, and null values are passed to
        /// FormUrlEncodedContent as they are; the parsed CreateOrUpdateRegistration or null is
        /// returned.
        /// </summary>
        public CreateOrUpdateRegistration CreateOrUpdateRegistration(string pnsId, string registrationId, string token, string platform, string locale)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("pnsId", pnsId),
                        new KeyValuePair<string, string>("registrationId", registrationId),
                        new KeyValuePair<string, string>("token", token),
                        new KeyValuePair<string, string>("platform", platform),
                        new KeyValuePair<string, string>("locale", locale),
                    });
                    var response = httpClient.PostAsync(CreateOrUpdateRegistrationAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;

                    return JsonConvert.DeserializeObject<CreateOrUpdateRegistration>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Referal 
        string AddReferealAdress
        {
            get { return baseApiReferal + "AddReferal"; }
        }

        /// <summary>
        /// A method rather than a property because the phone becomes a path segment, for example
        /// api/Referals/GetReferals/ followed by the number. It is appended without URL escaping,
        /// so it must already be valid in a URL path.
        /// </summary>
        string GetReferealAdress(string phone) 
        {
            return baseApiReferal + "GetReferals/" + phone;
        }

        string RemoveReferalAdress
        {
            get { return baseApiReferal + "RemoveReferal"; }
        }

        /// <summary>
        /// Posts phone and invitephone without an Authorization header; returns the parsed
        /// ReferalResponse or null.
        /// </summary>
        public ReferalResponse AddReferal(string myPhone, string invitePhone)
        {
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    var content = new System.Net.Http.FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("phone", myPhone),
                        new KeyValuePair<string, string>("invitephone", invitePhone)
                    });
                    var response = httpClient.PostAsync(AddReferealAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<ReferalResponse>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the phone under the form key "removePhone" to the RemoveReferal action.
        /// </summary>
        public ReferalResponse RemoveReferal(string phone)
        {
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    var content = new System.Net.Http.FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("removePhone", phone)
                    });
                    var response = httpClient.PostAsync(RemoveReferalAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<ReferalResponse>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// The only GET request here; the phone travels in the path rather than a body. No
        /// Authorization header is sent and exceptions are not caught, so failures fault the
        /// returned task.
        /// </summary>
        public async Task<List<ReferalItem>> GetReferals(string phone)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                var response = await httpClient.GetAsync(GetReferealAdress(phone));
                var res = await response.Content.ReadAsStringAsync();
                // The reply is expected to be a bare JSON array, deserialized straight into a List
                // of ReferalItem.
                return JsonConvert.DeserializeObject<List<ReferalItem>>(res);
            }
        }
        #endregion

        #region Wi-Fi

        string AddWiFiAdress
        {
            get { return baseApiScanResults + "AddWiFi"; }
        }

        string CheckWiFiAdress
        {
            get { return baseApiScanResults + "CheckWiFi"; }
        }

        string GetWiFiForPhoneAdress
        {
            get { return baseApiScanResults + "GetWiFiForPhone"; }
        }

        string UpdateWiFiAdress
        {
            get { return baseApiScanResults + "UpdateWiFi"; }
        }

        /// <summary>
        /// The property name says Hide, but it targets the server's RemoveWiFi action, so HideWifi
        /// calls that route.
        /// </summary>
        string HideWiFiAdress
        {
            get { return baseApiScanResults + "RemoveWiFi"; }
        }

        /// <summary>
        /// MapWiFi serves a point-and-radius query, while MapWiFiSquare below serves a bounding-box
        /// query.
        /// </summary>
        string WifiMapAdress
        {
            get { return baseApiScanResults + "MapWiFi"; }
        }

        string MapWiFiSquareAdress
        {
            get { return baseApiScanResults + "MapWiFiSquare"; }
        }

        string GetWifiStatisticsAdress
        {
            get { return baseApiScanResults + "GetWifiStatistics"; }
        }
        /// <summary>
        /// Wraps the Wi-Fi record and token in AddWifiRequest and posts it as JSON; returns
        /// BaseResponce or null.
        /// </summary>
        public BaseResponce AddWifi(WifiData wifiData, string token)
        {
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new AddWifiRequest(wifiData, token);
                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(AddWiFiAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        
        /// <summary>
        /// Delegates to PostJsonAsync with CheckWifiRequest, so it inherits that helper's Basic
        /// header, status-blind parsing and uncaught exceptions.
        /// </summary>
        public async Task<CheckWifi> CheckWiFiAsync(List<WifiData> wifiData, string token)
        {
            return await this.PostJsonAsync<CheckWifiRequest, CheckWifi>(this.CheckWiFiAdress, new CheckWifiRequest(wifiData, token));
        }

        /// <summary>
        /// Synchronous version of CheckWiFiAsync with the same JSON body; any exception becomes
        /// null.
        /// </summary>
        [Obsolete]
        public CheckWifi CheckWiFi(List<WifiData> wifiData, string token)
        {
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new CheckWifiRequest(wifiData, token);

                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(CheckWiFiAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<CheckWifi>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        
        /// <summary>
        /// Async form POST of the token alone; failures propagate through the task rather than
        /// yielding null.
        /// </summary>
        public async Task<GetWiFiForPhone> GetWiFiForPhoneAsync(string token)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                httpClient.DefaultRequestHeaders.Authorization = Authorization;
                var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token)
                    });
                var response = await httpClient.PostAsync(GetWiFiForPhoneAdress, content);
                var res = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<GetWiFiForPhone>(res);
            }
        }

        /// <summary>
        /// Blocking counterpart of GetWiFiForPhoneAsync with identical request fields.
        /// </summary>
        [Obsolete]
        public GetWiFiForPhone GetWiFiForPhone(string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(GetWiFiForPhoneAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<GetWiFiForPhone>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        
        
        /// <summary>
        /// Delegates to PostJsonAsync; the WifiStatus value is carried inside UpdateWifiRequest,
        /// and its JSON form depends on how that type is serialized.
        /// </summary>
        public async Task<BaseResponce> UpdateWifiAsync(WifiData wifiData, WifiStatus type, string token)
        {
            return
                await
                    this.PostJsonAsync<UpdateWifiRequest, BaseResponce>(this.UpdateWiFiAdress, new UpdateWifiRequest(wifiData, type, token));
        }

        /// <summary>
        /// Synchronous counterpart of UpdateWifiAsync with the same body; failures return null.
        /// </summary>
        [Obsolete]
        public BaseResponce UpdateWifi(WifiData wifiData, WifiStatus type, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var data = new UpdateWifiRequest(wifiData, type, token);
                    var content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(UpdateWiFiAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The integer id is sent as decimal digits, for example 42 becomes "42", and posted to the
        /// RemoveWiFi action.
        /// </summary>
        public BaseResponce HideWifi(int wifiId, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("id", wifiId.ToString()),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(HideWiFiAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<BaseResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The radius is formatted with InvariantCulture, so 1.5 is always sent as "1.5" and never
        /// "1,5" on devices with a comma decimal separator. coords is passed through as given under
        /// "gpsCoordinates".
        /// </summary>
        public async Task<CheckWifiMap> WifiMapAsync(string coords, double radius, string token)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                httpClient.DefaultRequestHeaders.Authorization = Authorization;
                var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("gpsCoordinates", coords),
                        new KeyValuePair<string, string>("radius", radius.ToString(CultureInfo.InvariantCulture)),
                        new KeyValuePair<string, string>("token", token)
                    });
                var response = await httpClient.PostAsync(WifiMapAdress, content);
                var res = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<CheckWifiMap>(res);
            }
        }

        /// <summary>
        /// Blocking counterpart of WifiMapAsync with the same invariant radius formatting; unlike
        /// the other sync Wi-Fi calls, it is not marked Obsolete.
        /// </summary>
        public CheckWifiMap WifiMap(string coords, double radius, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("gpsCoordinates", coords),
                        new KeyValuePair<string, string>("radius", radius.ToString(CultureInfo.InvariantCulture)),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(WifiMapAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<CheckWifiMap>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each array is one {key, value} pair for PostFormAsync, giving the form fields northeast,
        /// southwest and token in that order.
        /// </summary>
        public async Task<CheckWifiMap> MapWiFiSquareAsync(string northeast, string southwest, string token)
        {
            return await this.PostFormAsync<CheckWifiMap>(
                this.MapWiFiSquareAdress,
                new[] { "northeast", northeast },
                new[] { "southwest", southwest },
                new[] { "token", token });
        }

        /// <summary>
        /// Synchronous version of MapWiFiSquareAsync that builds the same three fields by hand;
        /// failures return null.
        /// </summary>
        [Obsolete]
        public CheckWifiMap MapWiFiSquare(string northeast, string southwest, string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("northeast", northeast),
                        new KeyValuePair<string, string>("southwest", southwest),
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(MapWiFiSquareAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<CheckWifiMap>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        
        /// <summary>
        /// Async form POST of the token to GetWifiStatistics; exceptions reach the awaiting caller.
        /// </summary>
        public async Task<WifiStatistic> GetWifiStatisticsAsync(string token)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseAdress);
                httpClient.DefaultRequestHeaders.Authorization = Authorization;
                var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token)
                    });
                var response = await httpClient.PostAsync(GetWifiStatisticsAdress, content);
                var res = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<WifiStatistic>(res);
            }
        }

        /// <summary>
        /// Blocking counterpart of GetWifiStatisticsAsync; any exception yields null.
        /// </summary>
        [Obsolete]
        public WifiStatistic GetWifiStatistics(string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(GetWifiStatisticsAdress, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<WifiStatistic>(res);
                }
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region Sticker

        string GetAllStickersPacksUrl
        {
            get { return baseApiSticker + "GetAllStickersPacks"; }
        }

        /// <summary>
        /// Posts the token with the Basic header and parses the reply into
        /// AllStickersPacksResponce, or returns null on any failure.
        /// </summary>
        public AllStickersPacksResponce GetAllStickersPacks(string token)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAdress);
                    httpClient.DefaultRequestHeaders.Authorization = Authorization;
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", token)
                    });
                    var response = httpClient.PostAsync(GetAllStickersPacksUrl, content).Result;
                    var res = response.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<AllStickersPacksResponce>(res);
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
