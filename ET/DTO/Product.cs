using System.Collections.Generic;
using System.Xml.Serialization;
using Galmelio.Transact.Integrations.Infos;

namespace ET.DTO
{
    /// <summary>
    /// A stock item read from Tally's STOCKITEM element (ItemTallyProvider.BuildRequestAsync): its
    /// name, GUID, base unit, HSN code and parent group, with the Galmelio items made from it. The
    /// provider fills each member from the element after parsing.
    /// </summary>
    public class Product
    {
        public string ProductName { get; set; }
        public string Guid { get; set; }
        public string UnitName { get; set; }
        public string Hsn { get; set; }
        public string Parent { get; set; }

        /// <summary>The items of the product; not read from the XML.</summary>
        [XmlIgnore]
        public List<Item> Items { get; set; } = new List<Item>();
    }
}
