/*
 * Handles the payment gateway round trip and the late-fee dues for invoices. Helper endpoints
 * encrypt text with AES under a caller-supplied key and return Base64, hash strings to hex
 * SHA-256, and decrypt URL-encoded Base64. UpdatePaymentStatus writes a gateway callback onto the
 * payment row matched by reference id. When the remark is "success" and that update succeeds, it
 * reloads the row and passes it to SavePaymentByGateWay, which posts a payment entry for the row's
 * invoices and advances the first invoice's payment stage. GetDuesComponentDataAsync builds one
 * adjusting allocation per invoice, and GetPaymentTermItemsByInvoiceIdAsync runs a fixed report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Payments.Requests;
using Unibase.Dependency;
using Galmelio.CRM.Contacts.Enums;
using Unibase.Data.Enums;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Payment = Galmelio.Transact.Payments.Requests.Payment;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;
using Unibase.Platform.Analytics.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Analytics.Requests;
using Unibase.Platform.Analytics.Infos;

namespace Galmelio.Transact.Payments.Managers
{
	partial class PaymentManager
	{
		/// <summary>
		/// Exposes encryption as a select API taking plainText and Key. The key is encoded as
		/// ASCII, one byte per character, so it must be 16, 24 or 32 characters long; any other
		/// length makes the Key setter throw.
		/// </summary>
		[SelectMethod(ApiName = "get aese ncrypt", AppName = "transact",Description = "get aese ncrypt" ,
			UniqueName = "galmelio_transact_payments_aesencrypt", MethodName = "aesencrypt", 
			PackageName = "galmelio", ModuleName = "payments", 
			ParamName1 = "plainText", ParamName2 = "Key")]
		public async Task<string> AESEncrypt(string plainText, string Key)
		{
            // Delay(0) completes at once; it only gives the async method something to await.
            await Task.Delay(0);

            byte[] key = System.Text.Encoding.ASCII.GetBytes(Key);
            byte[] plaintext = System.Text.Encoding.ASCII.GetBytes(plainText);
            var kgen = System.Security.Cryptography.Aes.Create("AES");
            // ECB uses no IV and keeps the default PKCS7 padding, so the output is the input
            // rounded up to whole 16-byte blocks: 20 bytes become 32, and exactly 16 bytes also
            // become 32.
            kgen.Mode = System.Security.Cryptography.CipherMode.ECB;
            kgen.Key = key;
            var cTransform = kgen.CreateEncryptor();
            var resultArray = cTransform.TransformFinalBlock(plaintext, 0, plaintext.Length);
            // Base64 turns every 3 bytes into 4 characters, so a 32-byte result becomes 44
            // characters.
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// The body must contain both "Key" and "PlainText": a missing entry throws
        /// KeyNotFoundException, and a null value throws on ToString. The helper takes the key
        /// first, unlike the select overload.
        /// </summary>
        [ActionMethod(ApiName = "update aesencrypt", AppName = "transact", Description = "Update aese ncrypt",
		UniqueName = "galmelio_transact_payments_Updateaesencrypt", MethodName = "aesencrypt",
		PackageName = "galmelio", ModuleName = "payments")]
		public async Task<string> AESEncrypt( System.Dynamic.ExpandoObject obj)
		{

            IDictionary<string, object> dictObj = obj;
			string Key = dictObj["Key"].ToString();
            string PlainText = dictObj["PlainText"].ToString();
			return await _AESEncrypt(Key, PlainText);
		}

        /// <summary>
        /// Runs the same steps as the select AESEncrypt, so the same key-length and padding rules
        /// apply.
        /// </summary>
        internal async Task<string> _AESEncrypt(string Key, string PlainText)
        {
            await Task.Delay(0);

            byte[] key = System.Text.Encoding.ASCII.GetBytes(Key);
            byte[] plaintext = System.Text.Encoding.ASCII.GetBytes(PlainText);
            var kgen = System.Security.Cryptography.Aes.Create("AES");
            kgen.Mode = System.Security.Cryptography.CipherMode.ECB;
            kgen.Key = key;
            var cTransform = kgen.CreateEncryptor();
            var resultArray = cTransform.TransformFinalBlock(plaintext, 0, plaintext.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        /// <summary>
        /// Hashes the UTF-8 bytes of the input and returns 64 lowercase hex characters, because the
        /// 32-byte digest gives two characters per byte.
        /// </summary>
        [SelectMethod(ApiName = "get checksum", AppName = "transact", Description = "get checksum",
		UniqueName = "galmelio_transact_payments_checksum", MethodName = "checksum",
		PackageName = "galmelio", ModuleName = "payments",
		ParamName1 = "checksum")]
		public async Task<string> ComputeSha256Hash(string checksum)
		{
            await Task.Delay(0);
            using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(checksum));

                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" pads each byte to two lowercase digits, so 10 becomes "0a" rather than
                    // "a".
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Reverses the encryptors' output when the key is plain ASCII, where its UTF-8 and ASCII
        /// bytes are the same. The ciphertext arrives URL-encoded in "i".
        /// </summary>
        [ActionMethod(ApiName = "update Decrypt", AppName = "transact", Description = "Update Decrypt",
		UniqueName = "galmelio_transact_payments_UpdateDecrypt", MethodName = "Decrypt",
		PackageName = "galmelio", ModuleName = "payments")]
        public async Task<ActionResponse> Decrypt(ActionRequest arequest, ExpandoObject obj)
        {
            await Task.Delay(0);
            
            IDictionary<string, object> dictObj = obj;
            string key = dictObj["Key"].ToString();
            string i = dictObj["i"].ToString();
            string idecode = System.Web.HttpUtility.UrlDecode(i);
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            // UrlDecode turns a raw '+' into a space, so spaces are turned back into '+' before
            // Base64 decoding. Without this, any ciphertext containing '+' would fail to decode.
            byte[] toEncryptArray = Convert.FromBase64String(idecode.Replace(" ", "+"));
            System.Security.Cryptography.RijndaelManaged rDel = new System.Security.Cryptography.RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;

            System.Security.Cryptography.ICryptoTransform cTransform = rDel.CreateDecryptor();
            // The default PKCS7 padding is checked and removed here, so a wrong key or altered
            // data usually fails at this point with a CryptographicException.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            string decrypted = System.Text.Encoding.UTF8.GetString(resultArray).ToString();
            // The plaintext is returned as the response result, with an empty message.
            return ActionResponse.CreateSuccessResponse("", decrypted);
        }

        /// <summary>
        /// Receives the gateway callback as short field codes. Every code must be present, because
        /// indexing a missing one throws.
        /// </summary>
        [ActionMethod(ApiName = "updatepaymentstatus", AppName = "transact", Description = "update payment status",
			UniqueName = "galmelio_transact_payments_updatepaymentstatus", MethodName = "updatepaymentstatus",
			PackageName = "galmelio", ModuleName = "payments")]
		public async Task<ActionResponse> UpdatePaymentStatus(ActionRequest arequest, ExpandoObject obj)
		{
			// Shares the action's transaction and identity, so the later reload sees the row just
			// updated.
			SelectRequest? sRequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };

            IDictionary<string, object> dictObj = obj;
			string RID = dictObj["RID"].ToString();
			string RMK = dictObj["RMK"].ToString();
			string PMD = dictObj["PMD"].ToString();
			string CNY = dictObj["CNY"].ToString();
			string TRN = dictObj["TRN"].ToString();
			string TYP = dictObj["TYP"].ToString();
			// Convert parses these with the current culture; non-numeric text throws
			// FormatException before anything is written.
			long BRN = Convert.ToInt64(dictObj["BRN"].ToString());
			int CID = Convert.ToInt32(dictObj["CID"].ToString());
			int STC = Convert.ToInt32(dictObj["STC"].ToString());
			decimal VER = Convert.ToDecimal(dictObj["VER"].ToString());
			// An empty TET falls back to the current time. Formatting it and parsing it back drops
			// the sub-second part, for example 10:15:30.742 becomes 10:15:30.
			DateTime TET = !string.IsNullOrEmpty(dictObj["TET"].ToString()) ? Convert.ToDateTime(dictObj["TET"].ToString()) : Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
			
			// The status id is 1 for "success", 2 for "pending" and 3 for "failure". Any other
			// remark, including different casing such as "Success", stays 0.
			int statusMessage = 0;
			if (RMK == "success")
			{
				statusMessage = 1;
			}
			else if (RMK == "pending")
			{
				statusMessage = 2;
			}
			else if (RMK == "failure")
			{
				statusMessage = 3;
			}

			var update = new Unibase.Data.Sql.Update("galmeliotransact_sprlpayments");
			var parameters = new Dictionary<string, object> {
				{"Paymentstatusid", statusMessage},
				{"paymentmode", PMD},
				{"referencenumber", BRN},
				{"corporateid", CID},
				{"currencytype", CNY},
				{"paymentstatuscode", STC},
				{"transactiondatetime", TET},
				{"transactionid", TRN},
				{"gatewayversion", VER},
				{"gatewaytype", TYP},				
			};

			// Every row whose referenceid equals RID receives these values.
			update.Values(parameters).Where(Exp.Eq("referenceid", RID));
			
			var response = await _repository.ExecuteAsync(arequest, update);

			// Only a successful update with a success remark posts the payment; pending and
			// failure callbacks just record their status.
			if (response.Status == ResponseStatus.Success && statusMessage == 1)
			{
				var select = new Unibase.Data.Sql.Select()
				.AllColumns()
				.From("galmeliotransact_sprlpayments")
				.Where("referenceid", RID);

				var paymentparameter = new List<Unibase.Data.Parameter>()
				 { new Unibase.Data.Parameter("referenceid", RID)};
			
				// Reads the whole row back, including columns this method never writes, such as
				// paymentamount and versionguid, which the posting step needs.
				var dt = await base.GetDataTableAsync(sRequest, @select, paymentparameter);
				if (dt.Rows.Count > 0)
				{
					// The returned response is the update's own, whatever the posting step
					// produces.
					var res = await SavePaymentByGateWay(arequest, dt);
				}
			}

			return response;
		}

		/// <summary>
		/// Needs a table with at least one row and reads only the first. The entry is posted inside
		/// a transaction named SavePaymentByGateWay.
		/// </summary>
		public async Task<ActionResponse> SavePaymentByGateWay(ActionRequest arequest, DataTable dt)
		{
			// Commit and rollback below run only when StartedLocal is set on the opened
			// transaction.
			using (var requestTrans = await arequest.BeginTransactionAsync("SavePaymentByGateWay"))
			{

				SelectRequest? sRequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };

				var dbcon = DependencyConfig.Resolve<IDbContext>();
				var _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
				var _orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();

				// Payment Details
				decimal totalAmount = Convert.ToDecimal(dt.Rows[0]["paymentamount"].ToString());
				DateTime transactionDateTime = Convert.ToDateTime(dt.Rows[0]["transactiondatetime"].ToString());
				long calbetraPaymentId = Convert.ToInt64(dt.Rows[0]["sprlpaymentid"].ToString());
				string transactionId =Convert.ToString( dt.Rows[0]["transactionid"].ToString());
				long installedAppId = Convert.ToInt64(dt.Rows[0]["installedappid"].ToString());

				string versionguId = dt.Rows[0]["versionguid"].ToString();


				// The caller's user id is resolved to its org contact, and that contact's
				// OrganizationId is what the ledger lookup uses.
				long contactid = sRequest.Identity.UserId;

				var orgContactRes = await _orgContactManager.GetOrgContactAsync(sRequest, contactid);
				long contactId = orgContactRes.Result.OrganizationId;

                // The branch comes from the caller's "branchid" setting, or 0 when the identity
                // has no settings at all.
                long branchid = sRequest.Identity.Settings == null ? 0 : Convert.ToInt64(sRequest.Identity.GetSetting("branchid").SettingValue);
                // Journal type 6 together with the branch selects which payment series row is
                // read.
                int journalTypeId = 6;

				var ledgerInfo = await _ledgerManager.GetLedgerByContactIdAsync(sRequest, contactId);
				long firstLedgerId = ledgerInfo.Result.LedgerId;

                // Only the SQL text is taken from the builder; the values are passed separately as
                // parameters with matching names.
                string sql = new Unibase.Data.Sql.Select("galmeliotransact_paymentseries")
				.AllColumns()
				.Where("journaltypeid", journalTypeId)
				.Where("branchid", branchid)
				.ToString();

                var paymentparameter = new List<Unibase.Data.Parameter>()
                 { new Unibase.Data.Parameter("journaltypeid", journalTypeId),
                    new Unibase.Data.Parameter("branchid", branchid)
				 };

                var paymentseriesdt = await dbcon.GetTableAsync(GetConnectionAsync(arequest), sql, InstructionType.Text,paymentparameter);

                // Requires at least one payment series row for this journal type and branch; an
                // empty table throws on Rows[0].
                var secondLedgerId = Convert.ToInt64(paymentseriesdt.Rows[0]["ledgerid"].ToString());

                string invsql = new Unibase.Data.Sql.Select("galmeliotransact_sprlpaymentitems")
                                .AllColumns()
                                .Where("sprlpaymentid", calbetraPaymentId).ToString();

                var invparameter = new List<Unibase.Data.Parameter>()
                {
                    new Unibase.Data.Parameter("sprlpaymentid", calbetraPaymentId)
                };

                var invdt = await dbcon.GetTableAsync(GetConnectionAsync(arequest), invsql, InstructionType.Text, invparameter);
                // Field<long> requires invoiceid to come back as a non-null Int64; any other type
                // throws InvalidCastException.
                List<long> invoiceIds = invdt.AsEnumerable().Select(r => r.Field<long>("invoiceid")).ToList();

                // Only the first item's invoice has its payment stage advanced below, even when
                // the payment covers several invoices.
                var invoiceid = Convert.ToInt64(invdt.Rows[0]["invoiceid"].ToString());

                // The gateway transaction id becomes the reference number and its time the
                // reference dates, while versionguid links the entry back to the payment row.
                var Paymentreq = new Galmelio.Transact.Accounting.Requests.PaymentEntryRequest
                {
                    PaymentTypeId = 1,
                    InvoiceIds = invoiceIds,
                    PaymentModeId = 3,
                    RefNo = transactionId.ToString(),  
                    RefDate = transactionDateTime,
                    BankRefNo = "",
                    BankRefDate = transactionDateTime,
                    BranchId = branchid,
                    BankBranch = "",
                    PaymentAmount = totalAmount,
                    RefId = versionguId
                };

                var updateStage= new ActionResponse();
                // Posts the payment against every invoice id collected from the payment items.
                var PaymentInoicedata = await SavePaymentAsync(arequest, Paymentreq);

                if (PaymentInoicedata.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal)
                        await arequest.RollbackTransactionAsync("SavePaymentByGateWay");
                }

                // The stage update runs only after a successful save; otherwise updateStage stays
                // a newly constructed response.
                if (PaymentInoicedata.Status == ResponseStatus.Success)
                {
                    updateStage = await  UpdatePaymentStageAsync(arequest, invoiceid, true);
                }

                  // Commits only when the stage update did not report an error.
                  if (updateStage.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal)
                        await arequest.RollbackTransactionAsync("SavePaymentByGateWay");
                }
                else
                {
                    if (requestTrans.StartedLocal)
                        await arequest.CommitTransactionAsync("SavePaymentByGateWay");
                }

            }


            return null;
		}

        /// <summary>
        /// Works out, for each invoice, the late-fee amount and the adjusting credit against its
        /// original allocation. A missing invoice or allocation list stops the loop and returns
        /// error code "1" with no partial list.
        /// </summary>
        public async Task<SelectResponse<List<JournalAlloc>>> GetDuesComponentDataAsync(SelectRequest srequest, List<long> InvoiceIds)
        {
            List<JournalAlloc> dueList = new List<JournalAlloc>();
            var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            var _paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();
            long contactId = 0;
            long orgContactId = 0;

            foreach (long InvoiceId in InvoiceIds)
            {

                var invoiceInfo = await _invoiceManager.GetInvoiceAsync(srequest, InvoiceId);
                if (invoiceInfo.Result == null)
                {
                    return SelectResponse<List<JournalAlloc>>.CreateErrorResponse("1", "Invoice not found.");
                }
                contactId = invoiceInfo.Result.ContactId;
                orgContactId = invoiceInfo.Result.OrgContactId;

                var lobId = invoiceInfo.Result.LobId;


                var invoiceAllocs = await voucherManager.GetJournalAllocsAsync(srequest, InvoiceId);

                if (invoiceAllocs.Result == null)
                {
                    return SelectResponse<List<JournalAlloc>>.CreateErrorResponse("1", "Invoice not found.");
                }


                decimal discountamount = default;
                // The day count is whole days since the invoice date, truncated, and it is used to
                // pick the applicable payment term item.
                var days = DateTime.Now.Subtract(Convert.ToDateTime(invoiceInfo.Result.InvoiceDate.ToString())).Days;
                var pterm = await _paymentTermManager.GetPaymentTermAsync(srequest, invoiceInfo.Result.PaymentTermId);
                var appliedpti = await _paymentTermManager.GetPaymentTermItemAsync(srequest, invoiceInfo.Result.PaymentTermId, days);

                var TotalAmount = invoiceInfo.Result.TotalAmount;
                var paidamount = invoiceInfo.Result.PaidAmount;
                var clearanceamount = invoiceInfo.Result.ClearanceAmount;
                var assessableamount = invoiceInfo.Result.AssessableAmount;
                var DueDate = invoiceInfo.Result.DueDate;
                // Outstanding balance, for example 1000 - (300 + 200) = 500.
                var remainingAmount = (TotalAmount - (paidamount + clearanceamount));
                if (appliedpti.Result != null)
                {
                    if (pterm.Result != null)
                    {
                        if (!appliedpti.Result.EnableAging)
                        {
                            // Due type 1 is a percentage, taken of the assessable amount when
                            // ApplyOnAmount is true and of the remaining balance otherwise; for
                            // example, a fee of 2 on 500 gives 10. Due type 2 is the flat fee, and
                            // any other type leaves 0.
                            if (appliedpti.Result.DueTypeId == 1)
                                discountamount = pterm.Result.ApplyOnAmount == true ? (appliedpti.Result.LateFee * assessableamount) / 100 : (appliedpti.Result.LateFee * remainingAmount) / 100;
                            else if (appliedpti.Result.DueTypeId == 2)
                            {
                                discountamount = appliedpti.Result.LateFee;
                            }

                        }
                        else
                        {
                            // With aging enabled the fee acts as a yearly percentage, and dividing
                            // by 36500 gives the share per day. With tenure 30, day 10, fee 12 and
                            // balance 500: 20 * 12 * 500 / 36500 is about 3.2877. A fee of zero or
                            // less uses the days past DueDate instead.
                            var temp = appliedpti.Result.LateFee > 0 ? ((appliedpti.Result.LateTenure - days) * appliedpti.Result.LateFee * remainingAmount) / 36500
                                                        : (DateTime.Now.Subtract(DueDate).Days) * appliedpti.Result.LateFee * remainingAmount / 36500;
                            discountamount = temp;
                        }



                        // Rounds away from zero according to the request, so midpoint amounts move
                        // up in magnitude.
                        discountamount = RoundHelper.AwayFromZero(srequest, discountamount);


                    }

                }





                // Takes the first allocation with type 1 as the invoice's own amount. If there is
                // none, Find returns null and the next line throws.
                var adjAlloc = invoiceAllocs.Result.Find(x => x.AllocTypeId == 1);
                var invoiceAmt = adjAlloc.Debit + adjAlloc.Credit;



                // The adjusting credit is the invoice amount less the fee, for example 1000 - 10 =
                // 990 with Discount 10, and RefAllocId points at the original allocation.
                dueList.Add(new JournalAlloc
                {
                    JournalAllocId = 0,
                    Credit = invoiceAmt - discountamount,
                    RefAllocId = adjAlloc.JournalAllocId,
                    AllocType = JournalAllocType.Adjust,
                    AllocTypeId = (int)JournalAllocType.Adjust,
                    Discount = discountamount,
                    TDSAmount = 0
                });
            }

            // The count equals the number of invoices passed in.
            return SelectResponse<List<JournalAlloc>>.CreateSuccessResponse("Dues Component", dueList, dueList.Count);
        }


        /// <summary>
        /// Runs a report, looked up by its unique name, that lists the payment term items of an
        /// invoice.
        /// </summary>
        [SelectMethod(ApiName = "getpaymenttermitemsbyinvoiceid", AppName = "transact", Description = "get payment term items by invoiceid",
         UniqueName = "galmelio_transact_payments_getpaymenttermitemsbyinvoiceid", MethodName = "getpaymenttermitemsbyinvoiceid",
         PackageName = "galmelio", ModuleName = "payments",
         ParamName1 = "invoiceid")]
        public async Task<SelectResponse<object>> GetPaymentTermItemsByInvoiceIdAsync(SelectRequest srequest, long InvoiceId)
        {
            List<string> tables = new List<string>();
            var _reportManager = DependencyConfig.Resolve<IReportManager>();
            var reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems");
            var arequest = ActionRequest.FromRequest(srequest);

            if (reportinfo.Result != null)
            {
                List<HiddenParameters> parameterlist = new List<HiddenParameters>();
                HiddenParameters parameters = new HiddenParameters();

                // An InvoiceId of 0 adds no filter, so the report runs over all invoices.
                if (InvoiceId != 0)
                {
                    parameters = new HiddenParameters { Key = "invoiceid", Value = InvoiceId.ToString(), ExpOp = (int)ExpressionOperator.Eq };
                    parameterlist.Add(parameters);
                }

                // Asked for as a static, non-JSON report; its result string is stored as is.
                var reportreq = new ReportViewer { ReportId = reportinfo.Result.ReportId, InputParameters = parameterlist, IsJson = false, IsStaticReport = true };
                var reportdata  = await _reportManager.GetReportAsync(arequest, reportreq);

                var GStSummary = reportdata.Result;
                tables.Add(GStSummary);
            }

            dynamic GStSummaryValue = new { Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems = tables };

            // The list holds one report result when the report exists and is empty otherwise.
            return SelectResponse<object>.CreateSuccessResponse("Success", tables);

        }

    }
}
