/*
 * Pulls invoices and sends each one to Busy as a voucher through SaveVoucherToBusyAsync. All of
 * that work is done in ExecuteRequestAsync; Authenticate and BuildRequestAsync do nothing and
 * return null. Settings pick one of three paths: ISXML reloads invoices and sends them with their
 * discount items, ISJSON with an empty json argument just returns the loaded invoices, and any
 * other case sends the invoices parsed from the json argument. Each path wraps its outcome in an
 * ActionResponse.
 */
using Galmelio.Integrations.Busy.Resources;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Integrations.Enums;
using Galmelio.Transact.Integrations.Infos;
using Galmelio.Transact.Integrations.Managers;
using Galmelio.Transact.Invoices.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Text.Json;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Infos;
using Unibase.Dependency;
using Unibase.Platform.Integrations.Providers;
using Unibase.Data.Expressions;
using Unibase.Core.Helpers;
using Unibase.Platform.Integrations.Enums;
using Galmelio.CRM.Places.Infos;
using Galmelio.Transact.Invoices.Infos;

namespace Galmelio.Integrations.Busy.Providers
{
	public partial class VoucherBusyProvider : IIntegrationProvider
	{
		public string ServiceName => "Voucher Busy Provider";
		public Unibase.Platform.Data.Package ControllerClass => new Unibase.Platform.Data.Package("Galmelio.Integrations.Busy.Providers.VoucherBusyProvider", "Galmelio.Integration.Busy");
		public Unibase.Platform.Integrations.Enums.ApiType ApiType => Unibase.Platform.Integrations.Enums.ApiType.DataPull;
		public Unibase.Platform.Keys.UniqueKey UniqueId => Services.VoucherBusyProvider;

		/// <summary>
		/// No authentication is done here; the method always returns null.
		/// </summary>
		public object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession)
		{
			return null;
		}

		/// <summary>
		/// Builds no request; the method always returns null.
		/// </summary>
		public async Task<object> BuildRequestAsync(SelectRequest selectRequest, dynamic postData, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, string dataApiLogId, long serviceIntegratorId)
		{
			return null;
		}

