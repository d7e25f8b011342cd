/*
 * Rebuilds or voids the cost-of-goods-sold voucher for an invoice of type 1 or 3. For a status
 * other than draft, active or void, it removes the system-generated journal's allocations and
 * entries and finds the inventory ledger setting. It then clears earlier cost allocations of the
 * stored invoice's items, reruns the allocation procedure, sums allocated quantity times unit cost
 * and saves a voucher form with that total. For a void status it voids the journal, returns the
 * voucher to a first stage and deletes the given items' cost and item allocations. A failing step
 * returns an error response at once, so later steps do not run.
 */
using System;
using Unibase.Platform.Managers;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Platform.Apps.Managers;
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using System.Linq;
using System.Dynamic;
using Unibase.Platform.Forms.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Entities;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        
    public async Task<ActionResponse<Invoice>> SaveCOGAsync(ActionRequest request, Requests.Invoice Invobj, List<InvoiceItem> items)
    {
            // The branch is chosen by the status sent in the request object, not by the status of
            // the stored invoice.
            var InvoiceStatusId = Invobj.InvoiceStatusId;
        
        
        var selectRequest = SelectRequest.FromRequest(request);
        var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
        var stageManager = DependencyConfig.Resolve<IStageManager>();
        
        //remove existing journal entries for cogs and generate them again
        
        long journalid=0;
        // Both keep their initial values when no system-generated journal is found, and in that
        // case go into the voucher form unchanged.
        string journalno="";
        // For example, a status outside the three named ones with type 3 enters here, while type 2
        // matches neither branch and goes straight to the success response.
        if((InvoiceStatusId!=(int)Enums.InvoiceStatus.Draft && InvoiceStatusId!=(int)Enums.InvoiceStatus.Active && InvoiceStatusId!=(int)Enums.InvoiceStatus.Void) && (Invobj.InvoiceTypeId==1 || Invobj.InvoiceTypeId==3))
        {
        // This IsSystemGenerated filter is put on the shared selectRequest. Every later read that passes
        // selectRequest carries it too, including the ledger setting, invoice, item, form and
        // data-table reads.
        selectRequest.Filter(Exp.Eq(nameof(Galmelio.Transact.Accounting.Infos.Journal.Property.IsSystemGenerated),true));
        
        // The invoice id is matched against the journal's reference id as a string.
        var journalresponse = await voucherManager.GetJournalByRefIdAsync(selectRequest,Invobj.InvoiceId.ToString());
        if(journalresponse.Result is not null)
        {
            
            journalid=journalresponse.Result.JournalId;
            journalno=journalresponse.Result.JournalNo;
            var entriesresponse = await voucherManager.GetJournalEntriesAsync(selectRequest,journalid);
            
            // An entry's allocations are deleted before the journal's entries are removed below,
            // and the first failed allocation delete returns before that removal.
            foreach(var item in entriesresponse.Result)
            {
                
                var res1 = await voucherManager.DeleteJournalAllocAsync(request,item.JournalEntryId); 
                if(res1.Status==ResponseStatus.Error)
                return ActionResponse<Invoice>.CreateErrorResponse("",res1.Message);
                
            }
            
            var res = await voucherManager.DeleteJournalEntryAsync(request,journalid);
            if(res.Status==ResponseStatus.Error)
            return ActionResponse<Invoice>.CreateErrorResponse("",res.Message);
            
        }
        
        //Check if inventory ledger settings are available

        var dcManager = DependencyConfig.Resolve<Inventory.Managers.IDcManager>();
        // Looks up the setting by line of business and bill-from address; if none exists, the next
        // call retries with address 0, so an address-level setting overrides the line-wide one.
        var ledgerSettingResult = await dcManager.GetCOGAsync(selectRequest, Invobj.LobId, Invobj.BillFromAddressId, (int)Galmelio.Transact.Modules.Inventory.Enums.InventorySettingType.COG);
        if (ledgerSettingResult.Result is null)
        {
            ledgerSettingResult = await dcManager.GetCOGAsync(selectRequest, Invobj.LobId, 0, (int)Galmelio.Transact.Modules.Inventory.Enums.InventorySettingType.COG);
        }
        
        if (ledgerSettingResult.Result is null)
        {
            return ActionResponse<Invoice>.CreateErrorResponse("1", "Inventory Ledger Setting Not Found");
        }
        
        //getinvoice
        var invoiceresult = await  GetInvoiceAsync(selectRequest,Invobj.InvoiceId);
        // A null result and an error status both become the same "Invoice Not Found" response.
        if(invoiceresult.Result is null || invoiceresult.Status ==ResponseStatus.Error)
        {
            return ActionResponse<Invoice>.CreateErrorResponse("1", "Invoice Not Found");
        }
        // The stored invoice number replaces the request's value, and it later fills the voucher's
        // reference number and notes.
        Invobj.InvoiceNo = invoiceresult.Result.InvoiceNo;
        //getinvoiceitems
        
        var itemresult = await  GetInvoiceItemsAsync(selectRequest,Invobj.InvoiceId);
        // Uses the items read from the stored invoice rather than the items parameter, which only
        // the void branch uses.
        if(itemresult.Result.Count > 0)
        {
            
        var itemidsarray = itemresult.Result.Select(x=> x.InvoiceItemId).ToArray();
        // For item ids 11 and 12 this gives "11,12", placed inside the IN list of the delete
        // below.
        var itemids=string.Join(",",itemidsarray);
        
        var queryforitems = "delete from  galmeliotransact_cogsallocation cogs where salesinvoiceitemid in ("+itemids+") ";
        var connectionitems = GetConnectionAsync(request);
        var itemsd = new List<Parameter>();
        
        
        var resitems = await _dbContext.ExecuteAsync(connectionitems,queryforitems,InstructionType.Sql,itemsd);
        }
            
        //saveprocdure-cogentry for generating allocation
        var parameters = new List<Parameter>();

        var spName = "sp_CostOfGoodsAllocation";
        parameters.Add(new Parameter("p_invoiceid", Invobj.InvoiceId));
        parameters.Add(new Parameter("p_invoicetypeid", Invobj.InvoiceTypeId)); 
        
        // A returned error keeps the procedure's message with an empty code, while a thrown
        // exception is turned into an error response with code "417".
        try{
        var result0 = await _repository.ExecuteProcedureAsync(request, spName, parameters);
         if(result0.Status==ResponseStatus.Error)
            return ActionResponse<Invoice>.CreateErrorResponse("",result0.Message);
        }
        catch(Exception ex)
        {
           return ActionResponse<Invoice>.CreateErrorResponse("417",ex.Message.ToString());
        }
        
        //getquerydata by invoiceid -cogallocation
        
        
        var cogquery = "SELECT coalesce(sum(cogs.allocatedquantity*cogs.unitcost),0) as stockvalue  from GalmelioTransact_JournalItems ji inner join GalmelioTransact_JournalEntries je on ji.journalentryid = je.journalentryid inner join GalmelioTransact_Journals j on j.journalid = je.journalid inner join GalmelioTransact_Invoices i on i.invoiceid = j.journalid  inner join  galmeliotransact_cogsallocation cogs on ji.journalitemid = cogs.salesinvoiceitemid where i.invoiceid = "+Invobj.InvoiceId;
        
        var dataTable=await GetDataTableAsync(selectRequest, cogquery);
        
        if(dataTable!=null && dataTable.Rows.Count > 0)
        {
        
        // The first column of the first row is the coalesced sum, so it is 0 when no allocation
        // rows match; for 3 units at 25 and 2 at 10 it is 95.
        var value=Convert.ToDecimal(dataTable.Rows[0][0]);
        
        // A zero total skips the voucher and still ends in success; a credit note flips the sign,
        // so 95 is saved as -95.
        if(value != 0)
        {
            
        //reverse charge for credit note
        if(Invobj.InvoiceTypeId==(int)Enums.InvoiceType.CreditNote)
        value=-value;
        
        //get formid
        
        var formmanager = DependencyConfig.Resolve<IFormManager>();
        var formname="GalmelioTransact_itemreconciliation_vouchergenerate";
        // The form is found by name, and its id is what the voucher save below needs.
        var formresult = await formmanager.GetFormAsync(selectRequest,formname);
        if(formresult.Result is null)
        {
            return ActionResponse<Invoice>.CreateErrorResponse("1", "Voucher Form Not Found");
        }
        
        
        // Property names on this object are the field names handed to the dynamic form save.
        dynamic formobj = new ExpandoObject();
        // Type 1 puts the setting's debit account first and its credit account second; every other
        // type reaching here, such as 3, swaps them.
        if(Invobj.InvoiceTypeId==1)
        {
        formobj.firstledgerid=ledgerSettingResult.Result.DebitAccount;
        formobj.secondledgerid=ledgerSettingResult.Result.CreditAccount;
        }
        else
        {
        formobj.firstledgerid=ledgerSettingResult.Result.CreditAccount;
        formobj.secondledgerid=ledgerSettingResult.Result.DebitAccount;
        }
        
        // Carries the id and number of the journal found earlier, or their initial values if there
        // was none.
        formobj.journalid=journalid;
        formobj.refid=Invobj.InvoiceId;
        formobj.journaldate=Invobj.InvoiceDate;
        formobj.refdate=Invobj.InvoiceDate;
        formobj.refno=Invobj.InvoiceNo;
        formobj.journalno=journalno;
        formobj.notes="Voucher generated for Cost of Goods Sold (COGS) againest :"+Invobj.InvoiceNo;
        formobj.issystemgenerated=true;
        formobj.branchid=Invobj.BillFromAddressId;
        formobj.totalamount=value;
        formobj.journaltypeid=3;
        
        
        // The save runs under the original request, not the filtered selectRequest.
        var voucherresult = await formmanager.SaveDynFormAsync(request,formresult.Result.FormId,formobj);
        if(voucherresult.Status==ResponseStatus.Error)
            return ActionResponse<Invoice>.CreateErrorResponse("417",voucherresult.Message.ToString());
            
        }
        }
        
        
        }// end of if not draft/review/void
        else if(InvoiceStatusId==(int)Enums.InvoiceStatus.Void && (Invobj.InvoiceTypeId==1 || Invobj.InvoiceTypeId==3))
        {
        
        //void the cogs journal and remove the allocations of the invoice items
        
        var journalresponse = await voucherManager.GetJournalByRefIdAsync(selectRequest,Invobj.InvoiceId.ToString());
        // With no journal found, nothing is voided or deleted and the method still returns
        // success.
        if(journalresponse.Result is not null)
        {
            
            // If voiding fails, the method returns the error before the stage reset and the
            // allocation removal below.
            var voidres = await voucherManager.VoidJournalAsync(request,journalresponse.Result.JournalId);
            if(voidres.Status==ResponseStatus.Error)
            return ActionResponse<Invoice>.CreateErrorResponse("",voidres.Message);
            
            var data = await _repository.GetAsync<VoucherEntity>(selectRequest,journalresponse.Result.JournalId);
            // The stage is reset only when the voucher exists and has a non-zero stage.
            if(data is not null && data.StageId != 0)
            {
                var stageresponse = await stageManager.GetFirstStageAsync(selectRequest,data.InstalledAppId,3);
                data.StageId=stageresponse.Result.StageId;
                await _repository.SaveAsync(request,data);
            }
            
            // Uses the caller's items list, so an empty list skips both deletes.
            if(items.Count > 0)
            {
            
            var itemidsarray = items.Select(x=> x.InvoiceItemId).ToArray();
            var itemids=string.Join(",",itemidsarray);
            
            // Cost allocations are deleted first, then the item allocations, on the same
            // connection with an empty parameter list.
            var queryforitems = "delete from  galmeliotransact_cogsallocation cogs where salesinvoiceitemid in ("+itemids+") ";
            var connectionitems = GetConnectionAsync(request);
            var itemsd = new List<Parameter>();
            
            var resitems = await _dbContext.ExecuteAsync(connectionitems,queryforitems,InstructionType.Sql,itemsd);
            
            queryforitems = "delete from  galmeliotransact_invoiceitemallocations cogs where salesinvoiceitemid in ("+itemids+") ";
            resitems = await _dbContext.ExecuteAsync(connectionitems,queryforitems,InstructionType.Sql,itemsd);
            }
            
        }
        
        }// end of if void
        
            // Every path without an error ends here, and the response carries no invoice.
            return ActionResponse<Invoice>.CreateSuccessResponse("COG Saved Successfully", null);
            
    }// end of method
    
        
    }//end class
    
}//end namespace
