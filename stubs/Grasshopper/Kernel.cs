// Stand-in for Grasshopper's kernel (Grasshopper is the CAD host's plug-in host and cannot run
// here): document objects, parameters, components and the assembly info.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Imitates Grasshopper's kernel. Document objects carry names and a random instance id. Active
    /// objects collect runtime messages. Parameters copy their sources' trees into their own
    /// volatile data and cast the items to their goo type. Persistent parameters use values set by
    /// hand when nothing is wired in.
    /// </summary>
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64 }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_GetterResult { success, cancel }
    public enum GH_LibraryLicense { unset, free, opensource, developer, commercial }
    public enum GH_IconDisplayMode { icon, name }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => "";
        public virtual GH_LibraryLicense License => GH_LibraryLicense.unset;
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subcategory;
        }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_IO.GH_ISerializable
    {
        Guid ComponentGuid { get; }
        Guid InstanceGuid { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        Bitmap Icon_24x24 { get; }
        GH_Exposure Exposure { get; }
        string HtmlHelp();
        bool AppendMenuItems(ToolStripDropDown menu);
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        static readonly Bitmap s_blankIcon = new Bitmap(24, 24);
        string m_nickname;
        protected IGH_Attributes m_attributes;
        internal GH_Document m_document;

        protected GH_DocumentObject(GH_InstanceDescription tag)
            : this(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory) { }

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; m_nickname = nickname; Description = description; Category = category; SubCategory = subCategory;
        }

        public string Name { get; set; }
        public virtual string NickName { get { return m_nickname; } set { m_nickname = value; } }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public bool MutableNickName { get; set; } = true;
        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public virtual bool Obsolete => false;
        public GH_IconDisplayMode IconDisplayMode { get; set; } = GH_IconDisplayMode.icon;
        protected virtual Bitmap Icon => null;
        /// <summary>The object's icon; a blank placeholder where the object has none.</summary>
        public Bitmap Icon_24x24 => Icon ?? s_blankIcon;
        /// <summary>
        /// This stub returns the same bitmap as Icon_24x24. Grasshopper gives a greyed-out version
        /// for locked objects.
        /// </summary>
        public Bitmap Icon_24x24_Locked => Icon_24x24;

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set { m_attributes = value; }
        }
        public virtual void CreateAttributes() { }

        public virtual GH_Document OnPingDocument() => m_document;
        public virtual void ExpireSolution(bool recompute) => OnPingDocument()?.Expire(this, recompute);

        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, NickName);
            AppendAdditionalMenuItems(menu);
            return true;
        }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            if (menu.Items.Count == 0 || menu.Items[menu.Items.Count - 1] is ToolStripSeparator) return null;
            var sep = new ToolStripSeparator();
            menu.Items.Add(sep);
            return sep;
        }
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon) => Menu_AppendItem(menu, text, click, icon, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled) => Menu_AppendItem(menu, text, click, icon, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, icon, click) { Enabled = enabled, Checked = @checked };
            menu.Items.Add(item);
            return item;
        }
        public static GUI.GH_MenuTextBox Menu_AppendTextItem(ToolStrip menu, string text, GUI.GH_MenuTextBox.KeyDownEventHandler keydown, GUI.GH_MenuTextBox.TextChangedEventHandler textchanged, bool enabled)
        {
            var box = new GUI.GH_MenuTextBox(text, keydown, textchanged) { Enabled = enabled };
            menu.Items.Add(box);
            return box;
        }

        /// <summary>The help page of the object, as the host shows it.</summary>
        public string HtmlHelp() => HtmlHelp_Source();
        protected virtual string HtmlHelp_Source() => "<h3>" + Name + "</h3><p>" + HelpDescription + "</p>";
        protected virtual string HelpDescription => Description;

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            writer.SetString("InstanceGuid", InstanceGuid.ToString());
            return true;
        }
        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("NickName")) m_nickname = reader.GetString("NickName");
            if (reader.ItemExists("InstanceGuid")) InstanceGuid = new Guid(reader.GetString("InstanceGuid"));
            return true;
        }
    }

    /// <summary>An object that takes part in solutions and keeps runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        internal bool m_expired = true;

        protected GH_ActiveObject(GH_InstanceDescription tag) : base(tag) { }
        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public bool Locked { get; set; }
        public string Message { get; set; }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        public GH_RuntimeMessageLevel RuntimeMessageLevel => m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key);
        public void ClearRuntimeMessages() => m_messages.Clear();
        public virtual void ClearData() => ClearRuntimeMessages();
    }

    public interface IGH_Param : IGH_DocumentObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        bool MutableNickName { get; set; }
        Type Type { get; }
        IList<IGH_Param> Sources { get; }
        int SourceCount { get; }
        void AddSource(IGH_Param source);
        void RemoveAllSources();
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void ClearData();
        GH_Component Component { get; set; }
        void CollectData();
        void AddVolatile(object data, GH_Path path);
        void EnsureVolatilePath(GH_Path path);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        readonly List<IGH_Param> m_sources = new List<IGH_Param>();

        protected GH_Param(GH_InstanceDescription tag) : base(tag) { }
        protected GH_Param(GH_InstanceDescription tag, GH_ParamAccess access) : base(tag) { Access = access; }
        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory) { Access = access; }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public Type Type => typeof(T);
        public GH_Component Component { get; set; }
        public IList<IGH_Param> Sources => m_sources;
        public int SourceCount => m_sources.Count;
        public IGH_Structure VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;

        public override GH_Document OnPingDocument() => Component != null ? Component.OnPingDocument() : base.OnPingDocument();
        public override void ExpireSolution(bool recompute) => OnPingDocument()?.Expire((GH_DocumentObject)Component ?? this, recompute);

        public void AddSource(IGH_Param source) { if (!m_sources.Contains(source)) m_sources.Add(source); ExpireSolution(false); }
        public void RemoveAllSources() { m_sources.Clear(); ExpireSolution(false); }

        public override void CreateAttributes() => m_attributes = new Attributes.GH_LinkedParamAttributes(this, null);

        protected virtual T InstantiateT() => typeof(T).IsAbstract || typeof(T).IsInterface ? null : (T)Activator.CreateInstance(typeof(T));

        public override void ClearData() { base.ClearData(); m_data.Clear(); }

        /// <summary>Gathers the data of the sources (cast to T), or the param's own data without sources.</summary>
        public virtual void CollectData()
        {
            m_data.Clear();
            foreach (var source in m_sources)
            {
                var tree = source.VolatileData;
                for (int i = 0; i < tree.PathCount; i++)
                {
                    EnsureVolatilePath(tree.Paths[i]);
                    foreach (object item in tree.get_Branch(i)) AddVolatile(item, tree.Paths[i]);
                }
            }
        }

        public void EnsureVolatilePath(GH_Path path) => m_data.EnsurePath(path);
        public void AddVolatile(object data, GH_Path path)
        {
            if (data == null) { m_data.Append(null, path); return; }
            if (GH_Convert.ToGooT(data, out T goo)) { m_data.Append(goo, path); return; }
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + (GH_Convert.ToGoo(data)?.TypeName ?? data.GetType().Name) + " to " + typeof(T).Name);
        }

        /// <summary>
        /// In this stub, each of these helpers adds a plain labelled item with no click handler.
        /// Grasshopper's items set the parameter's wire display, reverse, flatten, graft or
        /// simplify option.
        /// </summary>
        protected void Menu_AppendWireDisplay(ToolStripDropDown menu) => Menu_AppendItem(menu, "Wire Display");
        protected void Menu_AppendDisconnectWires(ToolStripDropDown menu) => Menu_AppendItem(menu, "Disconnect", (s, e) => RemoveAllSources(), null, SourceCount > 0, false);
        protected void Menu_AppendReverseParameter(ToolStripDropDown menu) => Menu_AppendItem(menu, "Reverse");
        protected void Menu_AppendFlattenParameter(ToolStripDropDown menu) => Menu_AppendItem(menu, "Flatten");
        protected void Menu_AppendGraftParameter(ToolStripDropDown menu) => Menu_AppendItem(menu, "Graft");
        protected void Menu_AppendSimplifyParameter(ToolStripDropDown menu) => Menu_AppendItem(menu, "Simplify");

        protected Rhino.Geometry.BoundingBox Preview_ComputeClippingBox()
        {
            var box = Rhino.Geometry.BoundingBox.Empty;
            foreach (var item in m_data.AllData(true).OfType<IGH_PreviewData>()) box.Union(item.ClippingBox);
            return box;
        }
        protected void Preview_DrawWires(IGH_PreviewArgs args)
        {
            foreach (var item in m_data.AllData(true).OfType<IGH_PreviewData>()) item.DrawViewportWires(new GH_PreviewWireArgs(args.Display, args.WireColour));
        }
        protected void Preview_DrawMeshes(IGH_PreviewArgs args)
        {
            foreach (var item in m_data.AllData(true).OfType<IGH_PreviewData>()) item.DrawViewportMeshes(new GH_PreviewMeshArgs(args.Display));
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("Access", (int)Access);
            writer.SetBoolean("Optional", Optional);
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("Access")) Access = (GH_ParamAccess)reader.GetInt32("Access");
            if (reader.ItemExists("Optional")) Optional = reader.GetBoolean("Optional");
            return true;
        }
    }

    /// <summary>A parameter that can hold data set by hand (internalised by the user).</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        readonly GH_Structure<T> m_persistent = new GH_Structure<T>();
        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }
        protected GH_PersistentParam(GH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }

        public GH_Structure<T> PersistentData => m_persistent;

        /// <summary>Sets the values as the user internalises data: each one cast to T.</summary>
        public void SetPersistentData(params object[] values)
        {
            m_persistent.Clear();
            foreach (var v in values)
                if (GH_Convert.ToGooT(v, out T goo)) m_persistent.Append(goo, new GH_Path(0));
                else throw new InvalidCastException("Cannot cast " + v + " to " + typeof(T).Name);
            ExpireSolution(false);
        }

        public override void CollectData()
        {
            if (SourceCount > 0) { base.CollectData(); return; }
            m_data.Clear();
            for (int i = 0; i < m_persistent.PathCount; i++)
                m_data.AppendRange(m_persistent.Branches[i], m_persistent.Paths[i]);
        }

        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            return m_persistent.Write(writer.CreateChunk("PersistentData"));
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var chunk = reader.FindChunk("PersistentData");
            return chunk == null || m_persistent.Read(chunk);
        }
    }

    public interface IGH_PreviewArgs
    {
        Rhino.Display.DisplayPipeline Display { get; }
        Color WireColour { get; }
    }

    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public Rhino.Display.DisplayPipeline Display { get; } = new Rhino.Display.DisplayPipeline();
        public Color WireColour { get; set; } = Color.DarkRed;
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        Rhino.Geometry.BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_BakeAwareObject
    {
        bool IsBakeCapable { get; }
        void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids);
        void BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids);
    }

    /// <summary>Bakes data into a Rhino document and keeps the new ids.</summary>
    public class GH_BakeUtility
    {
        public GH_BakeUtility(GH_Document document) { }
        public List<Guid> BakedIds { get; } = new List<Guid>();
        public void BakeObjects(System.Collections.IEnumerable data, Rhino.DocObjects.ObjectAttributes att, Rhino.RhinoDoc doc)
        {
            foreach (var item in data.OfType<IGH_BakeAwareData>())
                if (item.BakeGeometry(doc, att ?? new Rhino.DocObjects.ObjectAttributes(), out Guid id) && id != Guid.Empty) BakedIds.Add(id);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public abstract class GH_SimpleParam<T> : GH_PersistentParam<T> where T : class, IGH_Goo
    {
        protected GH_SimpleParam(string name, string nickname, string description)
            : base(new GH_InstanceDescription(name, nickname, description, "Params", "Primitive")) { }
        /// <summary>
        /// This stub always cancels without asking for anything. Grasshopper's own primitive
        /// parameters let the user pick values in Rhino.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
    }

    public class Param_GenericObject : GH_SimpleParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Data", "D", "Contains a collection of generic data") { }
        public override Guid ComponentGuid => new Guid("fdf5763b-eeaf-46b9-aa28-ba2c011a3c63");
    }
    public class Param_Geometry : GH_SimpleParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry") { }
        public override Guid ComponentGuid => new Guid("b004bb66-88f9-44c4-b651-d3fda39296cf");
    }
    public class Param_String : GH_SimpleParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments") { }
        public override Guid ComponentGuid => new Guid("498d76c3-c7af-485f-bc0b-f14137b53a4f");
    }
    public class Param_Number : GH_SimpleParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers") { }
        public override Guid ComponentGuid => new Guid("2f8d2bc2-1a86-409b-949e-e25c52dca06c");
    }
    public class Param_Integer : GH_SimpleParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers") { }
        public override Guid ComponentGuid => new Guid("a99c69b9-afde-48e2-8b61-4eac1b21db6c");
    }
    public class Param_Boolean : GH_SimpleParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values") { }
        public override Guid ComponentGuid => new Guid("024c4992-3cf3-4d09-9b7d-74894cfce2e3");
    }
    public class Param_Point : GH_SimpleParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points") { }
        public override Guid ComponentGuid => new Guid("4744c3b5-37f7-4588-90b1-4f13812f77cf");
    }
}
