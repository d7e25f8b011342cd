/*
 * Approves one payment-process row and serves three read-only lookups over tender, organization
 * and contact data. ApprovedPaymentProcessAsync reads the row inside a request transaction. It
 * checks a positive amount with ValidateAndApplyPaymentRulesAsync, which adds followers from the
 * matching finance approval rules, then moves the installed app to its first DeliveryPage stage
 * and writes the approval column. A rule failure rolls back before any stage change or update. The
 * select methods build joined queries and return the rows as a JSON string in
 * SelectResponse.Result.
 */
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Requests;
using System.Data;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Core;

namespace Galmelio.Transact.Payments.Managers;

internal partial class PaymentManager : BaseManager, IPaymentManager
{


    #region Actions

    /// <summary>
    /// Exposed as an action whose single declared parameter is named id. The whole method runs in
    /// one request transaction, and it returns the same success response whether or not any row was
    /// changed.
    /// </summary>
    [ActionMethod(ApiName = "ApprovedPayment", ModuleName = "payments", PackageName = "galmelio", AppName = "transact", Description = "Approved Payment Process", MethodName = "approvedpaymentprocess", UniqueName = "Galmelio_Transact_approved_payment_process", ParamName1 = "id")]
    public async Task<ActionResponse> ApprovedPaymentProcessAsync(ActionRequest request, long PaymentProcessId)
    {
        // StartedLocal tells whether this call opened the transaction. Commit and rollback happen
        // only in that case, so a transaction opened by an outer caller is left for that caller to
        // finish.
        using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // An id of zero skips all reads and writes and still reaches the commit and the
            // success response. An id that matches no row ends the same way.
            if (PaymentProcessId != 0)
            {
                Select select = new Select("galmeliotransact_paymentprocess")
                    .AllColumns()
                    .Where("paymentprocessid", PaymentProcessId);

                // The parameters are taken from the Select itself with the default dialect, so
                // their names match the placeholders that the builder produced for the Where
                // clause.
                List<Unibase.Data.Parameter> param = select.GetParameters(Unibase.Data.Sql.SqlDialect.Default());
                DataTable dt = await GetDataTableAsync(srequest, select, param);
                IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Convert.ToInt64 and Convert.ToDecimal throw on DBNull, so stageid,
                        // organizationid, installedappid and amount must be filled on the row.
                        // Only the first row is used.
                        long StageId = Convert.ToInt64(dt.Rows[0]["stageid"]);
                        long VendorId = Convert.ToInt64(dt.Rows[0]["organizationid"]);
                        long InstalledAppId = Convert.ToInt64(dt.Rows[0]["installedappid"]);
                        string VersionGuid = dt.Rows[0]["VersionGuid"].ToString();
                        decimal Amount = Convert.ToDecimal(dt.Rows[0]["amount"]);

                        // Zero or negative amounts skip the rule check, so no followers are added
                        // for them.
                        if (Amount > 0)
                        {
                            // On a rule error nothing has been written yet. The rollback therefore
                            // discards only what an enclosing unit may hold, and the rule's
                            // message is returned under code "1".
                            ActionResponse _ruleinfo = await ValidateAndApplyPaymentRulesAsync(request, Amount);
                            if (_ruleinfo.Status is ResponseStatus.Error)
                            {
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();

                                return ActionResponse.CreateErrorResponse("1", _ruleinfo.Message);
                            }
                        }

                        IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

                        // Looks up the first stage of the DeliveryPage version type for the
                        // installed app. If no stage is found, the stage step is skipped but the
                        // approval update still runs.
                        SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppId, AppVersionTypes.DeliveryPage);
                        if (stageInfo.Result != null)
                        {
                            long NewStageId = stageInfo.Result.StageId;
                            // The stage is changed only when it differs, so a process already in
                            // the target stage is not moved again. ChangeStage carries both the
                            // old and the new stage id along with the row's VersionGuid.
                            if (NewStageId != StageId)
                            {
                                ChangeStage StageReq = new ChangeStage
                                {
                                    StageId = NewStageId,
                                    InstalledAppId = InstalledAppId,
                                    OldStageId = StageId,
                                    VersionGuid = VersionGuid
                                };

                                ActionResponse stageResponse = await stageManager.ChangeStageAsync(request, StageReq);
                            }
                        }

                        // approvalid receives the row's organizationid, which was read into
                        // VendorId above.
                        Update UpdateApproval = new Update("galmeliotransact_paymentprocess")
                                .Value("approvalid", VendorId)
                                .Where(Exp.Eq("paymentprocessid", PaymentProcessId));

                        await _repository.ExecuteAsync(request, UpdateApproval);
                    }
                }
            }

            if (requestTrans.StartedLocal)
                await request.CommitTransactionAsync();
        }
        return ActionResponse.CreateSuccessResponse("Rule applicable Successfully.");
    }

    /// <summary>
    /// Picks an amount bucket and loads every rule employee in that bucket, then adds each one as a
    /// follower of the rule's creator. It returns error "417" when no rule row matches, and success
    /// otherwise.
    /// </summary>
    public async Task<ActionResponse> ValidateAndApplyPaymentRulesAsync(ActionRequest request, decimal Amount)
    {
        SelectRequest srequest = SelectRequest.FromRequest(request);
        IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
        IFollowerManager followermanager = DependencyConfig.Resolve<IFollowerManager>();

        string compareingtext = string.Empty;
        // The bounds match the SQL CASE below, where 15 * 10000000 = 150000000 and 10 * 10000000 =
        // 100000000. For example, 120000000 gives "morethan10cr". Exactly 150000000 also gives
        // "morethan10cr", because the upper test is strict while the lower one is inclusive.
        if (Amount > 150000000)
        {
            compareingtext = "morethan15cr";
        }
        else if (Amount >= 100000000)
        {
            compareingtext = "morethan10cr";
        }
        else
        {
            compareingtext = "lessthan10cr";
        }

        // Each rule row stores pipe-separated employee ids and names. Unnesting both arrays in the
        // select list pairs them by position and yields one row per employee. The category is
        // computed from financeapprovalamount and compared case-insensitively with the bucket, so
        // every rule in the same bucket matches, whatever its exact amount.
        string select = @"select employee_name as employeename,cast(employeeid as bigint) as employeeid,financeapprovalamount,category,financeapprovalruleid,createdby from ( SELECT unnest(string_to_array(employeeids_text, '|')) AS employee_name, unnest(string_to_array(employeeids, '|')) AS employeeid, financeapprovalamount,  CASE WHEN  financeapprovalamount > 15 * 10000000 THEN 'morethan15cr'  WHEN financeapprovalamount >= 10 * 10000000 THEN 'morethan10cr' else 'lessthan10cr' END AS category,createdby,financeapprovalruleid FROM galmeliotransact_financeapprovalrules ) as d where lower(category)=lower('" + compareingtext + "')";
        // Runs as a raw text query with no parameters, directly on the connection of the current
        // request.
        DataTable dt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), select, InstructionType.Query, null);
        if (dt != null)
        {
            if (dt.Rows.Count > 0)
            {
                // The follower link is always made from the rule's createdby user to the employee.
                // Running the same approval twice calls AddFollowerAsync again with the same
                // pairs.
                foreach (DataRow row in dt.Rows)
                {
                    long employeeid = Convert.ToInt64(row["employeeid"]);
                    long userid = Convert.ToInt64(row["createdby"]);
                    await followermanager.AddFollowerAsync(request, new Unibase.Platform.Forms.Requests.Follower { UserId = userid, FollowId = employeeid });
                }
            }
            else
            {
                // An empty result and a null table give the same "Rules Not Configured." error.
                // ApprovedPaymentProcessAsync treats that error as a reason to stop.
                return ActionResponse.CreateErrorResponse("417", "Rules Not Configured.");
            }
        }
        else
        {
            return ActionResponse.CreateErrorResponse("417", "Rules Not Configured.");
        }
        return ActionResponse.CreateSuccessResponse("Rule applicable Successfully.");
    }

    /// <summary>
    /// Returns one tender with its organization name and two EMD totals, serialized as JSON.
    /// </summary>
    [SelectMethod(ApiName = "gettenderdetailsbytenderid", ParamName1 = "tenderid", AppName = "transact", Description = "gettenderdetailsbytenderid", UniqueName = "Galmelio_Transact_organization_gettenderdetailsbytenderid", MethodName = "gettenderdetailsbytid", ModuleName = "payments", PackageName = "galmelio")]
    public async Task<SelectResponse> GetTenderDeatilsAsync(SelectRequest request, long TenderId)
    {


        // These are exactly the non-aggregated columns of the select below, without the alias. The
        // GROUP BY needs every one of them so the two SUMs collapse payments to one row per
        // tender.
        string[] columns = new string[]
                 {
                  "c.contactname", "td.tenderid", "td.refid1", "td.refid2", "td.tendername", "td.tenderrefnumber","td.organizationid","td.emdamount"
                 };

        // Organizations are joined to contacts on organizationid = contactid, so the organization
        // name comes from its contact record. Payments with emdtypeid 2 are summed into
        // emdpaymentamount, and types 0 or 1 into emdpaidamt. Other types count in neither total.
        // Because of the left join, a tender with no payments still returns one row with both sums
        // at 0.
        Select select = new Select()
                       .Columns("c.contactname as organizationname",
                       "td.tenderid", "td.refid1", "td.refid2", "td.tendername", "td.tenderrefnumber",
                       "td.organizationid","td.emdamount",
                       "SUM(CASE WHEN tp.emdtypeid = 2 THEN COALESCE(tp.emdpaidamount, 0) ELSE 0 END) as emdpaymentamount",
                       "SUM(CASE WHEN tp.emdtypeid in (0,1) THEN COALESCE(tp.emdpaidamount, 0) ELSE 0 END) as emdpaidamt"
                       )
                       .From("galmeliocrm_tenders td")
                       .InnerJoin("galmeliocrm_organizations org", Exp.EqColumns("org.organizationid", "td.organizationid"))
                       .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("org.organizationid", "c.contactid"))
                        .LeftOuterJoin("galmeliotransact_tenderpayments tp", Exp.EqColumns("tp.tenderid", "td.tenderid"))
                       .GroupBy(columns).Where("td.tenderid", TenderId);

        // The parameter is built by hand under the same column name used in Where.
        // GetDataTableAsync receives this list rather than one derived from the Select.
        List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
        parameters.Add(new Unibase.Data.Parameter("td.tenderid", TenderId));

        DataTable dt = await GetDataTableAsync(request, select, parameters);
        // The rows are turned into a list of column-to-value dictionaries and serialized, so
        // Result holds a JSON array string. A tender id that matches nothing gives an empty array.
        List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
        string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
        SelectResponse m = new SelectResponse
        {
            Result = json
        };
        return m;
    }

    /// <summary>
    /// Lists the contact points of one organization, one entry per linked contact, as JSON.
    /// </summary>
    [SelectMethod(ApiName = "getcontactpointsbyorgid", ParamName1 = "orgid", AppName = "transact", Description = "getcontactpointsdetailsyorgid", UniqueName = "Galmelio_Transact_organization_getcontactpointsdetailsyorgid", MethodName = "getcontactpointdetailsyorgid", ModuleName = "payments", PackageName = "galmelio")]
    public async Task<SelectResponse> GetContactPointDeatilsByOrgIdAsync(SelectRequest request, long OrganizationId)
    {


        // The org contact id is joined both to a contact id and to a user id, so a contact appears
        // only if a user row shares its id. It also needs a default phone number, since that join
        // is inner. A missing email becomes '' through COALESCE, which makes mailandphone read
        // like "--" followed by the number. The designation and status joins add no selected
        // columns.
        Select select = new Select()
                      .Columns("galmeliocrm_contacts.contactname",
                      "org.contactname as orgname", "coalesce(galmeliocrm_contactemails.emailaddress,'') as emailaddress",
                      "galmeliocrm_contactnumbers.phonenumber",
                      "galmeliocrm_orgcontacts.orgid", "galmeliocrm_contacts.contactid", "galmeliocrm_orgcontacts.orgcontactid",
                      "unibasecmn_users.photourl",
                      "galmeliocrm_organizations.organizationid",
                       "coalesce(galmeliocrm_contactemails.emailaddress,'')||'--'||galmeliocrm_contactnumbers.phonenumber as mailandphone"
                      )
                      .From("galmeliocrm_orgcontacts")
                          .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_orgcontacts.orgcontactid"))
                          .InnerJoin("unibasecmn_users", Exp.EqColumns("unibasecmn_users.userid", "galmeliocrm_orgcontacts.orgcontactid"))
                      .LeftOuterJoin("galmeliocrm_contactemails", Exp.EqColumns("galmeliocrm_contactemails.contactemailid", "galmeliocrm_contacts.defaultemailid"))
                      .InnerJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contactnumbers.contactnumberid", "galmeliocrm_contacts.defaultnumberid"))
                      .LeftOuterJoin("galmeliocrm_designations", Exp.EqColumns("galmeliocrm_designations.designationid", "galmeliocrm_orgcontacts.designationid"))

                      .LeftOuterJoin("unibase_status", Exp.EqColumns("unibase_status.statusid", "galmeliocrm_contacts.statusid"))
                      .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_orgcontacts.orgid"))
                      .InnerJoin("galmeliocrm_contacts org", Exp.EqColumns("org.contactid", "galmeliocrm_organizations.organizationid"))
                      .Where("galmeliocrm_organizations.organizationid", OrganizationId);

        // The parameter name repeats the Where column so it lines up with the hand-built list
        // passed to GetDataTableAsync.
        List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
        parameters.Add(new Unibase.Data.Parameter("galmeliocrm_organizations.organizationid", OrganizationId));

        DataTable dt = await GetDataTableAsync(request, select, parameters);
        List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
        string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
        SelectResponse m = new SelectResponse
        {
            Result = json
        };
        return m;
    }

    /// <summary>
    /// Returns the same columns as the organization lookup, filtered to one org contact instead. A
    /// contact linked to several organizations gives one row per organization.
    /// </summary>
    [SelectMethod(ApiName = "getcontactpointsbyorgcontactid", ParamName1 = "orgcontactid", AppName = "transact", Description = "getcontactpointsdetailsyorgcontactid", UniqueName = "Galmelio_Transact_organization_getcontactpointsdetailsyorgcontactid", MethodName = "getcontactdetailsyorgcontactid", ModuleName = "payments", PackageName = "galmelio")]
    public async Task<SelectResponse> GetContactPointDeatilsByOrgContactIdAsync(SelectRequest request, long OrgContactId)
    {


        // Uses the same joins, and so the same inner-join requirements, as the organization
        // version. Only the Where column differs.
        Select select = new Select()
                      .Columns("galmeliocrm_contacts.contactname",
                      "org.contactname as orgname", "coalesce(galmeliocrm_contactemails.emailaddress,'') as emailaddress",
                      "galmeliocrm_contactnumbers.phonenumber",
                      "galmeliocrm_orgcontacts.orgid", "galmeliocrm_contacts.contactid", "galmeliocrm_orgcontacts.orgcontactid",
                      "unibasecmn_users.photourl",
                      "galmeliocrm_organizations.organizationid",
                       "coalesce(galmeliocrm_contactemails.emailaddress,'')||'--'||galmeliocrm_contactnumbers.phonenumber as mailandphone"
                      )
                      .From("galmeliocrm_orgcontacts")
                          .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_orgcontacts.orgcontactid"))
                          .InnerJoin("unibasecmn_users", Exp.EqColumns("unibasecmn_users.userid", "galmeliocrm_orgcontacts.orgcontactid"))
                      .LeftOuterJoin("galmeliocrm_contactemails", Exp.EqColumns("galmeliocrm_contactemails.contactemailid", "galmeliocrm_contacts.defaultemailid"))
                      .InnerJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contactnumbers.contactnumberid", "galmeliocrm_contacts.defaultnumberid"))
                      .LeftOuterJoin("galmeliocrm_designations", Exp.EqColumns("galmeliocrm_designations.designationid", "galmeliocrm_orgcontacts.designationid"))

                      .LeftOuterJoin("unibase_status", Exp.EqColumns("unibase_status.statusid", "galmeliocrm_contacts.statusid"))
                      .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_orgcontacts.orgid"))
                      .InnerJoin("galmeliocrm_contacts org", Exp.EqColumns("org.contactid", "galmeliocrm_organizations.organizationid"))
                      .Where("galmeliocrm_orgcontacts.orgcontactid", OrgContactId);

        List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
        parameters.Add(new Unibase.Data.Parameter("galmeliocrm_orgcontacts.orgcontactid", OrgContactId));

        // Serialized the same way as the other lookups. An unknown orgcontactid yields an empty
        // JSON array.
        DataTable dt = await GetDataTableAsync(request, select, parameters);
        List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
        string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
        SelectResponse m = new SelectResponse
        {
            Result = json
        };
        return m;
    }

    #endregion Actions

    /// <summary>
    /// Pairs a numeric id with a text value under the property names shown.
    /// </summary>
    private class AutoCompletePropertyAsync
    {
        public long AutoCompleteIdColumn { get; set; }
        public string AutoCompleteTextColumn { get; set; }
    }
}
