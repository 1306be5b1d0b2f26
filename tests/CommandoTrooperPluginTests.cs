using System;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using UnityEngine;
using Xunit;

namespace CommandoTrooper.Tests
{
    /// <summary>
    /// The stand-ins hold static state, so every test lives in this one class and they run one
    /// after another.
    /// </summary>
    public class CommandoTrooperPluginTests
    {
        private const string configPath = "BepInEx/config/com.alriVia.CommandoTrooper.cfg";
        /// <summary>
        /// A language token, checked only in the Language test; the skins' nameToken fields are
        /// expected to hold the display text itself.
        /// </summary>
        private const string token = "ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME";

        /// <summary>
        /// Game.Start must come first: it clears the shader list and makes a new body catalog and
        /// availability, and the plugin loaded afterwards works on that new state.
        /// </summary>
        private static void StartGameAndPlugin()
        {
            Game.Start();
            Chainloader.LoadPlugins(typeof(CommandoTrooperPlugin).Assembly);
        }

        /// <summary>
        /// Starts in a new working directory, with a config file only where config is given.
        /// </summary>
        private static void StartInNewDirectory(string? config = null)
        {
            // A new directory for every call keeps a config file written by an earlier test from
            // being read.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            if (config != null)
            {
                // GetDirectoryName gives "BepInEx/config", which must exist before the file is
                // written and then read by the plugin.
                Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
                File.WriteAllText(configPath, config);
            }
            StartGameAndPlugin();
        }

        private static ModelSkinController CommandoSkinController()
        {
            // Follows the chain Game.Start builds: body prefab, its ModelLocator, the model
            // object, and the ModelSkinController on it.
            GameObject body = BodyCatalog.FindBodyPrefab("CommandoBody");
            return body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>();
        }

