using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Series.Managers;

namespace Unibase.Host
{
    /// <summary>Stand-in for the Unibase platform's web host: builds the container, runs every part's
    /// dependency and startup providers, and serves the program's entry points on 127.0.0.1.
    /// Sign-in is a stand-in: the request names its user and tenant (X-User-Id, X-Tenant-Id,
    /// X-User-Name headers, or user/tenant in the query) and the app it is made in (X-App-Id or appid).</summary>
    public static class HostApp
    {
        public static readonly Assembly Program = Assembly.Load("Galmelio");
        private static readonly Dictionary<string, MethodInfo> Actions = new Dictionary<string, MethodInfo>();
        private static readonly Dictionary<string, MethodInfo> Selects = new Dictionary<string, MethodInfo>();
        /// <summary>Entry points that share a route with another (same package/app/module/method, other
        /// parameters): the call takes the one whose parameter names the query gives most of.</summary>
        private static readonly Dictionary<MethodInfo, List<MethodInfo>> SameRoute = new Dictionary<MethodInfo, List<MethodInfo>>();
        private static readonly Dictionary<string, Type> FormProviders = new Dictionary<string, Type>();
        private static readonly Dictionary<string, Type> FieldProviders = new Dictionary<string, Type>();
        private static readonly Dictionary<string, Type> ScanProviders = new Dictionary<string, Type>();
        private static readonly Dictionary<string, Type> Providers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static bool _started;

