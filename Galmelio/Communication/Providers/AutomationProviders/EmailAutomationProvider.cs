/*
 * Sends email as a step of an automation rule, and also for instant reminders. ExecuteAsync opens
 * a request transaction and looks up the rule, its provider and its doc type. It then picks a mail
 * account and fills the subject and body from templates and the token row. It collects attachments
 * from up to three sources: uploaded files, a generated print template, and documents linked to
 * the record. It then sends the mail to the resolved recipients and commits only a transaction it
 * started itself. ExecuteInstantRemindersAsync follows a shorter version of the same path, and
 * GetResultActions lists the result events that other rules can react to.
 */
using Galmelio.Communication.Managers;
using Galmelio.Communications.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers.Files.Requests;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Automation.Infos;
using Unibase.Platform.Automation.Managers;
using Unibase.Platform.Automation.Providers;
using Unibase.Platform.Automation.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Reminders.Infos;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Managers;
using System.Web;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Files.Infos;
using Unibase.Platform.Files.Managers;
using Unibase.Platform.Communications.Requests;
using File = Unibase.Core.Helpers.Files.Requests.File;
using ITemplateManager = Unibase.Platform.Templates.Managers.ITemplateManager;

namespace Galmelio.Communication.Providers.AutomationProviders
{
    /// <summary>
    /// Combines fixed metadata that the automation platform reads about the "Send Email" action
    /// with the two execution entry points; each expression-bodied property builds a new instance
    /// on every read.
    /// </summary>
    public class EmailAutomationProvider : BaseActionProvider, IActionProvider
    {
        public string ActionName => "Send Email";

        public UniqueKey SystemName => Galmelio.Communications.Resources.AutomationProviders.SendEmail;

        public Package ClassPackage => new Package("Galmelio.Communication.Providers.AutomationProviders.EmailAutomationProvider", "Galmelio.Communications");

        /// <summary>
        /// Keys 1 and 2 pair with the two events built in GetResultActions; ExecuteAsync itself
        /// only ever reports "Sent" on success or "Failed" on error.
        /// </summary>
        public Dictionary<int, string> ResultActions => new Dictionary<int, string> {
            { 1, "Sent" },{ 2, "Delivered" } };

        public string JsUrl => "platform/automation/components/actions/actions.email.js";

        public string JsVariableName => "Unibase.Platform.Automation.Components.SendEmail";

        public bool IsInternalAction => false;

