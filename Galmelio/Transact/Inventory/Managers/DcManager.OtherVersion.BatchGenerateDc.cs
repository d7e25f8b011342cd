/*
 * Turns delivered delivery records in a date range into new customer-side records. All "Dc" rows
 * are read, then filtered in memory by status and CreatedDate. For each match, the customer's form
 * data row is loaded, an anonymous object with status "New" and type "DC_CUS" is built from the
 * record and customer, and it is added as form data to a form looked up by identifier. A
 * FormContext is opened and disposed for each matching record.
 */
using Galmelio.Transact.Inventory.Infos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Attributes;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        public async Task<ActionResponse<List<string>>> Batch_Generate_DC(ActionRequest request, DateTime FromDate, DateTime ToDate)
        {
            SelectRequest req = new SelectRequest();
            List<string> listIds = new List<string>();
            Exp exp = new Exp();
            SortList sorting = new SortList();
            SelectResponse<List<Dc>> dccomb = new SelectResponse<List<Dc>>();
            IFormManager formManager = request.Framework.Get<IFormManager>();
            // No status or date condition is given here, so every Dc row comes back and the
            // filtering happens in the loop.
            SelectResponse<List<Dc>> result = await formManager.DBSelectData(request.AppId, request.DomainId, request.UserId, "Dc", exp, sorting);
            SelectResponse<Form> Tenant = await formManager.DBGetFormByFormIdentifier(request.AppId, request.DomainId, request.UserId, "14538444964081", typeof(Form).Name);
            SelectResponse<Form> FormData = await formManager.DBSelectFormDataById(request.AppId, request.DomainId, request.UserId, "20221201125043251156150", "20221201125043199909849");
            foreach (Dc item in result.Data)
            {
                // Both bounds are inclusive and compare full timestamps. With ToDate at midnight
                // on the 5th, a record created at 10:00 that day is skipped.
                if (item.DcStatus == "Delivered" && item.CreatedDate >= FromDate && item.CreatedDate <= ToDate)
                {
                    using (var context = new FormContext(request))
                    {
                        // The customer row must match both the request's FormId and the record's
                        // Dc_Customer value.
                        var customer = await context.FormData
                            .Where(x => x.FormId == request.FormId)
                            .Where(x => x.FormDataId == item.Dc_Customer)
                            .FirstOrDefaultAsync();
                        // DcDate takes the current time, not the source record's date. Billing and
                        // shipping both use the first entry of the customer's Address list.
                        var cus = new
                        {
                            DcDate = (DateTime)System.DateTime.Now,
                            dcnumber = (string)item.DCNumber,
                            Customer = (string)customer.GetPropertyValue("CustomerId"),
                            DC_Merge = new List<string>() { item.Id },
                            Dc_TrnType = "DC_CUS",
                            CustomerBillingAddress = (string)((List<string>)customer.GetPropertyValue("Address"))[0],
                            CustomerShippingAddress = (string)((List<string>)customer.GetPropertyValue("Address"))[0],
                            CreditTerms = (string)customer.GetPropertyValue("PaymentMethod"),
                            Dc_Status = "New",
                        };
                        SelectResponse<Form> cuslist = await formManager.DBGetFormByFormIdentifier(request.AppId, request.DomainId, request.UserId, "14538451261064", typeof(Form).Name);
                        // Each matching record yields one new entry whose DC_Merge list holds only
                        // that record's Id.
                        ActionResponse cbody = await formManager.DBAddFormData(request.AppId, request.DomainId, request.UserId, cuslist.Data.FormId, cus);
                    }
                }
            }
            return null;
        }
       
    }
}
