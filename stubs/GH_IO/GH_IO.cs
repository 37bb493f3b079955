// Stand-in for GH_IO (Grasshopper's archive library): chunks of named items and a binary
// archive format of this stand-in's own, enough for definitions and data to round-trip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GH_IO
{
    public interface GH_ISerializable
    {
        bool Write(Serialization.GH_IWriter writer);
        bool Read(Serialization.GH_IReader reader);
    }
}

namespace GH_IO.Serialization
{
    public enum GH_Types { gh_string, gh_bytearray, gh_int32, gh_bool, gh_double }

    public class GH_Item
    {
        public string Name;
        public int Index;
        public GH_Types Type;
        public object Value;
    }

    public interface GH_IWriter
    {
        void SetString(string name, string value);
        void SetByteArray(string name, byte[] value);
        void SetInt32(string name, int value);
        void SetBoolean(string name, bool value);
        void SetDouble(string name, double value);
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
    }

    public interface GH_IReader
    {
        string GetString(string name);
        byte[] GetByteArray(string name);
        int GetInt32(string name);
        bool GetBoolean(string name);
        double GetDouble(string name);
        bool ItemExists(string name);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        List<GH_Item> Items { get; }
    }

    /// <summary>A named chunk: items and child chunks. It is both the writer and the reader.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        public string Name;
        public int Index = -1;
        readonly List<GH_Item> m_items = new List<GH_Item>();
        readonly List<GH_Chunk> m_chunks = new List<GH_Chunk>();

        public GH_Chunk(string name, int index = -1) { Name = name; Index = index; }
        public List<GH_Item> Items => m_items;

        void Set(string name, GH_Types type, object value)
        {
            m_items.RemoveAll(i => i.Name == name);
            m_items.Add(new GH_Item { Name = name, Type = type, Value = value });
        }
        object Get(string name) => m_items.FirstOrDefault(i => i.Name == name)?.Value;

        public void SetString(string name, string value) => Set(name, GH_Types.gh_string, value);
        public void SetByteArray(string name, byte[] value) => Set(name, GH_Types.gh_bytearray, value);
        public void SetInt32(string name, int value) => Set(name, GH_Types.gh_int32, value);
        public void SetBoolean(string name, bool value) => Set(name, GH_Types.gh_bool, value);
        public void SetDouble(string name, double value) => Set(name, GH_Types.gh_double, value);
        public string GetString(string name) => Get(name) as string;
        public byte[] GetByteArray(string name) => Get(name) as byte[];
        public int GetInt32(string name) => Get(name) is int i ? i : 0;
        public bool GetBoolean(string name) => Get(name) is bool b && b;
        public double GetDouble(string name) => Get(name) is double d ? d : 0.0;
        public bool ItemExists(string name) => m_items.Any(i => i.Name == name);

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);
        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_Chunk(name, index);
            m_chunks.Add(chunk);
            return chunk;
        }
        public GH_IReader FindChunk(string name) => FindChunk(name, -1);
        public GH_IReader FindChunk(string name, int index) => m_chunks.FirstOrDefault(c => c.Name == name && c.Index == index);

        internal void WriteTo(BinaryWriter w)
        {
            w.Write(Name); w.Write(Index); w.Write(m_items.Count);
            foreach (var item in m_items)
            {
                w.Write(item.Name); w.Write((int)item.Type);
                switch (item.Type)
                {
                    case GH_Types.gh_string: w.Write(item.Value != null); if (item.Value != null) w.Write((string)item.Value); break;
                    case GH_Types.gh_bytearray: var b = (byte[])item.Value ?? new byte[0]; w.Write(b.Length); w.Write(b); break;
                    case GH_Types.gh_int32: w.Write((int)item.Value); break;
                    case GH_Types.gh_bool: w.Write((bool)item.Value); break;
                    case GH_Types.gh_double: w.Write((double)item.Value); break;
                }
            }
            w.Write(m_chunks.Count);
            foreach (var c in m_chunks) c.WriteTo(w);
        }

        internal static GH_Chunk ReadFrom(BinaryReader r)
        {
            var chunk = new GH_Chunk(r.ReadString(), r.ReadInt32());
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                var item = new GH_Item { Name = r.ReadString(), Type = (GH_Types)r.ReadInt32() };
                switch (item.Type)
                {
                    case GH_Types.gh_string: item.Value = r.ReadBoolean() ? r.ReadString() : null; break;
                    case GH_Types.gh_bytearray: item.Value = r.ReadBytes(r.ReadInt32()); break;
                    case GH_Types.gh_int32: item.Value = r.ReadInt32(); break;
                    case GH_Types.gh_bool: item.Value = r.ReadBoolean(); break;
                    case GH_Types.gh_double: item.Value = r.ReadDouble(); break;
                }
                chunk.m_items.Add(item);
            }
            int c = r.ReadInt32();
            for (int i = 0; i < c; i++) chunk.m_chunks.Add(ReadFrom(r));
            return chunk;
        }
    }

    /// <summary>An archive holding named top-level objects.</summary>
    public class GH_Archive
    {
        const string Magic = "GHSTANDIN1";
        GH_Chunk m_root = new GH_Chunk("Archive");

        public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(m_root.CreateChunk(name));

        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            var chunk = m_root.FindChunk(name);
            return chunk != null && obj.Read(chunk);
        }

        public byte[] Serialize_Binary()
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(Magic);
                m_root.WriteTo(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        public bool Deserialize_Binary(byte[] data)
        {
            try
            {
                using (var r = new BinaryReader(new MemoryStream(data)))
                {
                    // Only data starting with this stub's Magic string loads. A file saved by
                    // Grasshopper's own GH_Archive gives false here, whereas the real class would
                    // read it.
                    if (r.ReadString() != Magic) return false;
                    m_root = GH_Chunk.ReadFrom(r);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }
    }
}
