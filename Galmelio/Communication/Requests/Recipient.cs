/*
 * Describes one recipient of a message. It holds the user id and address, status, type and
 * to-recipient kind as enum values, extra details, a string RefGuid and a viewed date. ViewedDate
 * is non-nullable, so it reads as DateTime.MinValue until set.
 */
using Unibase.Platform.Communications.Enums;
using Galmelio.Communication.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;


namespace Galmelio.Communication.Requests
{
    public class Recipient : BaseRequest, IRequest
    {
        public long MessageRecipientId { get; set; }
        public string MessageId { get; set; }
        public long ToUserId { get; set; }
        public long RecipientMailId { get; set; }
        public string ToUserMailAddress { get; set; }       
        public RecipientStatus RecipientStatus { get; set; }
        public string AddlDetails { get; set; }
        public string RefGuid { get; set; }
        public RecipientType RecipientType { get; set; }
        public ToRecipientType ToRecipientType { get; set; }
        public DateTime ViewedDate { get; set; }


        public ActionResponse Validate(ActionRequest request)
        {
            throw new NotImplementedException();
        }
    }
}
