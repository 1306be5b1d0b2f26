/*
 * Adds extra skins to the game's CommandoBody character from an asset bundle embedded in this
 * assembly, picked by two BepInEx config values. Unity runs Awake first, which binds the config
 * and stores the logger, and then Start, which loads the bundle, queues BodyCatalogInit for when
 * the body catalog is ready, hooks language loading and swaps the weapon materials' shaders.
 * BodyCatalogInit reads the weapon choice and calls one or two skin builders while SkinDef.Awake
 * is replaced by an empty hook. Each builder reads the shared static assetBundle, fills a new
 * SkinDef, appends it to the body's ModelSkinController and writes the grown array back into
 * BodyCatalog.skins. A failing builder logs its error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;

namespace CommandoTrooper
{
    /// <summary>
    /// Registers the class with BepInEx under this GUID, display name and version; BepInEx also
    /// names the plugin's config file after the GUID, so changing it starts a fresh config file.
    /// </summary>
    [BepInPlugin("com.alriVia.CommandoTrooper", "Commando Trooper", "1.2.2")]
    public class CommandoTrooperPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set once in Start from the embedded resource and read by every loader below; the
        /// null-forgiving uses rely on Start having run before any of them.
        /// </summary>
        private static AssetBundle? assetBundle;
        /// <summary>
        /// Gathers each material after ReplaceShaders has swapped its shader, one entry per call,
        /// so it holds three materials once Start has finished.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        /// <summary>
        /// Weapon choice, 1 to 4 per its config description; BodyCatalogInit adds no skin at all
        /// for any other value. It stays null until Awake binds it.
        /// </summary>
        public static ConfigEntry<int> setWeapon { get; set; } = null!;
        /// <summary>
        /// Read only by BodyCatalogInit; its description offers 0 or 1.
        /// </summary>
        public static ConfigEntry<int> setBonusSkin { get; set; } = null!;
        
        /// <summary>
        /// Assigned in Awake; the null! initializer only quiets nullable warnings until then.
        /// </summary>
        internal static CommandoTrooperPlugin Instance { get; private set; } = null!;
        /// <summary>
        /// Lets the static skin builders log, since they have no instance through which to reach
        /// Logger.
        /// </summary>
        internal static ManualLogSource InstanceLogger { get; private set; } = null!;
        
        /// <summary>
        /// Unity calls Start after Awake, so both config entries and InstanceLogger are set before
        /// anything here schedules work that reads them.
        /// </summary>
        void Start()
        {
            // The manifest resource name must match the embedded bundle exactly, or no stream is
            // found and the bundle cannot load.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CommandoTrooper.alriviacommandotrooper"))
            {
                assetBundle = AssetBundle.LoadFromStream(stream);
            }
            // Defers the skin work until the body catalog exists, because the builders look the
            // body up by name; the bundle above is already loaded by then.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Detours Language.LoadStrings through LanguageLoadStrings. This hook is never undone,
            // so it applies to every language load for the rest of the session.
            new Hook(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings)).Apply();
            // Needs assetBundle, so it must stay after the load above.
            ReplaceShaders();
        }

        /// <summary>
        /// Binding here, before Start, makes both config values readable by the time
        /// BodyCatalogInit runs.
        /// </summary>
        void Awake() // for configs!!!
        {
            // Arguments are section, key, default and description; a value already saved in the
            // config file takes the place of the default 1.
            setWeapon = Config.Bind("Set Weapon", "Pick a Weapon", 1, "1) DC-15M / 2) Westar 35 / 3) M6D / 4) MPSWF");
            setBonusSkin = Config.Bind("thing", "does a thing", 0, "0 / 1");
            // Gives static code a handle to this plugin object and its logger.
            Instance = this;
            InstanceLogger = Logger;
        }
        
        /// <summary>
        /// Gives the three weapon materials a shader looked up by name in the running game. The
        /// builders load these same material paths, and this runs in Start, before BodyCatalogInit
        /// can run them.
        /// </summary>
        private static void ReplaceShaders()
        {
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Com/weapon/matBlaster.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Com/weapon/matPistol.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Com/weapon/matBullpup.mat", "Hopoo Games/Deferred/Standard"));
        }
        
        /// <summary>
        /// Changes the material loaded from the bundle in place and returns that same object.
        /// Shader.Find returns null when no shader of that name is loaded, and that null is what
        /// gets assigned.
        /// </summary>
        private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            var material = assetBundle!.LoadAsset<Material>(materialPath);
            material.shader = Shader.Find(shaderName);
            return material;
        }
        
        /// <summary>
        /// Replacement body for Language.LoadStrings: it calls the original first so the language's
        /// own strings load, then writes this plugin's token over them, so its value wins.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig.Invoke(self);
            // ToLower makes the match case-insensitive; every language other than en takes the
            // default branch and gets the plain name.
            switch (self.name.ToLower())
            {
                case "en":
                    {
                        // Each call replaces the token's value, so the English entry ends holding
                        // whatever the last call here writes.
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops");
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops [Bonus]");
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops");
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops [Bonus]");
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops");
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops [Bonus]");
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops");
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops [Bonus]");
                        break;
                    }
                default:
                    {
                        // Non-English languages get a single value for the same token.
                        self.SetStringByToken("ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME", "Black Ops");
                        break;
                    }
            }
        }

        /// <summary>
        /// Empty detour body for SkinDef.Awake. Because orig is never invoked, the game's Awake
        /// logic is skipped for every SkinDef that wakes while the hook is applied.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {

        }

        /// <summary>
        /// Runs when the body catalog is available. It applies the Awake detour, calls the builders
        /// picked by the config, then undoes the detour so SkinDefs created later wake normally.
        /// </summary>
        private static void BodyCatalogInit()
        {
            // ScriptableObject.CreateInstance runs Awake on the new object at once, before the
            // builder has set any field, so with this hook applied the new SkinDefs skip that
            // step.
            Hook hook = new Hook(typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic), new Action<Action<SkinDef>, SkinDef>(Nothing));
            hook.Apply();
            // The weapon values exclude each other, so at most one base and one bonus builder run.
            // The base runs first: with two skins on the controller and the bonus switch on, the
            // base skin lands at index 2 and the bonus at index 3.
            if(setWeapon.Value == 1)      { AddCommandoBodyCommandoTrooperEliteSkinDefinition_DC15MSkin(); }
            // The bonus skin is added on top of the base skin, never on its own. Any setBonusSkin
            // value other than 1 leaves it out.
            if(setWeapon.Value == 1 && setBonusSkin.Value == 1) { AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_DC15MSkin(); }
            if(setWeapon.Value == 2)      { AddCommandoBodyCommandoTrooperEliteSkinDefinition_Westar35Skin(); }
            if(setWeapon.Value == 2 && setBonusSkin.Value == 1) { AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_Westar35Skin(); }
            if(setWeapon.Value == 3)      { AddCommandoBodyCommandoTrooperEliteSkinDefinition_M6DSkin(); }
            if(setWeapon.Value == 3 && setBonusSkin.Value == 1) { AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_M6DSkin(); }
            if(setWeapon.Value == 4)      { AddCommandoBodyCommandoTrooperEliteSkinDefinition_MPSWFSkin(); }
            if(setWeapon.Value == 4 && setBonusSkin.Value == 1) { AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_MPSWFSkin(); }
            // Every builder catches its own exceptions, so a failed skin cannot skip this Undo and
            // leave SkinDef.Awake emptied for the rest of the game.
            hook.Undo();
        }

        /// <summary>
        /// Builds the DC-15M skin for setWeapon 1. It finds the body prefab, reaches its model,
        /// reads the skin controller and renderers, fills a new SkinDef, grows the skins array by
        /// one and publishes the new array to BodyCatalog.
        /// </summary>
        private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_DC15MSkin()
        {
            var targetBodyName = "CommandoBody";
            // Used as the SkinDef object name and in the failure message.
            var skinName = "CommandoTrooperEliteSkinDefinition_DC-15M";
            try
            {
                // If no body has this name, a null here makes the next line throw; the catch below
                // then logs it, and BodyCatalogInit goes on.
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                // Passing true includes inactive renderers, so indices 0, 3 and 6 below count
                // every renderer under the model in hierarchy order. A model with fewer than seven
                // renderers throws IndexOutOfRangeException, which is logged.
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                // The Awake detour is in place during this call, so the game's SkinDef Awake logic
                // does not run on the empty object.
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_DC-15MIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops";
                newSkin.rootObject = model;
                // Builds on the controller's second skin; a controller with fewer than two skins
                // throws here.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                // Leaves the skin without an unlockable attached.
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                // Only renderers 0 and 3 get a material entry, the blaster material whose shader
                // ReplaceShaders set in Start. Renderer 6 gets a new mesh below but no material
                // entry here.
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                // Renderer 0 takes the mirrored weapon mesh, renderer 3 the plain one and renderer
                // 6 the body mesh.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/DC-17M Mirror.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/DC-17M.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/CommandoTrooperEliteMeshV2.mesh"),
                    renderer = allRenderers[6]
                }
                };
                // Empty arrays rather than null, so code that walks these lists finds zero
                // entries.
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // Array.Resize allocates an array one longer, copies the old skins and stores the
                // new array in the controller field through ref; for example 2 skins become 3,
                // with index 2 still empty.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                // Fills the new last slot, index 2 in that example.
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // The catalog can still point to the old, shorter array, so the grown one is
                // written back at the body's index; the BodyIndex enum is cast to int to index it.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Logs which skin and body failed, then the exception; the skin is not added.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Bonus form of the DC-15M skin, added only when setWeapon is 1 and setBonusSkin is 1. It
        /// runs after the base builder and reads the controller's already grown array, so it
        /// appends after the base skin.
        /// </summary>
        private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_DC15MSkin()
        {
            var targetBodyName = "CommandoBody";
            // Differs from the base skin's name only by the Bonus part, which keeps the two
            // SkinDef names apart when both are added.
            var skinName = "CommandoTrooperEliteSkinDefinition_Bonus_DC-15M";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                // The new base skin holds no renderer, so these indices still point at the same
                // renderers the base builder used.
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_Bonus_DC-15MIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops [Bonus]";
                newSkin.rootObject = model;
                // The base skin was appended at the end rather than inserted, so index 1 is still
                // the game's own second skin here.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                // Same weapon material and renderers as the base DC-15M skin.
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                // Weapon meshes match the base skin; only the mesh on renderer 6 differs.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/DC-17M Mirror.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/DC-17M.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/something.mesh"),
                    renderer = allRenderers[6]
                }
                };
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // Grows the array a second time; starting from two game skins, the bonus skin
                // lands at index 3.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // Publishes the array again, because the resize made a new one after the base
                // builder's write.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // A failure here leaves the base skin in place if it was added.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
		
		/// <summary>
		/// Westar35 skin for setWeapon 2, built the same way as the DC-15M skin but with its own
		/// icon and weapon mesh.
		/// </summary>
		private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_Westar35Skin()
        {
            var targetBodyName = "CommandoBody";
            var skinName = "CommandoTrooperEliteSkinDefinition_Westar35";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                // The same hierarchy order decides which renderers indices 0, 3 and 6 reach.
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_Westar35Icon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops";
                newSkin.rootObject = model;
                // Index 1 must exist on the controller, as in the other builders.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                // Uses the blaster material, like the DC-15M skins.
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                // One Westar mesh asset goes on both weapon renderers, where the DC-15M skins use
                // a mirrored and a plain mesh.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/Westar 35A1.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/Westar 35A1.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/CommandoTrooperEliteMeshV2.mesh"),
                    renderer = allRenderers[6]
                }
                };
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // Grows by one, so the new skin takes the last index.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // Writes the new array back so the catalog sees the added skin.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // The skin is skipped and logged; BodyCatalogInit goes on to the bonus check.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Bonus Westar35 skin for setWeapon 2 with setBonusSkin 1. It runs after the base Westar35
        /// builder and appends after that skin.
        /// </summary>
        private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_Westar35Skin()
        {
            var targetBodyName = "CommandoBody";
            var skinName = "CommandoTrooperEliteSkinDefinition_Bonus_Westar35";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_Bonus_Westar35Icon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops [Bonus]";
                newSkin.rootObject = model;
                // Still the game's second skin, since the earlier append went to the end.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBlaster.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                // Weapon meshes as in the base Westar35 skin; renderer 6 gets the bonus body mesh.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/Westar 35A1.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/Westar 35A1.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/something.mesh"),
                    renderer = allRenderers[6]
                }
                };
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // Second resize in this run; the bonus skin follows the base one.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // The catalog needs this newest array, not the one stored by the base builder.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Logs and returns; the base skin stays if it was added.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
		
		/// <summary>
		/// M6D skin for setWeapon 3; the same steps as the others, using the pistol material and
		/// mesh.
		/// </summary>
		private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_M6DSkin()
        {
            var targetBodyName = "CommandoBody";
            var skinName = "CommandoTrooperEliteSkinDefinition_M6D";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                // A model with fewer than seven renderers makes the indexing below throw, and the
                // catch logs it.
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_M6DIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops";
                newSkin.rootObject = model;
                // Inherits from index 1, so at least two skins must already be present.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                // The pistol material is the second one ReplaceShaders set up.
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matPistol.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matPistol.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                // One M6D mesh on both weapon renderers, and the body mesh on renderer 6.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/M6D.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/M6D.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/CommandoTrooperEliteMeshV2.mesh"),
                    renderer = allRenderers[6]
                }
                };
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // Same resize as elsewhere: length plus one, new skin in the last slot.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // Republishes the controller's array to the catalog at the body's index.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Logged and skipped so the remaining builder calls still run.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Bonus M6D skin for setWeapon 3 with setBonusSkin 1, appended after the base M6D skin.
        /// </summary>
        private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_M6DSkin()
        {
            var targetBodyName = "CommandoBody";
            var skinName = "CommandoTrooperEliteSkinDefinition_Bonus_M6D";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_Bonus_M6DIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops [Bonus]";
                newSkin.rootObject = model;
                // The base skin went to the end, so index 1 still holds the game's own second
                // skin.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matPistol.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matPistol.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                // Weapon meshes match the base M6D skin; renderer 6 gets the bonus body mesh.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/M6D.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/M6D.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/something.mesh"),
                    renderer = allRenderers[6]
                }
                };
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // The array grows again, so the bonus skin lands after the base skin.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // Writes the latest array back to the catalog.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Logs the failure; the base M6D skin stays if it was added.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
		
		/// <summary>
		/// MPSWF skin for setWeapon 4; the same steps, using the bullpup material and the MPSWF
		/// mesh.
		/// </summary>
		private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_MPSWFSkin()
        {
            var targetBodyName = "CommandoBody";
            var skinName = "CommandoTrooperEliteSkinDefinition_MPSWF";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                // Renderer order decides which parts indices 0, 3 and 6 change.
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_MPSWFIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops";
                newSkin.rootObject = model;
                // Requires a skin at index 1, as in the other builders.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        // The bullpup material is the third one ReplaceShaders set up.
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBullpup.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBullpup.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    // The MPSWF mesh goes on both weapon renderers, the body mesh on renderer 6.
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/MPSWF.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/MPSWF.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/CommandoTrooperEliteMeshV2.mesh"),
                    renderer = allRenderers[6]
                }
                };
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // One slot is added at the end for the new skin.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // Keeps BodyCatalog.skins pointing at the grown array.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Logged and skipped; the bonus check in BodyCatalogInit still runs.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Bonus MPSWF skin for setWeapon 4 with setBonusSkin 1; it is the last builder and appends
        /// after the base MPSWF skin.
        /// </summary>
        private static void AddCommandoBodyCommandoTrooperEliteSkinDefinition_Bonus_MPSWFSkin()
        {
            var targetBodyName = "CommandoBody";
            var skinName = "CommandoTrooperEliteSkinDefinition_Bonus_MPSWF";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetBodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController modelSkinController = model.GetComponent<ModelSkinController>();
                var allRenderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
                newSkin.icon = assetBundle!.LoadAsset<Sprite>("Assets\\SkinMods\\CommandoTrooper\\Icons\\CommandoTrooperEliteSkinDefinition_Bonus_MPSWFIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Black Ops [Bonus]";
                newSkin.rootObject = model;
                // Index 1 is still the game's own second skin, since the base skin was appended.
                newSkin.baseSkins = new SkinDef[] {
                    modelSkinController.skins[1]
                };
                newSkin.unlockableDef = null;
                newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                newSkin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBullpup.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[0]
                    },
                    new CharacterModel.RendererInfo {
                        defaultMaterial = assetBundle!.LoadAsset<Material>("Assets/Com/weapon/matBullpup.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = allRenderers[3]
                    }
                };
                // Same weapon meshes as the base MPSWF skin, with the bonus body mesh on renderer
                // 6.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/MPSWF.mesh"),
                    renderer = allRenderers[0]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/Com/weapon/MPSWF.mesh"),
                    renderer = allRenderers[3]
                },
                new SkinDef.MeshReplacement{
                    mesh = assetBundle!.LoadAsset<Mesh>("Assets/comtrooper/something.mesh"),
                    renderer = allRenderers[6]
                }
                };
                newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                // A second resize after the base skin; the bonus skin gets the last index.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = newSkin;
                // Publishes the final array for this body to the catalog.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception e)
            {
                // Logs the failure; BodyCatalogInit then undoes the Awake hook as usual.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }

    }
}
