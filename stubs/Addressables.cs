// Stand-in for Unity Addressables: a scene load or an instantiation completes at once, with a placeholder GameObject.
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public class SceneInstance
    {
        public string name;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public Task<T> Task;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key) =>
            new AsyncOperationHandle<SceneInstance> { Task = Task.FromResult(new SceneInstance { name = key.ToString() }) };

        /// <summary>
        /// Unlike Addressables, this loads nothing: the finished task holds an empty GameObject
        /// named after the key.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key) =>
            new AsyncOperationHandle<GameObject> { Task = Task.FromResult(new GameObject(key.ToString())) };
    }
}
