/*
 * Builds the HTML for a component tooltip from the fields stored by the constructor. HtmlFormat
 * assembles fragments in a fixed order and joins them with newlines: first an update notice when
 * the shared update check reports an outdated version, then the title, description, parameter help
 * and webpage link, each skipped when null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.GUI.HTML;
using Grasshopper;

namespace Welredex.Data.GUI
{
    public class Welredex_HtmlFormatter
    {
        protected IGH_InstanceDescription m_source;
        protected string m_title;
        protected string m_update;
        protected string m_description;
        protected string m_parameterhelp;
        protected string m_link_webpage;
        protected string m_link_contact;

        /// <summary>
        /// Leaves every field null, so HtmlFormat then returns only the update notice when one is
        /// due, or an empty string otherwise.
        /// </summary>
        public Welredex_HtmlFormatter() { }

        public Welredex_HtmlFormatter(
            IGH_InstanceDescription nSource, 
            string nTitle, 
            string nDescription,
            string nParameterHelp,
            string nLinkWebpage)
        {
            this.m_source = nSource;
            this.m_title = nTitle;
            this.m_description = nDescription;
            this.m_parameterhelp = nParameterHelp;
            this.m_link_webpage = nLinkWebpage;
        }

        /// <summary>
        /// Function which formats all tooltips to follow a common pattern.
        /// </summary>
        public string HtmlFormat()
        {
            List<string> html_parts = new List<string>();

            // Shown whenever the shared update check reports that this is not the latest version;
            // this block repeats the webpage link ahead of the title.
            if (Utilities.UpdateCheck.latest_version == false)
            {
                string update_notice = "<h3>" + Utilities.UpdateCheck.title + "</h3>";
                update_notice = update_notice + "<p>" + Utilities.UpdateCheck.message + "<p>";

                html_parts.Add("<p><font color=\"#db0755\">");
                html_parts.Add(GH_HtmlFormatter.ReplaceSpecialCharCodes(update_notice));
                html_parts.Add("</font></p>");


                html_parts.Add(String.Format("<font size=3 style=\"font-size: 12pt\"><a href=\"{0}\" target=\"_blank\">", m_link_webpage));
                html_parts.Add(m_link_webpage);
                html_parts.Add("</a></font></font><br><br><hr>" + "<br>");
            }

            if (m_title != null)
            {
                html_parts.Add("<p><font color=\"#306CB4\"><h3>");
                html_parts.Add(GH_HtmlFormatter.ReplaceSpecialCharCodes(m_title));
                html_parts.Add("</h3></font></p>");
            }

            if (m_description != null)
            {
                html_parts.Add("<p><font color=\"#000000\"><font size=3 style=\"font-size: 12pt\">");
                html_parts.Add(GH_HtmlFormatter.ReplaceSpecialCharCodes(m_description));
                html_parts.Add("</font></font></p>");
            }

            // Parameter help is inserted as given, without ReplaceSpecialCharCodes, so any markup
            // it contains is kept as is.
            if (m_parameterhelp != null)
            {
                html_parts.Add(m_parameterhelp);
            }

            if (m_link_webpage != null)
            {
                html_parts.Add(String.Format("<hr><font size=3 style=\"font-size: 12pt\"><a href=\"{0}\" target=\"_blank\">", m_link_webpage));
                html_parts.Add(m_link_webpage);
                html_parts.Add("</a></font></font>");
            }

            // Fragments are joined with line breaks, so a formatter with only a title on a current
            // version yields the three title fragments on three lines.
            string joined_result = String.Join(Environment.NewLine, html_parts.ToArray());
            return joined_result;
        }
    }
}
