/*
 * Reads and saves per-contact credit and tax details, and reads contact defaults and employee
 * leverage, using the BaseManager query helpers. It also works out a contact's available credit.
 * Most lookups set an equality filter on the caller's SelectRequest and pass it to GetSingleAsync
 * or GetListAsync, so the request keeps that filter afterwards. SaveContactDetailsAsync opens a
 * transaction and reads the existing rows to decide between insert and update and which credit
 * fields to keep. It then saves, commits only when it started the transaction itself, and re-reads
 * the saved row. GetAvailableLimitAsync subtracts the invoice manager's due amount from
 * GetCreditLimitAsync's latest limit.
 */
using Galmelio.Transact.Automation.Entities;
using Galmelio.Transact.Automation.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.PriceLists.Infos;
using System;

namespace Galmelio.Transact.Automation.Managers
{
    #region ContactDetailManager

    internal partial class ContactDetailManager : BaseManager, IContactDetailManager
    {

        /// <summary>
        /// Adds LobId and ContactId equality to the request's existing filter. When BranchId is
        /// non-zero, the whole OR group is ANDed in as one term, so a default matches if BranchIds
        /// is like the branch, is empty, or is "0". This lets defaults without a branch list apply
        /// to every branch. A BranchId of 0 applies no branch condition.
        /// </summary>
        public async Task<SelectResponse<Galmelio.Transact.PriceLists.Infos.ContactDefault>> GetContactDefaultAsync(SelectRequest srequest, long ContactId, long LobId, long BranchId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(ContactDefault.Property.LobId.ToString(), LobId);
            exp &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), ContactId);
            if (BranchId != 0)
                exp &= Exp.Like(ContactDefault.Property.BranchIds.ToString(), BranchId.ToString()) | Exp.Eq(ContactDefault.Property.BranchIds.ToString(), "") | Exp.Eq(ContactDefault.Property.BranchIds.ToString(), "0");
            srequest.Filter(exp);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }

        /// <summary>
        /// ANDs employee and LOB equality onto whatever filter the request already carries and
        /// returns a single matching leverage row.
        /// </summary>
        public async Task<SelectResponse<EmployeeLeverage>> GetLeverageAsync(SelectRequest srequest, long EmployeeId, long LobId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(EmployeeLeverage.Property.EmployeeId.ToString(), EmployeeId);
            exp &= Exp.Eq(EmployeeLeverage.Property.LobId.ToString(), LobId);
            srequest.Filter(exp);
            var info = await GetSingleAsync<EmployeeLeverage>(srequest);
            return info;
        }
        #region GetContactDetailSingle

        /// <summary>
        /// Replaces the request's filter with ContactId equality rather than ANDing onto it, so
        /// this finds a contact's detail row by contact, not by its own key.
        /// </summary>
        public async Task<SelectResponse<ContactDetail>> GetContactDetailAsync(Unibase.Platform.Data.SelectRequest request, long Id)
        {
            request.Filter(Exp.Eq(Galmelio.Transact.Automation.Infos.ContactDetail.Property.ContactId.ToString(), Id));
            var List = await GetSingleAsync<ContactDetail>(request);
            return List;
        }
        #endregion

        #region GetContactDetails
        public async Task<SelectResponse<List<ContactDetail>>> GetContactDetailAsync(SelectRequest request, bool IsExcluded, int IsAutomated, int IsOverride)
        {
            Exp expression = request.Filter();

            request.Filter(Exp.Eq(ContactDetail.Property.IsExcluded.ToString(), false));
            expression &= Exp.Eq(ContactDetail.Property.IsAutomated.ToString(), IsAutomated);
            expression &= Exp.Eq(ContactDetail.Property.IsOverrideCreditLimit.ToString(), IsOverride);

            request.Filter(expression);

            var List = await GetListAsync<ContactDetail>(request);
            return List;
        }
        #endregion

        /// <summary>
        /// Looks up by the detail row's own key, replacing any filter. SaveContactDetailsAsync uses
        /// it to reload the row it just saved.
        /// </summary>
        public async Task<SelectResponse<ContactDetail>> GetContactDetailByIdAsync(SelectRequest request, long Id)
        {
            request.Filter(Exp.Eq(ContactDetail.Property.ContactDetailId.ToString(), Id));
            var List = await GetSingleAsync<ContactDetail>(request);
            return List;
        }
        #region SaveContactDetailsAsync
        public async Task<ActionResponse<ContactDetail>> SaveContactDetailsAsync(ActionRequest request, Galmelio.Transact.Automation.Requests.ContactDetail obj)
        {
            // StartedLocal tells whether this call opened the transaction. The commit further down
            // runs only then, so when an outer transaction already exists, its owner decides the
            // commit.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                // Reads go through the same transaction and identity, so they see the rows this
                // save writes before commit.
                SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                var cont = await GetContactDetailAsync(rrequest, obj.ContactId);

                // Looks for an excluded row for the same contact and credit rule. This replaces
                // the ContactId filter left on rrequest by the lookup above.
                Exp exp = Exp.Eq(ContactDetail.Property.ContactId.ToString(), obj.ContactId);
                exp &= Exp.Eq(ContactDetail.Property.CreditRuleId.ToString(), Convert.ToInt64(obj.CreditRuleId));
                exp &= Exp.Eq(ContactDetail.Property.IsExcluded.ToString(), true);
                rrequest.Filter(exp);

                var inf = await GetListAsync<ContactDetail>(rrequest);
                // An excluded row takes precedence. Its id, exclusion flag, limit, automation flag
                // and rule overwrite the incoming values, so the save updates that row and it
                // stays excluded.
                if (inf.Result.Count > 0)
                {
                    obj.IsExcluded = inf.Result[0].IsExcluded;
                    obj.ContactDetailId = inf.Result[0].ContactDetailId;
                    obj.CreditLimit = inf.Result[0].CreditLimit;
                    obj.IsAutomated = inf.Result[0].IsAutomated;
                    obj.CreditRuleId = inf.Result[0].CreditRuleId;
                }
                else if (cont.Result != null)
                {
                    // Stored credit settings win over incoming ones when the row is overridden or
                    // not automated. Example: stored override 1 with limit 50000 gives limit 50000
                    // and rule 0, whatever was sent. Stored automated 1 with override 0 keeps the
                    // incoming limit and rule.
                    if (cont.Result.IsOverrideCreditLimit == 1 || cont.Result.IsAutomated == 0)
                    {
                        obj.IsOverrideCreditLimit = cont.Result.IsOverrideCreditLimit;
                        obj.CreditLimit = cont.Result.CreditLimit;
                        if (cont.Result.IsOverrideCreditLimit == 1)
                            obj.CreditRuleId = 0;
                        else
                            obj.CreditRuleId = cont.Result.CreditRuleId;
                        obj.IsAutomated = cont.Result.IsAutomated;
                    }
                    // Any existing row's id is copied, so the save updates it instead of adding a
                    // second row for the contact.
                    obj.ContactDetailId = cont.Result.ContactDetailId;
                }

                ContactDetailEntity entity;
                // An id of 0 means no existing row was found, so the entity is inserted; otherwise
                // it is updated in place.
                if (obj.ContactDetailId == 0)
                {
                    entity = new ContactDetailEntity() { __IsNewEntity = true };
                }
                else
                {
                    entity = new ContactDetailEntity() { __IsNewEntity = false };
                }
                entity.__Id = obj.ContactDetailId;
                entity.ContactId = obj.ContactId;
                entity.CreditLimit = obj.CreditLimit;
                entity.PaymentTermId = obj.PaymentTermId;
                entity.LedgerId = obj.LedgerId;
                entity.TinNo = obj.TinNo;
                entity.TinDate = obj.TinDate;
                entity.ITDate = obj.ITDate;
                entity.ITNo = obj.ITNo;
                entity.CSTNo = obj.CSTNo;
                entity.CSTDate = obj.CSTDate;
                entity.CreditRuleId = obj.CreditRuleId;
                entity.GstNo = obj.GstNo;
                entity.PanNo = obj.PanNo;
                entity.IsAutomated = obj.IsAutomated;
                entity.IsExcluded = obj.IsExcluded;
                entity.IsOverrideCreditLimit = obj.IsOverrideCreditLimit;

                // Saved through the original request so the write joins the transaction opened
                // above.
                var en = await _repository.SaveAsync<ContactDetailEntity>(request, entity);
                if (requestTrans.StartedLocal)
                {
                    await request.CommitTransactionAsync();
                }
                SelectResponse<ContactDetail> orgDetailInfo = new SelectResponse<ContactDetail>();
                if (en.Result.__Id != 0)
                {
                    orgDetailInfo = await GetContactDetailByIdAsync(rrequest, en.Result.__Id);
                }
                // The response is built from the re-read row, not from obj. It therefore shows
                // stored values and joined names such as ContactName, SpocName and
                // PaymentTermName.
                Galmelio.Transact.Automation.Infos.ContactDetail sinfo = new Galmelio.Transact.Automation.Infos.ContactDetail { ContactId = orgDetailInfo.Result.ContactId, ContactName = orgDetailInfo.Result.ContactName, SpocId = orgDetailInfo.Result.SpocId, SpocName = orgDetailInfo.Result.SpocName, CreditLimit = orgDetailInfo.Result.CreditLimit, PaymentTermId = orgDetailInfo.Result.PaymentTermId, TaxTypeId = orgDetailInfo.Result.TaxTypeId, LedgerId = orgDetailInfo.Result.LedgerId, TinNo = orgDetailInfo.Result.TinNo, TinDate = orgDetailInfo.Result.TinDate, ITDate = orgDetailInfo.Result.ITDate, ITNo = orgDetailInfo.Result.ITNo, CSTNo = orgDetailInfo.Result.CSTNo, CSTDate = orgDetailInfo.Result.CSTDate, CreditRuleId = orgDetailInfo.Result.CreditRuleId, PanNo = orgDetailInfo.Result.PanNo, PaymentTermName = orgDetailInfo.Result.PaymentTermName, IsAutomated = orgDetailInfo.Result.IsAutomated, IsExcluded = orgDetailInfo.Result.IsExcluded };

                return ActionResponse<ContactDetail>.CreateSuccessResponse("Organization Details saved successfully", sinfo);
            }
        }
        #endregion

        /// <summary>
        /// Available limit is the latest credit limit minus the invoice due amount. For example,
        /// limit 100000 with 30000 due gives 70000, and limit 0 with 500 due gives -500.
        /// </summary>
        public async Task<decimal> GetAvailableLimitAsync(SelectRequest srequest, long OrganizationId)
        {
            var invManager = DependencyConfig.Resolve<IInvoiceManager>();
            var CreditLimit = await GetCreditLimitAsync(srequest, OrganizationId);
            var balance = await invManager.GetDueAmountAsync(srequest, OrganizationId);
            decimal creditlimit = 0;
            if (CreditLimit != 0)
                creditlimit = CreditLimit;
            decimal availLimit = creditlimit - balance;
            return availLimit;
        }

        public async Task<decimal> GetCreditLimitAsync(SelectRequest srequest, long ContactId)
        {

            // Builds SQL that returns only the newest row's CreditLimit for the contact, ordered
            // by CreatedDate descending. The ContactId comes in as a query parameter.
            var select_sql = new Select()
                                .From("GalmelioTransact_ContactDetails")
                                .Columns(
                                    "CreditLimit"
                                )
                                .Where("ContactId", ContactId)
                                .OrderBy("CreatedDate", false)
                                .Top(1);
            // The sort is set for the scalar call and then cleared. Afterwards the request has no
            // sort, and any sort the caller had set is not restored.
            srequest.SortBy(new SortList { new Sort("CreatedDate", Unibase.Data.Enums.SortOrder.Descending) });
            var Sql = select_sql.ToString();
            // Reads a single scalar; the Top(1) query returns the latest CreditLimit for the contact.
            var CreditLimit = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Text, select_sql.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
            srequest.SortBy(null);
            return CreditLimit;
        }

        #region GetContactDetailSingle

        public async Task<SelectResponse<ContactDetail>> GetContactDetailBySapInAsync(SelectRequest request, string No)
        {
            // Convert.ToInt64 throws for text that is not a whole number or is out of range, and
            // turns a null string into 0. The request's filter is replaced with sapcin equality.
            request.Filter(Exp.Eq(ContactDetail.Property.sapcin.ToString(), Convert.ToInt64(No)));
            var List = await GetSingleAsync<ContactDetail>(request);
            return List;
        }
        #endregion
    }

    #endregion 
}