        /// <summary>What the platform does at start: the container, then every part's providers.</summary>
        public static void Start()
        {
            lock (Actions)
            {
                if (_started) return;
                _started = true;
                // The platform runs in India's English (en-IN), the culture the program writes its figures and dates in (day first,
                // 31/03/2026 4:05:00 pm); a time's space before am/pm is a plain one, as the database reads it (ICU gives a narrow no-break space), and
                // its months' short names are the program's (027 TargetManager reads Sep as BreakupTenureType; ICU gives Sept).
                var culture = new System.Globalization.CultureInfo("en-IN");
                culture.DateTimeFormat.LongTimePattern = culture.DateTimeFormat.LongTimePattern.Replace('\u202F', ' ');
                culture.DateTimeFormat.ShortTimePattern = culture.DateTimeFormat.ShortTimePattern.Replace('\u202F', ' ');
                culture.DateTimeFormat.AbbreviatedMonthNames = culture.DateTimeFormat.AbbreviatedMonthGenitiveNames = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
                var c = DependencyConfig.Container;
                c.RegisterType<IDbContext, DbContext>();
                c.RegisterType<IAppManager, AppManager>();
                c.RegisterType<Unibase.Platform.Managers.ITenancyManager, Unibase.Platform.Managers.TenancyManager>();
                c.RegisterType<IStageManager, StageManager>();
                c.RegisterType<Unibase.Platform.Managers.IAuditManager, Unibase.Platform.Managers.AuditManager>();
                c.RegisterType<Unibase.Platform.Objects.Managers.IObjectManager, Unibase.Platform.Objects.Managers.ObjectManager>();
                c.RegisterType<IDocTypeManager, DocTypeManager>();
                c.RegisterType<IFollowerManager, FollowerManager>();
                c.RegisterType<IFormManager, FormManager>();
                c.RegisterType<Unibase.Security.ITokenHelper, Unibase.Security.TokenHelper>();
                c.RegisterType<Unibase.Platform.Automation.Managers.IRuleManager, Unibase.Platform.Automation.Managers.RuleManager>();
                c.RegisterType<Unibase.Platform.Files.Managers.IFileManager, Unibase.Platform.Files.Managers.FileManager>();
                c.RegisterType<ISeriesManager, SeriesManager>();
                c.RegisterType<Unibase.Platform.Portability.Managers.IPortabilityManager, Unibase.Platform.Portability.Managers.PortabilityManager>();
                c.RegisterType<IReminderManager, ReminderManager>();
                c.RegisterType<Unibase.Platform.Comments.Managers.ICommentManager, Unibase.Platform.Comments.Managers.CommentManager>();
                c.RegisterType<Unibase.Platform.AppKeys.Managers.IAppKeyManager, Unibase.Platform.AppKeys.Managers.AppKeyManager>();
                c.RegisterType<Unibase.Platform.DataSources.Managers.IDataApiManager, Unibase.Platform.DataSources.Managers.DataApiManager>();
                c.RegisterType<IFileHelper, FileHelper>();
                c.RegisterType<Unibase.Platform.Membership.Managers.IIdentityManager, Unibase.Platform.Membership.Managers.IdentityManager>();
                c.RegisterType<Unibase.Platform.Themes.Managers.IThemeManager, Unibase.Platform.Themes.Managers.ThemeManager>();
                c.RegisterType<ITagManager, TagManager>();
                c.RegisterType<Unibase.Platform.Membership.Managers.IMembershipManager, Unibase.Platform.Membership.Managers.MembershipManager>();
                c.RegisterType<Unibase.Platform.Common.Managers.ICommonManager, Unibase.Platform.Common.Managers.CommonManager>();
                c.RegisterType<Unibase.Platform.Common.Managers.IUserManager, Unibase.Platform.Common.Managers.UserManager>();
                c.RegisterType<Unibase.Platform.Templates.Managers.ITemplateManager, Unibase.Platform.Templates.Managers.TemplateManager>();
                c.RegisterType<Unibase.Platform.Integrations.Managers.IIntegratorManager, Unibase.Platform.Integrations.Managers.IntegratorManager>();
                c.RegisterType<Unibase.Platform.Integrations.Managers.ISourceManager, Unibase.Platform.Integrations.Managers.SourceManager>();
                c.RegisterType<Unibase.Platform.Apps.Managers.IPartitionManager, Unibase.Platform.Apps.Managers.PartitionManager>();
                c.RegisterType<Unibase.Platform.Analytics.Managers.IReportManager, Unibase.Platform.Analytics.Managers.ReportManager>();
                c.RegisterType<Unibase.Platform.GPS.Managers.IGPSLocationManager, Unibase.Platform.GPS.Managers.GPSLocationManager>();
                c.RegisterType<UniMail.Providers.IMailProvider, UniMail.Providers.ImapMailProvider>();
                c.RegisterType<Unibase.Platform.Apps.Managers.IServicesManager, Unibase.Platform.Apps.Managers.ServicesManager>();
                c.RegisterType<Unibase.Platform.Communications.Managers.ITaskManager, Unibase.Platform.Communications.Managers.TaskManager>();
                c.RegisterType<IRepository, Repository>();
                // The code's own JsonConvert calls write a posted JsonElement as the JSON it holds, and read a text date in the host's culture (day first).
                JsonConvert.DefaultSettings = () => new JsonSerializerSettings { Culture = System.Globalization.CultureInfo.CurrentCulture, Converters = { new JsonElementConverter() } };
                var types = Program.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
                foreach (var t in types.Where(t => typeof(IDependencyProvider).IsAssignableFrom(t)))
                    ((IDependencyProvider)Activator.CreateInstance(t, true)).BuildContainer(c);
                foreach (var t in types.Where(t => typeof(IStartupProvider).IsAssignableFrom(t)))
                    ((IStartupProvider)Activator.CreateInstance(t, true)).Initialize();
                foreach (var t in types)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<ActionMethodAttribute>();
                        if (a != null) Index(Actions, Key(a.PackageName, a.AppName, a.ModuleName, a.MethodName), m);
                        var s = m.GetCustomAttribute<SelectMethodAttribute>();
                        if (s != null) Index(Selects, Key(s.PackageName, s.AppName, s.ModuleName, s.MethodName), m);
                    }
                    foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<ActionMethodAttribute>();
                        if (a != null) foreach (var k in OtherKeys(a, m)) Actions.TryAdd(k, m);
                        var s = m.GetCustomAttribute<SelectMethodAttribute>();
                        if (s != null) foreach (var k in OtherKeys(s, m)) Selects.TryAdd(k, m);
                    }
                    // Also by class name, as a form action row names its provider: two providers may share one key.
                    if (typeof(IFormActionProvider).IsAssignableFrom(t)) FormProviders.TryAdd(t.FullName, t);
                    if (typeof(IDocPropertyActionProvider).IsAssignableFrom(t)) FieldProviders.TryAdd(t.FullName, t);
                    if (typeof(IScanActionProvider).IsAssignableFrom(t)) ScanProviders.TryAdd(t.FullName, t);

