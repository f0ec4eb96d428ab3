/*
 * Holds the scene-wide services that Init attaches to Game.Scene: asset loading, UI windows, the
 * unit registry, audio, named callbacks, local saves, analytics and JSON config tables. Each
 * service keeps its own dictionary keyed by a type or a string, so there is one window, entity,
 * audio source, action chain or config table per key. UIComponent builds on AAComponent to
 * instantiate window prefabs, while ConfigComponent and LocalSaveComponent both go through
 * JsonHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ETModel.Common;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace ETModel
{
    public class AAComponent : EtComponent
    {
        public AsyncOperationHandle<SceneInstance> LoadScene(string key) => Addressables.LoadSceneAsync(key);

        public AsyncOperationHandle<GameObject> InstantiateDontDestroy(string key)
        {
            var handle = Addressables.InstantiateAsync(key);
            // The continuation marks the instance to survive scene loads once the task completes.
            // The caller gets the original handle, so awaiting it does not wait for this
            // continuation.
            handle.Task.ContinueWith(t => UnityEngine.Object.DontDestroyOnLoad(t.Result));
            return handle;
        }
    }

    public class UIComponent : EtComponent
    {
        /// <summary>
        /// Both layer roots are created along with the component, and Create parents each window
        /// under the root for its EWindowLayer.
        /// </summary>
        private readonly Dictionary<EWindowLayer, Transform> layers = new Dictionary<EWindowLayer, Transform>
        {
            { EWindowLayer.Low, new GameObject("Low").transform },
            { EWindowLayer.Top, new GameObject("Top").transform },
        };
        private readonly Dictionary<Type, EtComponent> windows = new Dictionary<Type, EtComponent>();

        /// <summary>
        /// The prefab key defaults to "UI_" plus the type name, so Create&lt;StartGamePanel&gt;
        /// loads "UI_StartGamePanel". A wrapper EtComponent owns the instance and carries T as its
        /// child, and the caller reaches T through GetComponent&lt;T&gt;() on it. The wrapper is
        /// stored under typeof(T), replacing any earlier window of that type without disposing it.
        /// </summary>
        public async Task<EtComponent> Create<T>(EWindowLayer layer, string prefab = null) where T : EtComponent, new()
        {
            var go = await Game.AAComponent.InstantiateDontDestroy(prefab ?? "UI_" + typeof(T).Name).ToEtTask();
            go.transform.parent = layers[layer];
            var window = ComponentFactory.Create<EtComponent, GameObject>(go, false);
            window.AddComponent<T>();
            windows[typeof(T)] = window;
            return window;
        }

        public EtComponent Get<T>() where T : EtComponent => windows.GetValueOrDefault(typeof(T));

        public UniTask Remove<T>() where T : EtComponent
        {
            // Disposing the wrapper disposes T and destroys its GameObject. When no window of T is
            // open, this does nothing and still returns a completed task.
            if (windows.Remove(typeof(T), out var window))
            {
                window.Dispose();
            }
            return UniTask.CompletedTask;
        }
    }

    public class UnitComponent : EtComponent
    {
        /// <summary>
        /// Entities are keyed by the argument's static type, so there is one entity per type. A
        /// second entity of the same type replaces the first, and RemoveEntity disposes the one it
        /// removes.
        /// </summary>
        public void AddEntity<T>(T entity) where T : EtComponent => AddComponent(entity);
        public T GetEntity<T>() where T : EtComponent => GetComponent<T>();
        public void RemoveEntity<T>() where T : EtComponent => RemoveComponent<T>();
    }

    public class AudioComponent : EtComponent
    {
        private readonly Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();

        public void TryPlay(string clip, bool restart, float pitch, float volume)
        {
            if (!TryGetAudioSource(clip, out var source))
            {
                // Each clip name gets its own source the first time it is played. Pitch and volume
                // are then set again on every call.
                sources[clip] = source = new AudioSource();
            }
            source.pitch = pitch;
            source.volume = volume;
            // With restart set, Play is always called. Otherwise a clip that is already running
            // keeps going, so repeated calls for the same music do not restart it.
            if (restart || !source.isPlaying)
            {
                source.Play();
            }
        }

        public bool TryGetAudioSource(string clip, out AudioSource source) => sources.TryGetValue(clip, out source);
    }

    public class DelegateComponent : EtComponent
    {
        private readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();

        /// <summary>
        /// Delegate combination treats null + action as action. Repeated adds under one name
        /// therefore chain, and the handlers run in the order they were added.
        /// </summary>
        public void AddAction(string name, Action action) => actions[name] = actions.GetValueOrDefault(name) + action;
        /// <summary>
        /// An unknown name does nothing.
        /// </summary>
        public void FireAction(string name) => actions.GetValueOrDefault(name)?.Invoke();
    }

    public class LocalSaveComponent : EtComponent
    {
        /// <summary>
        /// The key is the type's short name, so PlayerData is stored under "PlayerData". Two types
        /// that share a Name in different namespaces would share one key.
        /// </summary>
        public void SaveData<T>(T data) => PlayerPrefs.SetString(typeof(T).Name, JsonHelper.ToJson(data));

        public T LoadData<T>() where T : new()
        {
            var json = PlayerPrefs.GetString(typeof(T).Name);
            // With no save, a fresh T is returned, so PlayerData starts at levelThis 1. Newtonsoft
            // fills fields into a constructed object, so a field missing from the JSON keeps its
            // initializer.
            return json == "" ? new T() : JsonHelper.FromJson<T>(json);
        }

        public int LoadInt(string key) => PlayerPrefs.GetInt(key);
        public void SaveInt(string key, int value) => PlayerPrefs.SetInt(key, value);
    }

    public class FaceBookComponent : EtComponent
    {
        /// <summary>
        /// ToDictionary throws on a repeated parameter name.
        /// </summary>
        public void LogAppEvent(string name, float? valueToSum, (string, object)[] parameters) =>
            FB.LogAppEvent(name, valueToSum, parameters.ToDictionary(p => p.Item1, p => p.Item2));
    }

    public class ConfigComponent : EtComponent
    {
        private readonly Dictionary<Type, IConfig[]> configs = new Dictionary<Type, IConfig[]>();

        public IConfig[] GetAll<T>() where T : IConfig
        {
            // Each table is read from disk once per type and then cached, so later changes to the
            // file are not seen.
            if (!configs.TryGetValue(typeof(T), out var all))
            {
                // The path is, for example, Config/CommonConfig.txt under streamingAssetsPath,
                // with one JSON object per line. A missing file throws.
                var path = Path.Combine(Application.streamingAssetsPath, "Config", typeof(T).Name + ".txt");
                configs[typeof(T)] = all = File.ReadLines(path).Select(line => (IConfig)JsonHelper.FromJson<T>(line)).ToArray();
            }
            return all;
        }

        /// <summary>
        /// Returns the row from the first line. First throws InvalidOperationException when the
        /// file has no lines.
        /// </summary>
        public T GetOne<T>() where T : IConfig => (T)GetAll<T>().First();
    }
}
