using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Welredex.Data.Params;

namespace Welredex.Data
{
    [Serializable]
    public class InkList
    {

        public List<IGH_Goo> GetList
        {
            get { return m_value_list; }
        }


        List<IGH_Goo> m_value_list = new List<IGH_Goo>();

        public InkList()
        {
            m_value_list = new List<IGH_Goo>();
        }

        /// <summary>
        /// The caller's list is adopted as is; Clear runs on the field's initial list, never on the
        /// argument.
        /// </summary>
        public InkList(List<IGH_Goo> _iGH_Goos)
        {
            m_value_list.Clear();
            m_value_list = _iGH_Goos;
        }

        /// <summary>
        /// Each member is duplicated, so the copy shares no goo instances with the source; a null
        /// member would throw here.
        /// </summary>
        public InkList Duplicate() {
            var memberDict = GetList;
            var newList = new List<IGH_Goo>();
            for (int i=0;i<memberDict.Count;i++) {
                newList.Add(memberDict[i].Duplicate());
            }
            return new InkList(newList);
        }

        public override string ToString()
        {
            string mystr = Welredex.Data.Params.Constants.InkList.name + " (" + m_value_list.Count.ToString() + " items)";
            return mystr;
        }

        /// <summary>
        /// Builds a new group on every call; members that are not IGH_GeometricGoo are left out.
        /// </summary>
        public GH_GeometryGroup GetGeometryGroup_Visible() {

            var memberDict = GetList;
            var myGeoGroup = new GH_GeometryGroup();

            for (int i = 0; i< memberDict.Count;i++) {

                IGH_Goo igh_goo = memberDict[i];

                if (typeof(IGH_GeometricGoo).IsAssignableFrom(igh_goo.GetType())) {
                    myGeoGroup.Objects.Add((IGH_GeometricGoo)igh_goo);
                }
            }
            return myGeoGroup;
        }

        /// <summary>
        /// Works on a duplicate and replaces only the geometric members by index, so data values
        /// pass through and item positions stay the same.
        /// </summary>
        public InkList Transform(Transform xform)
        {
            InkList transformedList = this.Duplicate();
            var memberDict = transformedList.GetList;

            for (int i=0;i<memberDict.Count;i++) {

                if (typeof(IGH_GeometricGoo).IsAssignableFrom(memberDict[i].GetType())) {
                    IGH_GeometricGoo gooObj = (IGH_GeometricGoo)memberDict[i];
                    transformedList.m_value_list[i] = (IGH_Goo)gooObj.Transform(xform);
                }
            }

            return transformedList;
        }

        public InkList Morph(SpaceMorph morph)
        {
            InkList morphedList = this.Duplicate();
            var memberDict = morphedList.GetList;
            for (int i=0;i<memberDict.Count;i++) {
                if (typeof(IGH_GeometricGoo).IsAssignableFrom(memberDict[i].GetType())) {
                    IGH_GeometricGoo gooObj = (IGH_GeometricGoo)memberDict[i];
                    morphedList.m_value_list[i] = (IGH_Goo)gooObj.Morph(morph);
                }
            }

            return morphedList;
        }


    }

}
