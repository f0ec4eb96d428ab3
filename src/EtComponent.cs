/*
 * Provides the component tree the rest of the code hangs on: an EtComponent owns one child per
 * type, and disposing it disposes its children and destroys its GameObject. Game.Scene is the
 * static root, and Game's shortcuts read services from it, returning null until Init adds them.
 * Alongside are the game's enums, a factory that wraps a GameObject, logging, Newtonsoft-based
 * JSON helpers, and extensions that turn a lookup into a bool test and an Addressables handle into
 * a Task.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Threading.Tasks;

namespace ETModel
{
    public enum EGameProcess { None, MainMenu, Game, End }

    public enum EGameEnd { 胜利, 能量耗尽失败 }

    public enum EWindowLayer { Low, Top }

    public class EtComponent
    {
        public GameObject gameObject;
        private bool isDisposed;
        private readonly Dictionary<Type, EtComponent> components = new Dictionary<Type, EtComponent>();

        public T AddComponent<T>() where T : EtComponent, new() => AddComponent(new T());

        /// <summary>
        /// The key is the generic T, not the runtime type, so AddComponent&lt;EtComponent&gt;(x)
        /// stores x under EtComponent. An existing child of that key is replaced without being
        /// disposed.
        /// </summary>
        public T AddComponent<T>(T component) where T : EtComponent => (T)(components[typeof(T)] = component);

        /// <summary>
        /// The cast holds because AddComponent stores each child under its own T. A missing child
        /// gives null.
        /// </summary>
        public T GetComponent<T>() where T : EtComponent => components.TryGetValue(typeof(T), out var component) ? (T)component : null;

        public void RemoveComponent<T>() where T : EtComponent
        {
            if (components.Remove(typeof(T), out var component))
            {
                component.Dispose();
            }
        }

        public virtual void Dispose()
        {
            // The flag is set first, so bool tests on this object already fail while its children
            // are being disposed.
            isDisposed = true;
            foreach (var component in components.Values)
            {
                component.Dispose();
            }
            components.Clear();
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// A null or disposed component converts to false, so `if (component)` checks both, as
        /// Assert.False(unit) does in the tests.
        /// </summary>
        public static implicit operator bool(EtComponent component) => component != null && !component.isDisposed;
    }

    public static class ComponentFactory
    {
        /// <summary>
        /// Every call builds a new T whose gameObject is the given object.
        /// </summary>
        public static T Create<T, A>(A a, bool fromPool) where T : EtComponent, new() where A : GameObject => new T { gameObject = a };
    }

    public static class Game
    {
        public static EtComponent Scene { get; } = new EtComponent();
        public static AAComponent AAComponent => Scene.GetComponent<AAComponent>();
        public static UnitComponent UnitComponent => Scene.GetComponent<UnitComponent>();
        public static DelegateComponent DelegateComponent => Scene.GetComponent<DelegateComponent>();
        public static LocalSaveComponent SaveComponent => Scene.GetComponent<LocalSaveComponent>();
    }

    public static class Log
    {
        public static void DebugRed(string message) => Debug.Log(message);
        public static void Warning(string message) => Debug.LogWarning(message);
        public static void Error(string message) => Debug.LogError(message);
    }

    public static class JsonHelper
    {
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        /// <summary>
        /// Makes a deep copy by a JSON round trip, so only the members Newtonsoft serializes are
        /// carried over.
        /// </summary>
        public static T Clone<T>(T obj) => FromJson<T>(ToJson(obj));
    }
}

namespace ETModel.Common
{
    public static class Extensions
    {
        /// <summary>
        /// The assignment yields the looked-up component, which the implicit operator turns into a
        /// bool. The out value is set even when the result is false.
        /// </summary>
        public static bool GetComponent<T>(this EtComponent self, out T component) where T : EtComponent => component = self.GetComponent<T>();

        public static bool GetEntity<T>(this UnitComponent self, out T entity) where T : EtComponent => entity = self.GetEntity<T>();

        public static Task<T> ToEtTask<T>(this AsyncOperationHandle<T> handle) => handle.Task;

        /// <summary>
        /// Because this is async void, the caller neither waits for the task nor can catch an
        /// exception it throws.
        /// </summary>
        public static async void Coroutine(this UniTask task) => await task;
    }
}
