/*
 * Holds user-facing warning and error texts as static strings. invalid_key_name and
 * add__no_values_received each take one argument through a {0} placeholder filled with
 * string.Format, and the other two are complete as written.
 */
namespace Welredex.Data
{
    public class Messages
    {
        public Messages()
        {

        }

        public static string invalid_key_name = "Parameter \"{0}\" has an invalid name. Only use alphanumeric characters and don't start with a number or underscore.";
    	public static string keynames__cannot_be_repeated = "Key names must be unique and cannot be repeated!";
    	public static string add__no_values_received = "The input value for one or more keys equals null for one or more inkObjects. Consequently the value corresponding to this key has been set to a null value ({0}).";
    	public static string change__no_values_received = "The input value for one or more keys equals null. Consequently the initial value corresponding to this key has been replaced by a null value.";

    }
}
