/*
 * Redirects the game's file lookups to translated copies shipped with the mod, but only while
 * Russian is the active language. After normal resolution, it searches for a file with the same
 * file name, first in the mod's msc/content folder for content paths, then in each enabled
 * translation subfolder, and otherwise keeps the normal result.
 */
using System;
using System.IO;
using MoreSlugcats;
using RWCustom;
using UnityEngine;

namespace BRT;

public static class FilesTranslations
{
    public static void Hooks()
    {
        On.AssetManager.ResolveFilePath_string_bool += AssetManager_ResolveFilePath_string_bool;
    }

    private static string AssetManager_ResolveFilePath_string_bool(On.AssetManager.orig_ResolveFilePath_string_bool orig, string path, bool skipMergedMods)
    {
        if (Plugin.translator.currentLanguage != InGameTranslator.LanguageID.Russian) return orig(path, skipMergedMods);

        string res = orig(path, skipMergedMods);

        string separator = Path.DirectorySeparatorChar.ToString();
        
        if (res.ToLowerInvariant().Contains("content") && Plugin.ShouldMerge("datingSim"))
        {
            var place = $"{Plugin.ModifiedFilesPath()}{separator}msc{separator}content{separator}{Path.GetFileName(res)}";

            place = place.Replace('/', Path.DirectorySeparatorChar);
            if (File.Exists(place)) return place;
        }

        foreach (var directory in Directory.GetDirectories(Plugin.ModifiedFilesPath()))
        {            
            // The folder name after the last separator, such as msc, decides through ShouldMerge
            // whether that folder is searched. Only file names are compared, so any game file
            // sharing a name is redirected.
            if (Plugin.ShouldMerge(directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1)))
            {
                foreach (var file in Directory.GetFiles(directory))
                {
                    if (Path.GetFileName(res) == Path.GetFileName(file)) return file;
                }
            }
        }
        return res;
    }
}
