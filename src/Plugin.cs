/*
 * Entry point of the mod: Awake only hooks mod initialization. Once the game's own OnModsInit has
 * run, the handler stores the logger and translator, registers the options page and installs the
 * translation hooks. ShouldMerge maps a section name to its toggle, and ModifiedFilesPath builds
 * the path of the mod's text/text_rus folder.
 */
using System;
using System.IO;
using BepInEx;
using RWCustom;
using BepInEx.Logging;
using UnityEngine;

namespace BRT;

[BepInPlugin(ID, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string ID = "brl";
    public const string Name = "Better Russian Translate";
    public const string Version = "1.0";

    public static ManualLogSource logger;
    public static InGameTranslator translator;

    public void Awake()
    {
        try
        {
            On.RainWorld.OnModsInit += RainWorld_OnModsInit;
        }
        catch (Exception except)
        {
            Logger.LogError(except);
        }
    }

    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        orig(self);

        logger = Logger;
        translator = self.inGameTranslator;

        // Constructing BRTOptions assigns the static toggles that ShouldMerge and the hooks read,
        // so it comes before the hooks are installed.
        MachineConnector.SetRegisteredOI(ID, new BRTOptions());

        StringsTranslations.Hooks();
        FilesTranslations.Hooks();
        MSCTranslations.Hooks();
    }

    /// <summary>
    /// Unknown names, including any unexpected folder or file name, return false and are never
    /// merged.
    /// </summary>
    public static bool ShouldMerge(string s) => s switch
    {
        "base" => BRTOptions.baseG.Value,
        "exp" => BRTOptions.expd.Value,
        "jcoop" => BRTOptions.jCoop.Value,
        "msc" => BRTOptions.msc.Value,
        "remix" => BRTOptions.rmx.Value,
        "watcher" => BRTOptions.watcher.Value,
        "devComms" => BRTOptions.devComms.Value,
        "datingSim" => BRTOptions.datingSim.Value,
        _ => false,
    };

    public static string ModifiedFilesPath() => $"{ModManager.ActiveMods.Find(x => x.id == ID || x.id == "brt").path}{Path.DirectorySeparatorChar}text{Path.DirectorySeparatorChar}text_rus";
}
