namespace Welredex.Data.Params
{
    /// <summary>
    /// Within Welredex.Data.Params this name hides Welredex.Data.Constants, which is why KeySelect
    /// writes out the full name for the UI category.
    /// </summary>
    public class Constants
    {
        public class InkObject
        {

            public static string name = "inkObject";
            public static string nickname = "iObj";
            public static string description = "inkObject that holds an assembly of data items and/or geometries by named keys.";
        }

        public class InkList
        {
            public static string name = "inkList";
            public static string nickname = "iList";
            public static string description = "-.-.-.-";
        }


        public class Values
        {
            public static string name = "Values";
            public static string nickname = "val";
            public static string description = "Values";
        }
    }
}
