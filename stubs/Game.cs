// Stand-in for the game's own classes that the plugin calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Menu.Remix.MixedUI;
using RWCustom;

namespace RWCustom
{
    public static class Custom
    {
        public static string RootFolderDirectory() => Directory.GetCurrentDirectory();

        public static string xorEncrypt(string s, int key) => new(s.Select(c => (char)(c ^ key)).ToArray());
    }
}

public class RainWorld
{
    public Options options = new();
    public InGameTranslator inGameTranslator;

    public void OnModsInit() => inGameTranslator = new(this);
}

public class Options
{
    public InGameTranslator.LanguageID language = InGameTranslator.LanguageID.English;
    public UnityEngine.Vector2 ScreenSize = new(1366f, 768f);

    public bool DeveloperCommentaryLocalized() => language == InGameTranslator.LanguageID.English;
}

public class InGameTranslator(RainWorld rainWorld)
{
    public enum LanguageID { English, Russian }

    public Dictionary<string, string> shortStrings = new();

    public LanguageID currentLanguage => rainWorld.options.language;

    // The game's own loader; English, the only other language here, needs no short strings.
    public void LoadShortStrings() => shortStrings.Clear();

    public string Translate(string s) => shortStrings.TryGetValue(s, out var t) ? t : s;

    public static string EncryptDecryptFile(string path, bool encryptMode, bool returnOnly)
    {
        string text = Custom.xorEncrypt(File.ReadAllText(path, Encoding.UTF8), 12467);
        if (!returnOnly) File.WriteAllText(path, text, Encoding.UTF8);
        return text;
    }
}

public static class AssetManager
{
    /// <summary>
    /// In this stub skipMergedMods is ignored and the path is always joined to the current
    /// directory. The game's own resolver also searches the merged-mods and active mods' folders,
    /// so here no mod file is ever found without a hook.
    /// </summary>
    public static string ResolveFilePath(string path, bool skipMergedMods) => Path.Combine(Custom.RootFolderDirectory(), path);
}

public class ModManager
{
    public static List<Mod> ActiveMods = new();

    public class Mod
    {
        public string id, path;
    }

    public class ModMerger
    {
        public static void MergeShortStrings(Mod mod, string path, string[] lines)
        {
            var file = InGameTranslator.EncryptDecryptFile(path, false, true).Split(["\r\n"], default).ToList();
            foreach (var line in lines)
            {
                int at = file.FindIndex(x => x.Split('|')[0] == line.Split('|')[0]);
                if (at < 0) file.Add(line);
                else file[at] = line;
            }
            File.WriteAllText(path, string.Join("\r\n", file), Encoding.UTF8);
        }

        public class PendingApply
        {
            public List<string> mergeLines = new();

            public void ApplyMerges(Mod modApplyFrom, ModMerger merger, string pathToModify) => File.AppendAllLines(pathToModify, mergeLines);
        }
    }
}

public class ProcessManager(RainWorld rainWorld)
{
    public RainWorld rainWorld = rainWorld;
}

public static class MachineConnector
{
    static readonly Dictionary<string, OptionInterface> registered = new();

    // Loads the saved settings, ModConfigs/<modID>.txt under the game's root, as key=value lines.
    public static void SetRegisteredOI(string modID, OptionInterface oi)
    {
        registered[modID] = oi;
        string file = Path.Combine(Custom.RootFolderDirectory(), "ModConfigs", modID + ".txt");
        if (!File.Exists(file)) return;
        foreach (var pair in File.ReadAllLines(file).Select(x => x.Split('=')).Where(x => x.Length == 2))
            oi.config.loaders[pair[0].Trim()](pair[1].Trim());
    }

    public static OptionInterface GetRegisteredOI(string modID) => registered[modID];
}
