/*
 * Posts one fixed invoice object to VoucherBusyProvider's SaveVoucherToBusyAsync route with isSave
 * false and reads back the voucher XML it builds under HeaderCollection.VchXML. Invoice(type)
 * differs only in InvoiceTypeName, so each test sets the voucher type and the request flags
 * SInvoice, isStock and IsSameState.
 */
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Integrations
{
    /// <summary>VoucherBusyProvider through the host: the Busy sales voucher built for one invoice.</summary>
    [Collection("host")]
    public class BusyVoucherTests
    {
        private readonly HostFixture _host;

        public BusyVoucherTests(HostFixture host) { _host = host; }

        /// <summary>
        /// One line of 3 at 10 gives RowAmount 30. The party ledger is -36, which is 30 + 3 + 3 for
        /// the two tax ledgers at rate 9. The ampersand in the party name checks XML escaping.
        /// </summary>
        private static object Invoice(string type) => new
        {
            InvoiceTypeName = type, VoucherTypeName = "Main", VoucherNumber = "INV#7", VoucherDate = "2026-03-05T00:00:00",
            PartyLedgerName = "Acme & Co", Narration = "n", RefNo = "R1", RefDate = "2026-03-01T00:00:00", StageStatusName = "Approved",
            BranchName = "Head Office", Dcbranchname = "Depot",
            InventoryEntries = new[]
            {
                new { Sku = "SKU-1", StockItemName = "Bolt", Rate = 10, Quantity = 3, PackSize = 1, PackCount = 1, Discount = 0, DiscountPercent = 0, DiscountAmount = 0, RowAmount = 30, IsItemWiseTax = false }
            },
            LedgerEntries = new[]
            {
                new { LedgerName = "Acme & Co", Amount = -36, IsPartyLedger = "Yes", TaxRate = 0 },
                new { LedgerName = "CGST", Amount = 3, IsPartyLedger = "No", TaxRate = 9 },
                new { LedgerName = "SGST", Amount = 3, IsPartyLedger = "No", TaxRate = 9 }
            }
        };

        [Fact]
        public async Task SalesVoucher_LocalWithItemsAndTaxSundries()
        {
            // The sales case is local (IsSameState true) and stock-bearing (isStock true), with
            // SInvoice false.
            var result = await _host.PostAsync("/provider/VoucherBusyProvider/SaveVoucherToBusyAsync", new
            {
                data = Invoice("Sales"), Url = "http://127.0.0.1:1", VchTypes = 1, isSave = false, RemotePkColumn = "", SInvoice = false, isStock = true, unitConversion = "", IsSameState = true
            });

            var xml = (string)result["Result"]["HeaderCollection"]["VchXML"];
            // The date is written day-month-year and the party name escaped to &amp;; MasterName2
            // here is Dcbranchname, not BranchName.
            Assert.StartsWith("<Sale><VchSeriesName>Main</VchSeriesName><Date>05-03-2026</Date><VchType>9</VchType><VchNo>INV#7</VchNo><STPTName>L/GST-MultiRate</STPTName><MasterName1>Acme &amp; Co</MasterName1><MasterName2>Depot</MasterName2>", xml);
            // ItemName is taken from Sku, not from StockItemName.
            Assert.Contains("<ItemDetail><Date>05-03-2026</Date><VchType>9</VchType><VchNo>INV#7</VchNo><SrNo>1</SrNo><ItemName>SKU-1</ItemName>", xml);
            Assert.Contains("<MC>Depot</MC></ItemDetail>", xml);
            // Each tax ledger becomes a bill sundry, with TaxRate as PercentVal and Amount as Amt.
            Assert.Contains("<BillSundries><BSDetail><Date>05-03-2026</Date><VchType>9</VchType><VchNo>INV#7</VchNo><SrNo>1</SrNo><BSName>CGST</BSName><PercentVal>9</PercentVal><Amt>3</Amt></BSDetail>", xml);
            // The ledger marked IsPartyLedger "Yes" is the voucher party and never a sundry.
            Assert.DoesNotContain("<BSName>Acme", xml);
            // With RemotePkColumn empty, RemotePkId is the voucher tag and the key column name
            // followed by a comma.
            Assert.Equal("Sale|VchNo,", (string)result["Result"]["RemotePkId"]);
        }

        [Fact]
        public async Task PurchaseVoucher_InterstateCarriesTheSupplierInvoice()
        {
            // Purchase, interstate (IsSameState false), with SInvoice true and isStock false.
            var result = await _host.PostAsync("/provider/VoucherBusyProvider/SaveVoucherToBusyAsync", new
            {
                data = Invoice("Purchase"), Url = "http://127.0.0.1:1", VchTypes = 1, isSave = false, RemotePkColumn = "", SInvoice = true, isStock = false, unitConversion = "", IsSameState = false
            });

            var xml = (string)result["Result"]["HeaderCollection"]["VchXML"];
            Assert.Contains("<VchType>2</VchType>", xml);
            // IsSameState false switches the sale/purchase type name from the local "L/" form to
            // "I/".
            Assert.Contains("<STPTName>I/GST-MultiRate</STPTName>", xml);
            // Unlike the sales case, MasterName2 here is BranchName.
            Assert.Contains("<MasterName2>Head Office</MasterName2>", xml);
            // OFInfo carries the supplier's RefNo and RefDate, with the date in day-month-year
            // form.
            Assert.Contains("<OFInfo><OF1>R1</OF1><OF2>01-03-2026</OF2></OFInfo>", xml);
        }
    }
}
