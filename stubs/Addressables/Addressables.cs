// Stand-in for Unity Addressables (UnityEngine.AddressableAssets,
// UnityEngine.ResourceManagement.AsyncOperations): every load is synchronous and goes through
// Resources.Load / Object.Instantiate; the key is the asset's name.
using System;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    /// <summary>Already done when returned: yielding it lets the coroutine go on at once.</summary>
    public struct AsyncOperationHandle<TObject>(TObject result, bool succeeded) : IEnumerator
    {
        public TObject Result { get; } = result;
        public AsyncOperationStatus Status { get; } = succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public TObject WaitForCompletion() => Result;
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => false;

        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>The key is an asset name, or an AssetReference (its RuntimeKey). A missing asset: Status Failed and an error logged.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string name = (key is AssetReference reference ? reference.RuntimeKey : key)?.ToString();
            if (Resources.Load(name, typeof(TObject)) is TObject result)
            {
                return new AsyncOperationHandle<TObject>(result, true);
            }

            Debug.LogError($"Addressables: no asset '{name}' of type {typeof(TObject).Name} (InvalidKeyException)");
            return new AsyncOperationHandle<TObject>(default, false);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            AsyncOperationHandle<GameObject> load = LoadAssetAsync<GameObject>(key);
            // trackHandle is ignored in this stub, while Addressables uses it so the instance can
            // later be released through ReleaseInstance.
            return load.Status == AsyncOperationStatus.Succeeded ? new AsyncOperationHandle<GameObject>(Object.Instantiate(load.Result, parent, instantiateInWorldSpace), true) : load;
        }

        /// <summary>
        /// This does nothing in this stub, unlike Addressables, which drops the handle's hold on
        /// the loaded asset.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
        }

        /// <summary>Destroys the instance.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            bool alive = instance;
            Object.Destroy(instance);
            return alive;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle) => ReleaseInstance(handle.Result);
    }

    /// <summary>Written in JSON as a plain string, the asset's name (also accepted: {"m_AssetGUID": "Name"}).</summary>
    [Serializable]
    public class AssetReference
    {
        [SerializeField] internal string m_AssetGUID = string.Empty;

        public virtual object RuntimeKey => m_AssetGUID;
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(RuntimeKey);
        public override string ToString() => "[" + m_AssetGUID + "]";

        /// <summary>
        /// This is empty in this stub, whereas Addressables releases the asset that this reference
        /// loaded.
        /// </summary>
        public virtual void ReleaseAsset()
        {
        }

        internal static AssetReference Create(Type type, string key)
        {
            var reference = (AssetReference)Serializer.New(type);
            reference.m_AssetGUID = key ?? string.Empty;
            return reference;
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>;

    [Serializable]
    public class AssetReferenceAtlasedSprite : AssetReferenceT<Sprite>;
}
