// Stand-in for Grasshopper's data trees (Grasshopper.Kernel.Data): branches of goo under paths,
// kept in path order, with GH_IO serialisation of the items and their types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        readonly int[] m_indices;
        public GH_Path(params int[] indices) { m_indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }
        public GH_Path AppendElement(int index) => new GH_Path(m_indices.Concat(new[] { index }).ToArray());
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(m_indices.Length, other.m_indices.Length); i++)
                if (m_indices[i] != other.m_indices[i]) return m_indices[i].CompareTo(other.m_indices[i]);
            return m_indices.Length.CompareTo(other.m_indices.Length);
        }
        public override bool Equals(object obj) => obj is GH_Path p && CompareTo(p) == 0;
        public override int GetHashCode() => m_indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", m_indices) + "}";
        public static GH_Path Parse(string text) => new GH_Path(text.Trim('{', '}').Split(';').Select(int.Parse).ToArray());
    }

    public interface IGH_Structure
    {
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList<GH_Path> Paths { get; }
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllGoo { get; }
        void Clear();
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T>, GH_IO.GH_ISerializable where T : IGH_Goo
    {
        readonly List<GH_Path> m_paths = new List<GH_Path>();
        readonly List<List<T>> m_branches = new List<List<T>>();

        public int PathCount => m_paths.Count;
        public int DataCount => m_branches.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public IList<GH_Path> Paths => m_paths.AsReadOnly();
        public IList<List<T>> Branches => m_branches.AsReadOnly();
        public IList get_Branch(int index) => m_branches[index];
        public IEnumerable<IGH_Goo> AllGoo => m_branches.SelectMany(b => b).Cast<IGH_Goo>();

        public void Clear() { m_paths.Clear(); m_branches.Clear(); }

        public List<T> EnsurePath(GH_Path path)
        {
            int i = m_paths.BinarySearch(path);
            if (i >= 0) return m_branches[i];
            i = ~i;
            m_paths.Insert(i, path);
            m_branches.Insert(i, new List<T>());
            return m_branches[i];
        }

        public void Append(T data) => Append(data, new GH_Path(0));
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public List<T> get_DataList(int index) => m_branches[index];
        public List<T> get_DataList(GH_Path path) { int i = m_paths.IndexOf(path); return i < 0 ? null : m_branches[i]; }
        public T get_FirstItem(bool skipNulls) => AllData(skipNulls).FirstOrDefault();

        public IEnumerable<T> AllData(bool skipNulls) => m_branches.SelectMany(b => b).Where(x => !skipNulls || x != null);
        public IEnumerator<T> GetEnumerator() => AllData(false).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => string.Join(" ", m_paths.Select((p, i) => p + ":[" + string.Join(", ", m_branches[i].Select(x => x == null ? "null" : x.ToString())) + "]"));

        /// <summary>Writes every branch with its path; each item keeps its type name.</summary>
        public bool Write(GH_IWriter writer)
        {
            writer.SetInt32("PathCount", PathCount);
            bool ok = true;
            for (int i = 0; i < PathCount; i++)
            {
                var branch = writer.CreateChunk("Branch", i);
                branch.SetString("Path", m_paths[i].ToString());
                branch.SetInt32("Count", m_branches[i].Count);
                for (int j = 0; j < m_branches[i].Count; j++)
                {
                    var item = branch.CreateChunk("Item", j);
                    T goo = m_branches[i][j];
                    if (goo == null) continue;
                    item.SetString("TypeName", goo.GetType().FullName);
                    item.SetString("TypeAssembly", goo.GetType().Assembly.GetName().Name);
                    ok &= goo.Write(item.CreateChunk("Data"));
                }
            }
            return ok;
        }

        public bool Read(GH_IReader reader)
        {
            Clear();
            bool ok = true;
            int count = reader.GetInt32("PathCount");
            for (int i = 0; i < count; i++)
            {
                var branch = reader.FindChunk("Branch", i);
                var list = EnsurePath(GH_Path.Parse(branch.GetString("Path")));
                for (int j = 0; j < branch.GetInt32("Count"); j++)
                {
                    var item = branch.FindChunk("Item", j);
                    if (!item.ItemExists("TypeName")) { list.Add(default(T)); continue; }
                    var type = FindType(item.GetString("TypeName"), item.GetString("TypeAssembly"));
                    if (type == null) { ok = false; list.Add(default(T)); continue; }
                    var goo = (T)Activator.CreateInstance(type);
                    ok &= goo.Read(item.FindChunk("Data"));
                    list.Add(goo);
                }
            }
            return ok;
        }

        static Type FindType(string name, string assembly)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name == assembly)
                .Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }
    }
}
