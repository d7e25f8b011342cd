/*
 * Reads the "Transactions" sheet of an uploaded bank statement workbook, inserts one bank
 * reconciliation record per row, and returns row counts and credit and debit totals. ExecuteAsync
 * finds the "transact_ledgers" app and its "bank_transactions" stage, uploads the file named by
 * the FileId filter parameter, and parses the stored copy. It then checks the sheet's columns
 * against the stage's entity properties. If a parsed table lacks a required column, an error is
 * added and the table loop stops. Each accepted row fills one shared BankStatementMapping, which
 * becomes a SQL insert run on its own; a failed insert is logged and lowers the counts. The
 * summary is built as an ExpandoObject and set on Response.Data.
 */
using Galmelio.Apps.Core.Constants;
using Galmelio.Contacts.Infos;
using Galmelio.Sales.Infos;
using Galmelio.Sales.Managers;
using Galmelio.Scope.Infos;
using Galmelio.Scope.Managers;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Core.Enums;
using Unibase.Core.Extensions;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.Files;
using Unibase.Core.Helpers.Files.Infos;
using Unibase.Core.Services;
using Unibase.Data.Base;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Helpers;
using Unibase.Platform.Apps.Constants;
using Unibase.Platform.Apps.Coordinator;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Responses;
using Unibase.Platform.Managers;
using Unibase.Platform.Portability.Infos;
using Unibase.Platform.Portability.Managers;
using Unibase.Platform.Security.Managers;
using Unibase.Platform.Users.Infos;
using Unibase.Platform.Users.Managers;
using Unibase.Platform.Users.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unibase.Core.Loggers;
using Unibase.Data.Extensions;
using Galmelio.Sales.Helpers;
using System.Collections;
using Unibase.Core.Services.Ntp;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Keys;
using Unibase.Platform.Portability.Services;
using Unibase.Platform.Security.Infos;

