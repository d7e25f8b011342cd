/*
 * Checks the wallet manager against rows seeded with raw SQL, reading results back through the
 * host's select endpoints or from the manager resolved from the dependency container. Each test
 * creates fresh ids, inserts the contacts, wallets, stages or payout requests it needs, calls one
 * operation and compares the answer with the seeded numbers. Tests in the "host" collection share
 * one fixture instance and xUnit does not run them in parallel with each other.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>Wallets (003): a contact's wallet balance and a stage's payout requests through the host.</summary>
    [Collection("host")]
    public class WalletsTests
    {
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit supplies the shared collection fixture here, and the tests use it to post to the
        /// host.
        /// </summary>
        public WalletsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task WalletAmountIsTheContactsUnconsumedValue()
        {
            var contact = NewId();
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid, statusid) values (@c, 'Acme Traders', 1, 1)", ("c", contact));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid, versionguid, statusid) values (@c, 1, @g, 1)", ("c", contact), ("g", Guid.NewGuid().ToString()));
            // The wallet holds 1000 with 250 consumed, so the expected balance is 1000 − 250 =
            // 750.
            var wallet = await IdAsync("insert into galmeliotransact_wallets (contactid, refguid, walletvalue, consumedvalue, tenantid) values (@c, '0', 1000, 250, 1) returning walletid", ("c", contact));
            var result = await _host.PostAsync($"/select/galmelio/transact/wallets/getwalletamount?contactid={contact}");
            Assert.Equal(750m, (decimal)result["Result"]["WalletValue"]);
            Assert.Equal(wallet, (long)result["Result"]["WalletId"]);
        }

        [Fact]
        public async Task StageWiseDataListsTheStagesPayoutRequests()
        {
            // The stage name seeded here later reappears as a cell of the listed row.
            var stage = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Approved', @ss, 1) returning stageid", ("ss", await StageStatusAsync(2)));
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid, statusid) values ('Ravi Kumar', 1, 1) returning contactid");
            var request = await IdAsync("insert into galmeliotransact_payoutrequest (contactid, stageid, code, redeemvalue, walletvalue, payoutrequestdate, requesttype, createddate, tenantid, statusid) " +
                "values (@c, @s, 'PR-1', 250, 1000, '2026-12-13 13:51:16', 1, now(), 1, 1) returning payoutrequestid", ("c", contact), ("s", stage));
            // Page 0 with ten rows covers the single request seeded so far.
            var result = await _host.PostAsync($"/select/galmelio/transact/wallets/getpayoutrequestsubmissionstagewisedata?stageid={stage}&page=0&rows=10");
            Assert.Equal(1, (int)result["Result"]["_totalRecords"]);
            var row = result["Result"]["_rows"].Single();
            Assert.Equal(request, (long)row["Id"]);
            // Only the first six cells are compared: id, code, contact name, stage name, stage id,
            // and the redeem value of 250 rendered with two decimals as "250.00".
            Assert.Equal(new[] { request.ToString(), "PR-1", "Ravi Kumar", "Approved", stage.ToString(), "250.00" }, row["Cells"].Select(c => (string)c).Take(6).ToArray());
            // The contact's request of a type, looked up by its day: found on that day, none on the next.
            var manager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Wallets.Managers.IWalletManager>();
            // Tenant 1 in the identity matches the tenantid of every seeded row.
            var read = new Unibase.Platform.Data.SelectRequest { Identity = new Unibase.Platform.Data.AppIdentity { UserId = 7, TenantId = 1 } };
            // The request was dated 13:51:16 on that day, so a lookup by the bare date still finds
            // it; the last argument 1 matches its requesttype.
            Assert.Equal(request, (await manager.GetPayoutRequestAsync(read, new DateTime(2026, 12, 13), contact, 1)).Result.PayoutRequestId);
            Assert.Null((await manager.GetPayoutRequestAsync(read, new DateTime(2026, 12, 14), contact, 1)).Result);

            // A page of two of the stage's three requests: its total is of all three.
            await SqlAsync("insert into galmeliotransact_payoutrequest (contactid, stageid, code, redeemvalue, createddate, tenantid, statusid) values (@c, @s, 'PR-2', 300, now(), 1, 1), (@c, @s, 'PR-3', 120, now(), 1, 1)", ("c", contact), ("s", stage));
            // With three requests and two rows per page, page 1 is expected to come back full with
            // two rows, not the one-row remainder.
            var page = await _host.PostAsync($"/select/galmelio/transact/wallets/getpayoutrequestsubmissionstagewisedata?stageid={stage}&page=1&rows=2");
            Assert.Equal(2, page["Result"]["_rows"].Count());
            Assert.Equal(3, (int)page["Result"]["_totalRecords"]);
        }

        [Fact]
        public async Task WalletStatusUpdateChangesThatWalletAlone()
        {
            var contact = NewId();
            // The wallet below needs its type row, so one is created first.
            var type = await IdAsync("insert into galmeliotransact_wallettypes (wallettypeid, wallettypename) values (@t, 'Offer') returning wallettypeid", ("t", NewId()));
            var wallet = await IdAsync("insert into galmeliotransact_wallets (contactid, wallettypeid, walletvalue, tenantid) values (@c, @t, 1000, 1) returning walletid", ("c", contact), ("t", type));
            var manager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Wallets.Managers.IWalletManager>();
            // Status 3 is expected to come back with the deleted-state message.
            var result = await manager.UpdateWalletStatusAsync(new Unibase.Platform.Data.ActionRequest { Identity = new Unibase.Platform.Data.AppIdentity { UserId = 7, TenantId = 1 } }, wallet, 3);
            Assert.Equal("Wallet Moved to Deleted State", result.Message);
            // Exactly one wallet row is expected from this id upward, now in status 3 with its
            // value still 1000, printed with four decimals.
            Assert.Equal($"{wallet}:3:1000.0000", await SqlAsync("select string_agg(walletid || ':' || statusid || ':' || walletvalue, ',') from galmeliotransact_wallets where walletid >= @w", ("w", wallet)));
        }
    }
}
