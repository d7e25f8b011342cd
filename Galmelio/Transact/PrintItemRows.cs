using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Templates.Helpers;

namespace Galmelio.Transact
{
    /// <summary>
    /// A print template's item row filled once a line, the way the order print (OrderManager.Print.cs)
    /// fills its lines; the invoice and delivery challan prints use it.
    /// </summary>
    internal static class PrintItemRows
    {
        /// <summary>
        /// The first row marked id="item-row", through its closing tag, is replaced by one copy a line: {{sno}} the
        /// line's serial number (from 1), the other tokens the line's columns. Without lines, the "itemtableclass"
        /// token becomes "hide"; a template without an item row is given back as it is.
        /// </summary>
        public static async Task<string> FillAsync(SelectRequest srequest, TemplateHelper helper, string template, DataTable lines)
        {
            int trStartIndex = template.IndexOf("<tr id=\"item-row\"");
            if (trStartIndex == -1)
                return template;
            string itemRowTemplateText = template.Substring(trStartIndex);
            // 5 is the length of "</tr>".
            itemRowTemplateText = itemRowTemplateText.Substring(0, itemRowTemplateText.IndexOf("</tr>") + 5);
            if (lines.Rows.Count == 0)
                return template.Replace("itemtableclass", "hide");
            string itemsText = "";
            int sno = 0;
            foreach (DataRow line in lines.Rows)
            {
                sno += 1;
                itemsText += await helper.GetTemplatedTextAsync(srequest, itemRowTemplateText.Replace("{{sno}}", sno.ToString()), new Dictionary<string, string>(), line);
            }
            return template.Replace(itemRowTemplateText, itemsText);
        }
    }
}
