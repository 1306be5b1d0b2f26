// Stand-in of the game: a plain replacement with only the members that the plugin, the example and
// the tests call, and Game.Start, which loads the little of the game's content that the plugin needs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public static class Game
    {
        /// <summary>
        /// Loads the game's shader and its "CommandoBody": a model with two skins and seven
        /// renderers, 0 and 3 the guns and 6 the body. Each start begins anew, with the body
        /// catalog not yet available.
        /// </summary>
        public static void Start()
        {
            Shader.loaded.Clear();
            Shader.loaded.Add(new Shader { name = "Hopoo Games/Deferred/Standard" });

            var body = new GameObject("CommandoBody");
            var model = new GameObject("mdlCommandoDualies");
            model.transform.SetParent(body.transform);
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            string[] rendererNames = { "GunMeshL", "GunMeshLMirror", "GunMeshLCase", "GunMeshR", "GunMeshRMirror", "GunMeshRCase", "CommandoMesh" };
            foreach (string rendererName in rendererNames)
            {
                var child = new GameObject(rendererName);
                child.transform.SetParent(model.transform);
                child.AddComponent<Renderer>();
            }
            // Skins come from the game's assets, whose fields are set before their Awake runs.
            var skinController = model.AddComponent<ModelSkinController>();
            skinController.skins = new[]
            {
                new SkinDef { name = "skinCommandoDefault", nameToken = "COMMANDO_DEFAULT_SKIN_NAME", rootObject = model },
                new SkinDef { name = "skinCommandoAlt", nameToken = "COMMANDO_ALT_SKIN_NAME", rootObject = model }
            };

            BodyCatalog.bodyPrefabs = new[] { body };
            BodyCatalog.skins = new[] { skinController.skins };
            BodyCatalog.availability = new ResourceAvailability();
        }
    }

    public class ResourceAvailability
    {
        private readonly List<Action> callbacks = new List<Action>();
        private bool available;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                callbacks.Add(callback);
            }
        }

        public void MakeAvailable()
        {
            available = true;
            foreach (Action callback in callbacks)
            {
                callback();
            }
            callbacks.Clear();
        }
    }

    public enum BodyIndex
    {
        None = -1
    }

    public static class BodyCatalog
    {
        public static ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        internal static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static GameObject FindBodyPrefab(string bodyName)
        {
            return Array.Find(bodyPrefabs, prefab => prefab.name == bodyName);
        }

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
        {
            return (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public MinionSkinReplacement[] minionSkinReplacements = Array.Empty<MinionSkinReplacement>();
        public ProjectileGhostReplacement[] projectileGhostReplacements = Array.Empty<ProjectileGhostReplacement>();

        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }

        private void Awake()
        {
            if (rootObject == null)
            {
                throw new InvalidOperationException($"SkinDef \"{name}\" has no rootObject.");
            }
        }
    }

    public class Language
    {
        public readonly string name;
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public Language(string name)
        {
            this.name = name;
        }

        // A hook replaces the method's own code, so no caller may hold an inlined copy of it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            // Only these two fixed strings are set, whatever the language's name; the game loads
            // each language's strings from its files.
            SetStringByToken("COMMANDO_DEFAULT_SKIN_NAME", "Default");
            SetStringByToken("COMMANDO_ALT_SKIN_NAME", "Alternate");
        }

        public void SetStringByToken(string token, string localizedString)
        {
            strings[token] = localizedString;
        }

        public string GetLocalizedStringByToken(string token)
        {
            return strings.TryGetValue(token, out string localizedString) ? localizedString : token;
        }
    }
}
