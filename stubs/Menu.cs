// Stand-in for the game's menus: the dating-sim menu and the options screen (Remix). Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Menu
{
    public class MenuObject
    {
        public List<MenuObject> subObjects = new();
    }

    public class Page : MenuObject;

    public class Menu(ProcessManager manager)
    {
        public ProcessManager manager = manager;
        public List<Page> pages = new();

        public string Translate(string s) => manager.rainWorld.inGameTranslator.Translate(s);
    }

    /// <summary>
    /// Only the text and position are kept, and the menu, owner, size and font flag are dropped.
    /// The game's label uses them to place and draw its FLabel, which is never drawn here.
    /// </summary>
    public class MenuLabel(Menu menu, MenuObject owner, string text, Vector2 pos, Vector2 size, bool bigText) : MenuObject
    {
        public Vector2 pos = pos;
        public FLabel label = new() { text = text };
    }
}

namespace MoreSlugcats
{
    public class DatingSim : Menu.Menu
    {
        public string currentFile;

        public DatingSim(ProcessManager manager) : base(manager)
        {
            pages.Add(new());
            InitNextFile("start.txt");
        }

        public void InitNextFile(string filename) => currentFile = filename;
    }
}

namespace Menu.Remix.MixedUI
{
    public class OptionInterface
    {
        public ConfigHolder config = new();
        public OpTab[] Tabs;

        public virtual void Initialize() { }

        public class ConfigHolder
        {
            public Dictionary<string, Action<string>> loaders = new();

            public Configurable<T> Bind<T>(string key, T defaultValue, ConfigurableInfo info)
            {
                Configurable<T> c = new() { key = key, Value = defaultValue, info = info };
                loaders[key] = value => c.Value = (T)Convert.ChangeType(value, typeof(T));
                return c;
            }
        }
    }

    public class Configurable<T>
    {
        public string key;
        public T Value;
        public ConfigurableInfo info;
    }

    public class ConfigurableInfo(string description, params object[] tags)
    {
        public string description = description;
        public object[] Tags = tags;
    }

    public class UIelement(Vector2 pos)
    {
        public Vector2 pos = pos;
        public string description;
    }

    public class OpTab(OptionInterface owner, string name)
    {
        public List<UIelement> items = new();

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);
    }

    public class OpLabel(Vector2 pos, Vector2 size, string text, FLabelAlignment alignment = FLabelAlignment.Center, bool bigText = false) : UIelement(pos)
    {
        public string text = text;
        public Color color;
    }

    public class OpCheckBox(Configurable<bool> configurable, Vector2 pos) : UIelement(pos)
    {
        public Configurable<bool> configurable = configurable;
    }
}
