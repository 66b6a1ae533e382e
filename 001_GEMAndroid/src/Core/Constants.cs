using Gem.Rest;

namespace Gem.Core
{
  public static class Constants
  {
    // The REST base address: RestApiHelper's, so that GEM_API_URL points both at the same server.
    public static string ServiceBaseUrl
    {
      get { return RestApiHelper.Instance.baseAdress; }
    }
  }
}
