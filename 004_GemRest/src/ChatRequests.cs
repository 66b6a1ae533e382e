/*
 * Request payloads for chat calls: each class holds its own arguments plus the token that IRequest
 * requires. Its constructor sets every member, so callers build one object per call.
 */
namespace Gem.Rest
{
    public class AddChatRequest : IRequest
    {
        public AddChatRequest(string id, string name, string token)
        {
            this.id = id;
            this.name = name;
            this.token = token;
        }

        public string id;
        public string name;

        /// <summary>
        /// The token is a get/set property rather than a plain field so that the class satisfies
        /// IRequest's declaration.
        /// </summary>
        public string token { get ; set ; }
    }

    public class GetChatNameRequest : IRequest
    {
        public GetChatNameRequest(string id, string token)
        {
            this.id = id;
            this.token = token;
        }

        public string id;

        public string token { get; set; }
    }

    public class GetMyGroupChatsRequest : IRequest
    {
        public GetMyGroupChatsRequest(string appVersion, string token)
        {
            this.appVersion = appVersion;
            this.token = token;
        }

        public string appVersion;

        public string token { get; set; }
    }
}
