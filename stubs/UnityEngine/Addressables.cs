// Stand-in for the Unity engine's Addressables: an in-memory catalog that the host fills, key to
// asset. Loads complete at once.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static readonly Dictionary<string, Object> Catalog = new Dictionary<string, Object>();

        /// <summary>
        /// Succeeded with the asset, or Failed with a null result for an unknown key.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            key is string id && Catalog.TryGetValue(id, out var asset) && asset is T result
                ? new AsyncOperationHandle<T>(AsyncOperationStatus.Succeeded, result)
                : new AsyncOperationHandle<T>(AsyncOperationStatus.Failed, null);

        /// <summary>
        /// The handle is no longer valid: no status, no result.
        /// </summary>
        public static void Release<T>(AsyncOperationHandle<T> handle) => handle.Release();
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>
    /// Can be yielded by a coroutine; it is already complete.
    /// </summary>
    public struct AsyncOperationHandle<T> : IEnumerator
    {
        sealed class Operation
        {
            public AsyncOperationStatus status;
            public T result;
        }

        readonly Operation _operation;

        internal AsyncOperationHandle(AsyncOperationStatus status, T result) =>
            _operation = new Operation { status = status, result = result };

        public AsyncOperationStatus Status => _operation?.status ?? AsyncOperationStatus.None;

        public T Result => _operation == null ? default : _operation.result;

        public T WaitForCompletion() => Result;

        internal void Release()
        {
            if (_operation != null)
            {
                _operation.status = AsyncOperationStatus.None;
                _operation.result = default;
            }
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => false;

        void IEnumerator.Reset() { }
    }
}
