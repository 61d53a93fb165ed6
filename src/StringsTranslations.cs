/*
 * Replaces how short UI strings are loaded for Russian. The game's root text_rus/strings.txt is
 * read first, then each strings-<name>.txt in the mod's strings-sorted folder whose name is
 * enabled, with later files overriding earlier keys. The other two hooks keep the game from
 * decoding strings-*.txt files and route their mod merges to the short-strings merger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using RWCustom;

namespace BRT;

public static class StringsTranslations
{
    public static void Hooks()
    {
        On.InGameTranslator.EncryptDecryptFile += InGameTranslator_EncryptDecryptFile;
        On.InGameTranslator.LoadShortStrings += InGameTranslator_LoadShortStrings;
        On.ModManager.ModMerger.PendingApply.ApplyMerges += PendingApply_ApplyMerges;
    }

    private static void PendingApply_ApplyMerges(On.ModManager.ModMerger.PendingApply.orig_ApplyMerges orig, ModManager.ModMerger.PendingApply self, ModManager.Mod modApplyFrom, ModManager.ModMerger merger, string pathToModify)
    {
        if (Regex.IsMatch(pathToModify.ToLowerInvariant(), @"strings-[a-z]+\.txt"))
        {
            ModManager.ModMerger.MergeShortStrings(modApplyFrom, pathToModify, self.mergeLines.ToArray());
        }
        else orig(self, modApplyFrom, merger, pathToModify);
    }

    private static void InGameTranslator_LoadShortStrings(On.InGameTranslator.orig_LoadShortStrings orig, InGameTranslator self)
    {
        if (self.currentLanguage == InGameTranslator.LanguageID.Russian)
        {
            var paths = ShortStringsFilePaths();
            // When the root strings.txt is missing, nothing is loaded at all, neither the game's
            // strings nor the mod's.
            if (!File.Exists(paths[0])) return;

            LoadShortStrings(self, paths);
        }
        else orig(self);
    }

    private static string InGameTranslator_EncryptDecryptFile(On.InGameTranslator.orig_EncryptDecryptFile orig, string path, bool encryptMode, bool returnOnly)
    {
        // This match is case-sensitive. Plain strings.txt has no hyphen, so it still goes through
        // the original decoder.
        if (Regex.IsMatch(path, @"strings-[a-z]+\.txt"))
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }
        return orig(path, encryptMode, returnOnly);
    }

    private static string[] ShortStringsFilePaths()
    {
        string separator = Path.DirectorySeparatorChar.ToString();
        var paths = new List<string>
        {
            $"{Custom.RootFolderDirectory()}{separator}text{separator}text_rus{separator}strings.txt"
        };

        foreach (var path in Directory.GetFiles($@"{ModManager.ActiveMods.Find(x => x.id == Plugin.ID || x.id == "brt").path}{separator}text{separator}text_rus{separator}strings-sorted"))
        {
            if (File.Exists(path))
            {
                // Strips "strings-" (8 characters) and ".txt": strings-msc.txt has length 15, so
                // Substring(8, 3) gives msc.
                string name = Path.GetFileName(path).Substring(8, Path.GetFileName(path).Length - "strings-.txt".Length);
                if (Plugin.ShouldMerge(name))
                {
                    paths.Add(path);
                }
            }
        }

        return paths.ToArray();
    }

    private static void LoadShortStrings(this InGameTranslator self, string[] paths)
    {
        for (int f = 0; f < paths.Length; f++)
        {
            var text = File.ReadAllText(paths[f], Encoding.UTF8);
            // A leading '1' sends the whole text through Custom.xorEncrypt with the given key; any
            // other first character is simply dropped.
            text = (text[0] == '1') ? Custom.xorEncrypt(text, 12467) : text.Remove(0, 1);
            // Only CRLF separates lines, so a file with bare LF endings is read as one line.
            string[] lines = Regex.Split(text, "\r\n");
            for (int j = 0; j < lines.Length; j++)
            {
                // Cuts off a trailing "///" comment; a single slash within the line stays.
                if (lines[j].Contains("///"))
                {
                    lines[j] = lines[j].Substring(0, lines[j].IndexOf("///"));
                    lines[j] = lines[j].TrimEnd();
                }
                var keyValue = lines[j].Split('|');
                // Text before the first '|' is the key and the next part is the value; any further
                // parts are ignored. Lines without a value are skipped, and assignment lets later
                // files replace earlier entries.
                if (keyValue.Length >= 2 && !string.IsNullOrEmpty(keyValue[1]))
                    self.shortStrings[keyValue[0]] = keyValue[1];
            }
        }
    }
}
