/*
 * Lets a Grasshopper parameter act as a key picker: its nickname is the selected key, chosen from
 * a sorted list of option strings shown in its context menu. The options come from an InkObject's
 * member keys or from a plain list of names through Update or Reset. Setting the nickname, whether
 * from a menu click or from code, expires the solution so that downstream components recompute
 * with the new key. When allowInput is set, wire and data-tree menu items surround the option
 * list. KeySelectAttributes draws no grips unless its fields are set, and it does no layout or
 * rendering.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;
using Welredex.Data;
using Point = System.Drawing.Point;

namespace Welredex.Data.Params
{
    public class KeySelect : GH_Param<IGH_Goo>
    {

        /// <summary>
        /// Returns the live list, not a copy, so callers see every later Update or Reset.
        /// </summary>
        public List<string> Options => _options;

        private List<string> _options;

        /// <summary>
        /// Read only by the KeySelectAttributes constructor, which turns both grips off when it is
        /// set.
        /// </summary>
        public bool hideBullet = false;
        /// <summary>
        /// When true, the context menu gains wire display and disconnect items before the options,
        /// and reverse, flatten, graft and simplify items after them.
        /// </summary>
        public bool allowInput = false;

        public KeySelect(string nickname) : base("", nickname,
                "", Welredex.Data.Constants.uiCategory, Welredex.Data.Constants.uiSubcategory,GH_ParamAccess.item)
        {

            this._options = new List<string>();
            // With the nickname locked against user editing, it changes only through code such as
            // the menu handler or Update.
            MutableNickName = false;

        }

        public KeySelect(List<string> keys) : this("")
        {
            // The caller's list is stored and sorted in place, so the caller sees the sorted
            // order; the nickname starts at the first key in sort order, so {"b","a"} selects "a".
            this._options = keys;
            this._options.Sort();
            this.NickName = this._options[0];
        }

        public KeySelect() : this("")
        {
        }



        protected override IGH_Goo InstantiateT()
        {
            // Incoming data of any type is held in a generic object wrapper.
            return new GH_ObjectWrapper();
        }


        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            if (allowInput)
            {
                Menu_AppendWireDisplay(menu);
                Menu_AppendDisconnectWires(menu);
                Menu_AppendSeparator(menu);
            }

            for (int i = 0; i < _options.Count; i++)
            {
                // Each option gets its own item, all sharing one click handler, and the item equal
                // to the current nickname is shown checked.
                Menu_AppendItem(menu, _options[i],
                    optionClickHandler,
                    true,
                    _options[i] == this.NickName);
            }

            if (allowInput)
            {
                Menu_AppendSeparator(menu);
                Menu_AppendReverseParameter(menu);
                Menu_AppendFlattenParameter(menu);
                Menu_AppendGraftParameter(menu);
                Menu_AppendSimplifyParameter(menu);
            }
           

        }

        private void optionClickHandler(Object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            // The clicked item's text is the key; assigning it goes through the NickName override,
            // which expires the solution.
            this.NickName = item.Text;
        }

        /// <summary>
        /// Replaces the options with the object's member keys in sorted order. An existing nickname
        /// is kept even if it is no longer among the options; only an empty nickname is set, for
        /// example "" with keys {"z","m"} becomes "m".
        /// </summary>
        public void Update(InkObject obj)
        {
            this._options.Clear();
            foreach (var member in obj.MemberDict)
            {
                this._options.Add(member.Key);
            }
            this._options.Sort();
            if (this.NickName == "" && _options.Count > 0)
            {
                this.NickName = this._options[0];
            }
        }

        /// <summary>
        /// Same rule as the InkObject overload, but the names are copied, so the caller's list is
        /// neither sorted nor kept.
        /// </summary>
        public void Update(List<string> keynames)
        {
            this._options.Clear();
            foreach (string s in keynames)
            {
                _options.Add(s);
            }
            _options.Sort();
            if (this.NickName == "" && _options.Count > 0)
            {
                this.NickName = this._options[0];
            }
        }


        public void Reset(GH_InkObject goo)
        {
            // Only unwraps the goo and delegates to Update, so the current nickname is not cleared
            // first.
            var obj = goo.Value;
            Update(obj);
        }

        public void Reset(List<string> keynames)
        {
            Update(keynames);
        }

        public override string NickName
        {
            get
            {
                return base.NickName;
            }
            set
            {
                base.NickName = value;
                // Every assignment triggers a recompute, even when the value is unchanged.
                ExpireSolution(true);
            }

        }

        public override Guid ComponentGuid
        {
            get
            {
                // Fixed identifier for this parameter type, which must stay constant for saved
                // files to load it.
                return new Guid("87fddf15-140a-4294-b1df-9a2b9f76a7e3");
            }
        }




        public override GH_Exposure Exposure
        {
            // Hidden keeps the parameter off the toolbar.
            get { return GH_Exposure.hidden; }
        }

        public override bool Write(GH_IWriter writer)
        {
            // Only the base state is written; the option list and the two flags are not stored by
            // these overrides, so after loading, Update or Reset must refill the options.
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            return base.Read(reader);
        }

        public override void CreateAttributes()
        {
        }

    }


    public class KeySelectAttributes : GH_LinkedParamAttributes
    {
        /// <summary>
        /// Each grip follows its own field; both start false, so no grips are drawn unless a
        /// field is set.
        /// </summary>
        public override bool HasInputGrip => showInputGrip;
        public override bool HasOutputGrip => showOutputGrip;

        public bool showInputGrip = false;
        public bool showOutputGrip = false;

        public KeySelectAttributes(IGH_Param param, IGH_Attributes parent) : base(param, parent)
        {
            // When hideBullet is set, both grips are forced off, which matches their defaults.
            this.Parent = parent;
            KeySelect obj = param as KeySelect;
            if (obj.hideBullet)
            {
                showInputGrip = false;
                showOutputGrip = false;
            }
        }

        /// <summary>
        /// Neither Layout nor PrepareForRender calls the base, so no layout or preparation work is
        /// done here.
        /// </summary>
        protected override void Layout()
        {
        }

        protected override void PrepareForRender(GH_Canvas canvas)
        {
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            //nothing to render
        }

    }

}
