/*
 * Holds a mail recipient record linking a comment id to a contact id, with __TableName and
 * __PkColumn giving its fixed table name and key column.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Communication.Entities.Mails
{
    public class RecipientEntity: BaseEntity, IEntity<string>
    {
        public String __Id { get; set; }
        public String MailRecipientId { get; set; }
        public long CommentId { get; set; }
        public long ContactId { get; set; }

        public string __TableName { get { return "GalmelioCommunications_MailRecipients"; } }

        public string __PkColumn { get { return "MailRecipientId"; } }
    }

}
