// A stand-in for Unity's Addressables package: assets are found in AssetStore, and every load
// has completed by the time it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        private readonly string _key;

        public AssetReference(string key)
        {
            _key = key;
        }

        public AsyncOperationHandle<T> LoadAssetAsync<T>()
        {
            return new AsyncOperationHandle<T>(AssetStore.Find<T>(_key).FirstOrDefault());
        }
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback)
        {
            // A key with no assets gives an empty list in this stub, whereas Addressables fails
            // the load with an invalid-key error.
            var assets = AssetStore.Find<T>(key).ToList();
            if (callback != null)
                assets.ForEach(callback);
            return new AsyncOperationHandle<IList<T>>(assets);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T _result;

        internal AsyncOperationHandle(T result)
        {
            _result = result;
        }

        public T WaitForCompletion()
        {
            return _result;
        }
    }
}
