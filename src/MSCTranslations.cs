/*
 * Adds Russian-specific behaviour to More Slugcats content. Developer commentary counts as
 * localized for Russian when its toggle is on, and the dating sim shows a translator credit. The
 * credit label is built by code injected into the DatingSim constructor and kept in a static
 * field; InitNextFile shows it only on the start file.
 */
using System;
using Menu;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MoreSlugcats;
using RWCustom;
using UnityEngine;

namespace BRT;

public static class MSCTranslations
{
    static MenuLabel ruscredits;
    
    public static void Hooks()
    {
        On.Options.DeveloperCommentaryLocalized += (orig, self) => orig(self) || self.language == InGameTranslator.LanguageID.Russian && BRTOptions.devComms.Value;

        IL.MoreSlugcats.DatingSim.ctor += DatingSim_ctor;
        On.MoreSlugcats.DatingSim.InitNextFile += DatingSim_InitNextFile;
    }

    private static void DatingSim_InitNextFile(On.MoreSlugcats.DatingSim.orig_InitNextFile orig, DatingSim self, string filename)
    {
        if (filename == "start.txt") ruscredits.label.alpha = 1;
        else ruscredits.label.alpha = 0;

        orig(self, filename);
    }

    private static void DatingSim_ctor(ILContext il)
    {
        try
        {
            ILCursor c = new(il);
            // The delegate is inserted before the first ldarg.0 followed by ldstr "start.txt", so
            // the label exists before that string is used. A failed match is logged and leaves the
            // constructor unchanged.
            c.GotoNext(MoveType.Before, [
                x => x.MatchLdarg(0), 
                x => x.MatchLdstr("start.txt")
                ]);
            c.MoveAfterLabels();
            c.Emit(OpCodes.Ldarg, 0);
            c.EmitDelegate((DatingSim self) =>
            {                
                // At a screen width of 1366, x is 1356; at 1920, it is 1910 − 277 = 1633. The y
                // value sits 10 units below the top, and the line after the add shifts the label
                // back by half its text size.
                ruscredits = new(self, self.pages[0], $"{Environment.NewLine}{Environment.NewLine}{self.Translate("Russian translation by Dorteria")}", new(self.manager.rainWorld.options.ScreenSize.x - 10f + (1366 - self.manager.rainWorld.options.ScreenSize.x) / 2, self.manager.rainWorld.options.ScreenSize.y - 10f), Vector2.one, false)
                {
                    label =
                    {
                        color = new(0.01f, 0.01f, 0.01f)
                    }
                };
                self.pages[0].subObjects.Add(ruscredits);
                ruscredits.pos -= new Vector2(ruscredits.label.textRect.width / 2f, ruscredits.label.textRect.height / 2f);
            });
        }
        catch (Exception e)
        {
            Plugin.logger.LogError(e);
        }
    }
}
