/*
 * Maintains payment terms and their items as action and select methods on a base manager. The
 * refresh action matches a fixed set of term types by name and either rewrites or inserts each one
 * inside a request transaction, and the delete action removes one item row with direct SQL. Most
 * select methods add filters and sorts onto the SelectRequest they receive, changing it in place,
 * and then read single or list results through the base class. A term is found for an organization
 * through its contact default record, and the locked active term is used when none is found or it
 * is inactive.
 */
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Automation.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.Transact.Accounting.Managers
{
    /// <summary>
    /// Reads go through the base manager's GetSingleAsync and GetListAsync, and writes go through
    /// its repository and database context.
    /// </summary>
    class PaymentTermManager : Unibase.Platform.Managers.BaseManager, IPaymentTermManager
    {
        #region :  ACTION METHODS  :
        [Unibase.Platform.DataSources.Attributes.ActionMethod(
            ApiName = "refresh payment term types",
            AppName = "transact",
            Description = "refresh payment term types",
            UniqueName = "galmelio_transact_companies_refreshtermtypes",
            MethodName = "refreshtermtypes",
            ModuleName = "paymentterms",
            PackageName = "galmelio")]
        public async Task<Unibase.Platform.Data.ActionResponse> RefreshPaymentTermTypesAsync(ActionRequest request)
        {
            // Commits only when this call opened the transaction, so a caller that passed in its
            // own transaction keeps control of the commit.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);

                // The fixed term types to keep in step. Existing rows are found by name, and each
                // name is then given the id listed here.
                var termTypes = new[] {
                    new { TermTypeId = 1, TermTypeName = "Percent" },
                    new { TermTypeId = 2, TermTypeName = "Fixed" },
                    new { TermTypeId = 3, TermTypeName = "Remaining" }
                }.ToList();

                // Each type is looked up by name first. Matching rows are rewritten with the fixed
                // id and name, and a missing type is inserted.
                foreach (var termType in termTypes)
                {
                    //Select Query
                    Select select = new Select()
                        .Columns("termtypeid")
                        .From("galmeliotransact_paymenttermtypes")
                        .Where("termtypename", termType.TermTypeName);

                    List<Parameter> param = new List<Parameter>();
                    param.Add(new Parameter("@termtypename", termType.TermTypeName));
                    DataTable dt = await GetDataTableAsync(srequest, select, param);

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            Update update = new Update("galmeliotransact_paymenttermtypes");
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters.Add("termtypeid", termType.TermTypeId);
                            parameters.Add("termtypename", termType.TermTypeName);

                            // The update is keyed on the id read from the first column of the
                            // matched row. Unboxing with (long) requires that column to arrive as
                            // a 64-bit integer.
                            update.Values(parameters).Where(Exp.Eq("termtypeid", (long)dr[0]));

                            ActionResponse response = await _repository.ExecuteAsync(request, update);
                        }
                    }
                    else
                    {
                        bool isNewEntity = true;
                        // Id 0 together with IsNewEntity marks this as an insert. IsIdentity is
                        // false, and termtypeid is passed explicitly below.
                        EntityOptions options = new EntityOptions()
                        {
                            Id = 0,
                            IsIdentity = false,
                            IsNewEntity = isNewEntity,
                            TableName = "galmeliotransact_paymenttermtypes",
                            PkColumn = "termtypeid",
                            IsExcludeFromAudit = false
                        };

                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        if (isNewEntity)
                        {
                            // isNewEntity is set to true just above, so these marker keys are
                            // added on every insert made here.
                            parameters.Add("__IsNewEntity", isNewEntity);
                            parameters.Add("__Id", 0);
                        }

                        parameters.Add("statusid", Definitions.Status.Active);
                        parameters.Add("termtypename", termType.TermTypeName);
                        parameters.Add("termtypeid", termType.TermTypeId);

                        ActionResponse response = await _repository.SaveAsync(request, options, parameters);
                    }
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

            }

            // The same success message is returned whatever the individual update or save calls
            // returned.
            return ActionResponse.CreateSuccessResponse("Payment Term Types Refreshed Successfully");
        }
        [Unibase.Platform.DataSources.Attributes.ActionMethod(
            ApiName = "delete payment term item",
            AppName = "transact",
            Description = "delete payment term item by payment term item id",
            UniqueName = "galmelio_transact_paymentterms_deletepaymenttermitem",
            MethodName = "deletepaymenttermitem",
            ModuleName = "paymentterms",
            PackageName = "galmelio",
            ParamName1 = "id")]
        public async Task<ActionResponse> DeletePaymentTermItemAsync(ActionRequest request, long Id)
        {
            // Bind the Request
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // The table and key column are fixed strings, and only the id is bound as the @PkId
            // parameter.
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            String __TableName = "galmeliotransact_paymenttermitems";
            String __PkColumn = "paymenttermitemid";
            String sql = "DELETE FROM " + __TableName + " WHERE " + __PkColumn + "=@PkId";
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@PkId", Id));
            ConnectionInfo connection = GetConnectionAsync(request);
            // The affected row count is not used, so the success message is also returned when no
            // row had that id.
            int returnvalue = await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, parameters);
            return ActionResponse.CreateSuccessResponse("Payment Term Item Deleted Successfully");

        }
        #endregion

        #region:     SELECT METHODS     :
        [SelectMethod(

            ApiName = "getpaymenttermbyorg",
            ParamName1 = "organizationid",
            ParamName2 = "lobid",
            AppName = "transact",
            Description = "getaddressbycontactid",
            UniqueName = "galmelio_transact_paymentterms_getpaymenttermbyorg",
            MethodName = "getpaymenttermbyorg",
            ModuleName = "paymentterms",
            PackageName = "galmelio"
        )]
        public async Task<SelectResponse<PaymentTerm>> GetPaymentTermByOrgAsync(SelectRequest srequest, long OrganizationId, long LobId)
        {
            // Thin wrapper so the organization lookup can be reached as a select method under its
            // own API name.
            SelectResponse<PaymentTerm> ptInfo = await GetPaymentTermAsync(srequest, OrganizationId, LobId);
            return ptInfo;
        }

        public async Task<SelectResponse<PaymentTerm>> GetDefaultPaymentTermAsync(SelectRequest srequest)
        {
            // The default term is the one with Lock set and an active status. The request's filter
            // is set to this expression before the single read.
            Exp exp = Exp.Eq(PaymentTerm.Property.Lock.ToString(), true);
            exp &= Exp.Eq(PaymentTerm.Property.StatusId.ToString(), Unibase.Platform.Data.Definitions.Status.Active);
            srequest.Filter(exp);

            SelectResponse<PaymentTerm> ptInfo = await GetSingleAsync<PaymentTerm>(srequest);
            return ptInfo;
        }

        [SelectMethod(
            ApiName = "getdefaultpaymenttermbyorgandlob",
            ParamName1 = "organizationid",
            ParamName2 = "lobid",
            AppName = "transact",
            Description = "getdefaultpaymenttermbyorgandlob",
            UniqueName = "galmelio_transact_paymentterms_getdefaultpaymenttermbyorgandlob",
            MethodName = "getdefaultpaymenttermbyorgandlob",
            ModuleName = "paymentterms",
            PackageName = "galmelio"
        )]
        public async Task<SelectResponse<PaymentTerm>> GetDefaultPaymentTermByOrgAndLobAsync(SelectRequest srequest, long OrganizationId, long LobId)
        {
            SelectResponse<PaymentTerm> PaymentTermInfo = await GetPaymentTermByOrgAsync(srequest, OrganizationId, LobId);

            // Falls back to the default when the organization has no term, or when its term is
            // inactive. For example, a contact default pointing at an inactive term still returns
            // the locked default.
            if (PaymentTermInfo?.Result == null || PaymentTermInfo.Result.StatusId == Unibase.Platform.Data.Definitions.Status.InActive)
            {
                PaymentTermInfo = await GetDefaultPaymentTermAsync(srequest);
            }

            return PaymentTermInfo;
        }
        public async Task<SelectResponse<PaymentTerm>> GetPaymentTermByNameAsync(SelectRequest srequest, string name)
        {
            // Exact string match on the term name, followed by a single-row read.
            srequest.Filter(Exp.EqString(PaymentTerm.Property.PaymentTermName.ToString(), name));

            SelectResponse<PaymentTerm> ptInfo = await GetSingleAsync<PaymentTerm>(srequest);

            return ptInfo;
        }

        [SelectMethod(

            ApiName = "get all paymentterms",
            AppName = "transact",
            Description = "Get the list of all paymentterms",
            UniqueName = "unibase_transact_paymenterms_getallpaymentterms",
            MethodName = "allpaymentterms",
            ModuleName = "paymentterms",
            PackageName = "galmelio",
            HasIdValue = true
        )]
        public async Task<SelectResponse<List<PaymentTerm>>> GetPaymentTermsAsync(SelectRequest srequest, long LobId)
        {
            // The list uses only the filter and sort already on the request.
            SelectResponse<List<PaymentTerm>> ptInfo = await GetListAsync<PaymentTerm>(srequest);
            return ptInfo;
        }

        public async Task<SelectResponse<PaymentTerm>> GetPaymentTermAsync(SelectRequest srequest, long OrganizationId, long LobId)
        {
            IContactDetailManager conDetailsManager = DependencyConfig.Resolve<IContactDetailManager>();

            SelectResponse<PaymentTerm> pcInfo = new SelectResponse<PaymentTerm>();
            // With OrganizationId 0 no lookup happens, and the response comes back with a null
            // Result.
            if (OrganizationId != 0)
            {

                Exp exp = srequest.Filter();
                // Contact defaults with Lock set are excluded, and the newest by LastUpdatedDate
                // comes first.
                exp &= !Exp.Eq(Galmelio.Transact.PriceLists.Infos.ContactDefault.Property.Lock.ToString(), true);
                srequest.Filter(exp);
                srequest.SortBy(new SortList { new Sort("LastUpdatedDate", SortOrder.Desc) });

                long BranchId = 0;
                var Settings = srequest.Identity.Settings;
                if (Settings != null)
                {
                    // The branch comes from the identity's "branchid" setting, and stays 0 when
                    // the identity has no settings.
                    BranchId = Convert.ToInt64(srequest.Identity.GetSetting<long>("branchid"));
                }
                SelectResponse<Galmelio.Transact.PriceLists.Infos.ContactDefault> cgp = await conDetailsManager.GetContactDefaultAsync(srequest, OrganizationId, LobId, BranchId);

                // The second overload adds its id filter onto the request's existing filter, so
                // the lock exclusion and sort added above are still on it.
                if (cgp.Result != null)
                    pcInfo = await GetPaymentTermAsync(srequest, cgp.Result.PaymentTermId);
            }

            return pcInfo;
        }
        [SelectMethod(

            ApiName = "getpaymentterm",
            AppName = "transact",
            Description = "getpaymentterm",
            UniqueName = "unibase_transact_paymentterms_getpaymentterm",
            MethodName = "getpaymentterm",
            ModuleName = "paymentterms",
            PackageName = "galmelio",
            ParamName1 = "paymenttermid"
        )]
        public async Task<SelectResponse<PaymentTerm>> GetPaymentTermAsync(SelectRequest srequest, long paymenttermid)
        {
            // The existing filter is combined with the id, so any conditions already on the
            // request also apply.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(PaymentTerm.Property.PaymentTermId.ToString(), paymenttermid);
            srequest.Filter(exp);

            SelectResponse<PaymentTerm> info = await base.GetSingleAsync<PaymentTerm>(srequest);
            return info;
        }

        public async Task<SelectResponse<PaymentTermItem>> GetPaymentTermItemAsync(SelectRequest srequest, long PaymentTermId, int Days)
        {
            PaymentTermItem prevItem = null;
            int index = 0;
            try
            {

                Exp exp = srequest.Filter();
                // Only active items of the given term are read, sorted by LateTenure ascending so
                // thresholds are checked from the shortest tenure up.
                exp &= Exp.And(Exp.Eq(PaymentTermItem.Property.PaymentTermId.ToString(), PaymentTermId), Exp.Eq(PaymentTermItem.Property.StatusId.ToString(), Unibase.Platform.Data.Definitions.Status.Active));
                srequest.Filter(exp);
                srequest.SortBy(new SortList { new Sort("LateTenure", SortOrder.Asc) });


                SelectResponse<List<PaymentTermItem>> objlist = await GetListAsync<PaymentTermItem>(srequest);
                foreach (var item in objlist.Result)
                {
                    // An item covers Days when Days is at most GraceDays plus LateTenure, and the
                    // first such item in sort order is returned. For example, with items
                    // (LateTenure 0, GraceDays 5) and (30, 5), Days 20 skips the first (threshold
                    // 5) and returns the second (threshold 35).
                    int GraceDay = item.GraceDays + item.LateTenure;
                    if (index == 0)
                    {
                        if (Days <= GraceDay)
                        {
                            return new SelectResponse<PaymentTermItem>()
                            {
                                Result = item
                            };
                        }
                    }
                    index++;
                    if (Days <= GraceDay)
                    {
                        return new SelectResponse<PaymentTermItem>()
                        {
                            Result = item
                        };
                    }
                }
                // Reached when no item covers Days, for example Days 40 in the case above.
                // prevItem is never assigned, so Result is null.
                return new SelectResponse<PaymentTermItem>()
                {
                    Result = prevItem
                };
            }
            catch (Exception ex)
            {
                // Any failure from the query or the loop propagates to the caller.
                throw ex;
            }
        }

        public async Task<SelectResponse<List<PaymentTermItem>>> GetPaymentTermItemsAsync(SelectRequest srequest, long PaymentTermId)
        {
            IContactDetailManager conDetailsManager = DependencyConfig.Resolve<IContactDetailManager>();

            SelectResponse<PaymentTerm> pcInfo = new SelectResponse<PaymentTerm>();

            // Unlike the single-item lookup, this reads items of every status, newest updated
            // first.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(PaymentTermItem.Property.PaymentTermId.ToString(), PaymentTermId);
            srequest.Filter(exp);
            srequest.SortBy(new SortList { new Sort("LastUpdatedDate", SortOrder.Desc) });
            SelectResponse<List<PaymentTermItem>> objlist = await GetListAsync<PaymentTermItem>(srequest);

            return objlist;
        }
        #endregion

    }
}
