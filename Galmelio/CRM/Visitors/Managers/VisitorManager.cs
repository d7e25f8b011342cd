/*
 * Serves visitor records for a check-in flow. It looks visitors up by code, id or mobile number,
 * turns away those whose status marks them as checked out or declined, renders a printable pass
 * from a stored template, records agreement and photo updates, and checks for existing mobile or
 * email matches. Several lookups AND an equality onto the caller's SelectRequest filter, write it
 * back in place and then fetch one row with GetSingleAsync, so the request object keeps the added
 * condition afterwards. Where one code matches several visitor rows, the row with the newest
 * createddate is the one used. Pass rendering chains a template lookup, GetVisitordataByIdAsync
 * for joined display text and GetVisitorByIdAsync for entity fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Visitors.Infos;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Templates.Infos;
using Unibase.Data.Expressions;
using System.Web;
using System.Text.Json;
using Math = System.Math;
using System.Dynamic;

namespace Galmelio.CRM.Visitors.Managers
{
    /// <summary>
    /// Members used here but not declared in this class, such as _dbContext, _repository, Db,
    /// GetSingleAsync, GetDataTableAsync and GetConnection, come from BaseManager. The SelectMethod
    /// and ActionMethod attributes publish methods under the given unique and method names.
    /// </summary>
    class VisitorManager : BaseManager, IVisitorManager
    {
        [SelectMethod(ApiName = "Get  pre visitors", AppName = "crm", Description = "Get pre visitors", UniqueName = "galmelio_transact_visitors_Getprevisitors", MethodName = "Getprevisitors", ModuleName = "visitors", PackageName = "galmelio", ParamName1 = "code")]
        public async Task<SelectResponse<Visitor>> GetpreVisitorsAsync(SelectRequest srequest, string code)
        {
            // The code equality is ANDed onto whatever filter the caller already set, and the
            // result is stored back on srequest.
            var exp = srequest.Filter();
            exp &= Exp.Eq(Visitor.Property.Code.ToString(), code);
            srequest.Filter(exp);
            var visData = await GetSingleAsync<Visitor>(srequest);
            // An unknown code gives the 404 "valid Uniqueid" error and status 2 gives the
            // checked-out error. Every other status, including 3, returns the visitor, unlike
            // GetVisitorsIDAsync, which also refuses 3.
            if (visData.Result != null)
            {
                var refstatusid = visData.Result.RefStatusId;
                if (refstatusid != 2)
                {
                    return visData;
                }
                else
                {
                    return SelectResponse<Visitor>.CreateErrorResponse("404", "you have been already checked out");
                }
            }
            else
            {
                return SelectResponse<Visitor>.CreateErrorResponse("404", "Please Enter A Valid Uniqueid!");
            }
        }

        /// <summary>
        /// Runs the same code lookup but answers statuses 2 and 3 with 417 errors, and otherwise
        /// returns a joined row as serialized JSON instead of a typed Visitor.
        /// </summary>
        [SelectMethod(ApiName = "Get  pre visitors id", AppName = "crm", Description = "Get pre visitors id", UniqueName = "galmelio_transact_visitors_Getprevisitorsid", MethodName = "getprevisitorid", ModuleName = "visitors", PackageName = "galmelio", ParamName1 = "code")]
        public async Task<SelectResponse> GetVisitorsIDAsync(SelectRequest srequest, string code)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(Visitor.Property.Code.ToString(), code);
            srequest.Filter(exp);
            var visData = await GetSingleAsync<Visitor>(srequest);
            if (visData.Result == null)
            {
                return SelectResponse.CreateErrorResponse("404", "Please Enter A Valid Uniqueid!");
            }
            var refstatusid = visData.Result.RefStatusId;
            if (refstatusid == 2)                                       // refstatusid 2 refers to 'checkedout'
            {
                return SelectResponse.CreateErrorResponse("417", "you have been already checked out");
            }
            else if (refstatusid == 3)                                  // refstatusid 3 refers to 'declined'
            {
                return SelectResponse.CreateErrorResponse("417", "please Check-In First");
            }
            else
            {
                // One code can belong to several visit rows; ordering by createddate descending
                // and reading Rows[0] picks the newest visit's id.
                var select = "select visitorid,* from galmeliocrm_visitors  where code=@code order by createddate desc";
                var codeParams = new List<Parameter> { new Parameter("@code", code) };
                var dt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), select, InstructionType.Text, codeParams);
                var visitorid = dt.Rows[0]["visitorid"].ToString();
                // The inner joins drop the row when the visitor's employee contact or city has no
                // match, so in that case the table comes back with no rows.
                var select1 = "select e.contactname,c.cityname,* from galmeliocrm_visitors v " +
                    " inner join galmeliocrm_contacts e on e.contactid = v.employeeid" +
                    " inner join galmeliocrm_cities c on c.cityid = v.cityid" +
                    " where v.visitorid=" + visitorid;
                var dt1 = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), select1);
                var tabledata = dt1.ToJson();
                // Result holds the serialized table, so callers parse it themselves.
                var json = System.Text.Json.JsonSerializer.Serialize(tabledata);

                return new SelectResponse { Result = json };
            }
        }

        /// <summary>
        /// Plain lookup of one visitor by id through the filtered request. It behaves the same as
        /// GetVisitorsAsync and GetInstallappAsync.
        /// </summary>
        public async Task<SelectResponse<Visitor>> GetVisitorByIdAsync(SelectRequest request, long VisitorId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Visitor.Property.VisitorId.ToString(), VisitorId);
            request.Filter(exp);
            var data = await GetSingleAsync<Visitor>(request);

            return data;
        }

        /// <summary>
        /// Resolves the id to its code, then to the newest visit with that code, and returns that
        /// visit's display row. For example, if ids 10 and 15 share a code and 15 is newer, passing
        /// 10 returns the row for 15.
        /// </summary>
        public async Task<SelectResponse> GetVisitordataByIdAsync(SelectRequest request, long VisitorId)
        {
            // The id filter is written onto request even though the queries below are raw SQL, so
            // the caller's request carries this condition afterwards.
            var exp = request.Filter();
            exp &= Exp.Eq(Visitor.Property.VisitorId.ToString(), VisitorId);
            request.Filter(exp);
            var select = "select code from galmeliocrm_visitors  where visitorid=" + VisitorId.ToString() + "";
            var dt = await _dbContext.GetTableAsync(GetConnectionAsync(request), select);
            if (dt.Rows.Count == 0)
            {
                return SelectResponse.CreateErrorResponse("1", "visitor  Not Found");
            }
            var code = dt.Rows[0]["code"].ToString();
            var select1 = "select visitorid from galmeliocrm_visitors  where code=@code order by createddate desc";
            var codeParams = new List<Parameter> { new Parameter("@code", code) };
            var dt1 = await _dbContext.GetTableAsync(GetConnectionAsync(request), select1, InstructionType.Text, codeParams);
            // The row found above guarantees the code exists, so this query has at least that row,
            // and Rows[0] is the newest match.
            var id = Convert.ToInt64(dt1.Rows[0]["visitorid"]);

            // Builds the display fields. datetime joins date and time as "DD/MM/YYYY & HH:MI:SS
            // AM". purposeofvisit values 1 to 5 map to labels, and any other value leaves
            // purposeofvisittype null. The column aliases here are the keys GetVisitorshtmlAsync
            // reads.
            var sql = "select d.fullname,d.code,(d.checkindate|| ' & ' ||d.checkintime) as datetime,d.cityname,d.contactname," +
                "Case when d.purposeofvisit=1 then 'Interview'  when d.purposeofvisit=2 then 'Official Meeting' " +
                " when d.purposeofvisit=3 then 'Meeting an Employee'  when d.purposeofvisit=4 then 'Package Delivery'" +
                " when d.purposeofvisit=5 then 'Others' end as purposeofvisittype,d.photourl " +
                "from (select v.visitorid,v.fullname,v.code,v.photourl,  " +
                "TO_CHAR(v.checkindate, 'DD/MM/YYYY') as checkindate,  " +
                "UPPER(TO_CHAR(v.checkindate, 'HH:MI:SS AM')) AS checkintime" + ",v.purposeofvisit,c.cityname, " +
                "e.contactname from galmeliocrm_visitors v " +
                "inner join galmeliocrm_contacts e on e.contactid = v.employeeid" +
                " inner join galmeliocrm_cities c on c.cityid = v.cityid)d where visitorid = " + id;

            var dt2 = await _dbContext.GetTableAsync(GetConnectionAsync(request), sql);
            var tabledata = dt2.ToJson();
            var json = System.Text.Json.JsonSerializer.Serialize(tabledata);
            return new SelectResponse { Result = json };
        }

        [SelectMethod(ApiName = "Get visitors Html", AppName = "crm", Description = "Get visitors Html", UniqueName = "galmelio_transact_visitors_GetvisitorsHtml", MethodName = "getvisitorshtml", ModuleName = "visitors", PackageName = "galmelio", ParamName1 = "visitorid")]
        public async Task<SelectResponse<PrintTemplate>> GetVisitorshtmlAsync(SelectRequest srequest, long VisitorId)
        {
            // If no template is registered under the provider name, templateid stays 0 and the
            // later GetTemplateAsync call is made with 0.
            var templateid = 0L;
            var templateManager = DependencyConfig.Resolve<ITemplateManager>();
            var templateInfos = await templateManager.GetTemplatesAsync(srequest, "Galmelio_Extension_CRM_CRM_TemplateProvider_Visitors");

            if (templateInfos.Result != null && templateInfos.Result.Count > 0)
            {
                // When several templates come back, the first one in the list is used.
                templateid = templateInfos.Result[0].TemplateId;
            }

            var result = new SelectResponse<PrintTemplate>();
            var printTemplate = new PrintTemplate();
            var _dbContext = DependencyConfig.Resolve<IDbContext>();

            var helper = new TemplateHelper(_dbContext);

            // The task's Result is read directly, which waits for the query to finish before its
            // response is inspected.
            var visitordata = GetVisitordataByIdAsync(srequest, VisitorId);

            var res=  visitordata.Result;
            // A missing visitor yields an error response from GetVisitordataByIdAsync, whose
            // Result is checked here.
            if (res.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "visitor  Not Found");
            }

            // The JSON is expected to be a list of row dictionaries. Index 0 is the single display
            // row, keyed by the SQL aliases.
            var deserializeObj = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(res.Result);
            var city = deserializeObj[0]["cityname"].ToString();
            var contactname=deserializeObj[0]["contactname"].ToString();
            var purposeofvisit= deserializeObj[0]["purposeofvisittype"].ToString();
            var date= deserializeObj[0]["datetime"];

            // This entity lookup uses VisitorId exactly as passed, while city, host and purpose
            // came from the newest row sharing its code. Name, phone, photo and image can
            // therefore come from a different visit row than the display fields.
            var VisitorInfo_ = await GetVisitorByIdAsync(srequest, VisitorId);
            if (VisitorInfo_.Result != null)
            {
                var tInfo = await templateManager.GetTemplateAsync(srequest, templateid);

                var templateInfo = tInfo.Result;

                if (templateInfo == null)
                {
                    return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
                }
                var CreatedDate = VisitorInfo_.Result.CheckInDate.ToString("dd-MM-yyyy hh:mm:ss tt");
                // Stored template text is URL-decoded before placeholder substitution.
                var template = HttpUtility.UrlDecode(templateInfo.TemplateText.ToString());
                var multiTemplateText = "";

                  // Each placeholder is swapped for its HTML-encoded value, and Replace changes
                  // every occurrence. Matching is case-sensitive, as in {{HostName}}, and
                  // placeholders not listed here stay in the output literally.
                  if (template.Contains("{{fullname}}"))
                    {

                         template = template.Replace("{{fullname}}", HttpUtility.HtmlEncode(VisitorInfo_.Result.FullName));
                    }

                if (template.Contains("{{cityname}}"))
                {
                    template = template.Replace("{{cityname}}", HttpUtility.HtmlEncode(city));
                }

                if (template.Contains("{{purposeofvisit}}"))
                {
                    template = template.Replace("{{purposeofvisit}}", HttpUtility.HtmlEncode(purposeofvisit));
                }

                if (template.Contains("{{phonenumber}}"))
                {
                    template = template.Replace("{{phonenumber}}", HttpUtility.HtmlEncode(VisitorInfo_.Result.MobileNumber));
                }

                if (template.Contains("{{code}}"))
                {
                    template = template.Replace("{{code}}", HttpUtility.HtmlEncode(VisitorInfo_.Result.Code));
               }

                // {{createddate}} receives the "date & time" text built in SQL, not the
                // CreatedDate string formatted above.
                if (template.Contains("{{createddate}}"))
                {
                    template = template.Replace("{{createddate}}", HttpUtility.HtmlEncode(date.ToString()));

               }

                if (template.Contains("{{photourl}}"))
                {
                    template = template.Replace("{{photourl}}", HttpUtility.HtmlEncode(VisitorInfo_.Result.PhotoUrl));
               } 

                 if (template.Contains("{{HostName}}"))
                {
                    template = template.Replace("{{HostName}}", HttpUtility.HtmlEncode(contactname));
               } 

                if (template.Contains("{{imageurl}}"))
                {
                    template = template.Replace("{{imageurl}}", HttpUtility.HtmlEncode(VisitorInfo_.Result.ImageUrl));
               }

                multiTemplateText = template;

                // FileName is fixed and PkId ties the rendered pass back to the requested visitor
                // id.
                printTemplate.PrintHTML = multiTemplateText;
                printTemplate.FileName = "Visitors";
                printTemplate.PkId = VisitorId;
                result.Result = printTemplate;
                return result;
            }
            else
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "visitor  Not Found");
            }
        }

        /// <summary>
        /// Sets agreement to true for a visitor that GetVisitorsAsync finds. Success is returned
        /// once the update runs, without checking how many rows changed.
        /// </summary>
        [ActionMethod(ApiName = "visitor agreement", AppName = "crm", Description = "visitor agreement", UniqueName = "galmelio_transact_visitors_visitoragreement", MethodName = "visitoragreement", ModuleName = "visitors", PackageName = "galmelio", ParamName1 = "visitorid")]
        public async Task<ActionResponse<Visitor>> VisitorAgreementAsync(ActionRequest arequest, long VisitorId)
        {
            var srequest = SelectRequest.FromRequest(arequest);
            var parameters = new List<Parameter>();
            var connection = GetConnection(srequest);
            var visitorinfo = await GetVisitorsAsync(srequest, VisitorId);
            if (visitorinfo.Result != null)
            {
                parameters.Add(new Parameter("@visitorid", VisitorId));
                var Agreementupdate = "update galmeliocrm_visitors set agreement=true where visitorid=" + visitorinfo.Result.VisitorId + "";
                var sqlvoucher = await _dbContext.ExecuteAsync(connection, Agreementupdate, InstructionType.Text, parameters);
                return ActionResponse<Visitor>.CreateSuccessResponse("Agreement Success");
            }
            else
            {
                return ActionResponse<Visitor>.CreateErrorResponse("", "Visitor Not Found");

            }

        }

        /// <summary>
        /// Succeeds only when no visitor row is linked to the given mobile number or email id. Any
        /// match returns the "already exists" error.
        /// </summary>
        [ActionMethod(ApiName = "check Mobile Number", AppName = "crm", Description = "check Mobile Numbert", UniqueName = "galmelio_transact_visitors_checkMobileNumber", MethodName = "checkmobilenumber", ModuleName = "visitors", PackageName = "galmelio", ParamName1 = "mobilenumber", ParamName2 = "emailid")]
        public async Task<ActionResponse<Visitor>> checkMobileNumberAsync(ActionRequest arequest, string mobileNumber, string emailId)
        {
            await Task.Delay(0);

            var srequest = SelectRequest.FromRequest(arequest);
            var parameters = new List<Parameter>();
            var connection = GetConnection(srequest);

            var sql = new Select("galmeliocrm_visitors").AllColumns();
            // The two subqueries are ORed, so a match on the mobile number alone, or on the email
            // alone, is enough to block.
            sql.Where(Exp.InQuery("visitorid", new Select("galmeliocrm_visitornumbers").Columns("visitorid").Where("mobilenumber", mobileNumber))
                | Exp.InQuery("visitorid", new Select("galmeliocrm_visitoremails").Columns("visitorid").Where("emailid", emailId)));
            var viparam = new List<Parameter>();
            var visitors = await GetDataTableAsync(srequest, sql, viparam);
            if (visitors.Rows.Count == 0)
            {
                return ActionResponse<Visitor>.CreateSuccessResponse("success");
            }

            return ActionResponse<Visitor>.CreateErrorResponse("", "Mobile Number And Email Id Alredy Exit");
        }

        /// <summary>
        /// Finds the visitor most recently updated for a mobile number in the numbers table, then
        /// loads that visitor through the filtered request.
        /// </summary>
        [SelectMethod(ApiName = "getvisitorsbymobilenumber", AppName = "crm", Description = "getvisitorsbymobilenumber", UniqueName = "galmelio_transact_visitors_getvisitorsbymobilenumber", MethodName = "visitorsbymobilenumber", ModuleName = "visitors", PackageName = "galmelio", ParamName1 = "mobilenumber")]
        public async Task<SelectResponse<Visitor>> VisitorsbyMobileNumberAsync(SelectRequest srequest, string MobileNumber)
        {
            var exp = srequest.Filter();
            var select = "select visitorid,* from galmeliocrm_visitornumbers  where mobilenumber=@mobilenumber order by lastupdateddate desc";
            var mobileParams = new List<Parameter> { new Parameter("@mobilenumber", MobileNumber) };
            var dt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), select, InstructionType.Text, mobileParams);
            if (dt.Rows.Count == 0)
            {
                return SelectResponse<Visitor>.CreateErrorResponse("404", "Visitor Not Found");
            }
            // When a number is linked to several visitors, the row with the latest lastupdateddate
            // decides which visitor is loaded.
            var visitorid = dt.Rows[0]["visitorid"];
            exp &= Exp.Eq(Visitor.Property.VisitorId.ToString(), visitorid);
            srequest.Filter(exp);
            var visitor = await GetSingleAsync<Visitor>(srequest);

            return (visitor);
        }

        [SelectMethod(ApiName = "getinstallappid", AppName = "crm", Description = "getinstallappid", UniqueName = "galmelio_crm_visitors_getinstallappid", MethodName = "getinstallappid", ModuleName = "visitors", PackageName = "galmelio", ParamName1 = "visitorid")]
        public async Task<SelectResponse<Visitor>> GetInstallappAsync(SelectRequest srequest, long VisitorId)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(Visitor.Property.VisitorId.ToString(), VisitorId);
            srequest.Filter(exp);

            return await GetSingleAsync<Visitor>(srequest);
        }
        /// <summary>
        /// GetVisitorsAsync adds the same id filter as GetVisitorByIdAsync and is the lookup
        /// VisitorAgreementAsync relies on.
        /// </summary>
        public async Task<SelectResponse<Visitor>> GetVisitorsAsync(SelectRequest srequest, long VisitorId)
        {
            var exp = srequest.Filter();

            exp &= Exp.Eq(Visitor.Property.VisitorId.ToString(), VisitorId);

            srequest.Filter(exp);
            var data = await GetSingleAsync<Visitor>(srequest);

            return data;
        }
        /// <summary>
        /// Stores the posted image value as the visitor's photourl. The payload must contain
        /// "visitorid" and "image" keys, and a missing key makes the dictionary indexer throw.
        /// </summary>
        [ActionMethod(ApiName = "VisitorCapture ", AppName = "crm", Description = "image Capture ", UniqueName = "Galmelio_crm_Visitor_Capture", MethodName = "SaveVisitorImage", ModuleName = "visitors", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveVisitorImageAsync(ActionRequest request, ExpandoObject obj)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                IDictionary<string, dynamic> dictObj = obj;
                var visitorid = Convert.ToInt64(dictObj["visitorid"].ToString());
                var Photourl = dictObj["image"].ToString();

                var parameters = new Dictionary<string, object>();

                parameters.Add("photourl", Photourl);

                var Update = new Update("galmeliocrm_visitors");
                Update.Values(parameters)
                      .Where(Exp.Eq("visitorid", visitorid));

                var ds = await _repository.ExecuteAsync(request, Update);

                // The commit happens only when this call opened the transaction, so an enclosing
                // transaction is left for its owner to commit.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                return ActionResponse.CreateSuccessResponse("Your Image Saved Successfully", ds.Result);
            }
        }
    
        /// <summary>
        /// Returns the newest visitor row as an ExpandoObject. Rows sort by createddate descending
        /// with nulls last, and ties go to the higher visitorid. Unless includeInactive is set,
        /// only rows with statusid 1 are considered.
        /// </summary>
        public async Task<ActionResponse<ExpandoObject>> SelectLast(SelectRequest request, bool includeInactive)
        {
            var select = new Select("galmeliocrm_visitors").AllColumns();
            if (request.Filter() != null) select.Where(request.Filter());
            if (!includeInactive) select.Where("statusid", 1);
            // The ordering and LIMIT are appended to the generated SQL text, and the builder's
            // parameters are passed along so the filter values stay bound.
            var rows = await GetDataTableAsync(request, select.ToString() + " ORDER BY createddate DESC NULLS LAST, visitorid DESC LIMIT 1", select.GetParameters());
            ExpandoObject entity = null;
            if (rows.Rows.Count > 0)
            {
                IDictionary<string, object> e = new ExpandoObject();
                // DBNull values are turned into null so callers see ordinary nulls in the dynamic
                // object.
                foreach (System.Data.DataColumn c in rows.Columns) e[c.ColumnName] = rows.Rows[0][c] is DBNull ? null : rows.Rows[0][c];
                entity = (ExpandoObject)e;
            }
            // With no matching row, the response is still Success, with a null Result.
            return new ActionResponse<ExpandoObject> { Status = ResponseStatus.Success, Result = entity };
        }

        /// <summary>
        /// Marks the visitor as a return visitor and resets checkindate and lastupdateddate to the
        /// same local time. It blocks until the update completes, and the null connection argument
        /// is passed straight to Db.ExecuteAsync.
        /// </summary>
        public void UpdateVisitorBeenHere(string entityName, object visitorId, Unibase.Platform.Keys.UniqueKey templateId)
        {
            var sql = "UPDATE galmeliocrm_visitors SET visittype = @visittype, checkindate = @now, lastupdateddate = @now WHERE visitorid = @visitorid";
            Db.ExecuteAsync(null, sql, new List<Parameter>
            {
                new Parameter("visittype", (int)Galmelio.CRM.Visitors.ViewMap.VisitType.ReturnVisitor),
                new Parameter("now", DateTime.Now),
                new Parameter("visitorid", Convert.ToInt64(visitorId))
            }).GetAwaiter().GetResult();
        }
}
    }
