/*
 * Defines the mod's Remix settings page: eight boolean toggles, all defaulting to on, that choose
 * which parts of the Russian translation are used. The constructor binds each toggle to a config
 * key and publishes it through a static field so the hooks in other classes can read it.
 * Initialize then lays out one tab with a title, a restart warning in reddish text, and one
 * checkbox row per toggle in array order.
 */
using Menu.Remix.MixedUI;
using UnityEngine;

namespace BRT;

public class BRTOptions : OptionInterface
{
    public static Configurable<bool> baseG;
    public static Configurable<bool> msc;
    public static Configurable<bool> expd;
    public static Configurable<bool> rmx;
    public static Configurable<bool> jCoop;
    public static Configurable<bool> watcher;
    public static Configurable<bool> devComms;
    public static Configurable<bool> datingSim;

    private readonly Configurable<bool>[] configs;

    public BRTOptions()
    {
        // The array order is the on-screen order; each bound key matches a case in
        // Plugin.ShouldMerge, where the same names pick translation folders and strings files.
        configs = new Configurable<bool>[]
        {
            baseG = config.Bind("base", true, new ConfigurableInfo("Включение перевода базовой игры", tags: [ "Базовая игра" ])),
            msc = config.Bind("msc", true, new ConfigurableInfo("Включение перевода дополнения More Slugcats", tags: [ "More Slugcats" ])),
            expd = config.Bind("exp", true, new ConfigurableInfo("Включение перевода экспедиций", tags: [ "Expeditions" ])),
            rmx = config.Bind("remix", true, new ConfigurableInfo("Включение перевода Ремикса", tags: [ "Remix" ])),
            jCoop = config.Bind("jcoop", true, new ConfigurableInfo("Включение перевода Jolly Coop", tags: [ "Jolly Coop" ])),
            watcher = config.Bind("watcher", true, new ConfigurableInfo("Включение перевода дополнения The Watcher", tags: [ "Watcher" ])),
            devComms = config.Bind("devComms", true, new ConfigurableInfo("Включение перевода комментариев разработчиков", tags: [ "Комментарии разработчиков" ])),
            datingSim = config.Bind("datingSim", true, new ConfigurableInfo("Включение перевода симулятора свиданий Инва", tags: [ "Симулятор свиданий" ])),
        };
    }

    public override void Initialize()
    {
        base.Initialize();

        Tabs = new OpTab[]
        {
            new(this, "") 
        };

        Tabs[0].AddItems(
            new OpLabel(new(280f, 560f), default, "Настройка перевода", bigText: true),
            new OpLabel(new(280f, 20), default, "Внимание! Чтобы применить изменения, нужно перезагрузить игру")
            {
                color = new(.85f, .35f, .4f)
            }
            );

        for (int i = 0; i < configs.Length; i++)
        {
            // Rows step down 40 units per toggle: index 0 puts the checkbox at y 510 and its label
            // at 512, and index 7 puts them at 230 and 232. The first tag is the label text and
            // the description is the hover text.
            OpCheckBox checkBox = new OpCheckBox(configs[i], new(40f, 510f - i * 40f))
            {
                description = configs[i].info.description
            };
            OpLabel label = new(new(80f, 512f - i * 40f), default, (string)configs[i].info.Tags[0], FLabelAlignment.Left);
            Tabs[0].AddItems(checkBox, label);
        }
    }
}