        /// <summary>
        /// Settings come from the generic slots of ruleActionInfo: BString4 is the subject and
        /// BString1 a template id; BString2 is the URL-encoded body and BString3 a JSON list of
        /// uploaded files. BString8 names a token column holding a sender user id, String3 is a
        /// mail account id, and String1/String2 give a print provider id and an optional key
        /// column. String5 "true" attaches linked documents, and String7 picks one mail for all
        /// recipients instead of one per recipient.
        /// </summary>
        public async Task<ActionResponse> ExecuteAsync(ActionRequest request, DataRow Tokens, RuleAction ruleActionInfo, List<Listener> Listeners, ActiveRule activeRuleInfo)
        {
            TemplateHelper Temhelper = new TemplateHelper();
			IRuleManager manager = DependencyConfig.Resolve<IRuleManager>();
			IMailManager mailmanager = DependencyConfig.Resolve<IMailManager>();
			ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();
            IDocTypeManager doctypeManager = DependencyConfig.Resolve<IDocTypeManager>();
            IFileManager fileManager = DependencyConfig.Resolve<IFileManager>();
            // A commit happens only when this call started the transaction (see the StartedLocal
            // check near the end), so an outer caller that already holds one keeps control of it.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                // The three lookups chain: the rule gives the provider id and the provider gives
                // the doc type, whose PrimaryKeyColumn later locates the record key in Tokens.
                var ruleinfo = await manager.GetRuleAsync(srequest, ruleActionInfo.RuleId);
                var rpinfo = await manager.GetRuleProviderAsync(srequest, ruleinfo.Result.RuleProviderId);
                var doctypeinfo = await doctypeManager.GetDocTypeAsync(srequest, rpinfo.Result.DoctypeId);
                //Message Account
                long mailAccountId = string.IsNullOrEmpty(ruleActionInfo.String3) ? 0 : Convert.ToInt64(ruleActionInfo.String3);
                // A sender column overrides String3: if its value in Tokens parses as a long, that
                // user's mail account is used. For example, a value of "42" loads user 42's
                // account. A non-numeric value or a missing account keeps the earlier id, and a
                // column name absent from the row makes the DataRow indexer throw
                // ArgumentException.
                if (!string.IsNullOrEmpty(ruleActionInfo.BString8))
                {
                    long fromMailUser = 0;
                    bool islongtype= long.TryParse(Tokens[ruleActionInfo.BString8].ToString(),out fromMailUser);
                    if(islongtype)
                    {
                        var mailAccinfo = await mailmanager.GetUserMailAccountsAsync(srequest, fromMailUser);
                        if (mailAccinfo != null && mailAccinfo.Result != null)
                        {
                            mailAccountId = mailAccinfo.Result.MailAccountId;
                        }
                    }
                }
                // Zero means neither String3 nor the sender column gave an account, so the
                // tenant-wide global account is used.
                if (mailAccountId == 0)
                {
                    var mailaccount = await mailmanager.GetGlobalMailAccountAsync(srequest);
                    mailAccountId = mailaccount.Result.MailAccountId;
                }

                //Message Template
                string Header = ruleActionInfo.BString4;
				// The template header is only a fallback: it is fetched only when no explicit
				// subject exists and BString1 holds a template id. It is stored URL-encoded, so it
				// is decoded before use.
				if (string.IsNullOrEmpty(Header) && !string.IsNullOrEmpty(ruleActionInfo.BString1))
				{
					var templateInfo = await templateManager.GetTemplateAsync(srequest, Convert.ToInt64(ruleActionInfo.BString1));
					if (templateInfo.Result != null)
					{
						Header = System.Web.HttpUtility.UrlDecode(templateInfo.Result.templateheader);
					}
				}
				// The subject line cannot show HTML block markup, so paragraph and break tags
				// become spaces before token substitution. For example, "<p>Order {id}</p>"
				// becomes " Order {id} ". With no subject and no template header the subject is empty.
				Header = (Header ?? "").Replace("<p>", " ").Replace("</p>", " ").Replace("<br>", " ");
				// The default tokens, built from the tenant and the rule's old and new values,
				// feed into both the subject and the body substitution together with the record's
				// own token row.
				var Defaulttokens = GetDefaultTokens(srequest, request.Identity.TenantId, activeRuleInfo.OldValue, activeRuleInfo.NewValue);
                string subject = await Temhelper.GetTemplatedTextAsync(srequest, Header, Defaulttokens, Tokens);
                // The body is stored URL-encoded and is decoded before substitution; the same
                // result later fills both MailBody and MailHtmlBody.
                string content = System.Web.HttpUtility.UrlDecode(ruleActionInfo.BString2);
                string body = await Temhelper.GetTemplatedTextAsync(srequest, content, Defaulttokens, Tokens);

                //Attachments
                List<Galmelio.Communication.Requests.Attachment> mesAttReq = new List<Galmelio.Communication.Requests.Attachment>();

                //External Attachments 
                var filehelper = DependencyConfig.Resolve<IFileHelper>();
                // Each uploaded file is copied into a fresh File and saved under the tenant. The
                // attachment takes the returned path only when it is non-empty, otherwise it is
                // still added with just a name and type. An empty JSON list adds nothing.
                if (!string.IsNullOrEmpty(ruleActionInfo.BString3))
                {
                    var externalAttachments = JsonHelper.DeserializeJson<List<File>>(ruleActionInfo.BString3);

                    if (externalAttachments.Count > 0)
                    {
                        foreach (var externalAttachment in externalAttachments)
                        {
                            var fileinfo = new File(externalAttachment.FileData, externalAttachment.FileName)
                            {
                                ByteData = externalAttachment.ByteData,
                                FileId = externalAttachment.FileId,
                                FilePath = externalAttachment.FilePath,
                                FileType = externalAttachment.FileType,
                                Data = externalAttachment.Data
                            };
                            var attreq = new Galmelio.Communication.Requests.Attachment()
                            {
                                FileName = externalAttachment.FileName,
                                FileType = externalAttachment.FileType,
                            };
                            var filepath = await filehelper.SaveFileAsync(fileinfo, request.Identity.TenantId);
                            if (!string.IsNullOrEmpty(filepath))
                            {
                                attreq.FilePath = filepath;
                            }
                            mesAttReq.Add(attreq);
                        }
                    }
                }
                //Internal Attachments
                if (!string.IsNullOrEmpty(ruleActionInfo.String1))
                {
                    // The record key defaults to the doc type's primary key column, and String2
                    // can name a different token column to print from instead.
                    long printkeyvalue = Convert.ToInt64(Tokens[doctypeinfo.Result.PrimaryKeyColumn]);
                    if (!string.IsNullOrEmpty(ruleActionInfo.String2))
                    {
                        printkeyvalue = Convert.ToInt64(Tokens[ruleActionInfo.String2]);
                    }
                    var attreq = new Galmelio.Communication.Requests.Attachment();
                    long printProviderId = Convert.ToInt64(ruleActionInfo.String1);
                    var templateinfo = await templateManager.GetPrintProviderAsync(srequest, printProviderId);
                    if (templateinfo.Result != null)
                    {
                        var internalFileInfo = new SelectResponse<PrintTemplate>();
                        string filetype = "PDF";
                        // Provider type 2 produces a CSV; every other type produces a PDF, and
                        // filetype labels the attachment to match.
                        if (templateinfo.Result.PrintProviderTypeId == 2)
                        {
                            filetype = "CSV";
                            var info = await templateManager.GenerateTemplateCsvAsync(request, printProviderId, printkeyvalue);
                            internalFileInfo.Result = info.Result;
                        }
                        else
                        {
                            var info = await templateManager.GenerateTemplatePDFAsync(request, printProviderId, printkeyvalue);
                            internalFileInfo.Result = info.Result;
                        }
                        
                        // An attachment is added only when generation returned a file; a missing
                        // print provider or an empty result adds no attachment.
                        if (internalFileInfo.Result != null)
                        {
                            attreq.FileName = internalFileInfo.Result.FileName;
                            attreq.FilePath = internalFileInfo.Result.FilePath;
                            attreq.FileType = filetype;
                            mesAttReq.Add(attreq);
                        }
                    }
                     
                }

                
                // Only the exact lowercase string "true" enables this; "True" or "1" do not.
                if (ruleActionInfo.String5 == "true")
                {
                    // The (long) cast unboxes the token value, so the primary key column must hold
                    // an Int64; an Int32 value throws InvalidCastException here.
                    var documentsInfo = await fileManager.GetDocumentsByRefIdAsync(srequest, (long)Tokens[doctypeinfo.Result.PrimaryKeyColumn]);
                    if (documentsInfo.Result.Count > 0)
                    {
                        // Every file of every document linked to the record is attached by its
                        // stored path, so a record with two documents of three files each adds six
                        // attachments.
                        foreach (var document in documentsInfo.Result)
                        {
                            if (document.DocumentFiles.Count > 0)
                            {
                                foreach (var documentFile in document.DocumentFiles)
                                {
                                    var attreq = new Galmelio.Communication.Requests.Attachment();
                                    attreq.FileName = documentFile.DocumentFileName;
                                    attreq.FileType = documentFile.FileType;
                                    attreq.FilePath = documentFile.DocumentFilePath;
                                    mesAttReq.Add(attreq);
                                }
                            }
                        }
                    }
                }
                // This single request object is reused for every send below; only its Recipients
                // (and ToEmails) change between sends.
                Galmelio.Communication.Requests.Mail mailReq = new Galmelio.Communication.Requests.Mail()
                {
                    FromUserId=srequest.Identity.UserId,
                    MailId = string.Empty,
                    MailBody = body,
                    MailHtmlBody = body,
                    Subject = subject,
                    MailAccountId = mailAccountId,
                    IsSystemGenerated = true,
                    RuleId = ruleActionInfo.RuleId,
                    StartDate = DateTime.UtcNow,
                    RuleActionId = ruleActionInfo.RuleActionId,
                    ExecutedActionId = ruleActionInfo.ExecuteActionId,
                    Attachements = mesAttReq
                };

                // The version guid ties the external report to this record version; without that
                // column an empty string is passed.
                string refguid = Tokens.Table.Columns.Contains("versionguid") ? Tokens["versionguid"].ToString() : "";
                DataTable externaltokens = new DataTable();
                // When no external report is configured the table stays empty, so recipient
                // resolution sees no extra rows.
                if (ruleActionInfo.ExternalReportId != 0)
                {
                    externaltokens = await manager.GetExternalReportAsync(srequest, refguid, ruleActionInfo.ExternalReportId);
                }

                // Recipients are resolved from the rule action, the record tokens, the listeners
                // and any external report rows.
                var recipients = await GetReceipientsAsync(srequest, ruleActionInfo, Tokens, Listeners, externaltokens);
                ActionResponse<Galmelio.Communication.Infos.Mail> mailinfo = null;
                List<Galmelio.Communication.Requests.Recipient> emailrecipients = new List<Galmelio.Communication.Requests.Recipient>();
                // In per-recipient mode the list is cleared and holds one recipient per send, so
                // each person gets a separate mail. RefGuid and AddlDetails are not copied in this
                // branch, and mailinfo keeps only the last send's response. With no recipients no
                // send happens and mailinfo stays null.
                if (!ruleActionInfo.String7)
                {
                    foreach (var recipient in recipients)
                    {
                        emailrecipients.Clear();
                        Galmelio.Communication.Requests.Recipient userinfo = new Galmelio.Communication.Requests.Recipient()
                        {
                            ToUserId = recipient.ToUserId,
                            ToUserMailAddress = recipient.ToUserMailAddress,
                            ToRecipientType = recipient.ToRecipientType
                        };
                        emailrecipients.Add(userinfo);
                        mailReq.Recipients = emailrecipients;
                        mailinfo = await mailmanager.SendMailAsync(request, mailReq);
                        mailReq.ToEmails = null;
                    }
                }
                else
                {
                    // In combined mode all recipients, with their RefGuid and AddlDetails, go into
                    // one request and one send.
                    foreach (var recipient in recipients)
                    {
                        Galmelio.Communication.Requests.Recipient emailrecipient = new Galmelio.Communication.Requests.Recipient()
                        {
                            RefGuid = recipient.RefGuid.ToString(),
                            AddlDetails = recipient.AddlDetails,
                            ToUserId = recipient.ToUserId,
                            ToUserMailAddress = recipient.ToUserMailAddress,
                            ToRecipientType = recipient.ToRecipientType
                        };
                        emailrecipients.Add(emailrecipient);
                    }
                    mailReq.Recipients = emailrecipients;
                    mailinfo = await mailmanager.SendMailAsync(request, mailReq);
                }
                if (requestTrans.StartedLocal) { await request.CommitTransactionAsync(); }
                // An error status is reported as "Failed" with the manager's message; otherwise
                // "Sent" carries the returned mail info.
                if (mailinfo.Status == ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse("Failed", mailinfo.Message);
                }
                return ActionResponse.CreateSuccessResponse("Sent", mailinfo.Result);
            }
        }

