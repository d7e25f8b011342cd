/*
 * Sets the serialno column of every galmeliocrm_contactproducts row with the given generationid,
 * taking the value from the request's serialno field. It refuses with error 417 when that field is
 * missing or null.
 */
using System;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Contacts.Managers
{
    internal class ContactProductManager : BaseManager, IContactProductManager
    {
        public async Task<ActionResponse> UpdateSerialNoAsync(ActionRequest request, long GenerationId)
        {
            object serialno;
            if (!request.Data.TryGetValue("serialno", out serialno) || serialno == null)
            {
                return ActionResponse.CreateErrorResponse("417", "Serial No is required");
            }
            // The value is written as its string form, so a numeric serial is stored as its text.
            Update updateQry = new Update("galmeliocrm_contactproducts")
                .Value("serialno", serialno.ToString())
                .Where(Exp.Eq("generationid", GenerationId));
            return await _repository.ExecuteAsync(request, updateQry);
        }
    }
}
