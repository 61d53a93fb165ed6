using BRT;
using Menu;
using Menu.Remix.MixedUI;
using MoreSlugcats;
using RWCustom;
using Xunit;
using static InGameTranslator.LanguageID;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the plugin once, as BepInEx and the game do, in a new game root with a mod folder.
public class PluginTests
{
    static readonly string root = Directory.CreateTempSubdirectory("Game").FullName;
    static readonly RainWorld world = new();

    static PluginTests()
    {
        // Relative paths in the tests and the stubs' RootFolderDirectory both use the current
        // directory, so it has to point at the root before the plugin starts.
        Directory.SetCurrentDirectory(root);
        Directory.CreateDirectory(Rus("strings-sorted"));
        ModManager.ActiveMods.Add(new() { id = "brl", path = Path.Combine(root, "Mod") });
        new Plugin().Awake();
        world.OnModsInit();
    }

    static string Rus(string path) => Path.Combine(root, "Mod/text/text_rus", path);

    static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    [Fact]
    public void StartRegistersOptionsCapturesTranslatorAndHooks()
    {
        Assert.IsType<BRTOptions>(MachineConnector.GetRegisteredOI("brl"));
        Assert.NotNull(Plugin.translator);
        Assert.Same(world.inGameTranslator, Plugin.translator);
    }

    [Fact]
    public void RussianLoadsGameStringsThenEnabledSortedFiles()
    {
        Write("text/text_rus/strings.txt", "0\r\na|game a\r\nb|game b");
        // Each sorted file begins with a flag line: "0" for plain text, or "1" followed by text
        // xor-encoded with the game's key. The expected table shows the rules. A mod file
        // overrides the game's b, text from " /// " on is dropped, and the empty a| keeps the
        // game's a. A line without '|' is skipped, and the jcoop file is skipped while jCoop is
        // off.
        Write(Rus("strings-sorted/strings-msc.txt"), "0\r\nb|mod b /// note\r\nc|Вкл/Выкл /// note\r\na|\r\nno bar");
        Write(Rus("strings-sorted/strings-exp.txt"), "1" + Custom.xorEncrypt("\r\nd|xor", 12467));
        Write(Rus("strings-sorted/strings-jcoop.txt"), "0\r\ne|off");
        BRTOptions.jCoop.Value = false;
        var strings = world.inGameTranslator.shortStrings;
        strings.Clear();
        world.options.language = Russian;
        world.inGameTranslator.LoadShortStrings();
        Assert.Equal(new() { ["a"] = "game a", ["b"] = "mod b", ["c"] = "Вкл/Выкл", ["d"] = "xor" }, strings);

        world.options.language = English;
        // English leaves the table empty, so the mod's files add strings only for Russian.
        world.inGameTranslator.LoadShortStrings();
        Assert.Empty(strings);

        File.Delete("text/text_rus/strings.txt");
        world.options.language = Russian;
        // Without the game's strings.txt the table stays empty even though the sorted files
        // remain, so the mod's strings load only on top of the game's file.
        world.inGameTranslator.LoadShortStrings();
        Assert.Empty(strings);
        BRTOptions.jCoop.Value = true;
    }

    [Fact]
    public void ReadsStringsFilesAsPlainTextOthersThroughGameXor()
    {
        Write("files/strings-test.txt", "a|б");
        Write("files/other.txt", "a|б");
        Assert.Equal("a|б", InGameTranslator.EncryptDecryptFile("files/strings-test.txt", false, true));
        Assert.Equal(Custom.xorEncrypt("a|б", 12467), InGameTranslator.EncryptDecryptFile("files/other.txt", false, true));
    }

    [Fact]
    public void MergesStringsFilesAsTablesOthersByDefault()
    {
        Write("files/strings-merge.txt", "0\r\na|1\r\nb|2");
        Write("files/merge.txt", "b|2\r\n");
        ModManager.ModMerger.PendingApply pending = new() { mergeLines = ["b|3", "c|4"] };
        // strings-merge.txt is merged as a key table: the "0" flag line stays, b is replaced in
        // place and c is appended. merge.txt keeps the stub's default, which only appends b|3 and
        // c|4 after the existing b|2.
        pending.ApplyMerges(new(), new(), "files/strings-merge.txt");
        pending.ApplyMerges(new(), new(), "files/merge.txt");
        Assert.Equal("0\r\na|1\r\nb|3\r\nc|4", File.ReadAllText("files/strings-merge.txt"));
        Assert.StartsWith("b|2\r\nb|3", File.ReadAllText("files/merge.txt"));
    }

