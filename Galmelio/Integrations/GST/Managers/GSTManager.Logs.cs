using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Integrations.GST.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Managers
{
    /// <summary>
    /// The reads and writes of the filing logs (galmeliotransact_gstrshowlog a section of a return,
    /// galmeliotransact_gstrinvoicelog an invoice of it), of the filing jobs
    /// (galmeliotransact_gstintegrators) and the return's invoice and HSN reads.
    /// </summary>
    internal partial class GSTManager
    {
        /// <summary>
        /// The live section log (StatusId 1) of one job, tax classification, GSTR1 type and place of
        /// supply; Result is null when there is none.
        /// </summary>
        public async Task<SelectResponse<GSTRLog>> GetGSTRLogByIdAsync(SelectRequest request, long GSTIntegratorId, int TaxclassificationId, string GSTR1Type, string POS)
        {
            var srequest = SelectRequest.FromRequest(request);
            Exp exp = Exp.Eq(GSTRLog.Property.GSTIntegratorId.ToString(), GSTIntegratorId);
            exp &= Exp.Eq(GSTRLog.Property.TaxclassificationId.ToString(), TaxclassificationId);
            exp &= Exp.Eq(GSTRLog.Property.GSTR1Type.ToString(), GSTR1Type);
            exp &= Exp.Eq(GSTRLog.Property.POS.ToString(), POS);
            exp &= Exp.Eq(GSTRLog.Property.StatusId.ToString(), 1);
            srequest.Filter(exp);
            return await GetSingleAsync<GSTRLog>(srequest);
        }

        /// <summary>
        /// The log row of an invoice already sent with a return; null when the invoice was never logged.
        /// </summary>
        public async Task<SelectResponse<Infos.GSTRShowLog>> GetGSTRShowLogByInvoiceNoAsync(SelectRequest request, string InvoiceNo)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Infos.GSTRShowLog.Property.InvoiceNo.ToString(), InvoiceNo));
            var info = await GetSingleAsync<Infos.GSTRShowLog>(srequest);
            return info.Result == null ? null : info;
        }

        /// <summary>
        /// Logs an invoice sent with a return under its section log (the job's live log of the same
        /// classification and GSTR1 type): a logged invoice of the job gets the new status and note,
        /// another one a new row.
        /// </summary>
        public async Task<ActionResponse> SaveGSTRInvoiceLogAsync(ActionRequest request, Requests.GSTRShowLog obj)
        {
            var srequest = new SelectRequest() { Identity = request.Identity };
            try
            {
                srequest.Filter(Exp.Eq(GSTRLog.Property.GSTIntegratorId.ToString(), obj.GSTIntegratorId)
                    & Exp.Eq(GSTRLog.Property.TaxclassificationId.ToString(), obj.TaxclassificationId)
                    & Exp.Eq(GSTRLog.Property.GSTR1Type.ToString(), obj.GSTR1Type)
                    & Exp.Eq(GSTRLog.Property.StatusId.ToString(), 1));
                var section = await GetSingleAsync<GSTRLog>(srequest);

                var logged = await GetDataTableAsync(request, new Select("galmeliotransact_gstrinvoicelog").Columns("gstlogid").Where(Exp.Eq("gstintegratorid", obj.GSTIntegratorId) & Exp.Eq("invoiceno", obj.InvoiceNo)));

                var entity = new global::Integrations.GST.Entities.GSTRInvoiceLogEntity();
                if (logged.Rows.Count > 0)
                {
                    entity = await _repository.GetAsync<global::Integrations.GST.Entities.GSTRInvoiceLogEntity>(new SelectRequest() { Identity = request.Identity }, logged.Rows[0]["gstlogid"]);
                    entity.__Id = Convert.ToInt64(logged.Rows[0]["gstlogid"]);
                }
                else
                {
                    entity.__IsNewEntity = true;
                    entity.InvoiceId = obj.InvoiceId;
                    entity.InvoiceNo = obj.InvoiceNo;
                    entity.GSTIntegratorId = obj.GSTIntegratorId;
                    entity.TaxclassificationId = obj.TaxclassificationId;
                    entity.ReturnPeriod = obj.ReturnPeriod;
                    entity.FromGSTNo = obj.FromGSTNo;
                    entity.ToGSTNo = obj.ToGSTNo;
                }
                entity.GSTRLogId = section.Result?.GSTRLogId ?? 0;
                entity.GSTStatusId = obj.GSTStatusId;
                entity.SyncLogStatusId = obj.SyncLogStatusId;
                entity.Note = string.IsNullOrEmpty(obj.Note) && obj.GSTStatusId == 2 ? "Saved Successfully" : obj.Note;
                var result = await _repository.SaveAsync(request, entity);
                if (result.Status == ResponseStatus.Error)
                    return ActionResponse.CreateErrorResponse("1", result.Message);
                return ActionResponse.CreateSuccessResponse("GSTRInvoiceLog saved successfully", result.PkValue);
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>
        /// Marks the job's log row of an invoice deleted (GSTStatusId 5, StatusId 3), as the section
        /// delete does; the "D_" that marks an invoice for deletion is not part of the logged number.
        /// </summary>
        public async Task<ActionResponse> DeleteGSTRInvoiceLogAsync(ActionRequest request, Requests.GSTRShowLog obj)
        {
            try
            {
                string invoiceNo = obj.InvoiceNo.StartsWith("D_") ? obj.InvoiceNo.Substring(2) : obj.InvoiceNo;
                Update sql = new Update("galmeliotransact_gstrinvoicelog").Value("Note", "Record has been deleted").Value("GSTStatusId", 5).Value("StatusId", 3)
                    .Where(Exp.Eq("GSTIntegratorId", obj.GSTIntegratorId) & Exp.Eq("InvoiceNo", invoiceNo));
                var result = await _repository.ExecuteAsync(request, sql);
                if (result.Status == ResponseStatus.Error)
                    return result;
                return ActionResponse.CreateSuccessResponse("GSTRInvoiceLog Updated Successfully");
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>
        /// The filing job (its installed app, version and stage) that the request's filter names; null
        /// when there is none.
        /// </summary>
        public async Task<SelectResponse<GetIntegrators>> GetGSTIntegratorStageByReturnPeriodAsync(SelectRequest request)
        {
            var info = await GetSingleAsync<GetIntegrators>(request);
            return info.Result == null ? null : info;
        }

        /// <summary>
        /// The filing job of the id, with its installed app, version and stage.
        /// </summary>
        public async Task<SelectResponse<GetIntegrators>> GSTIntegratorAsync(SelectRequest request, long GSTIntegratorId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(GetIntegrators.Property.GSTIntegratorId.ToString(), GSTIntegratorId));
            return await GetSingleAsync<GetIntegrators>(srequest);
        }

        /// <summary>
        /// The GSTIN's portal details (galmeliocrm_gstindetails) by column name; empty when the
        /// GSTIN is not registered.
        /// </summary>
        public async Task<IDictionary<string, object>> GetGstDetailsByGstnoAsync(SelectRequest request, string GstNo)
        {
            var table = await GetDataTableAsync(request, new Select("galmeliocrm_gstindetails").AllColumns().Where(Exp.Eq("gstinno", GstNo)));
            var details = new Dictionary<string, object>();
            if (table.Rows.Count > 0)
                foreach (DataColumn column in table.Columns)
                    details[column.ColumnName] = table.Rows[0][column];
            return details;
        }

        /// <summary>
        /// The B2C large invoices, one row an invoice, of one seller GSTIN, invoice type and date
        /// range, narrowed by the rates, supply types and places of supply when they are given.
        /// </summary>
        public async Task<SelectResponse<List<B2CLInvoices>>> GetGSTInvoicesListAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<decimal> Rates, List<string> supplyTypes, List<string> pos)
        {
            var srequest = SelectRequest.FromRequest(request);
            Exp exp = Exp.Eq(B2CLInvoices.Property.InvoiceTypeId.ToString(), invoicetypeid);
            if (Rates.Count > 0)
                exp &= Exp.In(B2CLInvoices.Property.Rate.ToString(), Rates);
            if (supplyTypes.Count > 0)
                exp &= Exp.In(B2CLInvoices.Property.SupplyType.ToString(), supplyTypes);
            if (pos.Count > 0)
                exp &= Exp.In(B2CLInvoices.Property.POS.ToString(), pos);
            exp &= Exp.Eq(B2CLInvoices.Property.FromGSTNo.ToString(), GSTNo);
            exp &= Exp.Between(B2CLInvoices.Property.InvoiceDate.ToString(), fromdate, todate);
            exp &= !Exp.Like(B2CLInvoices.Property.InvoiceNo.ToString(), "#");
            exp &= Exp.Eq(B2CLInvoices.Property.TaxClassificationId.ToString(), (int)Enums.TaxClassification.B2cLarge);
            srequest.Filter(exp);
            return await GetListAsync<B2CLInvoices>(srequest);
        }

        /// <summary>
        /// The HSN rows of one seller GSTIN, invoice type and date range, narrowed by the rates and
        /// HSN codes when they are given.
        /// </summary>
        public async Task<SelectResponse<List<Infos.HsnSummary>>> GSTHsnInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<decimal> Rates, List<string> hsnCodes)
        {
            var srequest = SelectRequest.FromRequest(request);
            Exp exp = Exp.Eq(Infos.HsnSummary.Property.InvoiceTypeId.ToString(), invoicetypeid);
            if (Rates.Count > 0)
                exp &= Exp.In(Infos.HsnSummary.Property.Rate.ToString(), Rates);
            if (hsnCodes.Count > 0)
                exp &= Exp.In(Infos.HsnSummary.Property.HSN.ToString(), hsnCodes);
            exp &= Exp.Eq(Infos.HsnSummary.Property.FromGSTNo.ToString(), GSTNo);
            exp &= Exp.Between(Infos.HsnSummary.Property.InvoiceDate.ToString(), fromdate, todate);
            exp &= !Exp.Like(Infos.HsnSummary.Property.InvoiceNo.ToString(), "#");
            srequest.Filter(exp);
            return await GetListAsync<Infos.HsnSummary>(srequest);
        }
    }
}
