/*
 * Carries a price list to save together with its item prices and custom prices.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Galmelio.Transact.PriceLists.Infos;

namespace Galmelio.Transact.PriceLists.Requests
{
    [Serializable]
    public class PriceList : BaseRequest
    {
        #region Properties
        public long PriceListId { get; set; }
        public string PriceListName { get; set; }
        public DateTime PriceListDate { get; set; }
        public bool IsDefault { get; set; }
        public long LobId { get; set; }
        public long SeriesId { get; set; }
        public string Code { get; set; }
        public int StatusId { get; set; }
        public string RemoteId { get; set; }
        /// <summary>
        /// Inside this namespace, C# resolves PriceValue and CustomPrice to the request types
        /// declared here before it looks at the Infos using directive. So valuelist and
        /// custpricelist hold request objects.
        /// </summary>
        public List<PriceValue> valuelist { get; set; }
        public List<CustomPrice> custpricelist { get; set; }
        public decimal AveragePrice { get; set; }
        public string Description { get; set; }
        public long InstalledAppId { get; set; }
        /// <summary>
        /// These two collections are written with full names so that they hold the Infos read types
        /// instead.
        /// </summary>
        public IEnumerable<Galmelio.Transact.PriceLists.Infos.PriceValue> PriceValues { get; set; }
        public IEnumerable<Galmelio.Transact.PriceLists.Infos.CustomPrice> CustomPrices { get; set; }

        /// <summary>
        /// DocTypeName, DocTypeGroupName and IsCustom return constants.
        /// </summary>
        public string DocTypeName { get { return "PriceList"; } }

        public string DocTypeGroupName { get { return "GalmelioPriceList"; } }

        public bool IsCustom { get { return false; } }
        #endregion

        #region Constructors
        #endregion
    }
}
