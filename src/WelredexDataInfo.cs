/*
 * Tells Grasshopper the plugin's name, icon, version, description, ID, author details and license,
 * taking the values from Constants and the project resources. Each getter reads its static field
 * at call time, so changing a field changes what is reported.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;

namespace Welredex.Data
{
    public class WelredexDataInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return Constants.assembly_title;
            }
        }

        public override Bitmap Icon
        {
            get
            {
                return Properties.Resources.data_object;
            }
        }

        public override string Version
        {
            get
            {
                return Constants.version;
            }
        }

        public override string Description
        {
            get
            {
                return Constants.description;
            }
        }

        public override Guid Id
        {
            get
            {
                // Parsed on every read, so a value that is not a GUID makes new Guid throw
                // FormatException here.
                return new Guid(Constants.assembly_guid);
            }
        }

        public override string AuthorName
        {
            get
            {
                return Constants.author;
            }
        }

        public override string AuthorContact
        {
            get
            {
                return Constants.contact;
            }
        }

        public override GH_LibraryLicense License
        {
            get
            {
                // The license reported is the developer level, fixed here and not taken from
                // Constants.
                return GH_LibraryLicense.developer;
            }

        }
    }

}
