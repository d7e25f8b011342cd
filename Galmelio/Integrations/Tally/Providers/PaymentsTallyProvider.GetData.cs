/*
 * Reads a Tally XML voucher export and turns each voucher that passes the filters into a flat
 * dictionary row, returning all rows as one JSON array string. The XML is either fetched from a
 * configured URL or taken directly from the posted data. Include and exclude voucher-type lists
 * from the service settings decide which vouchers are kept, and vouchers with a destination godown
 * or without a party ledger name are dropped. The party ledger name is matched to a contact.
 * Ledger entries are parsed with their bill and bank allocations, produce payment entries from
 * bank data, and are split into wallets and dues by the sign of the amount.
 */
using Unibase.Platform.Data;
using System;
using System.Threading.Tasks;
using System.Xml;
using Galmelio.Integrations.Tally.Helpers;
using System.Collections.Generic;
using System.Text.Json;
using Unibase.Platform.Integrations.Providers;
using System.Globalization;
using System.Linq;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Galmelio.Transact.Payments.Infos;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Galmelio.Transact.Payments.Enums;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Enums;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class PaymentsTallyProvider : IIntegrationProvider
    {
        /// <summary>
        /// Provider settings (pSettings) supply the source URL, while service settings (settings)
        /// supply ISXML and the voucher-type filters. The result is typed as object but is always
        /// the string produced by JsonSerializer.Serialize, and it is "[]" when no voucher
        /// qualifies.
        /// </summary>
        public async Task<object> GetData(SelectRequest selectRequest, dynamic postData,
            List<ProviderSetting> pSettings, bool dryRun, List<ServiceSetting> settings, bool? isTest = false)
        {
            var data = "";

            // A missing ISXML setting gives null, which Convert.ToBoolean turns into false, so by
            // default the export is fetched from the URL.
            var ISXML = Convert.ToBoolean((from s in settings where s.SettingName == "ISXML" select s.SettingValue).FirstOrDefault());

            // When ISXML is true nothing is fetched: the post data already carries the export.
            if (!ISXML)
            {
                // The URL is the first provider setting whose SettingTypeId equals
                // ProviderSettings.Url; any later settings of that type are ignored.
                var settingObj = (from s in pSettings where s.SettingTypeId == (int)Unibase.Platform.Integrations.Enums.ProviderSettings.Url select s.SettingValue).FirstOrDefault(); 

                // The fetched response is handed straight to LoadXml below, so it must be the raw
                // XML envelope text.
                data = await Helper.GetDataAsync(postData, settingObj);
            }
            else
                data = Convert.ToString(postData);

            var doc = new XmlDocument();
            // LoadXml throws XmlException on text that is not well-formed XML, so an empty or
            // non-XML response stops the whole call before any voucher is read.
            doc.LoadXml(data);

            List<Voucher> dataLIst = new();
            // Holds one dictionary per accepted voucher; this list is what gets serialized at the
            // end.
            List<Dictionary<string, object>> voucherList = new();

            var serviceSettings = settings;
            // Both lists are pipe-separated, so "Payment|Receipt" becomes two names that are later
            // compared exactly and case-sensitively with VOUCHERTYPENAME.
            var voucherType = serviceSettings.Where(s => s.SettingName == "INCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
            var excludeVoucherType = serviceSettings.Where(s => s.SettingName == "EXCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
            var isInvoice = serviceSettings.Where(s => s.SettingName == "ISINVOICE").Select(s => s.SettingValue).FirstOrDefault();

            string[]? hshVchType = null;
            string[]? excludeHvhType = null;
            if (!string.IsNullOrEmpty(voucherType))
            {
                hshVchType = voucherType.Split('|');
            }

            if (!string.IsNullOrEmpty(excludeVoucherType))
            {
                excludeHvhType = excludeVoucherType.Split('|');
            }
            // Resolved once before the loop and reused for every party lookup.
            IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();

            // Only VOUCHER elements at exactly this absolute path are processed, and vouchers
            // nested anywhere else are not seen.
            var vouchers = doc.SelectNodes("/ENVELOPE/BODY/DATA/TALLYMESSAGE/VOUCHER");
            foreach (XmlNode item in vouchers)
            {
                Dictionary<string, object> row = new();
                // Deserializes the whole voucher element first. Fields not assigned below, such as
                // PartyLedgerName, VoucherId and PaymentTypeId, keep whatever this parse produced.
                var obj = XmlHelper.ParseXML<Voucher>(item.OuterXml);

                var tNode = item.SelectSingleNode("DESTINATIONGODOWN");
                // Vouchers that carry a non-empty DESTINATIONGODOWN are skipped entirely, and only
                // the rest go through type filtering.
                if (tNode == null || string.IsNullOrEmpty(tNode.InnerText))
                {
                    tNode = item.SelectSingleNode("VOUCHERTYPENAME");
                    string voucherTypeName = tNode.InnerText;
                    bool isHsh = false;
                    bool isExcludeHsh = false;
                    // With no include list every type is accepted. For example, an include list of
                    // null and an exclude list of "Journal" keeps a "Payment" voucher but drops a
                    // "Journal" one.
                    if (hshVchType != null)
                    {
                        isHsh = hshVchType.Contains(voucherTypeName);
                    }
                    else
                    {
                        isHsh = true;
                    }
                    // Exclusion wins over inclusion: a type named in both lists makes isExcludeHsh
                    // true, so the voucher is dropped.
                    if (excludeHvhType != null)
                    {
                        isExcludeHsh = excludeHvhType.Contains(voucherTypeName);
                    }
                    else
                    {
                        isExcludeHsh = false;
                    }
                    if (isHsh && !isExcludeHsh)
                    {
                        tNode = item.SelectSingleNode("PARTYLEDGERNAME");
                        // A voucher without a non-empty PARTYLEDGERNAME is skipped by the continue
                        // below and never reaches voucherList.
                        if (tNode != null && !string.IsNullOrEmpty(tNode.InnerText))
                        {
                            // On a contact match only ContactId is set and PartyName keeps its
                            // parsed value. Without a match, PartyName comes from PARTYNAME, or
                            // falls back to the parsed PartyLedgerName when PARTYNAME is empty.
                            var response = await contactManager.GetContactByUserNameAsync(selectRequest, tNode.InnerText);
                            if (response.Result != null) obj.ContactId = response.Result.ContactId;
                            else
                            {
                                tNode = item.SelectSingleNode("PARTYNAME");
                                if (!string.IsNullOrEmpty(tNode.InnerText))
                                {
                                    obj.PartyName = tNode.InnerText;
                                }
                                else obj.PartyName = obj.PartyLedgerName;
                            }
                        }
                        else
                        {
                            continue;
                        }
                        tNode = item.SelectSingleNode("@OBJVIEW");
                        var objVw = tNode.InnerText;
                        tNode = item.SelectSingleNode("COSTCENTRENAME");
                        obj.CostCenter = tNode.InnerText;
                        tNode = item.SelectSingleNode("CLASSNAME");
                        obj.ClassName = tNode.InnerText;
                        tNode = item.SelectSingleNode("DATE");
                        // DATE must be exactly eight digits in year-month-day order. Any other
                        // form makes ParseExact throw FormatException.
                        obj.VoucherDate = DateTime.ParseExact(tNode.InnerText, "yyyyMMdd",
                                                          CultureInfo.InvariantCulture, DateTimeStyles.None);
                        tNode = item.SelectSingleNode("VOUCHERNUMBER");
                        obj.VoucherNumber = tNode.InnerText;
                        obj.VoucherTypeName = voucherTypeName;
                        tNode = item.SelectSingleNode("ADDRESS.LIST");
                        if (tNode != null)
                        {
                            var nodeChildItems = tNode.ChildNodes;
                            obj.BillingAddress = new Address
                            {
                                CityName = nodeChildItems[0].InnerText,
                                Addressline1 = nodeChildItems[4] != null ? nodeChildItems[4].InnerText : "",
                                Addressline2 = nodeChildItems[5] != null ? nodeChildItems[5].InnerText : "",
                            };
                            obj.BillingAddressName = nodeChildItems[0].InnerText;
                        }
                        else
                        {
                            // An empty Address is used instead of leaving the property unset when
                            // the voucher has no ADDRESS.LIST.
                            obj.BillingAddress = new Address();
                        }
                        tNode = item.SelectSingleNode("BASICBUYERADDRESS.LIST");
                        if (tNode != null)
                        {
                            var nodeChildItems = tNode.ChildNodes;
                            // Uses the same positional layout as the billing address, applied to
                            // BASICBUYERADDRESS.LIST.
                            obj.ShipAddress = new Address
                            {
                                Addressline1 = nodeChildItems[4] != null ? nodeChildItems[4].InnerText : "",
                                Addressline2 = nodeChildItems[5] != null ? nodeChildItems[5].InnerText : "",
                                CityName = nodeChildItems[0].InnerText,
                            };
                            obj.ShippingAddressName = nodeChildItems[0].InnerText;
                        }
                        else
                        {
                            obj.ShipAddress = new Address();
                        }
                        // NARRATION, GUID and REFERENCE are optional. When one is missing, the
                        // corresponding property keeps its parsed value.
                        tNode = item.SelectSingleNode("NARRATION");
                        if (tNode != null)
                        {
                            obj.Narration = tNode.InnerText;
                        }
                        tNode = item.SelectSingleNode("GUID");
                        if (tNode != null)
                        {
                            obj.VersionId = tNode.InnerText;
                        }
                        tNode = item.SelectSingleNode("REFERENCE");
                        if (tNode != null)
                        {
                            obj.RefNo = tNode.InnerText;
                        }

                        var entries = item.SelectNodes("LEDGERENTRIES.LIST");

                        // ALLLEDGERENTRIES.LIST is read only when the voucher has no
                        // LEDGERENTRIES.LIST nodes at all, so the two sets are never combined.
                        if (entries.Count == 0) entries = item.SelectNodes("ALLLEDGERENTRIES.LIST");

                        // These collections are created fresh for each voucher and end up in that
                        // voucher's row.
                        var ledgerEntries = new List<LedgerEntry>();
                        List<Dictionary<string, object>> paymentEntries = new();
                        List<LedgerEntry> walletEntries = new();
                        List<LedgerEntry> dues=new();

                        if (entries.Count > 0)
                        {
                            foreach (XmlNode entry in entries)
                            {
                                var ledgerEntry = new LedgerEntry();
                                tNode = entry.SelectSingleNode("LEDGERNAME");
                                ledgerEntry.LedgerName = tNode.InnerText;
                                tNode = entry.SelectSingleNode("AMOUNT");
                                // decimal.Parse uses the current culture, so the amount text must
                                // match its number format. The sign of this amount later decides
                                // wallet versus due.
                                ledgerEntry.Amount = decimal.Parse(tNode.InnerText);
                                tNode = entry.SelectSingleNode("ISPARTYLEDGER");
                                // Any text other than YES, in any letter case, gives false.
                                // IsDeemedPositive is kept as the string "true" or "false", not as
                                // a bool.
                                ledgerEntry.IsPartyLedger = tNode.InnerText.ToUpper() == "YES" ? true : false;
                                tNode = entry.SelectSingleNode("ISDEEMEDPOSITIVE");
                                ledgerEntry.IsDeemedPositive = tNode.InnerText.ToUpper() == "YES" ? "true" : "false";

                                 var   billNodes = entry.SelectNodes("BILLALLOCATIONS.LIST");
                                var   billAllocations = new List<BillAllocation>();
                                if (billNodes.Count > 0)
                                {
                                    foreach (XmlNode bill in billNodes)
                                    {
                                        var billallocate = new BillAllocation();

                                        tNode = bill.SelectSingleNode("NAME");
                                        // A bill allocation without a NAME node is ignored and not
                                        // added.
                                        if (tNode != null)
                                        {
                                            billallocate.Name = tNode.InnerText;
                                            tNode = bill.SelectSingleNode("BILLTYPE");
                                            // Spaces are stripped from the bill type, so "New Ref"
                                            // becomes "NewRef".
                                            billallocate.BillType = tNode.InnerText.Replace(" ", "");
                                            tNode = bill.SelectSingleNode("TDSDEDUCTEEISSPECIALRATE");
                                            tNode = bill.SelectSingleNode("AMOUNT");
                                            billallocate.Amount = decimal.Parse(tNode.InnerText);
                                            billAllocations.Add(billallocate);
                                        }
                                    }
                                    // BillAllocations is assigned only when the entry has at least
                                    // one BILLALLOCATIONS.LIST node, otherwise it keeps the
                                    // LedgerEntry default.
                                    ledgerEntry.BillAllocations = billAllocations;
                                }

                                var   bankNodes = entry.SelectNodes("BANKALLOCATIONS.LIST");
                                var   bankAllocations = new List<BankAllocation>();
                                if (bankNodes.Count > 0)
                                {
                                    foreach (XmlNode bank in bankNodes)
                                    {
                                        var LINE = new BankAllocation();
                                        tNode = bank.SelectSingleNode("NAME");
                                        if (tNode != null)
                                        {
                                            LINE.Name = tNode.InnerText;
                                            tNode = bank.SelectSingleNode("BANKERDATE");
                                            // A missing BANKERDATE falls back to this fixed
                                            // default text so that ParseExact always gets an
                                            // eight-digit value.
                                            var BANKDT = "19000101";
                                            if (tNode != null)
                                                BANKDT = tNode.InnerText;
                                            LINE.BankerDate = DateTime.ParseExact(BANKDT, "yyyyMMdd",
                                                                              CultureInfo.InvariantCulture, DateTimeStyles.None);
                                            tNode = bank.SelectSingleNode("BANKPARTYNAME");
                                            LINE.BankPartyName = tNode.InnerText;
                                            tNode = bank.SelectSingleNode("BANKNAME");
                                            LINE.BankName = tNode.InnerText;
                                            tNode = bank.SelectSingleNode("AMOUNT");
                                            LINE.Amount = decimal.Parse(tNode.InnerText);
                                            tNode = bank.SelectSingleNode("TRANSACTIONTYPE");
                                            LINE.PaymentMode = tNode.InnerText;
                                            // Tally transaction types are mapped to PaymentMode
                                            // names: "Card" becomes Cards, and both "e-Fund
                                            // Transfer" and "Inter Bank Transfer" become
                                            // FundTransfer. Any other text is kept unchanged.
                                            if (LINE.PaymentMode == "Card") LINE.PaymentMode = PaymentMode.Cards.ToString();
                                            else if (LINE.PaymentMode == "e-Fund Transfer") LINE.PaymentMode = PaymentMode.FundTransfer.ToString();
                                            else if (LINE.PaymentMode == "Inter Bank Transfer") LINE.PaymentMode = PaymentMode.FundTransfer.ToString();
                                            else LINE.PaymentMode = tNode.InnerText;
                                            tNode = bank.SelectSingleNode("INSTRUMENTNUMBER");
                                            LINE.InstrumentNumber = tNode.InnerText;
                                            tNode = bank.SelectSingleNode("INSTRUMENTDATE");
                                            var INSTDT = tNode.InnerText;
                                            // INSTRUMENTDATE has no default, unlike the banker
                                            // date, and must also be in the eight-digit
                                            // year-month-day form.
                                            LINE.InstrumentDate = DateTime.ParseExact(INSTDT, "yyyyMMdd",
                                                                                  CultureInfo.InvariantCulture, DateTimeStyles.None);

                                            bankAllocations.Add(LINE);
                                        }
                                    }
                                    ledgerEntry.BankAllocations = bankAllocations;
                                    // Only the first bank allocation feeds the payment entry. An
                                    // entry with two bank allocations yields one payment entry,
                                    // and the second allocation stays only in BankAllocations.
                                    if (ledgerEntry.BankAllocations.Count>0) {
                                        // The key names here form the shape of each payment entry
                                        // in the JSON output. BankBranch is always written as an
                                        // empty string.
                                        Dictionary<string, object>paymentEntry=new() {
                                            {"BankerDate",ledgerEntry.BankAllocations[0].BankerDate},
                                            {"BankerPartyName",ledgerEntry.BankAllocations[0].BankPartyName},
                                            {"BankName",ledgerEntry.BankAllocations[0].BankName},
                                            {"TransactionType",ledgerEntry.BankAllocations[0].TransactionType},
                                            {"PaymentModeName",ledgerEntry.BankAllocations[0].PaymentMode},
                                            {"InstrumentNo",ledgerEntry.BankAllocations[0].InstrumentNumber},
                                            {"InstrumentDate",ledgerEntry.BankAllocations[0].InstrumentDate},
                                            {"RefNo",ledgerEntry.RefNo},
                                            {"Date",ledgerEntry.BankAllocations[0].Date},
                                            {"Amount",ledgerEntry.BankAllocations[0].Amount},
                                            {"PaymentFavouring",ledgerEntry.BankAllocations[0].PaymentFavouring},
                                                {"UniqueRefNo",ledgerEntry.BankAllocations[0].UniqueReferenceNo},
                                                {"LedgerName",ledgerEntry.LedgerName},
                                                {"BankBranch",""},
                                        };
                                        paymentEntries.Add(paymentEntry);
                                    }
                                }
                                // Every entry goes into ledgerEntries, and each one also lands in
                                // exactly one of wallets or dues.
                                ledgerEntries.Add(ledgerEntry);
                                // Zero counts as a wallet entry. For example, 0 and 1500 go to
                                // Wallets, while -1500 goes to Dues.
                                if (ledgerEntry.Amount>=0)
                                {
                                    walletEntries.Add(ledgerEntry);
                                }
                                else
                                {
                                    dues.Add(ledgerEntry);
                                }
                            }
                            // LedgerEntries is assigned only when entries existed, but the row
                            // below does not include it; only the derived lists are exported.
                            obj.LedgerEntries = ledgerEntries;
                        }
                        // These keys are the output contract for each voucher row. Values not set
                        // in this method keep their values from the XML parse or the Voucher
                        // defaults.
                        row["VoucherDate"] = obj.VoucherDate;
                        row["VoucherId"] = obj.VoucherId;
                        row["VersionId"] = obj.VersionId;
                        row["VoucherNumber"] = obj.VoucherNumber;
                        row["RefDate"] = obj.RefDate;
                        row["PartyName"] = obj.PartyName;
                        row["PartyLedgerName"] = obj.PartyLedgerName;
                        row["VoucherTypeName"] = obj.VoucherTypeName;
                        row["RefNo"] = obj.RefNo;
                        row["CostCenter"] = obj.CostCenter;
                        row["BranchName"] = obj.BranchName;
                        row["Narration"] = obj.Narration;
                        row["InvoiceTypeId"] = obj.InvoiceTypeId;
                        row["OrgContactId"] = obj.OrgContactId;
                        row["ContactId"] = obj.ContactId;
                        row["OrganizationId"] = obj.OrganizationId;
                        row["PaymentTypeId"] = obj.PaymentTypeId;
                        row["PaymentEntries"] = paymentEntries;
                        // Wallets and Dues hold LedgerEntry objects, so the serializer writes them
                        // with their allocation lists included.
                        row["Wallets"] = walletEntries;
                        row["Dues"] = dues;
                        voucherList.Add(row);
                    }
                }
            }

            // Serialized with default JsonSerializer options, so property names keep their
            // dictionary keys and casing as written.
            return JsonSerializer.Serialize(voucherList);
        }
    }
}
