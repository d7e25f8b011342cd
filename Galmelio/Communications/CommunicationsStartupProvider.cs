/*
 * Subscribes to two platform events at startup. After an automation action runs, Action_Executed
 * counts the SMS, mails or task reminders tied to that executed action, puts the count in
 * ReminderCount and passes the action to the rule manager to save. After an SMS is sent, OnSmsSent
 * copies it into a module Sms object, marks it sent if the provider response holds a message-id
 * marker, and saves it only when marked.
 */
using Galmelio.Communication.Enums;
using Galmelio.Communication.Managers;
using Galmelio.Communication.Requests;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Automation.Managers;
using Unibase.Platform.Automation.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Reminders.Managers;


namespace Galmelio.Communications
{
    public class CommunicationsStartupProvider : IStartupProvider
    {
        public void Initialize()
        {
            // The handlers fire only after Initialize has run, and each call adds another
            // subscription to these static events, so a second call makes every handler run twice.
            ExecuteAction.OnExecutedAction += Action_Executed;
            Unibase.Platform.Sms.Requests.Sms.OnSmsSent += OnSmsSent;
        }

        public async Task InitializeAsync()
        {
        }


        /// <summary>
        /// ActionTypeName is compared exactly and case-sensitively, and any other type leaves obj
        /// unchanged with nothing saved.
        /// </summary>
        public void Action_Executed(ActionRequest request, ExecuteAction obj)
        {
            var _request = SelectRequest.FromRequest(request);
            var ruleManager = DependencyConfig.Resolve<IRuleManager>();
            if (obj.ActionTypeName == "Send Sms")
            {
                var smsManager = DependencyConfig.Resolve<ISmsManager>();
                // GetAwaiter().GetResult() blocks the handler until the count arrives, and an
                // exception from the lookup is thrown here directly.
                var smsCount = smsManager.GetSmsCountAsync(_request, obj.ExecuteActionId).GetAwaiter().GetResult();
                obj.ReminderCount = smsCount;
                ruleManager._SaveExecutedRuleActionAsync(request, obj);
            }
            else if (obj.ActionTypeName == "Send Email")
            {
                var mailManager = DependencyConfig.Resolve<IMailManager>();
                var mailCount = mailManager.GetMailCountAsync(_request, obj.ExecuteActionId).GetAwaiter().GetResult();
                obj.ReminderCount = mailCount;
                ruleManager._SaveExecutedRuleActionAsync(request, obj);
            }
            else if (obj.ActionTypeName == "Send Task")
            {
                var reminderManager = DependencyConfig.Resolve<IReminderManager>();
                var TaskCount = reminderManager.GetReminderCountAsync(_request, obj.ExecuteActionId, true);
                obj.ReminderCount = TaskCount.GetAwaiter().GetResult();
                ruleManager._SaveExecutedRuleActionAsync(request, obj);
            }

        }
        public void OnSmsSent(ActionRequest request, Unibase.Platform.Sms.Requests.Sms obj, String response)
        {
            var _request = SelectRequest.FromRequest(request);
            var manager = DependencyConfig.Resolve<ISmsManager>();
            var _sms = new Sms();
            _sms.SmsId = obj.SmsId;
            _sms.SmsProviderId = obj.SmsProviderId;
            _sms.SmsSenderId = obj.SmsSenderId;
            _sms.SmsBody = obj.SmsBody;
            _sms.FromUserId = obj.FromUserId;
            _sms.ToPhoneNumber = obj.ToPhoneNumber;
            _sms.DeliveryReport = obj.DeliveryReport;
            _sms.IsSystemGenerated = obj.IsSystemGenerated;
            _sms.RuleActionId = obj.RuleActionId;
            _sms.ExecutedActionId = obj.ExecutedActionId;
            _sms.ExecuteStatusId = obj.ExecuteStatusId;
            _sms.RecipientStatusId = obj.RecipientStatusId;
            _sms.RecipientStatus = obj.RecipientStatus;
            _sms.FromUserName = obj.FromUserName;
            _sms.ToUserName = obj.ToUserName;
            _sms.SeriesName = obj.SeriesName;
            _sms.ProviderName = obj.ProviderName;
            _sms.SendDate = obj.SendDate;
            _sms.TemplateName = obj.TemplateName;
            _sms.TemplateId = obj.TemplateId;
            _sms.Description = obj.Description;
            _sms.Pk_Id = obj.SmsId;
            _sms.SenderName = obj.SenderName;
            _sms.Url = obj.Url;

            // The fallback writes the current user's id onto the incoming obj, not onto _sms, and
            // obj.ToUserId is what SaveSmsAsync receives as the recipient user.
            if (obj.ToUserId == 0)
            {
                obj.ToUserId = request.Identity.UserId;
            }

            // A null or empty response skips all the code below, so the SMS is not saved.
            if (!string.IsNullOrEmpty(response))
            {
                // A null ProviderName throws here. Contains is case-sensitive: this branch looks
                // for lowercase msgid while the later ones look for MsgID, so a response of
                // "MsgID=42" marks the SMS sent only in the later branches.
                if (obj.ProviderName.ToLower() == "pracharnama")
                {
                    if (response.Contains("msgid") || response.Contains("msg-id"))
                    {
                        _sms.RecipientStatusId = 1;
                        _sms.RecipientStatus = SmsStatus.Sent.ToString();
                    }
                }
                else if (obj.ProviderName.ToLower() == "galmelio web 24x7")
                {
                    if (response.Contains("MsgID") || response.Contains("msg-id"))
                    {
                        _sms.RecipientStatusId = 1;
                        _sms.RecipientStatus = SmsStatus.Sent.ToString();
                    }
                }
                else if (obj.ProviderName.ToLower() == "mobil web 24*7")
                {
                    if (response.Contains("MsgID") || response.Contains("msg-id"))
                    {
                        _sms.RecipientStatusId = 1;
                        _sms.RecipientStatus = SmsStatus.Sent.ToString();
                    }
                }
                else if (obj.ProviderName.ToLower() == "sms web 24x7")
                {
                    if (response.Contains("MsgID") || response.Contains("msg-id"))
                    {
                        _sms.RecipientStatusId = 1;
                        _sms.RecipientStatus = SmsStatus.Sent.ToString();
                    }
                }
                // RecipientStatusId starts as the value copied from obj, so an SMS already
                // carrying status 1 is saved even when no branch matched. Any other status, or a
                // provider name that matches no branch, means no save.
                if (_sms.RecipientStatusId == 1)
                {
                    manager.SaveSmsAsync(request, _sms, obj.ToUserId);
                }
            }
        }

    }
}
