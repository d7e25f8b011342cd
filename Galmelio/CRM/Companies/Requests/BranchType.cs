using Unibase.Platform.Data;

namespace Galmelio.CRM.Companies.Requests
{
    /// <summary>
    /// Request holding only a branch type id and name; everything else is inherited from
    /// BaseRequest.
    /// </summary>
    public class BranchType : BaseRequest
    {
        #region Godel generated code

        // START REGION NAME = Properties
        // REGION NAME COMMENT = Properties here have getter/setter only.
        public int BranchTypeId { get; set; }
        /// <summary>
        /// Stays null until assigned, since nothing here validates it.
        /// </summary>
        public string BranchTypeName { get; set; }
        #endregion Godel generated code
    }
}
