/*
 * Runs host jobs that call outside services and checks both the host's answer and what the
 * services host at _host.Services recorded. The effect is read back over HTTP or through
 * OutsideServices.Store. Each test seeds the rows its job needs with SqlAsync and IdAsync, posts
 * to a provider, form or action path of the host, and then queries the services host directly.
 * What it confirms is a ledger in an export, a return's status, a booking, a payment's state or a
 * cancelled bill. Random names and GSTINs keep one run's rows apart from rows that other tests of
 * the shared "host" collection leave behind.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Integrations
{
    /// <summary>Jobs that call outside services, answered by their replacements (stubs/OutsideServices,
    /// the mail servers stubs/servers.sh starts).</summary>
    [Collection("host")]
    public class OutsideServicesTests
    {
        private readonly HostFixture _host;

        public OutsideServicesTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Posts a JSON body straight to the services host, bypassing the app host. When the status
        /// is not a success, the test fails with the path and the reply text. A refusal that a
        /// service gives inside a successful reply still comes back for the caller to check.
        /// </summary>
        private async Task<JToken> ServiceAsync(string path, string body)
        {
            var reply = await _host.Services.PostAsync(path, new StringContent(body, Encoding.UTF8, "application/json"));
            var text = await reply.Content.ReadAsStringAsync();
            Assert.True(reply.IsSuccessStatusCode, path + ": " + text);
            // A reply starting with "<" is XML, such as the /tally export, and is wrapped whole as
            // a string value. Anything else goes to JToken.Parse, so a body that is neither XML
            // nor JSON throws here.
            return text.StartsWith("<") ? new JValue(text) : JToken.Parse(text);
        }

        [Fact]
        public async Task MailboxList_shows_the_local_mailbox_folders()
        {
            // The credentials go to the mail server data provider, and its result is read as an
            // array of folder names. Only INBOX and Sent must be present, so extra folders do not
            // fail the test.
            var result = await _host.PostAsync("/provider/MailServerDataListProvider/GetData", new { parameters = new { username = "galmelio", password = "galmelio" } });
            var folders = ((JArray)result).Select(f => (string)f).ToList();
            Assert.Contains("INBOX", folders);
            Assert.Contains("Sent", folders);
        }

        [Fact]
        public async Task LedgerExport_is_answered_by_the_Tally_stand_in_which_keeps_the_ledger()
        {
            // An eight-hex-character suffix makes the ledger name unique per run, so a ledger left
            // from an earlier run cannot satisfy the export check below.
            var name = "Ledger " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // With ISXML false and the ledger row passed as json, the job is expected to save the
            // ledger at the service rather than return envelopes. The setting of type 32 gives the
            // service address, here the services host's /tally path. The wide date range keeps the
            // sync window open.
            var body = new
            {
                settings = new object[] { new { SettingName = "ISXML", SettingValue = "false" } },
                pSettings = new[] { new { SettingTypeId = 32, SettingValue = _host.Services.BaseAddress + "tally" } },
                lastSyncDate = "2000-01-01T00:00:00",
                toDate = "2100-01-01T00:00:00",
                dataApiLogId = "1",
                serviceIntegratorId = 1,
                json = JArray.FromObject(new[] { new { LedgerId = 1, LedgerName = name, GroupName = "Sundry Debtors", VersionGuid = Guid.NewGuid().ToString() } }).ToString(),
                isToDate = false
            };
            var result = await _host.PostAsync("/provider/LedgerTallyProvider/ExecuteRequestAsync", body);
            // The name already starts with "Ledger ". For a name "Ledger 1a2b3c4d", the expected
            // result is therefore "Ledger Ledger 1a2b3c4d Saved".
            Assert.Equal("Ledger " + name + " Saved", (string)result["Result"]);

            // An export request envelope for ledgers goes to the same /tally path. Its XML reply
            // comes back wrapped by ServiceAsync and is cast to one string for the search.
            var export = (string)await ServiceAsync("/tally", "<ENVELOPE><HEADER><TALLYREQUEST>Export</TALLYREQUEST><ID>LEDGER</ID></HEADER></ENVELOPE>");
            Assert.Contains("NAME=\"" + name + "\"", export);
        }

        [Fact]
        public async Task GstReturnSave_gives_a_reference_whose_status_call_answers()
        {
            // Fifteen characters: "29", ten upper-cased hex characters, then "1Z5", unique per
            // run. The leading "29" is what the stored return's state_cd is compared with later.
            var gstin = "29" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant() + "1Z5";
            // The GSTIN row with its GST user name must exist before FilingAsync, which is given
            // the same GSTIN.
            await SqlAsync("insert into galmeliocrm_gstindetails (gstinno, gstusername, tenantid) values (@g, 'acme_gst', 1)", ("g", gstin));
            // The tuple is used as the filing job's id, the stage id a saved filing ends in, and
            // the OTP the portal issued.
            var (filing, saved, otp) = await GstReturnTests.FilingAsync(_host, gstin);
            // draft is the filing's stage before any save; the refused save below must leave it
            // unchanged.
            var draft = await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing));

            // A code other than the one the portal issued: the portal refuses and the filing job stays where it was.
            var refused = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = gstin, RtPeriod = "042024", Otp = otp == "000000" ? "111111" : "000000", GSTIntegratorId = filing, FromDate = "2024-04-01", ToDate = "2024-04-30", InvoiceTypeId = 1, TaxClassificationData = new object[0]
            });
            // The refusal's code and message are checked as the host passes them on, and the stage
            // re-read right after must still equal draft.
            Assert.Equal("RET11402", (string)refused["Code"]);
            Assert.Equal("Invalid OTP", (string)refused["Message"]);
            Assert.Equal(draft, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));

            var result = await _host.PostAsync("/action/galmelio/integrations/gst/savegstrtogstportal", new
            {
                GstNo = gstin, RtPeriod = "042024", Otp = otp, GSTIntegratorId = filing, FromDate = "2024-04-01", ToDate = "2024-04-30", InvoiceTypeId = 1, TaxClassificationData = new object[0]
            });
            // With the issued OTP, the filing moves to the saved stage. The service's store keeps
            // the return under the key GSTIN, "|", period, as in "29...1Z5|042024", and its
            // state_cd must be "29".
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(saved, await IdAsync("select stageid from galmeliotransact_gstintegrators where gstintegratorid = @f", ("f", filing)));
            Assert.Equal("29", (string)OutsideServices.Store.Find("gstreturn", gstin + "|042024")["state_cd"]);

            // The status call goes straight to the services host with the same GSTIN and period.
            // Status "P" and a non-empty reference_id show that the saved return can be looked up.
            var status = await ServiceAsync("/gst_retstatus", new JObject { ["gstno"] = gstin, ["returnperiod"] = "042024" }.ToString());
            Assert.Equal("P", (string)status["status_cd"]);
            Assert.False(string.IsNullOrEmpty((string)status["reference_id"]));
        }
    
        [Fact]
        public async Task MeetingSave_books_a_conference_that_reads_back()
        {
            await AppAsync("Galmelio_Platform_Communication_Meetings_App_Meetings", "galmeliocommunications_meetings");
            // The meeting's key is chosen up front, so the booking can be read back at
            // /conference/{meeting} with the same id.
            var meeting = NewId();
            await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.MeetingPostActionProvider", new
            {
                defaultPKValue = 0,
                requestObject = new
                {
                    DocParameters = new[]
                    {
                        new
                        {
                            // The document row names its primary key column and that key's .NET
                            // type, System.Int64, and __Id 0 marks the meeting as new.
                            DocType = "galmeliocommunications_meetings", PrimaryKeyColumn = "meetingid", Pk_DatatypeUniqueKey = "System.Int64",
                            Parameters = new { __Id = 0, meetingid = meeting, versionguid = Guid.NewGuid().ToString(), meetingsubject = "Quarterly review", description = "Figures", startdate = "2026-03-01T10:00:00", enddate = "2026-03-01T11:00:00" }
                        }
                    },
                    RequestObj = new { isconference = "true", iscontrolallowed = "true", ismultiplesharingallowed = "false", isrecordingrequired = "false", isscreensharerequired = "true", isopened = "false" }
                }
            });

            // The provider books the conference without awaiting it: the booking is read back once made.
            HttpResponseMessage booking = null;
            // Polls up to 50 times with a 100 ms pause before each retry, about five seconds at
            // most. The loop stops at the first successful reply; if none comes, the last failed
            // reply is what gets parsed below.
            for (int i = 0; i < 50 && (booking == null || !booking.IsSuccessStatusCode); i++)
            {
                if (i > 0) await Task.Delay(100);
                booking = await _host.Services.GetAsync("/conference/" + meeting);
            }
            var conference = JObject.Parse(await booking.Content.ReadAsStringAsync());
            Assert.Equal("Quarterly review", (string)conference["ConferenceName"]);
            Assert.Equal(7L, (long)conference["Participants"][0]["ParticipantId"]);
            // The join URL ends in the posted meeting id's path, so the booking is keyed by the id
            // given in the form.
            Assert.EndsWith("/conference/" + meeting + "/join", (string)conference["JoinUrl"]);
        }
    
        [Fact]
        public async Task PaymentLink_of_an_order_is_created_and_reads_back_unpaid()
        {
            var name = Guid.NewGuid().ToString("N");
            // The orders app is registered under a name unique to this run. It gets two stages:
            // Draft with no stage index and status from StageStatusAsync(1, "Open"), and Confirmed
            // with index 1 and status from StageStatusAsync(2).
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values (@n, 'galmeliotransact_orders', 1) returning installedappid", ("n", "orders_" + name));
            var status = await StageStatusAsync(1, "Open");
            var draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Draft', @s, 1) returning stageid", ("a", app), ("s", status));
            var confirmed = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Confirmed', @s, 1, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(2)));
            var type = await IdAsync("insert into galmeliotransact_ordertypes (ordertypename) values ('Sales Order') returning ordertypeid");
            var series = await IdAsync("insert into unibase_series (seriesname, tenantid) values ('SO', 1) returning seriesid");
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname) values ('Retail') returning lobid");
            var person = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Sam', 1) returning contactid");
            var org = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Acme', 1) returning contactid");
            var address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname) values (@o, 'Acme HQ') returning contactaddressid", ("o", org));
            // The order starts in Confirmed with total 1000, tax 180 and both discounts 0, and one
            // address fills all four address columns.
            var order = await IdAsync("insert into galmeliotransact_orders (orderno, ordertypeid, seriesid, lobid, salespersonid, stageid, organizationid, shippingaddressid, shipfromaddressid, billingaddressid, billfromaddressid, " +
                "totalamount, taxamount, discountamount, scrapdiscountamount, installedappid, versionguid, tenantid) values ('SO-1', @t, @s, @l, @p, @st, @o, @a, @a, @a, @a, 1000, 180, 0, 0, @app, @g, 1) returning orderid",
                ("t", type), ("s", series), ("l", lob), ("p", person), ("st", confirmed), ("o", org), ("a", address), ("app", app), ("g", Guid.NewGuid().ToString()));
            await AddFormAsync("Galmelio_Extension_Transact_App_SalesOrder_Form_CreatePaymentGateWayTransaction", "galmeliotransact_paymentgatewaytransaction", "paymentgatewaytransactionid");

            // The payment post-action runs on the order with ispaymentintegration set. Once the
            // link is made, the order is expected back in Draft, not Confirmed.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderPaymentPostActionProvider", new { defaultPKValue = order, requestObject = new { RequestObj = new { ispaymentintegration = true } } });
            Assert.Equal("Payment link generated", (string)result["Message"]);
            Assert.Equal(draft, await IdAsync("select stageid from galmeliotransact_orders where orderid = @o", ("o", order)));

            var transaction = await _host.GetAsync("/select/galmelio/transact/orders/getpaymentgatewaytransaction?refid=" + order);
            // 1180 is the order's 1000 total plus its 180 tax, with no discount taken off.
            Assert.Equal(1180m, (decimal)transaction["Result"]["TotalOrderAmount"]);
            Assert.Equal("ACTIVE", (string)transaction["Result"]["OrderStatus"]);
            // The transaction's reference is what the payment link ends in after /pay/. The
            // gateway and the status action below are both queried with this reference, not with
            // the order id.
            var reference = (string)transaction["Result"]["Ref_TransactionId"];
            Assert.EndsWith("/pay/" + reference, (string)transaction["Result"]["PaymentLink"]);

            // The gateway answers the order unpaid: no payment comes of it.
            var details = await ServiceAsync("/welviviapaymentgateway_getwelviviapaymentdetails", new JObject { ["orderid"] = reference }.ToString());
            Assert.Equal("NOT_ATTEMPTED", (string)details[0]["payment_status"]);
            // The orders' updatepaymenttransactionstatus asks the gateway: unpaid, the order is answered as it is, with no invoice raised.
            var unpaid = await _host.PostAsync("/action/galmelio/transact/orders/updatepaymenttransactionstatus?refid=" + reference);
            Assert.Equal("Payment Status Updated Successfully", (string)unpaid["Message"]);
            Assert.Equal(order, (long)unpaid["Result"]["OrderId"]);
            // The count goes through IdAsync, so it compares as a long: no invoice row may exist
            // for the unpaid order.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_invoices where orderid = @o", ("o", order)));
        }
    
        [Fact]
        public async Task EwayBillCancel_finds_the_bill_the_tax_portal_issued()
        {
            // The bill is issued by the tax portal's replacement (generating it through the integrations' provider
            // reads the invoice's print query, whose invoice columns are the invoices' schema).
            var gstin = "29" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant() + "1Z5";
            // fromGstin is a fresh GSTIN, so the bill number the services host issues belongs to
            // this run only.
            var issued = await ServiceAsync("/e-waybill_generateewaybill", new JObject { ["fromGstin"] = gstin, ["docType"] = "INV", ["docNo"] = "INV-1", ["transDistance"] = "120" }.ToString());
            var number = (string)issued["result"]["ewayBillNo"];
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Bengaluru', 1) returning cityid");
            // The GSTIN row carries the e-way bill user name and password. The branch address
            // links that GSTIN row and a city, which ties the bill's branch to those credentials.
            var gst = await IdAsync("insert into galmeliocrm_gstindetails (gstinno, ewbillgspusername, ewbillgsppassword, tenantid) values (@g, 'gsp_user', 'gsp_password', 1) returning gstindetailid", ("g", gstin));
            var branch = await IdAsync("insert into galmeliocrm_contactaddress (addressname, cityid, gstindetailid) values ('Branch', @c, @g) returning contactaddressid", ("c", city), ("g", gst));
            // The bill starts at status 1 with the issued number, cancel reason 2 and a remark.
            // After the cancel provider runs, it must be at status 2 with a cancelled date set.
            var bill = await IdAsync("insert into galmeliotransact_ewaybill (transactiontypeid, branchid, ewaybillno, cancelrsncode, cancelrmrk, statusid, tenantid) values (1, @b, @n, 2, 'Order cancelled', 1, 1) returning ewaybillid",
                ("b", branch), ("n", number));

            var result = await _host.PostAsync("/form/Galmelio.Transact.Integrations.ActionProviders.AdaequareCancelEwayBillActionProvider", new { defaultPKValue = bill, requestObject = new { } });
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(2, Convert.ToInt32(await SqlAsync("select statusid from galmeliotransact_ewaybill where ewaybillid = @b", ("b", bill))));
            Assert.False(string.IsNullOrEmpty((string)await SqlAsync("select cancelled_date from galmeliotransact_ewaybill where ewaybillid = @b", ("b", bill))));

            // The portal keeps it cancelled: a second cancel is refused.
            var again = await ServiceAsync("/e-waybill_e-waybill_cancelewaybill", new JObject { ["ewbNo"] = number, ["cancelRsnCode"] = 2 }.ToString());
            Assert.False((bool)again["success"]);
        }
    }
}
