using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the outside services' replacements on one address of this machine (default
    /// http://127.0.0.1:5090): POST /{service code} for the integrator's services (the JSON payload as
    /// the body, the service's headers as headers), /conference for conference booking, /tally and
    /// /busy for the accounting programs, POST /subscription_createorder (a sales order made in the program, SalesOrders), GET /maps/api/geocode/json for the map service, GET /sms for the SMS gateway, POST /payments/{order_id}/paid, a test's own call that
    /// marks a payment order paid, and POST /gst/otp, the taxpayer's request for the tax portal's one-time code.</summary>
    public static class ServicesApp
    {
        private static readonly Dictionary<string, Func<JObject, HttpContext, JToken>> Services = new Dictionary<string, Func<JObject, HttpContext, JToken>>(StringComparer.OrdinalIgnoreCase)
        {
            ["e-invoice_generateeinvoice"] = (p, c) => TaxPortal.GenerateEInvoice(p),
            ["e-invoice_geteinvoice"] = (p, c) => TaxPortal.GetEInvoice(p),
            ["e-invoice_e-invoice_canceleinvoice"] = (p, c) => TaxPortal.CancelEInvoice(p),
            ["e-waybill_generateewaybill"] = (p, c) => TaxPortal.GenerateEwayBill(p),
            ["e-waybill_ewaybillvehiclenoupdate"] = (p, c) => TaxPortal.UpdateVehicle(p),
            ["e-waybill_e-waybill_cancelewaybill"] = (p, c) => TaxPortal.CancelEwayBill(p),
            ["gst_retsave"] = (p, c) => TaxPortal.SaveReturn(p, c.Request.Headers),
            ["gst_retstatus"] = (p, c) => TaxPortal.ReturnStatus(p),
            ["supportuser_getsupportuser"] = (p, c) => HelpDesk.GetUsers(p),
            ["supportuser_updatesupportuser"] = (p, c) => HelpDesk.UpdateUser(p),
            ["itp_retrieveloyaltypoints"] = (p, c) => Loyalty.Retrieve(p),
            ["itp_adjustloyaltypoints"] = (p, c) => Loyalty.Adjust(p),
            ["itp_saveinvoice"] = (p, c) => Loyalty.SaveInvoice(p),
            ["pickrr_createorder"] = (p, c) => Shipping.CreateOrder(p, Address(c)),
            ["city_get"] = (p, c) => Places.Get(p),
            ["items_stagechange"] = (p, c) => Items.StageChange(p),
            ["welviviapaymentgateway_createorder"] = (p, c) => PaymentGateway.CreateOrder(p, Address(c)),
            ["welviviapaymentgateway_getwelviviapaymentdetails"] = (p, c) => PaymentGateway.Details(p),
            ["facerecognization_register"] = (p, c) => FaceRecognition.Register(p),
            ["facerecognization_detect"] = (p, c) => FaceRecognition.Detect(p)
        };

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5090");
            var app = builder.Build();
            app.MapPost("/conference", async ctx =>
            {
                var (status, body) = Conferences.Book(await ReadJsonAsync(ctx), Address(ctx));
                await WriteAsync(ctx, status, body);
            });
            app.MapGet("/conference/{id}", ctx => WriteFoundAsync(ctx, Conferences.Read((string)ctx.Request.RouteValues["id"]), "No such conference"));
            app.MapGet("/maps/api/geocode/json", async ctx => await WriteAsync(ctx, 200, await Maps.GeocodeAsync(ctx.Request.Query["address"])));
            app.MapPost("/tally", async ctx =>
            {
                using var reader = new StreamReader(ctx.Request.Body);
                ctx.Response.ContentType = "text/xml";
                await ctx.Response.WriteAsync(Tally.Answer(await reader.ReadToEndAsync()));
            });
            app.MapMethods("/busy", new[] { "GET", "POST" }, ctx =>
            {
                Busy.Answer(ctx.Request, ctx.Response);
                return Task.CompletedTask;
            });
            app.MapGet("/sms", ctx =>
            {
                ctx.Response.ContentType = "text/plain";
                return ctx.Response.WriteAsync(SmsGateway.Send(ctx.Request.Query["to"], ctx.Request.Query["text"]));
            });
            app.MapGet("/sms/{id}", ctx => WriteFoundAsync(ctx, SmsGateway.Read((string)ctx.Request.RouteValues["id"]), "No such message"));
            app.MapPost("/payments/{orderId}/paid", ctx => WriteFoundAsync(ctx, PaymentGateway.MarkPaid((string)ctx.Request.RouteValues["orderId"]), "No such order"));
            app.MapPost("/subscription_createorder", async ctx =>
            {
                var (status, body) = await SalesOrders.CreateAsync(await ReadJsonAsync(ctx), ctx.Request.Headers);
                await WriteAsync(ctx, status, body);
            });
            app.MapPost("/gst/otp", async ctx => await WriteAsync(ctx, 200, TaxPortal.IssueOtp(await ReadJsonAsync(ctx))));
            app.MapPost("/{serviceCode}", async ctx =>
            {
                if (!Services.TryGetValue((string)ctx.Request.RouteValues["serviceCode"], out var service))
                {
                    await WriteAsync(ctx, 404, new JObject { ["message"] = "No service " + ctx.Request.RouteValues["serviceCode"] });
                    return;
                }
                await WriteFoundAsync(ctx, service(await ReadJsonAsync(ctx), ctx), "Not found");
            });
            return app;
        }

        private static string Address(HttpContext ctx)
        {
            return ctx.Request.Scheme + "://" + ctx.Request.Host;
        }

        private static async Task<JObject> ReadJsonAsync(HttpContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) || text.Trim() == "null" ? new JObject() : JObject.Parse(text);
        }

        /// <summary>What was asked for, or 404 with the message when there is none.</summary>
        private static Task WriteFoundAsync(HttpContext ctx, JToken found, string notFound)
        {
            return WriteAsync(ctx, found == null ? 404 : 200, found ?? new JObject { ["message"] = notFound });
        }

        private static Task WriteAsync(HttpContext ctx, int status, JToken body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            return ctx.Response.WriteAsync(body.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
