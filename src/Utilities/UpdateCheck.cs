/*
 * Asks a web endpoint, once per session, whether a message exists for this version and module, and
 * shows that message in a dialog. The static fields hold the result for every caller, so after the
 * first call later calls do nothing. Any failure is swallowed, which leaves latest_version true
 * and shows no dialog.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.WinForms;
using Grasshopper.Kernel;

namespace Welredex.Data.Utilities
{
    public class UpdateCheck
    {

        /// <summary>
        /// Set after the first attempt whether or not it succeeded, so a failed request is not
        /// retried.
        /// </summary>
        public static bool checkedForUpdates = false;
        public static bool latest_version = true;
        public static string title = "";
        public static string message = "";
        public static string type = "";
        public static string weblink = "https://welredex.example/";
        public static void checkForUpdates(GH_Component _component)
        {
            if (!checkedForUpdates)
            {
                string api_url = "http://welredex.example/gh-msg/?version=" + Constants.version + "&module=" + Constants.query_module_name;
                using (var webClient = new WebClient())
                {
                    try
                    {
                        string response = webClient.DownloadString(api_url);
                        if (response != null)
                        {
                            JObject json = JObject.Parse(response);
                            if (json.ContainsKey("content"))
                            {
                                title = (string)json["title"];
                                message = (string)json["content"];
                                weblink = (string)json["weblink"];
                                type = (string)json["type"];
                            }
                            // Only a response that carries "content" marks the version as not the
                            // latest.
                            latest_version = !json.ContainsKey("content");
                        }
                    }
                    catch { }
                }
                checkedForUpdates = true;
                // Replies of type "beta" are recorded but never shown.
                if (!latest_version && type != "beta")
                {
                    TaskDialog taskDialog = new TaskDialog
                    {
                        Buttons = { new TaskDialogButton("OK") },
                        WindowTitle = title,
                        Content = message,
                        MainIcon = TaskDialogIcon.Information
                    };
                    taskDialog.ShowDialog();
                }
            }
        }
    }
}
