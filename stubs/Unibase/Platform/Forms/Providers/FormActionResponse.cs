using System.Dynamic;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a form action hands back to the save: the form as it
    /// now stands and the record's key.</summary>
    public class FormActionResponse
    {
        public FormActionResponse() { }

        /// <summary>The older form: the answer of the form as it now stands.</summary>
        public FormActionResponse(ExpandoObject obj) { Obj = obj; }

        public ExpandoObject Obj { get; set; }
        public long PkValue { get; set; }
        /// <summary>The older form's names of the form as it now stands (Obj) and of its documents.</summary>
        public ExpandoObject DynamicForm { get => Obj; set => Obj = value; }
        public System.Collections.Generic.List<Unibase.Platform.Forms.Requests.DocParameter> DocParameterList { get; set; }
        /// <summary>Whether the form goes on to be saved after the action.</summary>
        public bool CanContinue { get; set; } = true;

        /// <summary>The older form of the answer: a success carrying this response, whether the form goes
        /// on to be saved given.</summary>
        public Unibase.Platform.Data.ActionResponse<FormActionResponse> GetActionResponse(bool canContinue)
        {
            CanContinue = canContinue;
            return Unibase.Platform.Data.ActionResponse<FormActionResponse>.CreateSuccessResponse("success", this);
        }
    }
}
