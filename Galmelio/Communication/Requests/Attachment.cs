/*
 * Holds one mail attachment as a request. It carries the file name, path, type and image as
 * strings, a MailId string, and a flag for whether the file is inline.
 */
using Unibase.Platform.Communications.Enums;
using Galmelio.Communication.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;


namespace Galmelio.Communication.Requests
{
    public class Attachment : BaseRequest, IRequest
    {
        public string MailAttachmentId { get; set; }
        public string FileName { get; set; }
        public string MailId { get; set; }        
        public string FilePath { get; set; }
        public string FileType { get; set; }
        public string FileImage { get; set; }
        public bool IsInline { get; set; }
        public ActionResponse Validate(ActionRequest request)
        {
            throw new NotImplementedException();
        }
    }
}