		/// <summary>
		/// Returns the XML send results as a dictionary, the serialized invoice list as a string,
		/// or a newline-separated log of per-voucher outcomes, depending on the branch taken.
		/// </summary>
		public async Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId,string json,bool isToDate)
		{
			try
			{
				var Url = pSettings.Where(s => s.SettingTypeId == ProviderSetting.Property.Endpoint).Select(s => s.SettingValue).FirstOrDefault();
				// This is the whole VendorKey setting, not just its value; its SettingName and
				// SettingValue are passed to SaveVoucherToBusyAsync only in the json branch.
				var authorization = pSettings.Where(s => s.SettingTypeId == ProviderSetting.Property.VendorKey).FirstOrDefault();
				var resultData = "";
				var resultlog = new List<string>();
				ActionRequest aRequest = ActionRequest.FromRequest(selectRequest);

				var _voucherManager = DependencyConfig.Resolve<IVoucherManager>();

				// Convert.ToBoolean on a null string gives false, so a missing flag setting counts
				// as off, while a value other than true or false throws FormatException.
				var isJson = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISJSON").Select(s => s.SettingValue).FirstOrDefault());
				var isXml = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISXML").Select(s => s.SettingValue).FirstOrDefault());
				var isStock = Convert.ToBoolean(settings.Where(s => s.SettingName == "ISSTOCKDEDUCTEDBYDC").Select(s => s.SettingValue).FirstOrDefault());
				var supplierInvoice = Convert.ToBoolean(settings.Where(s => s.SettingName == "ENABLESUPPLIERINVOICE").Select(s => s.SettingValue).FirstOrDefault());
				var unitConversion = Convert.ToString(settings.Where(s => s.SettingName == "UNITCONVERSION").Select(s => s.SettingValue).FirstOrDefault());
				var RemotePkColumn = settings.Where(s => s.SettingTypeId == ServiceSetting.Property.PrimaryKey).Select(s => s.SettingValue).FirstOrDefault();
				// The XML flag is checked first, so when it is set the JSON flag and the json
				// argument are ignored.
				if (isXml)
				{
					
					var invoiceInfo = await _voucherManager.GetInvoicesAsync(selectRequest, settings, lastSyncDate, isToDate, toDate);
					var resultList = new List<string>();
					// The message ends at DateTime.Now, not at toDate, even when isToDate is set.
					if (invoiceInfo.Result.Count == 0)
						return ActionResponse.CreateErrorResponse("Error","No Data : Invoices Not Found in Galmelio. From " + lastSyncDate.ToString("dd/MM/yyyy HH:mm") + " To " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
					
					
						foreach (var invoice in invoiceInfo.Result)
						{
						// A missing address leaves its state id at 0, so if both addresses are
						// missing, 0 equals 0 and the invoice counts as same-state.
						var isSameState = true;
						long fromStateId = 0;
						long toStateId = 0;
						var addressManager = DependencyConfig.Resolve<IAddressManager>();
						var fromAddress = await addressManager.GetAddressAsync(selectRequest, invoice.BillFromAddressId);
						var toAddress = await addressManager.GetAddressAsync(selectRequest, invoice.BillToAddressId);

						if(fromAddress.Result != null) fromStateId = fromAddress.Result.StateId;
						if (toAddress.Result != null) toStateId = toAddress.Result.StateId;

						if (fromStateId == toStateId)
							isSameState = true;
						else
							isSameState = false;

							var invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
							var inventoryTypes = new int[] { 5, 6 };
							// Filter is called on the same selectRequest that is passed to later
							// address and item lookups in this loop.
							selectRequest.Filter(Exp.In(InvoiceItem.Property.InventoryTypeId.ToString(), inventoryTypes));

							var inviceDiscountItemInfo = await invoiceManager.GetInvoiceItemsAsync(selectRequest, invoice.InvoiceId);
							foreach (var item in inviceDiscountItemInfo.Result)
							{
								
								// Maps each fetched item into an InventoryEntry; note Rate becomes
								// TaxRate and RowDiscount becomes DiscountAmount.
								var iinfo = new InventoryEntry
								{
									LedgerId = item.LedgerId,
									InvoiceItemId = item.InvoiceItemId,
									StockItemName = item.ItemName,
									RowAmount = item.TotalAmount,
									UnitPrice = item.UnitPrice,
									TaxRate = item.Rate,
									Quantity = item.Quantity,
									PackSize = item.PackSize,
									PackCount = item.PackCount,
									DiscountPercent = item.DiscountPercent,
									DiscountAmount = item.RowDiscount,
									Description = item.Description,
									Sku = item.SKU,
									InventoryTypeId = item.InventoryTypeId
								};

								invoice.InventoryEntries.Add(iinfo);
							}

							// On this path the two authorization arguments are empty strings and
							// the same-state flag comes from the address comparison above.
							var result = await SaveVoucherToBusyAsync(aRequest, invoice, Url, Galmelio.Transact.Integrations.Enums.VoucherType.Invoice, "", "", dataApiLogId, serviceIntegratorId, false, RemotePkColumn, supplierInvoice, isStock, unitConversion, isSameState);
						// One serialized result is collected per invoice, whatever its status.
						resultList.Add(JsonSerializer.Serialize(result.Result));
						}
			           
					var resultDict = new Dictionary<string, object>();

					resultDict.Add("DataApiLogId", dataApiLogId);
					resultDict.Add("Xml", resultList);
					resultDict.Add("Url", Url);
					resultDict.Add("Type", "Busy");
					resultDict.Add("RemotePkId", RemotePkColumn);


					return ActionResponse.CreateSuccessResponse("success", resultDict);
				}
				// With JSON on and no json input, invoices are only loaded and returned as
				// serialized text; nothing is sent to Busy.
				if (isJson && string.IsNullOrEmpty(json))
				{
					var invoiceInfo = await _voucherManager.GetInvoicesAsync(selectRequest, settings, lastSyncDate,isToDate, toDate);
					var result = JsonSerializer.Serialize(invoiceInfo.Result);
					return ActionResponse.CreateSuccessResponse("success", result);
				}
				else
				{
					// Reached when json is given, or when neither flag is set; for example, with
					// both flags off and an empty json, the result is the single No Data line.
					var iInfo = new List<Galmelio.Transact.Integrations.Infos.Invoice>();
					// A null or empty json string leaves the list empty and goes to the "No Data"
					// message.
					if (!string.IsNullOrEmpty(json))
						iInfo = JsonHelper.DeserializeJson(json, typeof(List<Galmelio.Transact.Integrations.Infos.Invoice>), null) as List<Galmelio.Transact.Integrations.Infos.Invoice>;
					if (iInfo.Count > 0)
					{
						foreach (var voucher in iInfo)
						{
							// The same-state flag is always true on this path.
							var result = await SaveVoucherToBusyAsync(aRequest, voucher, Url, Galmelio.Transact.Integrations.Enums.VoucherType.Invoice, authorization.SettingName, authorization.SettingValue, dataApiLogId, serviceIntegratorId, false, RemotePkColumn, supplierInvoice, isStock, unitConversion,true);
							var finalResult = "";
							if (result.Status == ResponseStatus.Success)
							{

								finalResult = "Voucher " + voucher.VoucherNumber + " Saved";
							}
							else
								finalResult = "ERROR : Invoice ID '" + voucher.VoucherId.ToString() + "' " + result.Message + " for voucher number " + voucher.VoucherNumber;


							resultlog.Add(finalResult);
						}

					}else
					{
						resultlog.Add("No Data : Invoices Not Found in Galmelio. From " + lastSyncDate.ToString("dd MMMM yyyy") + " To " + DateTime.Now.ToString("dd MMMM yyyy"));
					}


					// Joining on commas and then turning every comma into a newline also splits
					// any message that itself contains a comma, so "a, b" becomes two lines.
					resultData = string.Join(",", resultlog);
					resultData = resultData.Replace(",", "\n");
				}
				// The response is a success even when some or all vouchers failed; failures show
				// only as ERROR lines in the text.
				return ActionResponse.CreateSuccessResponse("success", resultData);

			}
			catch (Exception)
			{
				// A bare throw rethrows the exception with its original stack trace.
				throw;
			}
		}
	}
}
