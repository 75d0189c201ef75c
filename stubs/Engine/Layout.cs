// Stands in for Unity's scene and prefab files: reads the plain layout files in Resources (objects, components,
// field values, references and the calls a control makes) and builds live objects from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Layout
    {
        public class Node
        {
            public string Name, Tag, Include, File;
            public bool Active = true, Cover;
            public float Height;
            public Vector2 Position;
            public int Line;
            public readonly List<(string type, List<(string key, string value)> fields)> Components = new List<(string, List<(string, string)>)>();
            public readonly List<Node> Children = new List<Node>();
        }

        static readonly Dictionary<string, List<Node>> files = new Dictionary<string, List<Node>>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static List<Node> Load(string path)
        {
            if (files.TryGetValue(path, out List<Node> found)) return found;
            string file = Path.Combine(Resources.Folder, path + ".layout");
            var roots = new List<Node>();
            var stack = new List<Node>();
            string[] lines = System.IO.File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#")) continue;
                int level = (line.Length - line.TrimStart().Length) / 2;
                List<string> tokens = Split(text, ' ');
                if (tokens[0] == "+")
                {
                    stack[level - 1].Components.Add((tokens[1], tokens.Skip(2).Select(Pair).ToList()));
                    continue;
                }
                var node = new Node { Name = tokens[0], File = path, Line = i + 1 };
                foreach (var (key, value) in tokens.Skip(1).Select(Pair))
                {
                    if (key == "off") node.Active = false;
                    else if (key == "cover") node.Cover = true;
                    else if (key == "tag") node.Tag = value;
                    else if (key == "height") node.Height = float.Parse(value, CultureInfo.InvariantCulture);
                    else if (key == "pos") node.Position = (Vector2)Value(value, typeof(Vector2), null);
                    else if (key == "layout") node.Include = value;
                    else throw new FormatException(path + ":" + (i + 1) + ": unknown option " + key);
                }
                stack.RemoveRange(level, stack.Count - level);
                if (level == 0) roots.Add(node); else stack[level - 1].Children.Add(node);
                stack.Add(node);
            }
            files[path] = roots;
            return roots;
        }

        static (string, string) Pair(string token)
        {
            int eq = token.IndexOf('=');
            return eq < 0 ? (token, null) : (token.Substring(0, eq), Unquote(token.Substring(eq + 1)));
        }

        static string Unquote(string s) { return s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s; }

        /// <summary>Splits at the separator, outside quotes, brackets and parentheses.</summary>
        static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && (c == '(' || c == '[')) depth++;
                else if (!quoted && (c == ')' || c == ']')) depth--;
                if (c == separator && depth == 0 && !quoted)
                {
                    if (current.Length > 0) parts.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            if (current.Length > 0) parts.Add(current.ToString());
            return parts;
        }

        /// <summary>Builds live objects from layout nodes; their Awake and OnEnable run once all of them stand.</summary>
        public static List<GameObject> Build(List<Node> nodes, string rename = null)
        {
            bool outer = !Engine.building;
            Engine.building = true;
            List<GameObject> made;
            try
            {
                var components = new List<(Component, List<(string, string)>, Node)>();
                made = nodes.Select(n => Create(n, components)).ToList();
                foreach (var (component, fields, node) in components)
                    foreach (var (key, value) in fields)
                        Assign(component, key, value, made, node);
                if (rename != null) made[0].name = rename;
            }
            finally { if (outer) Engine.building = false; }
            if (outer) foreach (GameObject g in made) Engine.Activate(g);
            return made;
        }

        static GameObject Create(Node node, List<(Component, List<(string, string)>, Node)> components)
        {
            GameObject g = node.Include != null ? Build(Load(node.Include))[0] : new GameObject(node.Name, false);
            g.name = node.Name;
            g.selfActive = node.Active;
            g.coversScreen = node.Cover;
            if (node.Tag != null) g.tag = node.Tag;
            var rect = (RectTransform)g.transform;
            // Here rect is a writable field, so a layout sets its height directly. In Unity,
            // RectTransform.rect is a read-only property computed from the anchors and sizeDelta,
            // and it cannot be assigned.
            rect.rect.height = node.Height;
            rect.anchoredPosition = node.Position;
            foreach (var (typeName, fields) in node.Components)
            {
                Type type = FindType(typeName) ?? throw new FormatException(node.File + ":" + node.Line + ": no component " + typeName);
                components.Add((g.AddComponent(type), fields, node));
            }
            foreach (Node child in node.Children)
                Create(child, components).transform.SetParent(g.transform, false);
            return g;
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            try { Assembly.Load("Assembly-CSharp"); } catch (IOException) { }
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
            return types[name] = t;
        }

        static void Assign(Component c, string key, string value, List<GameObject> roots, Node node)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type type = c.GetType();
            FieldInfo field = null;
            PropertyInfo property = null;
            for (Type t = type; t != null && field == null && property == null; t = t.BaseType)
            {
                field = t.GetField(key, flags | BindingFlags.DeclaredOnly);
                property = field == null ? t.GetProperty(key, flags | BindingFlags.DeclaredOnly) : null;
            }
            Type memberType = field?.FieldType ?? property?.PropertyType
                ?? throw new FormatException(node.File + ":" + node.Line + ": " + type.Name + " has no field " + key);
            try
            {
                if (typeof(UnityEventBase).IsAssignableFrom(memberType))
                {
                    var ev = (UnityEventBase)(field != null ? field.GetValue(c) : property.GetValue(c));
                    foreach (string call in Split(value, '|')) ev.persistent.Add(Call(call, roots));
                    return;
                }
                object v = Value(value, memberType, roots);
                if (field != null) field.SetValue(c, v); else property.SetValue(c, v);
            }
            catch (Exception e) when (!(e is FormatException))
            {
                throw new FormatException(node.File + ":" + node.Line + ": " + key + "=" + value + ": " + e.Message, e);
            }
        }

        static UnityEventBase.PersistentCall Call(string text, List<GameObject> roots)
        {
            int arrow = text.IndexOf('>');
            GameObject g = Find(text.Substring(1, arrow - 1), roots);
            string rest = text.Substring(arrow + 1);
            int open = rest.IndexOf('(');
            string method = open < 0 ? rest : rest.Substring(0, open);
            string arg = open < 0 ? null : Unquote(rest.Substring(open + 1, rest.Length - open - 2));
            foreach (Object target in g.components.Cast<Object>().Append(g))
            {
                MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
                if (m == null) continue;
                Type p = m.GetParameters().Select(x => x.ParameterType).FirstOrDefault();
                return new UnityEventBase.PersistentCall { target = target, method = m, hasArgument = arg != null, argument = arg == null ? null : Value(arg, p, roots) };
            }
            throw new FormatException("no method " + method + " on " + g.name);
        }

        /// <summary>Finds an object by a path of child names from these roots; a number picks a child by index.</summary>
        public static GameObject Find(string path, IEnumerable<GameObject> roots)
        {
            string[] names = path.Split('/');
            GameObject g = roots.FirstOrDefault(r => r.name == names[0]) ?? throw new FormatException("no object " + path);
            foreach (string name in names.Skip(1))
            {
                Transform t = g.transform.children.FirstOrDefault(c => c.go.name == name);
                if (t == null && int.TryParse(name, out int index) && index < g.transform.childCount) t = g.transform.GetChild(index);
                g = t?.go ?? throw new FormatException("no object " + path);
            }
            return g;
        }

        static object Value(string text, Type type, List<GameObject> roots)
        {
            if (text.StartsWith("@"))
            {
                GameObject g = Find(text.Substring(1), roots);
                if (type == typeof(GameObject)) return g;
                return g.GetComponent(type) ?? throw new FormatException(g.name + " has no " + type.Name);
            }
            if (text.StartsWith("["))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (string item in Split(text.Substring(1, text.Length - 2), ',')) list.Add(Value(item, element, roots));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            return ConvertArg(text, type);
        }

        /// <summary>Turns a typed word into a value of the parameter's or field's type.</summary>
        public static object ConvertArg(object value, Type type)
        {
            if (!(value is string text) || type == typeof(string) || type == typeof(object)) return value;
            if (type == typeof(Color))
            {
                float Channel(int i) { return int.Parse(text.Substring(1 + 2 * i, 2), NumberStyles.HexNumber) / 255f; }
                return new Color(Channel(0), Channel(1), Channel(2), text.Length > 7 ? Channel(3) : 1f);
            }
            if (type == typeof(Vector2))
            {
                float[] xy = text.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                return new Vector2(xy[0], xy[1]);
            }
            if (type == typeof(AudioClip)) return AudioClip.LoadResource(text);
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
