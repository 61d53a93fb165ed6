// Plays BepInEx's and the game's part, in the game's root folder. Arguments: <mod folder> [language] [game file ...]
using System.Text.Json;
using BRT;
using Menu;
using MoreSlugcats;

// Drives the plugin by hand: it reads the mod id from modinfo.json and lists the mod as active. It
// sets the language, Russian unless a second argument names one, and runs the startup and
// string-loading steps. It then prints the string count, where each further argument resolves, the
// commentary flag, the dating-sim credit before and after a file switch, and the first options
// tab.
string mod = Path.GetFullPath(args[0]);
new Plugin().Awake();

string id = JsonDocument.Parse(File.ReadAllText(Path.Combine(mod, "modinfo.json"))).RootElement.GetProperty("id").GetString();
ModManager.ActiveMods.Add(new() { id = id, path = mod });
RainWorld rainWorld = new();
rainWorld.options.language = Enum.Parse<InGameTranslator.LanguageID>(args.ElementAtOrDefault(1) ?? "Russian");
rainWorld.OnModsInit();
rainWorld.inGameTranslator.LoadShortStrings();

Console.WriteLine($"Short strings loaded: {rainWorld.inGameTranslator.shortStrings.Count}");
foreach (string file in args.Skip(2)) Console.WriteLine($"{file} resolves to {AssetManager.ResolveFilePath(file, false)}");
Console.WriteLine($"Developer commentary localized: {rainWorld.options.DeveloperCommentaryLocalized()}");

DatingSim datingSim = new(new ProcessManager(rainWorld));
// Single throws unless the first page holds exactly one MenuLabel, so a missing or doubled credit
// stops the run here.
FLabel credit = datingSim.pages[0].subObjects.OfType<MenuLabel>().Single().label;
Console.WriteLine($"Dating sim credit: \"{credit.text.Trim()}\", alpha {credit.alpha}");
datingSim.InitNextFile("other.txt");
Console.WriteLine($"After other.txt: alpha {credit.alpha}");

var options = MachineConnector.GetRegisteredOI(id);
options.Initialize();
foreach (var item in options.Tabs[0].items)
    Console.WriteLine($"{item.GetType().Name} ({item.pos.x}, {item.pos.y}) {(item as Menu.Remix.MixedUI.OpLabel)?.text ?? item.description}");
