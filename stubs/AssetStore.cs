// A stand-in for Unity: holds in memory what the editor would have put in Resources/ and in
// Addressables groups, under the path, address or label that a load asks for.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class AssetStore
    {
        private static readonly Dictionary<object, List<Object>> _assets = new Dictionary<object, List<Object>>();

        public static void Add(object key, Object asset)
        {
            if (!_assets.TryGetValue(key, out var assets))
                _assets[key] = assets = new List<Object>();
            assets.Add(asset);
        }

        internal static IEnumerable<T> Find<T>(object key)
        {
            return _assets.TryGetValue(key, out var assets) ? assets.OfType<T>() : Enumerable.Empty<T>();
        }
    }
}
