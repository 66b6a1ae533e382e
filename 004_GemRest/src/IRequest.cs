/*
 * Common contract that lets any request object expose a settable token.
 */
namespace Gem.Rest
{
    public interface IRequest
    {
        string token { get; set; }
    }
}
