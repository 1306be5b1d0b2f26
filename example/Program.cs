// The host's part: the game starts, the loader loads the plugin, the body catalog becomes
// available and a language loads; then CommandoBody's skins and the plugin's token are printed.
using System;
using BepInEx;
using CommandoTrooper;
using RoR2;
using UnityEngine;

Game.Start();
Chainloader.LoadPlugins(typeof(CommandoTrooperPlugin).Assembly);
BodyCatalog.availability.MakeAvailable();
// The first command-line argument chooses the language, so running with "fr" loads French strings;
// with no argument it falls back to "en".
var language = new Language(args.Length > 0 ? args[0] : "en");
language.LoadStrings();

GameObject body = BodyCatalog.FindBodyPrefab("CommandoBody");
// The catalog keeps its skins per body, so the body's index, cast to int, picks this body's skins.
foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
{
    // Passing true also collects inactive renderers, so the printed indices count them as well.
    Renderer[] renderers = skin.rootObject.GetComponentsInChildren<Renderer>(true);
    Console.WriteLine(skin.name);
    Console.WriteLine($"  nameToken: {skin.nameToken}");
    Console.WriteLine($"  icon: {skin.icon?.name ?? "none"}");
    Console.WriteLine($"  base skin: {string.Join(", ", Array.ConvertAll(skin.baseSkins, baseSkin => baseSkin.name))}");
    foreach (CharacterModel.RendererInfo info in skin.rendererInfos)
    {
        // Array.IndexOf gives -1 when the renderer is not under the skin's root object.
        Console.WriteLine($"  renderer {Array.IndexOf(renderers, info.renderer)}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader?.name ?? "none"}");
    }
    foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements)
    {
        Console.WriteLine($"  renderer {Array.IndexOf(renderers, replacement.renderer)}: mesh {replacement.mesh?.name ?? "none"}");
    }
}
string token = "ALRIVIA_SKIN_COMMANDOTROOPERELITESKINDEFINITION_DC-15M_NAME";
// The language name is printed beside the result, so the output shows which language produced it.
Console.WriteLine($"{token} ({language.name}): {language.GetLocalizedStringByToken(token)}");
