using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace Galmelio.Tests
{
    /// <summary>The platform host started once for all tests, on a free port of 127.0.0.1, and the database;
    /// before it the outside services' replacements (stubs/OutsideServices), on another free port that
    /// the settings point the code at.</summary>
    public class HostFixture : IAsyncLifetime
    {
        public static string ConnectionString => Unibase.Data.Db.ConnectionString;
        private WebApplication _app;
        private WebApplication _services;
        public HttpClient Client { get; private set; }
        /// <summary>The outside services' replacements, for a test's own calls (marking a payment paid, reading a booking).</summary>
        public HttpClient Services { get; private set; }

        public async Task InitializeAsync()
        {
            _services = OutsideServices.ServicesApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _services.StartAsync();
            var services = _services.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Services = new HttpClient { BaseAddress = new Uri(services) };
            Environment.SetEnvironmentVariable("GALMELIO_INTEGRATIONS", services);
            Environment.SetEnvironmentVariable("GALMELIO_CONFERENCE", services + "/conference");
            Environment.SetEnvironmentVariable("GALMELIO_MAPS", services);
            _app = Unibase.Host.HostApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Client = new HttpClient { BaseAddress = new Uri(address) };
            // The host's address, where an outside service calls the program back (subscription_createorder).
            Environment.SetEnvironmentVariable("GALMELIO_HOST", address);
            Client.DefaultRequestHeaders.Add("X-User-Id", "7");
            Client.DefaultRequestHeaders.Add("X-Tenant-Id", "1");
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
            await _services.DisposeAsync();
        }

        /// <summary>Posts as the given user (default 7) in the given tenant (default 1); ok: false takes an error status too.</summary>
        public Task<JToken> PostAsync(string path, object body = null, long? user = null, bool ok = true, long? tenant = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            return SendAsync(request, user, tenant, null, ok);
        }

        /// <summary>Reads as the given user (default 7) in the given tenant (default 1), in the given app (X-App-Id).</summary>
        public Task<JToken> GetAsync(string path, long? user = null, long? tenant = null, long? app = null)
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, path), user, tenant, app, true);
        }

        private async Task<JToken> SendAsync(HttpRequestMessage request, long? user, long? tenant, long? app, bool ok)
        {
            if (user != null) request.Headers.Add("X-User-Id", user.ToString());
            if (tenant != null) request.Headers.Add("X-Tenant-Id", tenant.ToString());
            if (app != null) request.Headers.Add("X-App-Id", app.ToString());
            var response = await Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(!ok || response.IsSuccessStatusCode, request.RequestUri + ": " + (int)response.StatusCode + " " + text);
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        /// <summary>A new stage status of that kind (its refstatusid), for a test's stage (unibase_stages.stagestatusid).</summary>
        public static async Task<long> StageStatusAsync(int refStatusId, string name = "Stage")
        {
            return Convert.ToInt64(await SqlAsync("insert into unibase_stagestatus (refstatusid, stagestatusname) values (@r, @n) returning stagestatusid", ("r", refStatusId), ("n", name)));
        }

        /// <summary>The first installed app of the unique name, else a new one over the table.</summary>
        public static async Task<long> AppAsync(string uniqueName, string table = null)
        {
            var id = await SqlAsync("select installedappid from unibase_installedapps where uniquename = @u order by installedappid limit 1", ("u", uniqueName));
            return id != null ? Convert.ToInt64(id) : await IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values (@u, @t, 1) returning installedappid", ("u", uniqueName), ("t", table));
        }

        /// <summary>The form of the unique name over the table, once.</summary>
        public static async Task AddFormAsync(string uniqueName, string table, string pk)
        {
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, tenantid) select @u, @t, @p, 1 where not exists (select 1 from unibase_forms where uniquename = @u)", ("u", uniqueName), ("t", table), ("p", pk));
        }

        /// <summary>The form's action, a unibase_formactions row of the provider class, unless the form has an action already.</summary>
        public static async Task AddFormActionAsync(string form, string name, string controllerClass)
        {
            await SqlAsync("insert into unibase_formactions (formactionname, controllerclass, formid) select @n, @c, formid from unibase_forms f where uniquename = @f " +
                "and not exists (select 1 from unibase_formactions a where a.formid = f.formid)", ("n", name), ("c", controllerClass), ("f", form));
        }

        /// <summary>A new stage of that kind (its stage status carries the refstatusid) and name, of no app.</summary>
        public static async Task<long> StageAsync(int refStatusId, string name = "Stage")
        {
            return await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values (@n, @s, 1) returning stageid", ("n", name), ("s", await StageStatusAsync(refStatusId, name)));
        }

        /// <summary>Runs SQL with parameters; gives back the first column of the first row.</summary>
        public static async Task<object> SqlAsync(string sql, params (string Name, object Value)[] parameters)
        {
            await using var conn = new NpgsqlConnection(ConnectionString);
            await conn.OpenAsync();
            await using var cmd = new NpgsqlCommand(sql, conn);
            foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
            return await cmd.ExecuteScalarAsync();
        }

        /// <summary>Runs SQL with parameters; gives back the first column of the first row as a number (a key).</summary>
        public static async Task<long> IdAsync(string sql, params (string Name, object Value)[] parameters)
        {
            return Convert.ToInt64(await SqlAsync(sql, parameters));
        }

        /// <summary>A fresh id for a test's own rows (a user, a contact, a tenant).</summary>
        public static long NewId()
        {
            return Random.Shared.NextInt64(1_000_000, 1_000_000_000);
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
