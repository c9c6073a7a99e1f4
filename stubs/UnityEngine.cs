/*
 * Stand-in for the Unity engine, which cannot run here: only the members that src/ calls, plus the
 * public fields a host sets each frame (keys, time, screen). Objects hold components and can be
 * destroyed; GUI draws nothing and records each label's text in GUI.Labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        /// <summary>
        /// Unity defers destruction to the end of the frame; this stub marks the object, and a
        /// GameObject's components, destroyed at once, so the implicit bool turns false
        /// immediately.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null) return;
            obj.destroyed = true;
            if (obj is GameObject go) foreach (var c in go.components) c.destroyed = true;
        }

        public static implicit operator bool(Object obj) { return !(obj is null) && !obj.destroyed; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name = "GameObject") { this.name = name; transform = AddComponent<Transform>(); }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(c => c); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public sealed class Transform : Component { public Vector3 position; }
    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { } }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity { get { return new Quaternion { w = 1f }; } }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// <summary>Keeps only the translation and scale that TRS was given.</summary>
    public struct Matrix4x4
    {
        public Vector3 position, scale;
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return new Matrix4x4 { position = pos, scale = s }; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Min(params float[] values) { return values.Min(); }
    }

    public enum KeyCode
    {
        None, Backspace, Escape, Backslash, LeftBracket, RightBracket, F7, H, I, O, P, U, Y,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, Mouse0, Mouse1
    }

    /// <summary>The host fills Held with the keys and mouse buttons that are down, and Pressed with
    /// those that went down this frame.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) { return Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Pressed.Contains(key); }
        public static bool GetMouseButton(int button) { return Held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return Pressed.Contains(KeyCode.Mouse0 + button); }
    }

    public static class Time
    {
        public static float unscaledTime;
        public static int frameCount;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, where these report the actual screen
        /// size.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        public static bool isFocused = true;
    }

    public enum EventType { Layout, Repaint }
    public sealed class Event
    {
        /// <summary>
        /// Event.current is always a Repaint event here, so every OnGUI call sees one; Unity calls
        /// OnGUI for several event types per frame, Layout among them.
        /// </summary>
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
    }

    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }
    public enum TextAnchor { UpperLeft, MiddleLeft }

    public sealed class RectOffset { public RectOffset(int left, int right, int top, int bottom) { } }
    public sealed class GUIStyleState { public Color textColor; }

    public sealed class GUIStyle
    {
        public bool richText, wordWrap;
        public TextClipping clipping;
        public TextAnchor alignment;
        public RectOffset padding;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        /// <summary>
        /// This copy takes only the font size, font style and text colour, unlike Unity, which
        /// copies every setting of the style.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; fontStyle = other.fontStyle; normal.textColor = other.normal.textColor; }
    }

    public sealed class GUISkin { public GUIStyle label = new GUIStyle(); }
    public class Texture2D { public static readonly Texture2D whiteTexture = new Texture2D(); }

    public static class GUI
    {
        public static readonly List<string> Labels = new List<string>();
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;
        public static Matrix4x4 matrix;
        public static int depth;
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture2D image) { }
        public static void Label(Rect position, string text, GUIStyle style) { Labels.Add(text); }
    }
}
