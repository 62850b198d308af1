// Engine stand-in: TextAsset, Resources (nothing ships in a Resources folder), AssetBundle (a ZIP archive
// whose images load as textures or sprites, PCM WAV files as audio clips, other files as text), Hash128.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    // No Resources folder ships with the project: every load finds nothing (missing art).
    public static class Resources
    {
        public static Object Load(string path) { return null; }
        public static T Load<T>(string path) where T : Object { return null; }
        public static Object Load(string path, Type type) { return null; }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> m_Ext = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The stand-in's bundle format: a ZIP archive; null when the bytes are not one.
        internal static AssetBundle FromBytes(byte[] data)
        {
            try
            {
                var b = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        var ms = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(ms);
                        string key = Path.GetFileNameWithoutExtension(e.Name);
                        b.m_Entries[key] = ms.ToArray();
                        b.m_Ext[key] = Path.GetExtension(e.Name).ToLowerInvariant();
                    }
                return b;
            }
            catch (InvalidDataException) { return null; }
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        public Object LoadAsset(string name, Type type)
        {
            string key = Path.GetFileNameWithoutExtension(name ?? "");
            byte[] data;
            if (!m_Entries.TryGetValue(key, out data)) return null;
            string ext = m_Ext[key];
            bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            string kind = image ? (type == typeof(Sprite) ? "sprite" : type.IsAssignableFrom(typeof(Texture2D)) ? "tex" : null)
                        : ext == ".wav" ? (type.IsAssignableFrom(typeof(AudioClip)) ? "audio" : null)
                        : (type.IsAssignableFrom(typeof(TextAsset)) ? "text" : null);
            if (kind == null) return null;
            Object o;
            if (m_Loaded.TryGetValue(kind + ":" + key, out o)) return o;
            if (kind == "text") o = new TextAsset(data);
            else if (kind == "audio") o = Wav(data);
            else
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(data);
                o = tex;
                if (kind == "sprite") o = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            o.name = key;
            m_Loaded[kind + ":" + key] = o;
            return o;
        }

        /// <summary>
        /// The argument is ignored, and no loaded object is ever destroyed; only the lookups are
        /// cleared. In Unity, Unload(true) also destroys every object loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_Entries.Clear(); m_Loaded.Clear(); }

        // A 16-bit PCM WAV: its "fmt " chunk gives channels and rate, its "data" chunk the samples.
        static AudioClip Wav(byte[] d)
        {
            int channels = 1, rate = 0;
            for (int pos = 12; pos + 8 <= d.Length; pos += 8 + BitConverter.ToInt32(d, pos + 4))
            {
                string id = Encoding.ASCII.GetString(d, pos, 4);
                if (id == "fmt ") { channels = BitConverter.ToInt16(d, pos + 10); rate = BitConverter.ToInt32(d, pos + 12); }
                if (id != "data") continue;
                var samples = new float[BitConverter.ToInt32(d, pos + 4) / 2];
                for (int i = 0; i < samples.Length; i++) samples[i] = BitConverter.ToInt16(d, pos + 8 + 2 * i) / 32768f;
                var clip = AudioClip.Create("", samples.Length / channels, channels, rate, false);
                clip.SetData(samples, 0);
                return clip;
            }
            return null;
        }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly string m_Hex;
        Hash128(string hex) { m_Hex = hex; }
        public static Hash128 Parse(string hashString)
        {
            var sb = new StringBuilder();
            foreach (char c in (hashString ?? "").ToLowerInvariant()) if (Uri.IsHexDigit(c) && sb.Length < 32) sb.Append(c);
            return new Hash128(sb.ToString().PadRight(32, '0'));
        }
        public bool Equals(Hash128 o) { return ToString() == o.ToString(); }
        public override bool Equals(object o) { return o is Hash128 && Equals((Hash128)o); }
        public override int GetHashCode() { return ToString().GetHashCode(); }
        public override string ToString() { return m_Hex ?? new string('0', 32); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }
}
