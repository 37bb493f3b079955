/*
 * Holds an ordered list of Grasshopper goo items that mixes data and geometry, and hands the
 * geometric ones to preview and baking through a GH_GeometryGroup. Transform and Morph work on a
 * duplicate and replace only the geometric items, so the source list is left as it was.
 */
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
        /// Stores the given list itself, not a copy, so later changes by the caller show up here.
        /// </summary>
        public InkList(List<IGH_Goo> goos)
        {
            m_value_list.Clear();
            m_value_list = goos;
        }

        /// <summary>
        /// Calls Duplicate on each item, which gives a new list with its own copies of the items in
        /// the same order.
        /// </summary>
        public InkList Duplicate() {
            var items = GetList;
            var newList = new List<IGH_Goo>();
            for (int i=0;i<items.Count;i++) {
                newList.Add(items[i].Duplicate());
            }
            return new InkList(newList);
        }

        public override string ToString()
        {
            string mystr = Welredex.Data.Params.Constants.InkList.name + " (" + m_value_list.Count.ToString() + " items)";
            return mystr;
        }

        /// <summary>
        /// Checks each item's runtime type, so only IGH_GeometricGoo items enter the group. For
        /// example, a list holding a number, a curve and a text gives a group with one curve.
        /// </summary>
        public GH_GeometryGroup GetGeometryGroup_Visible() {

            var items = GetList;
            var myGeoGroup = new GH_GeometryGroup();

            for (int i = 0; i< items.Count;i++) {

                IGH_Goo goo = items[i];

                if (typeof(IGH_GeometricGoo).IsAssignableFrom(goo.GetType())) {
                    myGeoGroup.Objects.Add((IGH_GeometricGoo)goo);
                }
            }
            return myGeoGroup;
        }

        public InkList Transform(Transform xform)
        {
            InkList transformedList = this.Duplicate();
            var items = transformedList.GetList;

            for (int i=0;i<items.Count;i++) {

                if (typeof(IGH_GeometricGoo).IsAssignableFrom(items[i].GetType())) {
                    IGH_GeometricGoo gooObj = (IGH_GeometricGoo)items[i];
                    // The transformed result replaces the duplicate at the same index, so item
                    // positions and non-geometric items are kept.
                    transformedList.m_value_list[i] = gooObj.Transform(xform);
                }
            }

            return transformedList;
        }

        public InkList Morph(SpaceMorph morph)
        {
            InkList morphedList = this.Duplicate();
            var items = morphedList.GetList;
            for (int i=0;i<items.Count;i++) {
                if (typeof(IGH_GeometricGoo).IsAssignableFrom(items[i].GetType())) {
                    IGH_GeometricGoo gooObj = (IGH_GeometricGoo)items[i];
                    morphedList.m_value_list[i] = gooObj.Morph(morph);
                }
            }

            return morphedList;
        }


    }

}
