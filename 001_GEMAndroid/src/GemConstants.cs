namespace Gem
{
    /// <summary>
    /// Keys of the intent extras and preferences the app shares between its screens, and its fixed settings.
    /// </summary>
    public static class GemConstants
    {
        // Intent extras.
        public const string CountryCode = "CountryCode";
        public const string ReceiverPhoneNumber = "ReceiverPhoneNumber";
        public const string ResendText = "ResendText";
        public const string ImageUrl = "ImageUrl";
        public const string FileUrl = "FileUrl";
        public const string FileName = "FileName";
        public const string GifId = "GifId";
        public const string CleanHistory = "CleanHistory";
        public const string ChatName = "ChatName";
        public const string InviteList = "InviteList";
        public const string BackgroundId = "BackgroundId";
        public const string IsMuteChat = "IsMuteChat";
        public const string ChatServiceName = "ChatServiceName";
        public const string EditFlag = "EditFlag";
        public const string IsNewChat = "IsNewChat";
        public const string IgnorePhoneList = "IgnorePhoneList";

        // Preference keys.
        public const string FirstLaunch = "FirstLaunch";
        public const string Token = "Token";
        public const string Login = "Login";
        public const string ReferalMessage = "ReferalMessage";
        public const string CodeSended = "CodeSended";
        public const string OnlyValidationOfAccount = "OnlyValidationOfAccount";
        public const string CodeSendedTime = "CodeSendedTime";
        public const string Guid = "Guid";
        public const string CodeHash = "CodeHash";
        public const string RegisteredInJabber = "RegisteredInJabber";
        public const string StickerPacks = "StickerPacks";
        public const string GemSuccessedEntry = "GemSuccessedEntry";

        /// <summary>
        /// The sender name of a message that came without one.
        /// </summary>
        public const string Spam = "spam";

        /// <summary>
        /// What the XMPP server answers a login of an unknown user with.
        /// </summary>
        public const string NotAutorized = "not-authorized";

        // Font assets.
        public const string BoldFont = "Fonts/Bold.ttf";
        public const string MediumFont = "Fonts/Medium.ttf";

        /// <summary>
        /// Minutes before another SMS code may be requested.
        /// </summary>
        public const int CodeSendTimeOut = 2;

        /// <summary>
        /// Seconds a self-destroying message stays when it names no time.
        /// </summary>
        public const int SecuritySeconds = 10;

        /// <summary>
        /// Whether chat errors are shown as toasts.
        /// </summary>
        public static readonly bool ToastVisibility = false;
    }
}
