// Stand-in of the Unity engine: a plain replacement with only the members that the plugin, the
// example and the tests call, so that the plugin's code runs without the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Equality here is plain reference equality, whereas Unity's Object also makes a destroyed
    /// object compare equal to null.
    /// </summary>
    public class Object
    {
        public string name;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.Find(component => component is T) as T;
        }

        /// <summary>
        /// There is no active state here, so includeInactive changes nothing.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            AddComponentsInChildren(found);
            return found.ToArray();
        }

        private void AddComponentsInChildren<T>(List<T> found) where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.AddComponentsInChildren(found);
            }
        }
    }

    public class Renderer : Component
    {
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        internal static readonly List<Shader> loaded = new List<Shader>();

        public static Shader Find(string name)
        {
            return loaded.Find(shader => shader.name == name);
        }
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            // Only Awake is run; Unity's CreateInstance also runs OnEnable.
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            awake?.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, null, null);
            return instance;
        }
    }

    /// <summary>
    /// The placeholder bundle holds one asset path a line; each asset is made on its first load.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                string path;
                while ((path = reader.ReadLine()) != null)
                {
                    if (path.Length > 0)
                    {
                        bundle.assets[path] = null;
                    }
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out Object asset))
            {
                return null;
            }
            if (asset == null)
            {
                asset = (T)Activator.CreateInstance(typeof(T));
                // An asset is named by its file name, without folder or extension.
                string fileName = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);
                asset.name = Path.GetFileNameWithoutExtension(fileName);
                assets[name] = asset;
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
