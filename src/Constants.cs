/*
 * Holds the plugin's shared settings as public static fields: the identity strings that
 * WelredexDataInfo reports, the UI category and subcategory names, a user-text tag, a file
 * extension, a display colour and two menu labels. None of the fields is readonly, so any code can
 * reassign them at run time.
 */
using System.Drawing;

namespace Welredex.Data
{
    public class Constants
    {
        public Constants()
        {

        }

        public static string pluginName = "Welredex";
        public static string moduleName = "Data";
        public static string assembly_title = "Welredex-Data";
        public static string version = "2.1.0";
        public static string author = "Alex Example";
        public static string contact = "Alex Example\nhello@plugin.example\nhttps://plugin.example";
        public static string website = "https://plugin.example";
        public static string description = "This plugin allows you to compose generic objects from data and geometries. Operations such as filtering, evaluating expressions and sorting can be performed on these objects.";
        public static string query_module_name = "gh-welredex-data";

        /// <summary>
        /// Read by WelredexDataInfo.Id through new Guid, so it must stay a parseable GUID.
        /// </summary>
        public static string assembly_guid = "a041f943-4e1c-4bee-8534-b5fa90ee9a58";
        public static string uiCategory = "Welredex";
        public static string uiSubcategory = "Data";

        /// <summary>
        /// GH_InkObject.BakeGeometry stores this string as the user-text value under each baked
        /// member's key.
        /// </summary>
        public static string tagThisRhinoGeometry = "inkObject.this.Geometry";
        public static string fileExtension = ".iObj";


        public static Color inkColor = Color.FromArgb(54,144,247);

        public static string openfilelabel = "Open file...";
        public static string openexplorerlabel = "Show file in explorer...";

    }
}
