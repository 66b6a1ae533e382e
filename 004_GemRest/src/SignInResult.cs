/*
 * Sign-in reply model with a token field, and SignInResult specializing Responce for it.
 */
namespace Gem.Rest
{
    public class SignInResponce
    {
        public string token;
    }

    public class SignInResult : Responce<SignInResponce>
    { }
}
