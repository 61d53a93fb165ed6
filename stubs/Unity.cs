// Stand-in for BepInEx, UnityEngine and the game's label types (Futile): only what the plugin calls.
using System;
using System.Reflection;

namespace BepInEx
{
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string Name = name;
    }

    public class BaseUnityPlugin
    {
        public Logging.ManualLogSource Logger;

        public BaseUnityPlugin() => Logger = new(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        /// <summary>
        /// Errors go straight to standard error here, not through BepInEx's log listeners and log
        /// file.
        /// </summary>
        public void LogError(object data) => Console.Error.WriteLine($"[Error: {sourceName}] {data}");
    }
}

namespace UnityEngine
{
    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
        public static Vector2 one => new(1f, 1f);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    }

    public struct Color(float r, float g, float b)
    {
        public float r = r, g = g, b = b, a = 1f;
    }

    public struct Rect
    {
        public float width, height;
    }
}

public class FLabel
{
    public string text;
    public float alpha = 1f;
    public UnityEngine.Color color;
    public UnityEngine.Rect textRect;
}

public enum FLabelAlignment { Center, Left }