using Unibase.Platform.Actions.Managers;
using Unibase.Platform.Actions.Interfaces;
using Unibase.Helpers.WebHelpers;
using Unibase.Platform.Actions.Services;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
	public partial class BankReconciliationPreActionProviders : BaseFormActionProvider, IFormActionProvider
	{
		public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.BankReconciliationPreActionProviders";
		public string FormActionName { get { return "Bank Reconciliation Pre Action Providers"; } }
		public string Description { get { return "Ban kReconciliation PreActionProviders"; } }
		/// <summary>
		/// AppliedApps at the end of the class returns this same key.
		/// </summary>
		public UniqueKey UniqueId => Actions.BankReconcilitionPreAction;

		public int ActionType => 1;

		/// <summary>
		/// Errors are added to Response with AddError instead of being thrown, and the method has a
		/// single return at its end, so a failed lookup or check leaves Response without Data.
		/// </summary>
		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			// Stays 0 when the UserId filter parameter is missing or is not an integer. The value
			// is passed on to FileUploadArgs.
			var userId = 0;

			// Stays 0 when the FileId parameter is missing or fails long.TryParse, and is then
			// used for both file lookup and upload.
			var FileId = 0L;

			var Request = new SelectRequest();
			var PortabilityManager = Kernel.GetManager<IPortabilityManager>();
			var Response = new FormActionResponse();

			// These hold Excel column titles, not cell values. They are resolved from the matched
			// import columns before rows are read.
			var TransactionDate = "";
			var Credit = "";
			var Debit = "";
			var Narration = "";
			var RefNo = "";

			dynamic TransactionObject;

			var Amount = 0M;

			var TransactionSource = "";

			var SourceConfigFieldName = "";

			if (request.FilterParams.TryGetValue("UserId", out string? UserIdString) && UserIdString != null)
			{
				if (Int32.TryParse(UserIdString, out int result))
				{
					userId = result;
				}
			}
			if (request.FilterParams.TryGetValue("FileId", out string FileIdString) && FileIdString != null)
			{
				if (long.TryParse(FileIdString, out long result_))
				{
					FileId = result_;
				}
			}

			var AppManager = Kernel.GetManager<IAppManager>();
			var StageManager = Kernel.GetManager<IStageManager>();

			// If the app lookup reports errors or returns nothing, every later step is skipped and
			// the empty Response is returned.
			SelectResponse<InstalledApp> AppResults = await AppManager.SelectAppsAsync(Expression.Eq("key", "transact_ledgers"));

			if (!AppResults.HasErrors && AppResults.Count > 0)
			{
				var AppResult = AppResults.Result;

				SelectResponse<Stage> StageResults = await StageManager.SelectStagesAsync(Expression.And(Expression.Eq("appid", AppResult.Id), Expression.Eq("key", "bank_transactions")));

				SelectResponse<Stage> StageResults1 = await StageManager.SelectStagesAsync(Expression.And(Expression.Eq("appid", AppResult.Id), Expression.Eq("key", "bank_reconciliation")));

				// Only the bank_transactions stage result gates the import and supplies the stage
				// id used for the property lookup.
				if (StageResults.Count > 0)
				{
					var DocumentManager = Kernel.GetManager<IBankReconciliationManager>();

					if (Request.Count > 0)
					{
						// The config name, field name, description and source are copied here so
						// they can be attached later to TransactionObject.Config.
						var _BankTransactionConfigName = Request.Result.Config.Name;
						var _BankTransactionConfigFieldName = Request.Result.Config.FieldName;
						var _BankTransactionConfigFieldDescription = Request.Result.Config.FieldDescription;
						var _BankTransactionConfigSource = Request.Result.Config.Source;

						Exp Filter;

						if (Request.Result.Config.Name == "Policy Number")
						{
							Filter = Expression.And(Expression.Eq("policydocid", Request.Result.Id), Expression.Eq("isactive", true));
						}
						else {
							Filter = Expression.Eq("docid", Request.Result.Id);
						}

						SelectResponse<BankReconciliation> BankTransactions = await DocumentManager.GetRecordsAsync(Expression.And(Filter, Expression.Eq("isactive", true)));

						// The extra stage lookup only runs when TransactionSource equals "0".
						if (TransactionSource == "0")
						{
							SelectResponse<InstalledApp> InstalledAppResults = await AppManager.SelectAppsAsync(Expression.Eq("key", "bank_transactions"));

							if (!InstalledAppResults.HasErrors) {
								SelectResponse<Stage> StageResults3 = await StageManager.SelectStagesAsync(Expression.And(Expression.Eq("key", SourceConfigFieldName), Expression.Eq("appid", InstalledAppResults.Result.Id)));
						    } 
						}

						var SourceId = 5000;


						var UploadArgs = new FileUploadArgs<InstalledApp,Stage>(this.SignedOrgOwnership.OrgId,userId,3000, TransactionSource, SourceId.ToString());

						var FileHelper = FileHelperService.Instance;


						// The upload uses the FileId. The stored copy is then fetched again by
						// Result.FileUid, because its FileUrl gives the path that ExcelHelper
						// reads.
						File File = await FileHelper.GetFileAsync(FileId);

						FileUploadResult<InstalledApp,Stage> Result;

						Result = await FileHelper.UploadFileAsync(FileUploadFrom.FileId, FileId.ToString(), UploadArgs);

						var existingFile = await FileHelper.GetFileAsync(Result.FileUid);

						// FileUrl is resolved relative to Kernel.ApplicationStartPath, so the file
						// has to exist on local disk under that root.
						var path = System.IO.Path.Combine(Kernel.ApplicationStartPath, existingFile.FileUrl);

						// Only the sheet named "Transactions" is read.
						ExcelParser readArrayExcel = ExcelHelper.ReadExcelFile(path, "Transactions");

						var FinanceParser = new readexcelTables(readArrayExcel.OrginalArrayValues, false);


						var ReviseImportSourceColumns = new List<ImportColumn>();
						var ImportSourceColumns = new List<ImportColumn>();
						var ImportDestinationColumns = new List<ImportColumn>();

						var ImportSourceUpdatableColumns = new List<ImportColumn>();
						var ImportDestinationUpdatableColumns = new List<ImportColumn>();

						var DefaultColumns = new List<ImportColumn>();

						// Filter is reused here for a new purpose: it selects the entity
						// properties of the ledgers app's bank_transactions stage.
						Filter = Expression.And(Expression.Eq("appid", AppResult.Id), Expression.Eq("stageid", StageResults.Result.Id));

						IEnumerable<dynamic> Properties = await PortabilityManager.SelectEntityPropertiesAsync(Filter);

						if (Properties.Any())
						{
							// Each property becomes an ImportColumn. Its alias maps to
							// DocPropertyName and its title to ExcelColumnName, so a sheet column
							// must carry the property's title exactly.
							ImportSourceColumns = Properties.Select(s => new ImportColumn() { DocPropertyName = s.alias, DocPropertyType = s.type, ExcelColumnName = s.title }).ToList();

							// The updatable subset holds properties whose readonlystatus is false.
							ImportSourceUpdatableColumns = Properties.Where(s => s.readonlystatus == false).Select(s => new ImportColumn() { DocPropertyName = s.alias, DocPropertyType = s.type, ExcelColumnName = s.title }).ToList();
						}

						// A single mapping instance is reused for every row, and its fields are
						// overwritten before each insert.
						var BankReconciliationDocumentMapping = new BankStatementMapping();

						IDictionary<string, dynamic>? FinanceParsedJson;

						int FinalTransactionValueCount = 0;
						int FinalDocumentValueCount = 0;

						// These lists sit outside the table loop, so missing columns gathered for
						// one table stay listed in the error for later ones.
						List<ImportColumn> MandatoryColumns = new List<ImportColumn>(), MandatoryDataTypeWarningColumns = new List<ImportColumn>(), OptionalColumns = new List<ImportColumn>(), OptionalDataTypeWarningColumns = new List<ImportColumn>();

						// Checks run in this order: upload exceptions first, then no matching
						// properties, then parse errors, and only the first parse error is
						// reported.
						if (Result.Exceptions.Any())
						{
							Response.AddError("Unknown error found while uploading your file, please download the file and try again");
						}

						else if (ImportSourceColumns.Count == 0)
						{
							Response.AddError(Resources.ImportSourceColumnsNotFound);
						}

						else if(FinanceParser.ParseErrors.Count > 0)
						{
							var ParseError = FinanceParser.ParseErrors.FirstOrDefault();

							Response.AddError(ParseError.ToString());
						}

						else
						{
							IDictionary<string, dynamic>[] FinanceUploadedSources = FinanceParser.TablesJson.Values.ToArray();

							// Properties whose name contains "__" are left out of the
							// required-column check and the mapping.
							ReviseImportSourceColumns = ImportSourceColumns.Where(s => s.DocPropertyName.Contains("__") == false).ToList();

							TransactionObject = new ExpandoObject();

							TransactionObject.Config = new ExpandoObject();

							TransactionObject.Config.Name = _BankTransactionConfigName;
							TransactionObject.Config.FieldName = _BankTransactionConfigFieldName;
							TransactionObject.Config.FieldDescription = _BankTransactionConfigFieldDescription;
							TransactionObject.Config.Source = _BankTransactionConfigSource;

							// Each key of TablesJson is treated as one table, read by position
							// through ElementAt.
							for (int t = 0; t < FinanceParser.TablesJson.Keys.Count; t++)
							{
								string BankName = FinanceParser.TablesJson.Keys.ElementAt(t);

								FinanceParser.TablesJson.TryGetValue(BankName, out FinanceParsedJson);

								int RowTotalCount = 0;
								decimal PositiveSumTransactionValue = 0;
								decimal NegativeSumTransactionValue = 0;

								if (FinanceParsedJson != null)
								{
									var ErrColumnCount = 0;

									foreach (ImportColumn ReviseImportSourceColumn in ReviseImportSourceColumns)
									{
										// A required title missing from the table counts as an
										// error column. A title that is present joins the
										// destination columns, and also the updatable destinations
										// when it matches an updatable property.
										if (!FinanceParsedJson.ContainsKey(ReviseImportSourceColumn.ExcelColumnName))
										{
											MandatoryColumns.Add(ReviseImportSourceColumn);
											ErrColumnCount++;
										}

										else
										{
											if (ImportSourceUpdatableColumns.Any(s => s.DocPropertyName == ReviseImportSourceColumn.DocPropertyName && s.ExcelColumnName == ReviseImportSourceColumn.ExcelColumnName))
											{
												ImportDestinationUpdatableColumns.Add(ReviseImportSourceColumn);
											}


											ImportDestinationColumns.Add(ReviseImportSourceColumn);
										}
									}

									// break leaves the table loop, so this table and all later
									// tables skip the summary and the Response.Data assignment.
									if (ErrColumnCount > 0)
									{
										Response.AddError(Resources.MandatoryColumns.ParseTemplate("Column Names", String.Join("; ", MandatoryColumns.Select(s => s.ExcelColumnName))));
										break;
									}

									else if (FinanceParsedJson.Values.Count() == 0)
									{
										Response.AddError(Resources.RowsNotFoundInSheet);
										break;
									}

									else if (ImportDestinationColumns.Count == 0)
									{
										Response.AddError(Resources.NoExcelColumnsFound);
										break;
									}

									else
									{
										// Both counts begin at the table's row count and are
										// reduced once per failed insert. For example, 10 rows
										// with 2 failed inserts give 8.
										FinalTransactionValueCount = FinalTransactionValueCount + FinanceParsedJson.Values.Count();
										FinalDocumentValueCount = FinalDocumentValueCount + FinanceParsedJson.Values.Count();

										int RowCount = 0;

										int ParamOrginalArrayValueCount = FinanceParsedJson.Values.Count();

										DefaultColumns = ImportDestinationColumns;

										// The column titles mapped to transactiondate, credit,
										// debit, narration and refno are found once per table, and
										// each row is then indexed by these titles.
										TransactionDate = DefaultColumns.Where(s => s.DocPropertyName == "transactiondate").Where(s=>s.DocPropertyName.Contains("__") == false).Select(s => s.ExcelColumnName).FirstOrDefault();

										Credit = DefaultColumns.Where(s => s.DocPropertyName == "credit").Where(s=>s.DocPropertyName.Contains("__") == false).Select(s => s.ExcelColumnName).FirstOrDefault();

										Debit = DefaultColumns.Where(s => s.DocPropertyName == "debit").Where(s => s.DocPropertyName.Contains("__") == false).Select(s => s.ExcelColumnName).FirstOrDefault();

										Narration = DefaultColumns.Where(s => s.DocPropertyName == "narration").Select(s => s.ExcelColumnName).FirstOrDefault();

										RefNo = DefaultColumns.Where(s => s.DocPropertyName == "refno").Select(s => s.ExcelColumnName).FirstOrDefault();

										foreach (var FinanceKeyData in FinanceParsedJson.Values.ToList())
										{
											// Each parsed value is handled as a DataRow. A null
											// entry adds the ImportDestinationColumnsNotFound
											// error, but the remaining rows still run.
											DataRow ParamJsonData = FinanceKeyData;

											if (ParamJsonData != null)
											{
												RowCount++;

												var TransactionDateValue = ParamJsonData[TransactionDate];

												// The date is converted, turned into the default
												// form by GetDefaultDateTime, and parsed again with
												// DateTime.Parse when the mapping is filled.
												var OpDateValueRaw = Convert.ToDateTime(TransactionDateValue);

												var OpDateValue = OpDateValueRaw.GetDefaultDateTime();

												var NarrationValue = ParamJsonData[Narration];

												var crValue = ParamJsonData[Credit];

												var drValue = ParamJsonData[Debit];

												var ReferenceNoValue = ParamJsonData[RefNo];

												// Null and empty credit or debit cells become "0" so
												// Convert.ToDecimal gets a number. For example,
												// credit "" and debit "250" become 0 and 250.
												if (crValue == null)
												{
													crValue = "0";
												}

												if (drValue == null)
												{
													drValue = "0";
												}

												var crValueFinal = crValue.ToString() == "" ? "0" : crValue;

												var drValueFinal = drValue.ToString() == "" ? "0" : drValue;

												decimal crvalueFinal = Convert.ToDecimal(crValueFinal);

												decimal drvalueFinal = Convert.ToDecimal(drValueFinal);

												// Amount is the sum of credit and debit, not their
												// difference. Credit 100 with debit 0 gives 100, and
												// credit 0 with debit 40 gives 40.
												Amount = crvalueFinal + drvalueFinal;

												BankReconciliationDocumentMapping.TransactionDate = DateTime.Parse(OpDateValue);
												BankReconciliationDocumentMapping.Credit = Convert.ToDecimal(crValueFinal);
												BankReconciliationDocumentMapping.Debit = Convert.ToDecimal(drValueFinal);
												BankReconciliationDocumentMapping.Amount = Amount;
												BankReconciliationDocumentMapping.Narration = NarrationValue;
												BankReconciliationDocumentMapping.ReferenceNo = ReferenceNoValue;

												// Ownership fields come from SignedOrgOwnership, and
												// AppId is the transact_ledgers app id found at the
												// start.
												BankReconciliationDocumentMapping.OrgId = SignedOrgOwnership.OrgId;
												BankReconciliationDocumentMapping.AppId = AppResults.Result.Id;
												BankReconciliationDocumentMapping.CreatedById = SignedOrgOwnership.LoginId;
												BankReconciliationDocumentMapping.CreatedOn = DateTime.Now;
												BankReconciliationDocumentMapping.OwnerOrgUserId = SignedOrgOwnership.GetSignedId();
												BankReconciliationDocumentMapping.Profiles = new List<ProfileIdentifier>() { SignedOrgOwnership.Profile.GetIdentifier() };
												BankReconciliationDocumentMapping.LastModifiedById = -1;

												// The mapping is turned into a parameter set, then
												// into an insert statement from
												// BankReconciliation.GenerateSql and a DbCommand
												// built from the same parameters.
												var ParameterSet = new DataBaseBasedOnTableReferenceSetter().GetBankReconciliationParameterData(BankReconciliationDocumentMapping);

												RowTotalCount++;

												string Sql = BankReconciliation.GenerateSql(ParameterSet.Params, SqlOperation.Insert);

												System.Data.Common.DbCommand BankReconciliationDataSetter = new SqlCommandSetter().GetSqlCommandSetter(Sql, ParameterSet.Params);

												// The insert and the total updates run for every row.
													try
													{
														// The credit and debit totals grow only after a
														// successful insert. When an insert throws, the
														// error is audit-logged, both counts drop by one,
														// and the loop moves to the next row.
														await new Unibase.Data.DataProvider().ExecuteActionAsync(BankReconciliationDataSetter);

														PositiveSumTransactionValue = PositiveSumTransactionValue + Convert.ToDecimal(crvalueFinal);

														NegativeSumTransactionValue = NegativeSumTransactionValue + Convert.ToDecimal(drvalueFinal);
													}

													catch (Exception ex)
													{
														IAuditLogger AuditLogger = Kernel.GetLogger<IAuditLogger>();
														await AuditLogger.LogErrorAsync("Ledgers Category Controller", "POST", ex.Message, ex);

														FinalTransactionValueCount--;
														FinalDocumentValueCount--;
													}
												}

											else
											{
												Response.AddError(Resources.ImportDestinationColumnsNotFound);
											}

									}

									}
									// BankData maps each table key that equals a destination
									// column title to a value, and keys with no matching column
									// are skipped.
									IDictionary<string, dynamic> BankData = new ExpandoObject();

									var BankReconciliationJson = FinanceParser.TablesJson;

									foreach (var Json in BankReconciliationJson)
									{
										var BankReconciliation_Results = ImportDestinationColumns.Where(S => S.ExcelColumnName == Json.Key).FirstOrDefault();

										if (BankReconciliation_Results == null)
										{
											continue;
										}

										// Titles made only of digits, commas and dots, such as
										// "1,000", store the table's own value under its key.
										// Other titles store the mapped property name, and this is
										// also written back into the table.
										if (Regex.IsMatch(BankReconciliation_Results.ExcelColumnName, @"^[0-9,.]+$"))
										{
											Json.Value[Json.Key.ToString()] = Json.Value;
											BankData[Json.Key.ToString()] = Json.Value;
										}
										else
										{
											Json.Value[(Json.Key.ToString())] = BankReconciliation_Results.DocPropertyName;
											BankData[(Json.Key)] = BankReconciliation_Results.DocPropertyName;
										}
									}

									// The parsed tables and the mapping are returned with the
									// counts so the caller gets the data together with the totals.
									TransactionObject.Data = BankReconciliationJson;
									TransactionObject.Mapping = BankData;
									TransactionObject.RecCount = FinalDocumentValueCount;
									TransactionObject.PositiveValue = PositiveSumTransactionValue;

									TransactionObject.NegativeValue = NegativeSumTransactionValue;

									TransactionObject.Message = Resources.ImportSuccessful;

									// Result is treated as dynamic so a FileName property can be
									// attached to it before it is nested under File.SuccessFile.
									dynamic FinalFileResult = Result;
									FinalFileResult.FileName = existingFile.FileName;

									TransactionObject.File = new ExpandoObject();
									TransactionObject.File.SuccessFile = FinalFileResult;

									TransactionObject.FileName = existingFile.FileName;
									TransactionObject.Status = "Success";
									TransactionObject.TotalRecords = FinalTransactionValueCount;
									TransactionObject.DocCount = FinalDocumentValueCount;
									// TotalValue is credits minus debits. For example, credits of
									// 500 and debits of 200 give 300.
									TransactionObject.TotalValue = PositiveSumTransactionValue - NegativeSumTransactionValue;
								}

								// The same TransactionObject is assigned for each table that
								// passes the checks, so its fields hold the values of the last
								// table processed.
								Response.Data = TransactionObject;
							}
						}
					}
				}
			}
      // Response is wrapped in an ActionResponse whether it carries data, errors, or neither.
      return new(Response);
		}

		public List<UniqueKey> AppliedApps => new() { Actions.BankReconcilitionPreAction };
	}
}
