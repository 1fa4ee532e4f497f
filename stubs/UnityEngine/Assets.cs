// Stand-in for Unity's UnityEngine assets: Texture2D, TextureFormat, Sprite, ScreenCapture,
// ScriptableObject and Resources.Load. Textures hold plain pixel arrays (nothing is drawn); sprites
// loaded from data are blank placeholders that carry only a name and a size. Resources.Load reads
// Resources/<path>.json beside the program with Unity's JsonUtility field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }

    public class Texture2D : Object
    {
        /// <summary>Null until pixels are written: a blank texture reads as Color.clear everywhere.</summary>
        private Color[] pixels;

        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException($"Texture2D size must be positive, got {width}x{height}");
            this.width = width;
            this.height = height;
        }

        public Color[] GetPixels() => GetPixels(0, 0, width, height);

        /// <summary>The block's pixels row by row from its bottom-left corner, as Unity returns them.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException($"Texture2D.GetPixels: block ({x}, {y}, {blockWidth}, {blockHeight}) is outside the {width}x{height} texture");
            var block = new Color[blockWidth * blockHeight];
            if (pixels != null)
                for (int row = 0; row < blockHeight; row++)
                    Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != width * height)
                throw new ArgumentException($"Texture2D.SetPixels: expected {width * height} colours for {width}x{height}, got {colors?.Length ?? 0}");
            pixels = (Color[])colors.Clone();
        }

        /// <summary>Unity uploads the pixels to the GPU here; the stand-in has no GPU, its pixel array is the texture.</summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>The sprite's area on its texture, in pixels.</summary>
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom-left corner, as Unity gives it.</summary>
        public Vector2 pivot { get; private set; }

        /// <summary>pivot is normalized (0..1) over the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.width <= 0 || rect.height <= 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException($"Sprite.Create: rect {rect} is outside the {texture.width}x{texture.height} texture");
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(rect.width * pivot.x, rect.height * pivot.y),
            };
        }

        /// <summary>For hosts and Resources: a blank sprite of that name and size (the game's art is not here).</summary>
        public static Sprite Placeholder(string name, int width = 100, int height = 100)
        {
            Sprite sprite = Create(new Texture2D(width, height, TextureFormat.RGBA32, false) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is rendered, so the capture is a blank texture the size of the screen.</summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
    }

    /// <summary>A data asset: not in any scene, so it only has a name and Object's null semantics.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException($"ScriptableObject.CreateInstance: {type} is not a concrete ScriptableObject type");
            return (ScriptableObject)Activator.CreateInstance(type, nonPublic: true);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/&lt;path&gt;.json under the program's directory into a new T (named after the
        /// file); null when there is no such file. See JsonAssetReader for the JSON rules.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
                throw new NotSupportedException($"Resources.Load<{typeof(T).Name}>: only ScriptableObject assets are stored as JSON");

            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
                throw new FormatException($"{file}: the top level must be a JSON object");
            var asset = (T)(Object)ScriptableObject.CreateInstance(typeof(T));
            new JsonAssetReader(file).Fill(asset, doc.RootElement);
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }

    /// <summary>
    /// JsonUtility's rules over a JSON object: each serialized field (public, or [SerializeField], including
    /// inherited private ones; never static, const, readonly or [NonSerialized]) of a serializable type is set
    /// from the key of the same name; fields without a key keep their initial value. Values: int, long, float,
    /// double, bool, string; enums as their int (names accepted too); [Serializable] classes and structs as
    /// objects; arrays and List&lt;T&gt; as arrays; a Sprite as its name (a blank placeholder of that name, one
    /// per name within a file); a ScriptableObject inline as an object (a new instance, named by its "name"
    /// key if present). JSON null gives null.
    /// </summary>
    internal sealed class JsonAssetReader
    {
        private readonly string file;
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        internal JsonAssetReader(string file) { this.file = file; }

        internal void Fill(object target, JsonElement json, string where = null)
        {
            foreach (FieldInfo field in Cloner.SerializedFields(target.GetType()))
                if (json.TryGetProperty(field.Name, out JsonElement value))
                    field.SetValue(target, Read(value, field.FieldType, where == null ? field.Name : where + "." + field.Name));
        }

        private object Read(JsonElement json, Type type, string where)
        {
            if (json.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum)
            {
                try
                {
                    if (type == typeof(string)) return json.GetString();
                    if (type == typeof(int)) return json.GetInt32();
                    if (type == typeof(long)) return json.GetInt64();
                    if (type == typeof(float)) return json.GetSingle();
                    if (type == typeof(double)) return json.GetDouble();
                    if (type == typeof(bool)) return json.GetBoolean();
                    if (type.IsEnum)
                        return json.ValueKind == JsonValueKind.String
                            ? Enum.Parse(type, json.GetString())
                            : Enum.ToObject(type, json.GetInt32());
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is ArgumentException)
                {
                    throw new FormatException($"{file}: field {where}: cannot read {json.ValueKind} {json} as {type.Name}", e);
                }
            }
            else if (type == typeof(Sprite))
            {
                RequireKind(json, JsonValueKind.String, where);
                string name = json.GetString();
                if (!sprites.TryGetValue(name, out Sprite sprite))
                    sprites[name] = sprite = Sprite.Placeholder(name);
                return sprite;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                RequireKind(json, JsonValueKind.Object, where);
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                Fill(asset, json, where);
                if (json.TryGetProperty("name", out JsonElement name) && name.ValueKind == JsonValueKind.String)
                    asset.name = name.GetString();
                return asset;
            }
            else if (type.IsArray)
            {
                RequireKind(json, JsonValueKind.Array, where);
                Type elementType = type.GetElementType();
                var array = Array.CreateInstance(elementType, json.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in json.EnumerateArray())
                    array.SetValue(Read(item, elementType, $"{where}[{i}]"), i++);
                return array;
            }
            else if (IsList(type))
            {
                RequireKind(json, JsonValueKind.Array, where);
                Type elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                int i = 0;
                foreach (JsonElement item in json.EnumerateArray())
                    list.Add(Read(item, elementType, $"{where}[{i++}]"));
                return list;
            }
            else if (IsSerializableClass(type))
            {
                RequireKind(json, JsonValueKind.Object, where);
                object value = Activator.CreateInstance(type, nonPublic: true);
                Fill(value, json, where);
                return value;
            }
            throw new NotSupportedException($"{file}: field {where}: {type.Name} values cannot be written in asset JSON");
        }

        private void RequireKind(JsonElement json, JsonValueKind kind, string where)
        {
            if (json.ValueKind != kind)
                throw new FormatException($"{file}: field {where}: expected a JSON {kind}, got {json.ValueKind}");
        }

        private static bool IsSerializableClass(Type type) =>
            type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !type.IsAbstract && !type.IsGenericType
            && !type.IsEnum && !typeof(Delegate).IsAssignableFrom(type);

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
    }
}