                    if (typeof(IFormActionProvider).IsAssignableFrom(t)) FormProviders[UniqueId(t)] = t;
                    if (typeof(IDocPropertyActionProvider).IsAssignableFrom(t)) FieldProviders[UniqueId(t)] = t;
                    if (typeof(IScanActionProvider).IsAssignableFrom(t)) ScanProviders[UniqueId(t)] = t;
                    // Template, print, scan, integration, tenant, report, widget, list, app and automation providers.
                    if (t.Name.EndsWith("Provider", StringComparison.OrdinalIgnoreCase) && t.GetInterfaces().Any(i => i.Namespace != null && i.Namespace.StartsWith("Unibase")))
                    {
                        Providers[t.Name] = t;
                        // By its full name too, as a form action names its provider: two providers may share a short name.
                        Providers[t.FullName] = t;
                        if (t.GetProperty("UniqueId") != null) Providers[UniqueId(t)] = t;
                    }
                }
            }
        }

        private static string Key(params string[] parts) => string.Join("/", parts).ToLowerInvariant();

        /// <summary>Where an attribute leaves out a part of its address or gives its parts in another order, the
        /// method is served also at the address its unique name spells (package_app_module_method) and, for a part
        /// left out, at the package and module of the manager's namespace (its first and its next-to-last segment).</summary>
        private static IEnumerable<string> OtherKeys(DataSourceMethodAttribute a, MethodInfo m)
        {
            var u = (a.UniqueName ?? "").Split('_');
            if (u.Length >= 4) yield return Key(u[0], u[1], u[2], string.Join("_", u.Skip(3)));
            var ns = (m.DeclaringType?.Namespace ?? "").Split('.');
            if (ns.Length >= 2 && (string.IsNullOrEmpty(a.PackageName) || string.IsNullOrEmpty(a.ModuleName) || string.IsNullOrEmpty(a.MethodName)))
                yield return Key(string.IsNullOrEmpty(a.PackageName) ? ns[0] : a.PackageName, a.AppName,
                    string.IsNullOrEmpty(a.ModuleName) ? ns[^2] : a.ModuleName, string.IsNullOrEmpty(a.MethodName) ? a.ApiName : a.MethodName);
        }

        /// <summary>Adds the entry point under its route; a second one of the same class on that route is
        /// kept beside the first (SameRoute).</summary>
        private static void Index(Dictionary<string, MethodInfo> index, string key, MethodInfo m)
        {
            if (index.TryGetValue(key, out var first) && first.DeclaringType == m.DeclaringType)
            {
                if (!SameRoute.TryGetValue(first, out var others)) SameRoute[first] = others = new List<MethodInfo>();
                others.Add(m);
                return;
            }
            // A member the code marks as retired (named ..._delete or ..._Old) leaves the route to a live
            // member of another class (another copy of the manager) on it.
            static bool Retired(MethodInfo x) => x.Name.EndsWith("_delete", StringComparison.OrdinalIgnoreCase) || x.Name.EndsWith("_Old", StringComparison.OrdinalIgnoreCase);
            if (first != null && Retired(m) && !Retired(first)) return;
            index[key] = m;
        }

        /// <summary>The parameter names of the entry point: ParamName1.. of the attribute name its parameters after
        /// the request in their order, else a parameter goes by its own name.</summary>
        private static IEnumerable<string> ParamNames(MethodInfo method) =>
            method.GetParameters().Where(p => p.ParameterType != typeof(ActionRequest) && p.ParameterType != typeof(SelectRequest))
                .Select((p, i) => ParamName(method, p, i + 1));

        private static string ParamName(MethodInfo method, ParameterInfo p, int position) =>
            (string)typeof(DataSourceMethodAttribute).GetProperty("ParamName" + position)?.GetValue(method.GetCustomAttribute<DataSourceMethodAttribute>()) ?? p.Name;

        /// <summary>The provider's UniqueKey; a provider whose construction needs what is not registered
        /// yet is known by its class name.</summary>
        private static string UniqueId(Type t)
        {
            try { return t.GetProperty("UniqueId")?.GetValue(Activator.CreateInstance(t, true))?.ToString() ?? t.FullName; }
            catch (Exception) { return t.FullName; }
        }

        public static WebApplication Build(string[] args)
        {
            Start();
            var builder = WebApplication.CreateBuilder(args);
            // The host works in its own folder, where the code finds again what it writes under a relative path (016 generatepdf).
            System.IO.Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The platform's web root is /wwwroot, where the code also moves files with plain file calls (016 UploadImagePost),
            // and the code also finds it under the working folder ({current directory}/wwwroot, 016 EventsPost): both are the
            // files folder (GALMELIO_FILES), where the file helper keeps it (a link to it, made again when it leads elsewhere,
            // as to another host's files folder).
            System.IO.Directory.CreateDirectory(Unibase.Core.Helpers.FileHelper.Root);
            foreach (var root in new[] { "/wwwroot", System.IO.Path.Combine(AppContext.BaseDirectory, "wwwroot") })
            {
                try
                {
                    var target = new System.IO.DirectoryInfo(root).LinkTarget;
                    if (target != null && target != Unibase.Core.Helpers.FileHelper.Root) System.IO.File.Delete(root);
                    if (!System.IO.Directory.Exists(root)) System.IO.Directory.CreateSymbolicLink(root, Unibase.Core.Helpers.FileHelper.Root);
                }
                catch (System.IO.IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
            // The host's own address, which the code reads as "currenturl".
            builder.Configuration["currenturl"] ??= (builder.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0];
            Unibase.Configurations.ConfigurationRegistry.Configuration = builder.Configuration;
            builder.Services.AddControllers().AddApplicationPart(Program);
            var app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                // What an entry point throws comes back as the platform's error response.
                try { await next(); }
                catch (Exception ex)
                {
                    ctx.Response.StatusCode = 500;
                    await Write(ctx, ActionResponse.CreateErrorResponse("500", (ex is TargetInvocationException t ? t.InnerException : ex).Message));
                }
            });
            app.MapControllers();
            app.MapMethods("/action/{package}/{app}/{module}/{method}", new[] { "POST" }, ctx => Call(ctx, Actions));
            app.MapMethods("/select/{package}/{app}/{module}/{method}", new[] { "GET", "POST" }, ctx => Call(ctx, Selects));
            app.MapPost("/form/{uniqueKey}", FormAction);
            app.MapPost("/forms/{uniqueName}/save", FormSave);
            app.MapPost("/field/{uniqueKey}", FieldChange);
            app.MapPost("/scan/{uniqueKey}", ScanAction);
            app.MapPost("/provider/{name}/{method}", ProviderCall);
            return app;
        }

        /// <summary>The stand-in sign-in: the identity the request names, created as the platform does.</summary>
        public static AppIdentity Identity(HttpContext ctx)
        {
            string Read(string header, string query) => ctx.Request.Headers[header].FirstOrDefault() ?? ctx.Request.Query[query].FirstOrDefault();
            var identity = AppIdentity.Create(long.Parse(Read("X-User-Id", "user") ?? "1"), long.Parse(Read("X-Tenant-Id", "tenant") ?? "1"), Read("X-User-Name", "username") ?? "user");
            identity.IpAddress = ctx.Connection.RemoteIpAddress?.ToString();
            // The installed app the call is made in (X-App-Id, or appid in the query).
            var app = Read("X-App-Id", "appid");
            if (long.TryParse(app, out var appId)) identity.AddSetting("contextappid", appId);
            return identity;
        }

        private static async Task<string> Body(HttpContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.Body);
            return await reader.ReadToEndAsync();
        }

        private static async Task Write(HttpContext ctx, object result)
        {
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(JsonConvert.SerializeObject(result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, ContractResolver = new AllPropertiesResolver(), Converters = { new StringEnumConverter(), new JsonElementConverter() } }));
        }

        private static object Instance(Type type)
        {
            var iface = type.GetInterfaces().FirstOrDefault(i => DependencyConfig.Container.IsRegistered(i) && i.IsAssignableFrom(type));
            // The registered manager serves the call when it is of the method's own class; another class of
            // that interface (another copy of a manager) is made for the call.
            var resolved = iface != null ? DependencyConfig.Container.Resolve(iface) : null;
            return type.IsInstanceOfType(resolved) ? resolved : Activator.CreateInstance(type, true);
        }

        private static async Task<object> Await(object task)
        {
            if (task is Task t)
            {
                await t;
                return t.GetType().GetProperty("Result")?.GetValue(t);
            }
            return task;
        }

        private static async Task Call(HttpContext ctx, Dictionary<string, MethodInfo> index)
        {
            var r = ctx.Request.RouteValues;
            if (!index.TryGetValue(Key((string)r["package"], (string)r["app"], (string)r["module"], (string)r["method"]), out var method))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            if (SameRoute.TryGetValue(method, out var others))
                method = new[] { method }.Concat(others)
                    .OrderByDescending(m => ParamNames(m).Count(n => ctx.Request.Query.Keys.Any(q => string.Equals(q, n, StringComparison.OrdinalIgnoreCase))))
                    .First();
            var body = await Body(ctx);
            var identity = Identity(ctx);
            var ps = method.GetParameters();
            var args = new object[ps.Length];
            for (int i = 0, position = 0; i < ps.Length; i++)
            {
                var p = ps[i];
                if (p.ParameterType == typeof(ActionRequest)) { args[i] = new ActionRequest { Identity = identity }; continue; }
                if (p.ParameterType == typeof(SelectRequest)) { args[i] = new SelectRequest(identity); continue; }
                var name = ParamName(method, p, ++position);
                var value = ctx.Request.Query.FirstOrDefault(q => string.Equals(q.Key, name, StringComparison.OrdinalIgnoreCase) || string.Equals(q.Key, p.Name, StringComparison.OrdinalIgnoreCase)).Value.FirstOrDefault();
                if (value != null) args[i] = Db.ConvertTo(value, p.ParameterType);
                else if (!string.IsNullOrWhiteSpace(body) && p.ParameterType.IsClass && p.ParameterType != typeof(string)) args[i] = Model(body, p.ParameterType);
                else args[i] = p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            }
            await Write(ctx, await Await(method.Invoke(Instance(method.DeclaringType), args)));
        }

        /// <summary>A posted model, by its members; an untyped one (ExpandoObject, a list of them) with its lists and
        /// objects as JsonElements (Elements).</summary>
        private static object Model(string body, Type type)
        {
            var model = JsonConvert.DeserializeObject(body, type);
            var token = JToken.Parse(body);
            if (model is ExpandoObject one && token is JObject o) Elements(one, o);
            if (model is List<ExpandoObject> many && token is JArray a) for (int i = 0; i < many.Count; i++) Elements(many[i], (JObject)a[i]);
            return model;
        }

        /// <summary>A list or object inside a posted model is handed as System.Text.Json reads it (a JsonElement: its
        /// text is its JSON); plain values stay values.</summary>
        private static void Elements(IDictionary<string, object> model, JObject posted)
        {
            foreach (var p in posted.Properties().Where(p => p.Value is JArray || p.Value is JObject))
                model[p.Name] = System.Text.Json.JsonDocument.Parse(p.Value.ToString(Formatting.None)).RootElement.Clone();
        }

        /// <summary>Turns posted JSON into what the providers read: Expando objects (the form's values and their
        /// RequestObj), an object inside them as DocumentValues, the DocParameters lists as DocParameter lists
        /// (their Parameters as DocumentValues).</summary>
        private static object Plain(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    IDictionary<string, object> e = new ExpandoObject();
                    foreach (var prop in o.Properties())
                        e[prop.Name] = prop.Name.Equals("DocParameters", StringComparison.OrdinalIgnoreCase) && prop.Value is JArray docs ? DocParameters(docs)
                            : prop.Value is JObject inner && !prop.Name.Equals("RequestObj", StringComparison.OrdinalIgnoreCase) ? Values(null, (IDictionary<string, object>)Plain(inner))
                            : Plain(prop.Value);
                    return e;
                case JArray a:
                    return a.Select(Plain).ToList();
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }

        /// <summary>A document's values as the form save gives them: a posted number typed as its column of the
        /// document's table (an integer column an int, a numeric one a decimal); text stays as posted.</summary>
        private static DocumentValues Values(string table, IDictionary<string, object> values)
        {
            var document = new DocumentValues();
            var columns = Db.ColumnsAsync(null).GetAwaiter().GetResult();
            columns.TryGetValue(table ?? "", out var types);
            foreach (var v in values)
            {
                string type = null;
                types?.TryGetValue(v.Key, out type);
                var clr = Db.ClrType(type);
                document[v.Key] = clr != null && (v.Value is long || v.Value is double || v.Value is bool) ? Db.ConvertTo(v.Value, clr) : v.Value;
            }
            return document;
        }

        private static List<DocParameter> DocParameters(JArray docs) =>
            docs.OfType<JObject>().Select(d => new DocParameter
            {
                DocType = (string)d.GetValue("DocType", StringComparison.OrdinalIgnoreCase),
                Parameters = Values((string)d.GetValue("DocType", StringComparison.OrdinalIgnoreCase), (IDictionary<string, object>)Plain(d.GetValue("Parameters", StringComparison.OrdinalIgnoreCase) ?? new JObject())),
                PrimaryKeyColumn = (string)d.GetValue("PrimaryKeyColumn", StringComparison.OrdinalIgnoreCase),
                Pk_DatatypeUniqueKey = (string)d.GetValue("Pk_DatatypeUniqueKey", StringComparison.OrdinalIgnoreCase) ?? typeof(long).FullName
            }).ToList();

        /// <summary>A form save's action: body {"idValue", "defaultPKValue", "requestObject", "docParametersList",
        /// "formKey", "parameters"}; ?event=load runs the form's load step instead.</summary>
        private static async Task FormAction(HttpContext ctx)
        {
            if (!FormProviders.TryGetValue((string)ctx.Request.RouteValues["uniqueKey"], out var type)) { ctx.Response.StatusCode = 404; return; }
            var body = JObject.Parse(await Body(ctx));
            JToken Get(string name) => body.GetValue(name, StringComparison.OrdinalIgnoreCase);
            var obj = new FormActionProviderObject
            {
                IdValue = Plain(Get("idValue")),
                DefaultPKValue = Get("defaultPKValue")?.Value<long>() ?? 0,
                RequestObject = (ExpandoObject)Plain(Get("requestObject") ?? new JObject()),
                DocParametersList = Get("docParametersList") is JArray docs ? DocParameters(docs) : new List<DocParameter>(),
                Form = new FormActionForm
                {
                    Industry = (string)(Get("form") as JObject)?.GetValue("industry", StringComparison.OrdinalIgnoreCase),
                    FormKey = (Get("formKey") ?? (Get("form") as JObject)?.GetValue("formKey", StringComparison.OrdinalIgnoreCase))?.Value<long>() ?? 0
                }
            };
            var provider = (IFormActionProvider)Activator.CreateInstance(type, true);
            // ?event=load runs the form's load step (as the form opens) in place of its save's action.
            if (ctx.Request.Query["event"] == "load")
            {
                if (!(provider is BaseFormActionProvider form)) { ctx.Response.StatusCode = 404; return; }
                await Write(ctx, await form.LoadAsync(new FormActionProvider { IdValue = obj.IdValue, RequestObject = obj.RequestObject, DocParametersList = obj.DocParametersList, DefaultPKValue = obj.DefaultPKValue },
                    new ActionRequest { Identity = Identity(ctx) }));
                return;
            }
            // The save's parameters (posted, else the form's values) with the key of the form saved.
            IDictionary<string, object> saved = Get("parameters") is JObject parameters ? (ExpandoObject)Plain(parameters) : new ExpandoObject();
            if (!(Get("parameters") is JObject)) foreach (var v in (IDictionary<string, object>)obj.RequestObject) saved[v.Key] = v.Value;
            if (!saved.ContainsKey("FormKey")) saved["FormKey"] = obj.Form.FormKey;
            // The provider runs inside the form save's transaction: kept when it succeeds, else undone.
            var request = new ActionRequest { Identity = Identity(ctx), Parameters = saved };
            using (var save = await request.BeginTransactionAsync())
            {
                // A provider that answers nothing (null) refuses nothing: the save goes on with the form's values.
                var result = await OlderFormActions.ExecuteAsync(provider, request, obj) ?? ActionResponse<FormActionResponse>.CreateSuccessResponse(null, new FormActionResponse { Obj = obj.RequestObject, PkValue = obj.DefaultPKValue });
                if (result.Status == ResponseStatus.Success && request.Session.InTransaction) await request.CommitTransactionAsync();
                await Write(ctx, result);
            }
        }

        /// <summary>The platform's save of a form, as an integration calls the platform back: the form of the unique name
        /// saves the posted values (a new record when its key is 0 or missing) and runs its actions; the answer carries the
        /// record's key as its Result, a refusal its message with status 417.</summary>
        private static async Task FormSave(HttpContext ctx)
        {
            var request = new ActionRequest { Identity = Identity(ctx) };
            var forms = DependencyConfig.Resolve<IFormManager>();
            var form = await forms.GetFormAsync(SelectRequest.FromRequest(request), (string)ctx.Request.RouteValues["uniqueName"]);
            if (form.Result == null) { ctx.Response.StatusCode = 404; return; }
            var values = (ExpandoObject)Plain(JObject.Parse(await Body(ctx)));
            using (var save = await request.BeginTransactionAsync())
            {
                var saved = await forms.SaveDynamicFormAsync(request, form.Result.FormId, values);
                if (saved.Status == ResponseStatus.Success && request.Session.InTransaction) await request.CommitTransactionAsync();
                if (saved.Status != ResponseStatus.Success) ctx.Response.StatusCode = 417;
                await Write(ctx, saved);
            }
        }

        /// <summary>Any other provider (template, print, scan, integration, ...), by class name or UniqueKey:
        /// its method's arguments come from the JSON body (and query) by parameter name; the request
        /// arguments are made for the signed-in user.</summary>
        private static async Task ProviderCall(HttpContext ctx)
        {
            var name = (string)ctx.Request.RouteValues["method"];
            if (!Providers.TryGetValue((string)ctx.Request.RouteValues["name"], out var type)) { ctx.Response.StatusCode = 404; return; }
            var method = type.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            if (method == null) { ctx.Response.StatusCode = 404; return; }
            var text = await Body(ctx);
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            var identity = Identity(ctx);
            var args = method.GetParameters().Select(p =>
            {
                if (p.ParameterType == typeof(ActionRequest)) return new ActionRequest { Identity = identity };
                if (p.ParameterType == typeof(SelectRequest)) return new SelectRequest(identity);
                var query = ctx.Request.Query[p.Name].FirstOrDefault();
                if (query != null) return Db.ConvertTo(query, p.ParameterType);
                var token = body.GetValue(p.Name, StringComparison.OrdinalIgnoreCase);
                if (token is JObject row && p.ParameterType == typeof(System.Data.DataRow)) return DataRowOf(row);
                if (token != null) return p.ParameterType == typeof(object) || p.ParameterType == typeof(ExpandoObject) ? Plain(token) : token.ToObject(p.ParameterType);
                return p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            }).ToArray();
            await Write(ctx, await Await(method.Invoke(Activator.CreateInstance(type, true), args)));
        }

        /// <summary>A record's tokens given as a JSON object: one row of a table with a column a property.</summary>
        private static System.Data.DataRow DataRowOf(JObject obj)
        {
            var table = new System.Data.DataTable();
            foreach (var p in obj.Properties())
                table.Columns.Add(p.Name, p.Value.Type == JTokenType.Integer ? typeof(long) : p.Value.Type == JTokenType.Boolean ? typeof(bool) : typeof(string));
            var row = table.NewRow();
            foreach (var p in obj.Properties()) row[p.Name] = p.Value.Type == JTokenType.Null ? DBNull.Value : ((JValue)p.Value).Value;
            table.Rows.Add(row);
            return row;
        }

        /// <summary>A field change: body {"versionguid", "oldId", "newId"}; ?event=changed runs the after-change side.</summary>
        private static async Task FieldChange(HttpContext ctx)
        {
            if (!FieldProviders.TryGetValue((string)ctx.Request.RouteValues["uniqueKey"], out var type)) { ctx.Response.StatusCode = 404; return; }
            var obj = JsonConvert.DeserializeObject<DocPropertyActionObj>(await Body(ctx));
            var provider = (IDocPropertyActionProvider)Activator.CreateInstance(type, true);
            var request = new ActionRequest { Identity = Identity(ctx) };
            var result = ctx.Request.Query["event"] == "changed" ? provider.OnChangedAsync(request, obj) : provider.OnChangingAsync(request, obj);
            await Write(ctx, result == null ? null : await result);
        }

        /// <summary>A scan into a form's scan control: body {"serialno": ..., other fields of the form}, each value as text.</summary>
        private static async Task ScanAction(HttpContext ctx)
        {
            if (!ScanProviders.TryGetValue((string)ctx.Request.RouteValues["uniqueKey"], out var type)) { ctx.Response.StatusCode = 404; return; }
            var text = await Body(ctx);
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            var obj = new ScanActionObject(body.Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? null : p.Value.ToString()));
            var provider = (IScanActionProvider)Activator.CreateInstance(type, true);
            await Write(ctx, await provider.ExecuteAsync(new SelectRequest(Identity(ctx)), obj));
        }
    }
}
