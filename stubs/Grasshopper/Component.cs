// Stand-in for Grasshopper's GH_Component and the document that solves it: inputs collect
// their sources' data, then BeforeSolveInstance, SolveInstance per iteration, AfterSolveInstance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public interface IGH_TaskCapableComponent
    {
        bool UseTasks { get; set; }
    }

    public class GH_ParamServerEventArgs : EventArgs
    {
    }

    public class GH_ComponentParamServer : IEnumerable<IGH_Param>
    {
        readonly GH_Component m_owner;
        internal GH_ComponentParamServer(GH_Component owner) { m_owner = owner; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
        public delegate void ParameterChangedEventHandler(object sender, GH_ParamServerEventArgs e);
        public event ParameterChangedEventHandler ParameterChanged;

        public bool RegisterInputParam(IGH_Param param) { param.Component = m_owner; Input.Add(param); return true; }
        public bool RegisterOutputParam(IGH_Param param) { param.Component = m_owner; Output.Add(param); return true; }
        public bool UnregisterInputParameter(IGH_Param param) => Input.Remove(param);
        public bool UnregisterOutputParameter(IGH_Param param) => Output.Remove(param);
        public void OnParametersChanged() => m_owner.Attributes?.ExpireLayout();

        public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataList(string name, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_PreviewObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }
        public bool Hidden { get; set; }
        /// <summary>
        /// This is fixed at false here, and ClippingBox and the two Draw methods below do nothing.
        /// Grasshopper's GH_Component is instead preview capable when an output is, and it bounds
        /// and draws its outputs' geometry.
        /// </summary>
        public virtual bool IsPreviewCapable => false;
        public virtual Rhino.Geometry.BoundingBox ClippingBox => Rhino.Geometry.BoundingBox.Empty;
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }

        public override void CreateAttributes() => m_attributes = new Attributes.GH_ComponentAttributes(this);

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.Output) p.ClearData();
        }

        /// <summary>An HTML list of the inputs and outputs with their names and descriptions.</summary>
        public string GenerateParameterHelp()
        {
            var sb = new StringBuilder();
            foreach (var side in new[] { Tuple.Create("Input parameters", Params.Input), Tuple.Create("Output parameters", Params.Output) })
            {
                sb.Append("<b>" + side.Item1 + ":</b><ul>");
                foreach (var p in side.Item2) sb.Append("<li><b>" + p.Name + "</b> (" + p.NickName + "): " + p.Description + "</li>");
                sb.Append("</ul>");
            }
            return sb.ToString();
        }

        /// <summary>Runs the component once its inputs hold their data.</summary>
        internal void ComputeData()
        {
            foreach (var p in Params.Output) p.ClearData();
            try
            {
                BeforeSolveInstance();
                var missing = Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0).ToList();
                foreach (var p in missing)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
                if (missing.Count == 0) Iterate();
                AfterSolveInstance();
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message);
            }
        }

        /// <summary>Item access walks items (longest list), list access walks branches, tree access takes the whole tree.</summary>
        void Iterate()
        {
            var walked = Params.Input.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            int branches = walked.Count == 0 ? 1 : Math.Max(1, walked.Max(p => p.VolatileData.PathCount));
            var pathSource = walked.OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault();
            for (int b = 0; b < branches; b++)
            {
                var items = walked.Where(p => p.Access == GH_ParamAccess.item).ToList();
                int count = 1;
                foreach (var p in items)
                {
                    var tree = p.VolatileData;
                    if (tree.PathCount > 0) count = Math.Max(count, tree.get_Branch(Math.Min(b, tree.PathCount - 1)).Count);
                }
                GH_Path path = pathSource != null && pathSource.VolatileData.PathCount > b ? pathSource.VolatileData.Paths[b] : new GH_Path(b);
                for (int i = 0; i < count; i++)
                    SolveInstance(new GH_DataAccess(this, b, i, path));
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("InputCount", Params.Input.Count);
            for (int i = 0; i < Params.Input.Count; i++) Params.Input[i].Write(writer.CreateChunk("param_input", i));
            for (int i = 0; i < Params.Output.Count; i++) Params.Output[i].Write(writer.CreateChunk("param_output", i));
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            int count = reader.GetInt32("InputCount");
            if (this is IGH_VariableParameterComponent variable)
            {
                while (Params.Input.Count > count) Params.UnregisterInputParameter(Params.Input[Params.Input.Count - 1]);
                while (Params.Input.Count < count) Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, Params.Input.Count));
            }
            for (int i = 0; i < Params.Input.Count; i++)
            {
                var chunk = reader.FindChunk("param_input", i);
                if (chunk != null) Params.Input[i].Read(chunk);
            }
            for (int i = 0; i < Params.Output.Count; i++)
            {
                var chunk = reader.FindChunk("param_output", i);
                if (chunk != null) Params.Output[i].Read(chunk);
            }
            return true;
        }

        public class GH_InputParamManager
        {
            readonly GH_Component m_owner;
            internal GH_InputParamManager(GH_Component owner) { m_owner = owner; }
            public int AddParameter(IGH_Param param) { m_owner.Params.RegisterInputParam(param); return m_owner.Params.Input.Count - 1; }
            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
                return AddParameter(param);
            }
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_GenericObject(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Geometry(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_String(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Number(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Boolean(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
            {
                var param = new Param_Boolean();
                param.SetPersistentData(@default);
                return AddParameter(param, name, nickname, description, access);
            }
        }

        public class GH_OutputParamManager
        {
            readonly GH_Component m_owner;
            internal GH_OutputParamManager(GH_Component owner) { m_owner = owner; }
            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
                m_owner.Params.RegisterOutputParam(param);
                return m_owner.Params.Output.Count - 1;
            }
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_GenericObject(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Number(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_String(), name, nickname, description, access);
        }
    }

    /// <summary>One iteration's view of the inputs and outputs.</summary>
    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component m_component;
        readonly int m_branch, m_item;
        readonly GH_Path m_path, m_listPath;

        /// <summary>Lists set while items are walked go to a branch of their own per item.</summary>
        public GH_DataAccess(GH_Component component, int branch, int item, GH_Path path)
        {
            m_component = component; m_branch = branch; m_item = item; m_path = path;
            m_listPath = component.Params.Input.Any(p => p.Access == GH_ParamAccess.item) ? path.AppendElement(item) : path;
        }

        IList Branch(int index)
        {
            var tree = m_component.Params.Input[index].VolatileData;
            return tree.PathCount == 0 ? null : tree.get_Branch(Math.Min(m_branch, tree.PathCount - 1));
        }

        bool Cast<T>(object item, ref T destination)
        {
            if (item == null) return false;
            if (item is T t) { destination = t; return true; }
            var goo = (IGH_Goo)item;
            if (goo.CastTo(out T cast)) { destination = cast; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface)
            {
                var target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(goo)) { destination = (T)target; return true; }
            }
            m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + goo.TypeName + " to " + typeof(T).Name);
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var branch = Branch(index);
            if (branch == null || branch.Count == 0) return false;
            return Cast(branch[Math.Min(m_item, branch.Count - 1)], ref destination);
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var branch = Branch(index);
            if (branch == null) return false;
            foreach (var item in branch)
            {
                T value = default(T);
                if (Cast(item, ref value)) list.Add(value);
            }
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            var data = m_component.Params.Input[index].VolatileData;
            tree = data as GH_Structure<T>;
            if (tree != null) return true;
            tree = new GH_Structure<T>();
            for (int i = 0; i < data.PathCount; i++)
            {
                var list = tree.EnsurePath(data.Paths[i]);
                foreach (var item in data.get_Branch(i)) { T value = default(T); list.Add(Cast(item, ref value) ? value : default(T)); }
            }
            return true;
        }

        public bool SetData(int index, object data)
        {
            m_component.Params.Output[index].AddVolatile(data, m_path);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var output = m_component.Params.Output[index];
            output.EnsureVolatilePath(m_listPath);
            if (data != null) foreach (var item in data) output.AddVolatile(item, m_listPath);
            return true;
        }

        public bool SetDataList(string name, IEnumerable data)
        {
            int index = m_component.Params.Output.FindIndex(p => p.Name == name || p.NickName == name);
            return index >= 0 && SetDataList(index, data);
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var output = m_component.Params.Output[index];
            for (int i = 0; i < tree.PathCount; i++)
            {
                output.EnsureVolatilePath(tree.Paths[i]);
                foreach (var item in tree.get_Branch(i)) output.AddVolatile(item, tree.Paths[i]);
            }
            return true;
        }
    }

    /// <summary>A definition: objects wired by their sources, solved in dependency order.</summary>
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);
        readonly List<GH_ScheduleDelegate> m_scheduled = new List<GH_ScheduleDelegate>();
        bool m_solving;

        public List<IGH_DocumentObject> Objects { get; } = new List<IGH_DocumentObject>();
        public string FilePath { get; set; }
        public bool IsFilePathDefined => !string.IsNullOrEmpty(FilePath);

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            Objects.Add(obj);
            ((GH_DocumentObject)obj).m_document = this;
            obj.CreateAttributes();
            if (update) NewSolution(false);
            return true;
        }

        public GH_ExpressionParser CreateExpressionParser() => new GH_ExpressionParser();

        /// <summary>The callback runs after the current solution; then the document solves again.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            m_scheduled.Add(callback);
            if (!m_solving) NewSolution(false);
        }

        public void NewSolution(bool expireAllObjects)
        {
            if (m_solving) return;
            if (expireAllObjects) foreach (GH_ActiveObject obj in Objects.OfType<GH_ActiveObject>()) { obj.m_expired = true; obj.ClearData(); }
            m_solving = true;
            try { foreach (var obj in Objects.OfType<GH_ActiveObject>()) Solve(obj); }
            finally { m_solving = false; }
            if (m_scheduled.Count > 0)
            {
                var callbacks = m_scheduled.ToList();
                m_scheduled.Clear();
                foreach (var callback in callbacks) callback(this);
                NewSolution(false);
            }
        }

        static GH_ActiveObject OwnerOf(IGH_Param param) => (GH_ActiveObject)param.Component ?? (GH_ActiveObject)param;

        void Solve(GH_ActiveObject obj)
        {
            if (!obj.m_expired) return;
            obj.m_expired = false;
            var inputs = obj is GH_Component c ? c.Params.Input : new List<IGH_Param> { (IGH_Param)obj };
            foreach (var input in inputs)
            {
                foreach (var source in input.Sources) Solve(OwnerOf(source));
                input.CollectData();
            }
            (obj as GH_Component)?.ComputeData();
        }

        IEnumerable<IGH_Param> OutputsOf(GH_DocumentObject obj) => obj is GH_Component c ? c.Params.Output : new List<IGH_Param> { (IGH_Param)obj };
        IEnumerable<IGH_Param> InputsOf(IGH_DocumentObject obj) => obj is GH_Component c ? c.Params.Input : (IEnumerable<IGH_Param>)new List<IGH_Param> { (IGH_Param)obj };

        /// <summary>Clears the object and everything downstream of it; solves again when asked and not solving.</summary>
        internal void Expire(GH_DocumentObject obj, bool recompute)
        {
            if (m_solving) return;
            ExpireDownstream(obj as GH_ActiveObject);
            if (recompute) NewSolution(false);
        }

        void ExpireDownstream(GH_ActiveObject obj)
        {
            if (obj == null) return;
            obj.m_expired = true;
            obj.ClearData();
            var outputs = OutputsOf(obj).ToList();
            foreach (var other in Objects.OfType<GH_ActiveObject>())
                if (other != obj && InputsOf(other).Any(p => p.Sources.Any(outputs.Contains)) && !other.m_expired)
                    ExpireDownstream(other);
        }
    }
}