    [Fact]
    public void ResolvesToModFileOfEnabledPart()
    {
        Write(Rus("msc/intro.txt"), "");
        Write(Rus("msc/content/start.txt"), "");
        string game = Path.Combine(root, "intro.txt");
        world.options.language = Russian;
        // A mod file is looked up under the msc part folder of text_rus with the same relative
        // path. With msc off, or in English, the game's path under the root comes back.
        Assert.Equal(Rus("msc/intro.txt"), AssetManager.ResolveFilePath("intro.txt", false));
        Assert.Equal(Rus("msc/content/start.txt"), AssetManager.ResolveFilePath("content/start.txt", false));
        BRTOptions.msc.Value = false;
        Assert.Equal(game, AssetManager.ResolveFilePath("intro.txt", false));
        BRTOptions.msc.Value = true;
        world.options.language = English;
        Assert.Equal(game, AssetManager.ResolveFilePath("intro.txt", false));
    }

    [Fact]
    public void CommentaryLocalizedForRussianOnlyWhileDevCommsOn()
    {
        world.options.language = Russian;
        // Russian counts as localized only while devComms is on, while English stays localized
        // even with devComms off, as the check at the end shows.
        Assert.True(world.options.DeveloperCommentaryLocalized());
        BRTOptions.devComms.Value = false;
        Assert.False(world.options.DeveloperCommentaryLocalized());
        world.options.language = English;
        Assert.True(world.options.DeveloperCommentaryLocalized());
        BRTOptions.devComms.Value = true;
    }

    [Fact]
    public void DatingSimShowsTranslatedCreditOnStartFileOnly()
    {
        world.inGameTranslator.shortStrings["Russian translation by Dorteria"] = "Перевод";
        DatingSim datingSim = new(new ProcessManager(world));
        var credit = Assert.Single(datingSim.pages[0].subObjects.OfType<MenuLabel>());
        // The credit is the translation of its English key after two line breaks. Its alpha is 1
        // on start.txt, 0 on any other file, and 1 again when start.txt comes back.
        Assert.Equal($"{Environment.NewLine}{Environment.NewLine}Перевод", credit.label.text);
        Assert.Equal(1, credit.label.alpha);
        datingSim.InitNextFile("other.txt");
        Assert.Equal(0, credit.label.alpha);
        datingSim.InitNextFile("start.txt");
        Assert.Equal(1, credit.label.alpha);
    }

    [Fact]
    public void OptionsTabHoldsTitleWarningAndEightToggles()
    {
        var options = MachineConnector.GetRegisteredOI("brl");
        options.Initialize();
        var items = Assert.Single(options.Tabs).items;
        // The 18 items are a title and a warning, then a checkbox and its label for each of the
        // eight settings in this order. For example, i = 2 (expd) puts the box at (40, 430) and
        // its label at (80, 432), and each row sits 40 below the one before.
        Assert.Equal(18, items.Count);
        Configurable<bool>[] settings = [BRTOptions.baseG, BRTOptions.msc, BRTOptions.expd, BRTOptions.rmx, BRTOptions.jCoop, BRTOptions.watcher, BRTOptions.devComms, BRTOptions.datingSim];
        for (int i = 0; i < settings.Length; i++)
        {
            var box = (OpCheckBox)items[2 + 2 * i];
            var label = (OpLabel)items[3 + 2 * i];
            Assert.Same(settings[i], box.configurable);
            Assert.Equal(settings[i].info.description, box.description);
            Assert.Equal(settings[i].info.Tags[0], label.text);
            Assert.Equal((40f, 510f - 40 * i, 80f, 512f - 40 * i), (box.pos.x, box.pos.y, label.pos.x, label.pos.y));
        }
    }
}
