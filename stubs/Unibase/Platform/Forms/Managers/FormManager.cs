using System.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_forms; a form's data is saved into the form's
    /// table, as a new row when its key is 0 or missing, else onto the row of that key; a document posted with its model
    /// (an invoice) has its journal made, or made again, by the model's manager first.</summary>
    public class FormManager : BaseManager, IFormManager
    {
        public FormManager() { }
        /// <summary>The older form: a manager made with the request it works for.</summary>
        public FormManager(BaseRequest request) { MadeWith = request; }

        public Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, string uniqueName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive("uniquename", uniqueName));
            return GetSingleAsync<Form>(srequest);
        }

        public Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, long formId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("formid", formId));
            return GetSingleAsync<Form>(srequest);
        }

        public Task<SelectResponse<FormAction>> GetActionProviderByUnqueIdAsync(SelectRequest request, string uniqueId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(request.Filter() & Exp.Eq("uniqueid", uniqueId));
            return GetSingleAsync<FormAction>(srequest);
        }

        /// <summary>An instance of each concrete form action provider class in the loaded assemblies.</summary>
        public List<Unibase.Platform.Forms.Providers.IFormActionProvider> GetActionProvidersAsync() =>
            LoadedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(Unibase.Platform.Forms.Providers.IFormActionProvider).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (Unibase.Platform.Forms.Providers.IFormActionProvider)Activator.CreateInstance(t))
                .ToList();

        /// <summary>The types of the loaded assemblies.</summary>
        private static IEnumerable<Type> LoadedTypes() => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } });

        /// <summary>The form action of the name (its provider class in ControllerClass).</summary>
        public Task<SelectResponse<FormAction>> GetruleFormActionAsync(SelectRequest request, string formActionName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive(FormAction.Property.FormActionName.ToString(), formActionName));
            return GetSingleAsync<FormAction>(srequest);
        }

        /// <summary>The data's fields that are columns of the form's table are saved (names match
        /// case-insensitively); the others (display names of lookups and the like) are left.</summary>
        public async Task<ActionResponse<long>> SaveDynFormAsync(ActionRequest request, long formId, object data)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("formid", formId));
            var form = (await GetSingleAsync<Form>(srequest)).Result;
            if (form == null) return ActionResponse<long>.CreateErrorResponse("404", "Form not found");
            var fields = Over(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), data as IDictionary<string, object>
                ?? data.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(data)));
            // The form's actions (unibase_formactions of the form, by provider class) that run before the save (ActionType 1) run first, each given the
            // posted values as its request object and as its document, as the host's form route gives them: a refusal, or an answer that the form
            // goes no further (CanContinue false), ends the save with nothing written, and the values they leave (the object they answer, else
            // the one they were given) are laid over the posted ones and saved.
            var actions = await Db.TableAsync(request.Connection, "SELECT controllerclass FROM unibase_formactions WHERE formid = @f ORDER BY formactionid",
                new List<Parameter> { new Parameter("@f", formId) });
            List<Unibase.Platform.Forms.Providers.IFormActionProvider> providers = null;
            foreach (System.Data.DataRow action in actions.Rows)
            {
                var provider = Provider(action);
                if (provider == null || !Before(provider)) continue;
                var documents = new List<Unibase.Platform.Forms.Requests.DocParameter> { Document(form.TableName, form.PkColumn, new Dictionary<string, object>(fields, StringComparer.OrdinalIgnoreCase)) };
                var posted = Posted(fields, documents);
                var ran = await RunAsync(provider, fields.GetValueOrDefault(form.PkColumn), posted, documents);
                if (ran != null && ran.Status == ResponseStatus.Error) return ActionResponse<long>.CreateErrorResponse(ran.Code, ran.Message);
                if (ran?.Result?.CanContinue == false) return new ActionResponse<long> { Message = ran.Message };
                fields = Over(fields, (ran?.Result?.Obj ?? posted).Where(f => !f.Key.Equals("RequestObj", StringComparison.OrdinalIgnoreCase) && !f.Key.Equals("DocParameters", StringComparison.OrdinalIgnoreCase)));
            }
            var names = await ColumnsAsync(form.TableName);
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            object id = null;
            foreach (var f in fields)
            {
                if (string.Equals(f.Key, form.PkColumn, StringComparison.OrdinalIgnoreCase)) { id = f.Value; continue; }
                // A field left empty ("") is no value for a column that holds no text (a number, a date).
                if (names.TryGetValue(f.Key, out var type))
                    values[f.Key.ToLowerInvariant()] = f.Value is string text && text.Length == 0 && type != "text" && !type.StartsWith("char") ? null
                        // A file list in a key column (010 bank reconciliation's filepathid) is kept as the platform keeps an uploaded file: the column holds its file's id.
                        : f.Value is string files && files.StartsWith("[") && type == "bigint" ? await FileIdAsync(files)
                        // A file control in a text column (016 guests' photourl) is kept so too: its data, when it has some, written at its path, and the column holds the path.
                        : f.Value is string file && file.StartsWith("{") && (type == "text" || type.StartsWith("char")) && await FilePathAsync(file) is string path ? path : AsColumn(f.Value, type);
            }
            bool isNew = id == null || Convert.ToInt64(id) == 0;
            // A new document left without number takes its series' next code (the number column is the key's
            // name with "no" for "id": orderid, orderno), and one left without stage the first stage of the form's app, in which it is saved (a posted 0 stands where the app has none).
            var numberColumn = form.PkColumn.ToLowerInvariant().EndsWith("id") ? form.PkColumn.ToLowerInvariant()[..^2] + "no" : null;
            if (isNew && numberColumn != null && names.ContainsKey(numberColumn) && string.IsNullOrEmpty(values.GetValueOrDefault(numberColumn)?.ToString())
                && values.GetValueOrDefault("seriesid") is object series && Convert.ToInt64(series) > 0)
                values[numberColumn] = await NextCodeAsync(series);
            if (isNew && names.ContainsKey("stageid") && Convert.ToInt64(values.GetValueOrDefault("stageid") ?? 0L) == 0
                && (await new Unibase.Platform.Apps.Managers.StageManager().GetStagesAsync(srequest, form.FormInstalledAppId)).Result?.FirstOrDefault() is { } firstStage)
                values["stageid"] = firstStage.StageId;
            if (isNew && names.ContainsKey("installedappid") && !values.ContainsKey("installedappid")) values["installedappid"] = form.FormInstalledAppId;
            // One saved again, posted without its app, keeps the app it is stored under, which its document carries (012 TaxControl writes its taxes under it).
            else if (!isNew && names.ContainsKey("installedappid") && !values.ContainsKey("installedappid") && await Db.ScalarAsync(request.Connection,
                "SELECT installedappid FROM " + form.TableName + " WHERE " + form.PkColumn + " = @id", new List<Parameter> { new Parameter("@id", Convert.ToInt64(id)) }) is long app) values["installedappid"] = app;
            bool identity = true;
            IDictionary<string, object> parentSaved = null;
            // A document, new or saved, posted with its model (the invoice forms' "invoiceitem", the invoice with its lines) is kept as
            // the manager of the model named after the document (invoiceid: Invoice) keeps it, when it offers Save{model}JournalAsync:
            // it makes the parent journal (number, type, total, entries, allocation), or a saved one's again under its key, and the
            // document is saved under the journal's key. A model posted plain (the host's DocumentValues, an ExpandoObject) under a
            // field named after the document is read as the model type through its JSON and put back typed, as the form's actions read it.
            var stem = form.PkColumn[..^2];
            var saveJournal = string.IsNullOrEmpty(form.ParentTableName) ? null : LoadedTypes().Where(t => t.IsInterface)
                .Select(t => t.GetMethod("Save" + stem + "JournalAsync", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance))
                .FirstOrDefault(m => m != null && m.GetParameters().Length > 1 && typeof(BaseRequest).IsAssignableFrom(m.GetParameters()[1].ParameterType));
            var modelType = saveJournal?.GetParameters()[1].ParameterType;
            var modelField = modelType == null ? null : fields.FirstOrDefault(f => modelType.IsInstanceOfType(f.Value)
                || f.Value is IDictionary<string, object> && f.Key.StartsWith(stem, StringComparison.OrdinalIgnoreCase)).Key;
            if (modelField != null && !modelType.IsInstanceOfType(fields[modelField]))
                fields[modelField] = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(fields[modelField]), modelType);
            var model = modelField == null ? null : (BaseRequest)fields[modelField];
            var key = model?.GetType().GetProperty(form.PkColumn, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (model != null)
            {
                if (!isNew) key?.SetValue(model, Convert.ToInt64(id));
                var journal = await SaveModelJournalAsync(model, saveJournal);
                if (journal.Status != ResponseStatus.Success) return ActionResponse<long>.CreateErrorResponse(journal.Code, journal.Message);
                id = journal.PkValue;
                identity = false;
            }
            else if (!string.IsNullOrEmpty(form.ParentTableName))
            {
                // The parent row (the journal of an invoice) takes the fields that are its columns, typed by its own columns, and its own number; where the post
                // carries the parent's key (an expense claim's expense, a payment saved again) the parent is that row saved again, else a new row. A document whose
                // table has a column named as the parent's key and gives its own key (an expense item's serial expenseitemid) keeps that key; any other (a payment,
                // an invoice, a customer's organization, an org contact) is keyed by its parent, and under a parent saved again is that row saved again. Its column
                // named as the parent's key (expenseid, an org contact's contactid) takes the parent's key.
                var parentColumns = await ColumnsAsync(form.ParentTableName);
                var parentValues = fields.Where(f => parentColumns.ContainsKey(f.Key) && !string.Equals(f.Key, form.ParentPkColumn, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(f => f.Key.ToLowerInvariant(), f => values.TryGetValue(f.Key, out var v) && names[f.Key] == parentColumns[f.Key] ? v : f.Value is string text && text.Length == 0 ? null : AsColumn(f.Value, parentColumns[f.Key]));
                var parentId = fields.GetValueOrDefault(form.ParentPkColumn) is { } posted && Convert.ToInt64(posted) != 0 ? posted : null;
                bool ownKey = names.ContainsKey(form.ParentPkColumn) && await Db.ScalarAsync(request.Connection, "SELECT column_default IS NOT NULL OR is_identity = 'YES' FROM information_schema.columns " +
                    "WHERE table_schema = current_schema() AND table_name = @t AND column_name = @c", new List<Parameter> { new Parameter("@t", form.TableName.ToLowerInvariant()), new Parameter("@c", form.PkColumn.ToLowerInvariant()) }) is true,
                    parentNew = (isNew || ownKey) && parentId == null;
                // A new parent takes the app and stage its document's row is saved with (posted, else given above).
                foreach (var column in new[] { "installedappid", "stageid" })
                    if (parentNew && parentColumns.ContainsKey(column) && values.TryGetValue(column, out var given)) parentValues[column] = given;
                var parentNumber = form.ParentPkColumn.ToLowerInvariant()[..^2] + "no";
                // A number posted as 0 is one left for the save to give (the invoice raised from an order posts journalno 0).
                if (parentNew && parentColumns.ContainsKey(parentNumber) && (parentValues.GetValueOrDefault(parentNumber)?.ToString() ?? "0") is "" or "0"
                    && parentValues.GetValueOrDefault("seriesid") is object parentSeries && Convert.ToInt64(parentSeries) > 0)
                    parentValues[parentNumber] = await NextCodeAsync(parentSeries);
                var parent = await _repository.SaveAsync(request, new EntityOptions { TableName = form.ParentTableName, PkColumn = form.ParentPkColumn, Id = parentId ?? id, IsNewEntity = parentNew, IsIdentity = true }, parentValues);
                if (parent.Status != ResponseStatus.Success) return ActionResponse<long>.CreateErrorResponse(parent.Code, parent.Message);
                var parentKey = Convert.ToInt64(parent.PkValue);
                parentSaved = new Dictionary<string, object>(((IDictionary<string, object>)parent.Result).Where(p => p.Key != "_Id"), StringComparer.OrdinalIgnoreCase) { [form.ParentPkColumn] = parentKey, ["__Id"] = parentNew ? 0L : parentKey, ["__IsNewEntity"] = parentNew };
                if (names.ContainsKey(form.ParentPkColumn)) values[form.ParentPkColumn.ToLowerInvariant()] = parentKey;
                if (!ownKey) { id = parentKey; identity = false; isNew = parentNew; }
            }
            var options = new EntityOptions { TableName = form.TableName, PkColumn = form.PkColumn, Id = id, IsNewEntity = isNew, IsIdentity = identity };
            var saved = await _repository.SaveAsync(request, options, values);
            if (saved.Status != ResponseStatus.Success) return ActionResponse<long>.CreateErrorResponse(saved.Code, saved.Message);
            var newId = Convert.ToInt64(saved.PkValue);
            // The model takes the document's key (InvoiceId), as the form's actions read it.
            key?.SetValue(model, newId);
            // A tag control (its tag groups as JSON, each with its TagItems, as a list or as the list's JSON; "[]" none), as the last action before the save
            // left it, makes the record's tag items (unibasecmn_tagitems, refid the saved key) exactly the tags it names: one newly named is added, one no
            // longer named dropped. A control of another shape (a group without TagItems: [{"TagGroupId":..}], [{"val":0,"key":..}]) or none leaves them.
            // A new record had none: the items already under its new key are other records' (tag items are keyed by refid alone), and stay.
            if (fields.GetValueOrDefault("TagControl") is object tagControl)
            {
                var tagIds = new List<long>();
                try
                {
                    foreach (var group in Newtonsoft.Json.Linq.JArray.Parse(tagControl as string ?? JsonConvert.SerializeObject(tagControl)))
                    {
                        var tagItems = (group as Newtonsoft.Json.Linq.JObject)?["TagItems"];
                        if (tagItems?.Type == Newtonsoft.Json.Linq.JTokenType.String) tagItems = Newtonsoft.Json.Linq.JArray.Parse((string)tagItems);
                        if (!(tagItems is Newtonsoft.Json.Linq.JArray items) || items.Any(i => i.Type != Newtonsoft.Json.Linq.JTokenType.Object)) { tagIds = null; break; }
                        tagIds.AddRange(items.Select(i => i.Value<long>("TagId")));
                    }
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException) { tagIds = null; }
                if (tagIds != null)
                {
                    var tags = new TagManager();
                    var had = isNew ? new List<Unibase.Platform.Forms.Requests.TagItem>() : (await tags.GetTagItemsByRefIdAsync(SelectRequest.FromRequest(request), newId)).Result;
                    foreach (var item in had.Where(t => !tagIds.Contains(t.TagId))) await tags.DeleteTagItemAsync(SelectRequest.FromRequest(request), item);
                    foreach (var tagId in tagIds.Except(had.Select(t => t.TagId)))
                        await tags.SaveTagItemAsync(request, new Unibase.Platform.Forms.Requests.TagItem { TagId = tagId, RefId = newId });
                }
            }
            // The form's other actions (not ActionType 1) run after the save, each given the posted values, at its top with the saved row's key and as RequestObj
            // as posted (a new row's key 0; a document keyed by its parent with that key), and the saved document (its values as saved, with its audit values as
            // stored; its key as __Id, 0 when new) as the host's form route gives them.
            var asPosted = new Dictionary<string, object>(fields, StringComparer.OrdinalIgnoreCase);
            if (!identity) asPosted[form.PkColumn] = newId;
            fields[form.PkColumn] = newId;
            foreach (System.Data.DataRow action in actions.Rows)
            {
                var provider = Provider(action);
                if (provider == null || Before(provider)) continue;
                var document = new Dictionary<string, object>(saved.Result as IDictionary<string, object> ?? values, StringComparer.OrdinalIgnoreCase) { [form.PkColumn] = newId, ["__Id"] = isNew ? 0L : newId, ["__IsNewEntity"] = isNew };
                document.Remove("_Id");
                var documents = new List<Unibase.Platform.Forms.Requests.DocParameter> { Document(form.TableName, form.PkColumn, document) };
                // Where the form saved its parent row, the parent's document too: its row as saved, under its key.
                if (parentSaved != null) documents.Add(Document(form.ParentTableName, form.ParentPkColumn, new Dictionary<string, object>(parentSaved, StringComparer.OrdinalIgnoreCase)));
                var ran = await RunAsync(provider, newId, Posted(fields, documents, asPosted), documents);
                if (ran != null && ran.Status == ResponseStatus.Error) return ActionResponse<long>.CreateErrorResponse(ran.Code, ran.Message);
            }
            return new ActionResponse<long> { Result = newId, PkValue = newId, Message = "Saved" };

            // A posted flag or number written, and given to the actions, as its column's type (an integer column an int, a numeric one
            // a decimal; a flag into a number column, 021 Items' packingtypeid false, or a number into a flag column; a date posted as text,
            // "2024-06-05" or day first in the host's culture, "05/06/2024", into a date column a DateTime, and a 0 or "0" no date, 024 PaymentPortability's bankrefdate); a list or object
            // (016 Banner's VideoUpload, its files) into a column of text as its JSON.
            static object AsColumn(object value, string type)
            {
                bool isDate = type == "date" || type.StartsWith("timestamp");
                if (isDate && (value is "0" || (value is int || value is long) && Convert.ToInt64(value) == 0)) return null;
                if (isDate && value is string text && DateTime.TryParse(text, out var date)) return date;
                if (value is System.Collections.IEnumerable && !(value is string) && (type == "text" || type.StartsWith("char") || type.StartsWith("json"))) return JsonConvert.SerializeObject(value);
                var clr = Db.ClrType(type);
                return clr != null && (value is bool || value is int || value is long || value is short || value is decimal || value is double || value is float) ? Db.ConvertTo(value, clr) : value;
            }

            // The id of the posted file list's file: one kept already (its FileId), else a unibase_documentfiles row of the uploaded one's path.
            async Task<object> FileIdAsync(string list)
            {
                var file = JsonConvert.DeserializeObject<List<Unibase.Platform.Files.Requests.File>>(list).LastOrDefault(f => f.FileId > 0 || !string.IsNullOrEmpty(f.FilePath));
                if (file == null || file.FileId > 0) return file?.FileId;
                var kept = await _repository.SaveAsync(request, new EntityOptions { TableName = "unibase_documentfiles", PkColumn = "documentfileid", IsNewEntity = true, IsIdentity = true },
                    new Dictionary<string, object> { ["documentfilename"] = System.IO.Path.GetFileName(file.FilePath), ["documentfilepath"] = file.FilePath, ["filetype"] = file.FileType });
                return kept.PkValue;
            }

            // The path of a posted file control (one object with FilePath or FileData), its data, when it has some, written there by the file helper; none for other text.
            async Task<string> FilePathAsync(string text)
            {
                Unibase.Core.Helpers.Files.Requests.File file;
                try { file = JsonConvert.DeserializeObject<Unibase.Core.Helpers.Files.Requests.File>(text); } catch (JsonException) { return null; }
                if (string.IsNullOrEmpty(file?.FilePath) && string.IsNullOrEmpty(file?.FileData)) return null;
                return string.IsNullOrEmpty(file.FileData) ? file.FilePath
                    : await Unibase.Dependency.DependencyConfig.Resolve<Unibase.Core.Helpers.IFileHelper>().SaveFileAsync(file, request.Identity?.TenantId ?? 0);
            }

            // The model's journal by its manager: the posted fields fill what the model leaves unset (the parent's fields named after
            // its key as the document's: journaldate, journalno as invoicedate, invoiceno); its terms, when it names none, are its lines
            // by ledger and tax group (their price times quantity, less their discount); the manager is given the model, its terms, the
            // model's lists of the other types it takes and the posted values.
            async Task<ActionResponse> SaveModelJournalAsync(BaseRequest model, MethodInfo save)
            {
                var type = model.GetType();
                string parentStem = form.ParentPkColumn[..^2];
                foreach (var f in fields.Where(f => f.Value != null && !(f.Value is string { Length: 0 })))
                {
                    var property = type.GetProperty(f.Key.StartsWith(parentStem, StringComparison.OrdinalIgnoreCase) ? stem + f.Key[parentStem.Length..] : f.Key, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                    if (property == null || !property.CanWrite || !(property.PropertyType.IsValueType || property.PropertyType == typeof(string))
                        || !Equals(property.GetValue(model), property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null)) continue;
                    try { property.SetValue(model, Db.ConvertTo(f.Value, property.PropertyType)); } catch (InvalidCastException) { } catch (FormatException) { }
                }
                var termsProperty = type.GetProperty(type.Name + "Terms");
                if (termsProperty.GetValue(model) == null)
                {
                    var terms = (System.Collections.IList)Activator.CreateInstance(termsProperty.PropertyType);
                    var termType = termsProperty.PropertyType.GetGenericArguments()[0];
                    var lines = ((System.Collections.IEnumerable)type.GetProperty(type.Name + "Items").GetValue(model) ?? Array.Empty<object>()).Cast<dynamic>();
                    foreach (var byLedger in lines.GroupBy(l => ((long)l.AccountId, (long)l.TaxGroupId)))
                    {
                        dynamic term = Activator.CreateInstance(termType);
                        term.AccountId = byLedger.Key.Item1;
                        term.TaxGroupId = byLedger.Key.Item2;
                        term.TotalAmount = byLedger.Sum(l => (decimal)(l.UnitPrice * l.Quantity));
                        term.DiscountAmount = byLedger.Sum(l => (decimal)l.RowDiscount);
                        term.TaxAdjustments = (dynamic)Activator.CreateInstance(termType.GetProperty("TaxAdjustments").PropertyType);
                        terms.Add(term);
                    }
                    termsProperty.SetValue(model, terms);
                }
                var arguments = save.GetParameters().Select((p, i) => i == 0 ? request : i == 1 ? model : p.ParameterType == typeof(object) ? fields
                    : type.GetProperties().FirstOrDefault(q => q.PropertyType == p.ParameterType)?.GetValue(model)).ToArray();
                dynamic made = await (dynamic)save.Invoke(Unibase.Dependency.DependencyConfig.Container.Resolve(save.DeclaringType), arguments);
                return made.Status != ResponseStatus.Success ? ActionResponse.CreateErrorResponse(made.Code ?? "1", made.Message)
                    : new ActionResponse { PkValue = (long)made.Result.JournalId };
            }

            // The provider of a form action row (by its ControllerClass or class name; one named in the row's own case first), and whether it runs before the save (its ActionType 1).
            Unibase.Platform.Forms.Providers.IFormActionProvider Provider(System.Data.DataRow action) =>
                (providers ??= GetActionProvidersAsync()).OrderBy(p => p.ControllerClass != (string)action[0] && p.GetType().FullName != (string)action[0]).FirstOrDefault(p => string.Equals(p.ControllerClass, (string)action[0], StringComparison.OrdinalIgnoreCase) || string.Equals(p.GetType().FullName, (string)action[0], StringComparison.OrdinalIgnoreCase));
            static bool Before(object provider) => Equals(provider.GetType().GetProperty("ActionType")?.GetValue(provider), 1);

            // An action run as the host's form route runs it, given the key, its request object, its documents (each a table's row
            // under its key column) and the form with its industry; the posted values as the Expando object the actions read.
            Task<ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> RunAsync(Unibase.Platform.Forms.Providers.IFormActionProvider provider, object idValue, ExpandoObject requestObject, List<Unibase.Platform.Forms.Requests.DocParameter> documents) =>
                Unibase.Platform.Forms.Providers.OlderFormActions.ExecuteAsync(provider, request, new Unibase.Platform.Forms.Providers.FormActionProviderObject { IdValue = idValue, DefaultPKValue = Convert.ToInt64(idValue ?? 0L), FormId = formId, RequestObject = requestObject, DocParametersList = documents,
                    Form = new Unibase.Platform.Forms.Providers.FormActionForm { Industry = form.Industry, FormKey = formId } });
            static Unibase.Platform.Forms.Requests.DocParameter Document(string table, string pkColumn, IDictionary<string, object> parameters) =>
                new Unibase.Platform.Forms.Requests.DocParameter { DocType = table, Parameters = parameters, PrimaryKeyColumn = pkColumn, Pk_DatatypeUniqueKey = typeof(long).FullName };
            static ExpandoObject Expando(IDictionary<string, object> values) =>
                values as ExpandoObject ?? (ExpandoObject)values.Aggregate((IDictionary<string, object>)new ExpandoObject(), (o, f) => { o[f.Key] = f.Value; return o; });
            // An action's request object, before the save and after it: the posted values at its top, and again (or as given) as RequestObj with its documents as DocParameters.
            static ExpandoObject Posted(IDictionary<string, object> values, List<Unibase.Platform.Forms.Requests.DocParameter> documents, IDictionary<string, object> requestObj = null)
            {
                IDictionary<string, object> posted = Expando(values);
                posted["RequestObj"] = Expando(requestObj ?? values);
                posted["DocParameters"] = documents;
                return (ExpandoObject)posted;
            }

            // The columns of a table with their types (the document's and its parent's), as the database's catalogue gives them.
            async Task<Dictionary<string, string>> ColumnsAsync(string table) =>
                (await Db.ColumnsAsync(request.Connection)).GetValueOrDefault(table) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // The next code of the series (the document's number or its parent's).
            async Task<string> NextCodeAsync(object series)
            {
                var generated = await new Unibase.Platform.Series.Managers.SeriesManager().GenerateSeriesCodeAsync(request, new Unibase.Platform.Series.Requests.GenerateSeries { SeriesId = Convert.ToInt64(series) });
                return generated.Result?.SeriesCode;
            }
        }

    

        /// <summary>Values laid over others by name, whatever their case: where two names differ only in case, the later stands, under its own name.</summary>
        private static Dictionary<string, object> Over(Dictionary<string, object> under, IEnumerable<KeyValuePair<string, object>> values)
        {
            foreach (var v in values) { under.Remove(v.Key); under[v.Key] = v.Value; }
            return under;
        }

        /// <summary>The posted form saved as a row of the form's table (a new row when recordId is
        /// 0); the result is the row's key.</summary>
        public async Task<ActionResponse> SaveDynamicFormAsync(ActionRequest request, long formId, System.Dynamic.ExpandoObject obj, object parentObject, long recordId, bool skipPermissionCheck)
        {
            var data = Over(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), obj);
            if (recordId > 0)
            {
                var srequest = SelectRequest.FromRequest(request);
                srequest.Filter(Exp.Eq("formid", formId));
                var form = (await GetSingleAsync<Form>(srequest)).Result;
                if (form != null) data[form.PkColumn] = recordId;
            }
            var saved = await SaveDynFormAsync(request, formId, data);
            return new ActionResponse { Status = saved.Status, Code = saved.Code, Message = saved.Message, Result = saved.Result, PkValue = saved.PkValue };
        }
    }
}
