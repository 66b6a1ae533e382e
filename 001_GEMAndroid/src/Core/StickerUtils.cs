/*
 * Serves the sticker packs, read once from the cached StickerPacks setting and replaced by
 * UpdateData with what the server returns for the user's token.
 */
using System.Collections.Generic;
using Gem.Rest;

namespace Gem.Core
{
  public class StickerUtils
  {
    private readonly CacheUtils _cacheUtils;
    private readonly RestUtils _restUtils;
    private List<StickersPacks> _stickers;

    public StickerUtils(CacheUtils cacheUtils, RestUtils restUtils)
    {
      _cacheUtils = cacheUtils;
      _restUtils = restUtils;
    }

    // The sticker packs, as last received from the server and kept in the cache.
    public List<StickersPacks> StaticStickers
    {
      get
      {
        // An empty cache gives an empty list, which stays until UpdateData succeeds.
        if (_stickers == null)
        {
          AllStickersPacks cached = _cacheUtils.StickerPacks;
          _stickers = cached != null && cached.stickersPacks != null ? cached.stickersPacks : new List<StickersPacks>();
        }
        return _stickers;
      }
    }

    public void UpdateData()
    {
      AllStickersPacks packs = _restUtils.GetAllStickersPacks(_cacheUtils.Token);

      // A null answer or pack list leaves both the cache and the list unchanged.
      if (packs != null && packs.stickersPacks != null)
      {
        _cacheUtils.StickerPacks = packs;
        _stickers = packs.stickersPacks;
      }
    }
  }
}