        private static SkinDef[] CommandoCatalogSkins()
        {
            // FindBodyIndex gives the prefab's position in bodyPrefabs, 0 for CommandoBody, and
            // the same position indexes BodyCatalog.skins.
            return BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyCatalog.FindBodyPrefab("CommandoBody"))];
        }

        [Fact]
        public void FirstStartWritesTheDefaultsAndTheNextStartReadsTheEditedFile()
        {
            StartInNewDirectory();
            string written = File.ReadAllText(configPath);
            // [^\[]* stops the match at the next header, so the key has to sit under that section
            // and not merely somewhere in the file.
            Assert.Matches(@"\[Set Weapon\][^\[]*Pick a Weapon = 1", written);
            Assert.Matches(@"\[thing\][^\[]*does a thing = 0", written);
            Assert.Equal((1, 0), (CommandoTrooperPlugin.setWeapon.Value, CommandoTrooperPlugin.setBonusSkin.Value));

            // The second start reuses the same directory, so the plugin reads the edited file and
            // gets 3 and 1 instead of the defaults 1 and 0.
            File.WriteAllText(configPath, written.Replace("Pick a Weapon = 1", "Pick a Weapon = 3").Replace("does a thing = 0", "does a thing = 1"));
            StartGameAndPlugin();
            Assert.Equal((3, 1), (CommandoTrooperPlugin.setWeapon.Value, CommandoTrooperPlugin.setBonusSkin.Value));
        }

        [Fact]
        public void DefaultSkinCarriesTheBundleMaterialWithTheGameShader()
        {
            StartInNewDirectory();
            // Without this call the queued callbacks never run and the catalog keeps only the
            // game's two skins.
            BodyCatalog.availability.MakeAvailable();

            SkinDef[] skins = CommandoCatalogSkins();
            Assert.Equal(new[] { "skinCommandoDefault", "skinCommandoAlt", "CommandoTrooperEliteSkinDefinition_DC-15M" }, skins.Select(skin => skin.name));
            Material material = skins[2].rendererInfos[0].defaultMaterial;
            Assert.Equal("matBlaster", material.name);
            // Both renderer infos share one Material instance.
            Assert.Same(material, skins[2].rendererInfos[1].defaultMaterial);
            Assert.Equal("Hopoo Games/Deferred/Standard", material.shader?.name);
        }

        [Fact]
        public void EnglishReadsTheLastOfItsSetsAndOtherLanguagesTheDefault()
        {
            StartInNewDirectory();
            var english = new Language("en");
            // Every Language instance runs the hooked LoadStrings, so each one gets the game's two
            // strings as well as what the hook sets.
            english.LoadStrings();
            var french = new Language("fr");
            french.LoadStrings();

            Assert.Equal("Black Ops [Bonus]", english.GetLocalizedStringByToken(token));
            Assert.Equal("Black Ops", french.GetLocalizedStringByToken(token));
            // The hook runs the game's own loader first.
            Assert.Equal("Default", french.GetLocalizedStringByToken("COMMANDO_DEFAULT_SKIN_NAME"));
        }

        [Theory]
        [InlineData(1, "DC-15M", "matBlaster", "DC-17M Mirror", "DC-17M")]
        [InlineData(2, "Westar35", "matBlaster", "Westar 35A1", "Westar 35A1")]
        [InlineData(3, "M6D", "matPistol", "M6D", "M6D")]
        [InlineData(4, "MPSWF", "matBullpup", "MPSWF", "MPSWF")]
        public void ChosenWeaponAddsItsSkinAndThenItsBonusSkin(int weapon, string weaponName, string material, string mesh0, string mesh3)
        {
            StartInNewDirectory($"[Set Weapon]\nPick a Weapon = {weapon}\n[thing]\ndoes a thing = 1\n");
            BodyCatalog.availability.MakeAvailable();

            ModelSkinController controller = CommandoSkinController();
            SkinDef[] skins = controller.skins;
            // Same reference: the controller and the catalog end up holding one shared array, not
            // two copies.
            Assert.Same(skins, CommandoCatalogSkins());
            Assert.Equal(new[] { "skinCommandoDefault", "skinCommandoAlt", "CommandoTrooperEliteSkinDefinition_" + weaponName, "CommandoTrooperEliteSkinDefinition_Bonus_" + weaponName }, skins.Select(skin => skin.name));
            Renderer[] renderers = controller.gameObject.GetComponentsInChildren<Renderer>(true);
            foreach ((SkinDef skin, string nameToken, string bodyMesh) in new[] { (skins[2], "Black Ops", "CommandoTrooperEliteMeshV2"), (skins[3], "Black Ops [Bonus]", "something") })
            {
                Assert.Equal(nameToken, skin.nameToken);
                Assert.Equal(skin.name + "Icon", skin.icon.name);
                Assert.Same(skins[1], Assert.Single(skin.baseSkins));
                // In Game.Start's renderer order, index 0 is GunMeshL, 3 is GunMeshR and 6 is
                // CommandoMesh.
                Assert.Equal(new[] { (renderers[0], material), (renderers[3], material) }, skin.rendererInfos.Select(info => (info.renderer, info.defaultMaterial.name)));
                Assert.Equal(new[] { (renderers[0], mesh0), (renderers[3], mesh3), (renderers[6], bodyMesh) }, skin.meshReplacements.Select(replacement => (replacement.renderer, replacement.mesh.name)));
            }
        }

        [Fact]
        public void WeaponOutsideOneToFourAddsNoSkin()
        {
            // 9 is outside 1 to 4, so the catalog's array must stay the same object with its two
            // game skins.
            StartInNewDirectory("[Set Weapon]\nPick a Weapon = 9\n[thing]\ndoes a thing = 1\n");
            SkinDef[] before = CommandoCatalogSkins();
            BodyCatalog.availability.MakeAvailable();

            Assert.Same(before, CommandoCatalogSkins());
            Assert.Equal(2, before.Length);
        }

        [Fact]
        public void FailedAddLogsTheWarningAndTheExceptionAndKeepsTheSkins()
        {
            StartInNewDirectory();
            ModelSkinController controller = CommandoSkinController();
            // Detaching CommandoMesh leaves six renderers, indices 0 to 5, so index 6 no longer
            // exists; this is what leads to the IndexOutOfRangeException checked below.
            controller.gameObject.GetComponentsInChildren<Renderer>(true)[6].transform.SetParent(null);
            SkinDef[] before = controller.skins;
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                BodyCatalog.availability.MakeAvailable();
            }
            finally
            {
                // Restored in finally, so the console is put back even if MakeAvailable throws.
                Console.SetOut(console);
            }

            Assert.Contains("[Warning:Commando Trooper] Failed to add \"CommandoTrooperEliteSkinDefinition_DC-15M\" skin to \"CommandoBody\"", log.ToString());
            Assert.Contains("[Error  :Commando Trooper] System.IndexOutOfRangeException", log.ToString());
            Assert.Same(before, controller.skins);
            Assert.Same(before, CommandoCatalogSkins());
            Assert.Equal(2, before.Length);
        }

        [Fact]
        public void SkinDefAwakeHookIsUndoneAfterTheSkinsAreAdded()
        {
            StartInNewDirectory();
            BodyCatalog.availability.MakeAvailable();

            Assert.Throws<InvalidOperationException>(() => ScriptableObject.CreateInstance<SkinDef>());
        }
    }
}
