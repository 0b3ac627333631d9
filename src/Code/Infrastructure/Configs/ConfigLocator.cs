using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Configs
{
    // ConfigGenerator writes LoadConfigs, which registers every [Config] class's reference from the
    // SystemConfigsReferences asset: an AssetReference for a single config, a label for several.
    public partial class ConfigLocator
    {
        private readonly Dictionary<Type, AssetReference> _singleConfigReferences = new Dictionary<Type, AssetReference>();
        private readonly Dictionary<Type, string> _multipleConfigReferences = new Dictionary<Type, string>();

        public ConfigLocator()
        {
            LoadConfigs();
        }

        partial void LoadConfigs();

        public T GetConfig<T>()
        {
            return _singleConfigReferences[typeof(T)].LoadAssetAsync<T>().WaitForCompletion();
        }

        public IList<T> GetConfigs<T>()
        {
            return Addressables.LoadAssetsAsync<T>(_multipleConfigReferences[typeof(T)], null).WaitForCompletion();
        }
    }
}