        /// <summary>
        /// Differs from ExecuteAsync in several ways: the account comes from String2 or the default
        /// (not global) account, and the subject is taken as given with no template lookup. No
        /// default tokens are passed, only uploaded files from String3 are attached, no rule ids
        /// are set on the mail, and all recipients always share one send.
        /// </summary>
        public async Task<ActionResponse> ExecuteInstantRemindersAsync(ActionRequest request, DataRow Tokens, InstantReminder instantreminderinfo)
        {
			TemplateHelper Temhelper = new TemplateHelper();
			IMailManager mailmanager = DependencyConfig.Resolve<IMailManager>();
			IRuleManager manager = DependencyConfig.Resolve<IRuleManager>();
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
			{
				SelectRequest srequest = SelectRequest.FromRequest(request);
                //Message Account
				long mailAccountId = 0;
				// An empty value or "0" both mean "use the default account"; any other value must
				// be numeric, because long.Parse throws FormatException otherwise.
				if (string.IsNullOrEmpty(instantreminderinfo.String2) || instantreminderinfo.String2 == "0")
				{
					var mailaccount = await mailmanager.GetDefaultMailAccountAsync(srequest);
					mailAccountId = mailaccount.Result.MailAccountId;
				}
				else
				{
					mailAccountId = long.Parse(instantreminderinfo.String2);
				}
                //Message Template
				string Header = instantreminderinfo.Subject;
				// Same tag-to-space cleanup as in ExecuteAsync, because the subject cannot show
				// HTML block markup.
				Header = (Header ?? "").Replace("<p>", " ").Replace("</p>", " ").Replace("<br>", " ");
				// Passing null for the default tokens means only the record's token row is
				// available for substitution.
				string subject = await Temhelper.GetTemplatedTextAsync(srequest, Header, null, Tokens);
				string content = System.Web.HttpUtility.UrlDecode(instantreminderinfo.Body);
				string body = await Temhelper.GetTemplatedTextAsync(srequest, content, null, Tokens);

				//Attachments
				List<Galmelio.Communication.Requests.Attachment> mesAttReq = new List<Galmelio.Communication.Requests.Attachment>();

				//External Attachments 
				var filehelper = DependencyConfig.Resolve<IFileHelper>();
				if (!string.IsNullOrEmpty(instantreminderinfo.String3))
				{
					var externalAttachments = JsonHelper.DeserializeJson<List<File>>(instantreminderinfo.String3);

					if (externalAttachments.Count > 0)
					{
						foreach (var externalAttachment in externalAttachments)
						{
							var fileinfo = new File(externalAttachment.FileData, externalAttachment.FileName)
							{
								ByteData = externalAttachment.ByteData,
								FileId = externalAttachment.FileId,
								FilePath = externalAttachment.FilePath,
								FileType = externalAttachment.FileType,
								Data = externalAttachment.Data
							};
							var attreq = new Galmelio.Communication.Requests.Attachment()
							{
								FileName = externalAttachment.FileName,
								FileType = externalAttachment.FileType,
							};
							var filepath = await filehelper.SaveFileAsync(fileinfo, request.Identity.TenantId);
							if (!string.IsNullOrEmpty(filepath))
							{
								attreq.FilePath = filepath;
							}
							mesAttReq.Add(attreq);
						}
					}
				}

				Galmelio.Communication.Requests.Mail mailReq = new Galmelio.Communication.Requests.Mail()
				{
					FromUserId = srequest.Identity.UserId,
					MailId = string.Empty,
					MailBody = body,
					MailHtmlBody = body,
					Subject = subject,
					MailAccountId = mailAccountId,
					IsSystemGenerated = true,
					StartDate = DateTime.UtcNow,
					Attachements = mesAttReq
				};
				DataTable externaltokens = new DataTable();
				string refguid = Tokens.Table.Columns.Contains("versionguid") ? Tokens["versionguid"].ToString() : "";
				// Unlike ExecuteAsync, the report is fetched only when the row also has a
				// versionguid column, so a configured report is skipped for rows without one.
				if (instantreminderinfo.ExternalReportId != 0 && Tokens.Table.Columns.Contains("versionguid"))
				{
					externaltokens = await manager.GetExternalReportAsync(srequest, refguid, instantreminderinfo.ExternalReportId);
				}
				// Recipients here come from the reminder's user list rather than from rule
				// listeners.
				var recipients = await GetReceipientsAsync(srequest, Tokens, instantreminderinfo.Users, externaltokens);
				List<Galmelio.Communication.Requests.Recipient> emailrecipients = new List<Galmelio.Communication.Requests.Recipient>();
				foreach (var recipient in recipients)
				{
					Galmelio.Communication.Requests.Recipient emailrecipient = new Galmelio.Communication.Requests.Recipient()
					{
						RefGuid = recipient.RefGuid.ToString(),
						AddlDetails = recipient.AddlDetails,
						ToUserId = recipient.ToUserId,
						ToUserMailAddress = recipient.ToUserMailAddress,
						ToRecipientType = recipient.ToRecipientType
					};
					emailrecipients.Add(emailrecipient);
				}	
				mailReq.Recipients = emailrecipients;
				// One send happens even when the recipient list is empty, since the call is
				// outside the loop.
				var mailinfo = await mailmanager.SendMailAsync(request, mailReq);
				if (requestTrans.StartedLocal) { await request.CommitTransactionAsync(); }
				if (mailinfo.Status == ResponseStatus.Error)
				{
					return ActionResponse.CreateErrorResponse("Failed", mailinfo.Message);
				}
				return ActionResponse.CreateSuccessResponse("Sent", mailinfo.Result);
			}
		}

        /// <summary>
        /// Both events share EventTypeId 9 and use the same names as the ResultActions dictionary,
        /// with system names taken from the communications resources.
        /// </summary>
        public List<Event> GetResultActions()
        {
            return new List<Event>{
                new Event{
                    EventName = "Sent",
                    SystemName= Galmelio.Communications.Resources.ResultActions.MailSent.ToString(),
                    EventTypeId = 9
                },
                new Event{
                    EventName = "Delivered",
                    SystemName= Galmelio.Communications.Resources.ResultActions.MailDelivered.ToString(),
                    EventTypeId = 9
                }
            };
        }
    }
}
