/*
 * Builds a Busy-style XML fragment for a credit or debit note by concatenating escaped values from
 * a dynamic voucher object, without an enclosing root element. The data is round-tripped through
 * JSON into a dictionary only to test whether a LedgerEntries key exists; every other value is
 * read directly off the dynamic object. Only the first ledger entry produces account lines: two
 * AccDetail rows with the same amount and opposite AmountType codes, the entry's ledger against a
 * fixed Credit Note or Debit Note account. That entry's bill allocations become pending bill
 * references when it is flagged as the party ledger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Objects;

using Unibase.Core.Helpers;

using System.Xml.Serialization;

using System.Collections;
using Unibase.Helpers.LogHelper;
using System.Net.Http;
using System.Text.Json;
using Galmelio.Transact.Integrations.Infos;



namespace Galmelio.Integrations.Busy.Providers
{
    public partial class VoucherBusyProvider : IIntegrationProvider
    {

        public string ToCrAndDrNoteBusyXmlString(dynamic data, string SeriesName)
        {
            var s = JsonSerializer.Serialize(data);


            var JsonValue = JsonHelper.DeserializeJson(s, typeof(IDictionary<string, dynamic>)) as IDictionary<string, dynamic>;

            // When InvoiceTypeName is neither value, type stays empty, the VchType elements come
            // out empty and neither AccDetail branch below runs.
            string type = "";

            if (data.InvoiceTypeName == "Credit Note") type = "18";
            else if(data.InvoiceTypeName =="Debit Note") type = "17";

            string d1 = ("<VchSeriesName>" + EscapeXml(SeriesName) + "</VchSeriesName><Date>" + data.VoucherDate.ToString( "dd-MM-yyyy") + "</Date><VchType>"+ type +"</VchType>" + "<VchNo>" +EscapeXml(data.VoucherNumber) + "</VchNo><MasterName1>"+ EscapeXml(data.PartyLedgerName) + "</MasterName1><TranCurName>Rs.</TranCurName>");
            d1 += "<VchOtherInfoDetails><Narration1>" + EscapeXml(data.Narration) + "</Narration1><OFInfo><OF1>" + EscapeXml(data.RefNo) + "</OF1></OFInfo></VchOtherInfoDetails>";
            // A Void stage status marks the voucher as cancelled in the output.
            if (data.StageStatusName== "Void")
            {
                d1 += ("<Cancelled>True</Cancelled>");
            }
            // The key check comes first because reading a member that a dynamic object lacks fails
            // at run time.
            if (JsonValue.ContainsKey("LedgerEntries"))
            {
                if (data.LedgerEntries.Count > 0)
                {
                    var EntriesAll = new List<LedgerEntry>();
                    var AllocationsAll = new List<BillAllocation> { };
                    EntriesAll = data.LedgerEntries;


                    // Only the first entry's flag is read; the Count check above means the list is
                    // never empty here.
                    bool IsPartyLedger = EntriesAll.Select(x => (x.IsPartyLedger == "Yes")).FirstOrDefault();


                    var i = 0;

                    var LedgerEntries = data.LedgerEntries[0];
                    d1 += "<AccEntries>";

                    i++;
                    AllocationsAll = LedgerEntries.BillAllocations;

                    // The entry's ledger gets AmountType 2 and the fixed Credit Note account gets
                    // 1. The amount keeps its sign here, unlike the debit note branch.
                    if (data.InvoiceTypeName == "Credit Note")
                    {
                        d1 += ("<AccDetail><Date>" + data.VoucherDate.ToString("dd-MM-yyyy") + "</Date><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber) + "</VchNo><SrNo>"+1+"</SrNo>" + "<AccountName>" + EscapeXml(LedgerEntries.LedgerName) + "</AccountName><AmountType>" + 2  + "</AmountType><AmtMainCur>" + LedgerEntries.Amount + "</AmtMainCur><tmpGroupName>" + EscapeXml(LedgerEntries.LedgerGroupName) + "</tmpGroupName></AccDetail>");



                        d1 += ("<AccDetail><Date>" + data.VoucherDate.ToString("dd-MM-yyyy") + "</Date><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber) + "</VchNo><SrNo>"+2+"</SrNo>" + "<AccountName>Credit Note</AccountName><AmountType>" + 1 + "</AmountType><AmtMainCur>" + LedgerEntries.Amount + "</AmtMainCur><tmpGroupName>" + EscapeXml(LedgerEntries.LedgerGroupName) + "</tmpGroupName></AccDetail>");


                    }
                    if (data.InvoiceTypeName == "Debit Note")
                    {
                        // The absolute value is written back onto the entry object, so both rows
                        // carry it, e.g. -250 becomes 250.
                        LedgerEntries.Amount = Math.Abs(LedgerEntries.Amount);

                        // Debit notes reverse the codes: the entry's ledger gets AmountType 1 and
                        // the fixed Debit Note account gets 2.
                        d1 += ("<AccDetail><Date>" + data.VoucherDate.ToString("dd-MM-yyyy") + "</Date><VchType>" + type + "</VchType>" + "<VchNo>" + EscapeXml(data.VoucherNumber) +"</VchNo><SrNo>"+1+"</SrNo>" + "<AccountName>" + EscapeXml(LedgerEntries.LedgerName) + "</AccountName><AmountType>" + 1  + "</AmountType><AmtMainCur>" + LedgerEntries.Amount + "</AmtMainCur><tmpGroupName>" + EscapeXml(LedgerEntries.LedgerGroupName) + "</tmpGroupName></AccDetail>");


                        d1 += ("<AccDetail><Date>" + data.VoucherDate.ToString("dd-MM-yyyy") + "</Date><VchType>" + type + "</VchType>" + "<VchNo>" + EscapeXml(data.VoucherNumber) + "</VchNo><SrNo>" + 2 + "</SrNo>" + "<AccountName>Debit Note</AccountName><AmountType>" + 2 + "</AmountType><AmtMainCur>"
                            + LedgerEntries.Amount + "</AmtMainCur><tmpGroupName>" + EscapeXml(LedgerEntries.LedgerGroupName) + "</tmpGroupName></AccDetail>");

                    }

                    d1 += "</AccEntries>";


                    if (IsPartyLedger)
                    {
                        // With no allocations on the first entry, no PendingBillDetails block is
                        // emitted even for a party ledger.
                        if (AllocationsAll != null)
                        {
                            i = 0;

                            d1 += "<PendingBillDetails><BillDetail><MasterName1>" + EscapeXml(data.PartyLedgerName) + "</MasterName1><TranType>1</TranType>";

                            foreach (BillAllocation baa in AllocationsAll)
                            {
                                // SrNo numbers the bill references from 1 in allocation order.
                                i++;
                                // Each reference uses the voucher date and due date; VchType here
                                // is the voucher type name rather than the numeric code.
                                d1 += "<BillRefs><Method>" + EscapeXml(baa.JournalAllocTypeId) + "</Method><SrNo>" + i + "</SrNo><RefNo>" + EscapeXml(baa.Name) + "</RefNo><Date>" + data.VoucherDate.ToString("dd-MM-yyyy") + "</Date>" +
                                    "<DueDate>" + EscapeXml(data.DueDate) + "</DueDate><Value1>" + baa.Amount + "</Value1><VchType>" + EscapeXml(data.VoucherTypeName) + "</VchType>" +
                                    "</BillRefs>";

                            }
                            d1 += "</BillDetail></PendingBillDetails>";

                        }
                    }

                }
            }
              // The GST summary block is appended whether or not any ledger entries were written.
              d1 += "<VchGstSumAcc><PartyName>" + EscapeXml(data.PartyLedgerName) + "</PartyName><VchType>" + type + "</VchType><VchNo>" + EscapeXml(data.VoucherNumber)
                + "</VchNo><VchDate>" + data.VoucherDate.ToString("dd-MM-yyyy") + "</VchDate>" +
                       "</VchGstSumAcc>";


            d1 += "<tmpTranCurString>Rupees</tmpTranCurString><tmpTranCurSubString>Paisa</tmpTranCurSubString>";

            return d1;
        }

        private static string EscapeXml(object value)
        {
            // SecurityElement.Escape replaces the characters <, >, &, " and ' with entities, so
            // "A&B" becomes "A&amp;B". A null result concatenates as empty text.
            return value == null ? null : System.Security.SecurityElement.Escape(value.ToString());
        }

    }
}
