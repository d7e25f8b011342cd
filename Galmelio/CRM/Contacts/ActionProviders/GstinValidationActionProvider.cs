/*
 * Form action that rejects a GSTIN already held by a different GSTIN detail row. When gstinno is
 * non-empty, it queries GSTIN details joined to contacts and installed apps through two unioned
 * selects. The first select reaches the app through the organization row and the second straight
 * from the contact. It then scans the rows and returns error 101 at the first row with the same
 * number but another gstindetailid. Otherwise the form object is returned unchanged with the
 * default primary key.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;

using Unibase.Dependency;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Membership;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Security;

using Galmelio.CRM.Contacts.Managers;

using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;



using Unibase.Platform.Forms.Requests;

using Unibase.Platform.Helpers;

using Newtonsoft.Json;

using Unibase.Configurations;
namespace Galmelio.CRM.Contacts.ActionProviders
{
    internal class GstinValidationActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "GstinValidation";

        public string Description => "Gstin Validation ActionProvider";

        public UniqueKey UniqueId => Actions.GstinValidation;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object the_IdValue = providerObject.IdValue;
            ExpandoObject the_obj = providerObject.RequestObject;
            List<DocParameter> the_docParametersList = providerObject.DocParametersList;
            long the_defaultPKValue = providerObject.DefaultPKValue;
            var dictObj = (IDictionary<string, object>) the_obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // A null gstinno value gives null here, so a null or empty number skips the check
            // entirely, but a missing key makes the indexer throw.
            string GSTNO = dictObj["gstinno"]?.ToString();
            if (GSTNO != "" && GSTNO != null) //check for empty Gstin
            {
                long Contactid = Convert.ToInt64(dictObj["contactid"].ToString());
                // The row being saved is identified by gstindetailid. For example, while editing
                // detail 12 with a given GSTIN, a result holding rows 12 and 40 skips row 12 as
                // itself and fails on row 40.
                long GstinDetailId = Convert.ToInt64(dictObj["gstindetailid"].ToString());
                // Both selects return the same four columns, with contactname formatted as the
                // contact name, two spaces, then the app title in parentheses. The first branch
                // joins organizations on organizationid equal to the contact id and takes the app
                // from the organization, while the second takes it from the contact.
                var select = new Select("galmeliocrm_gstindetails g")
                                        .InnerJoin("GALMELIOCRM_CONTACTS c", Exp.EqColumns("c.contactid", "g.contactid"))
                                        .InnerJoin("galmeliocrm_organizations o", Exp.EqColumns("o.organizationid", "c.contactid"))
                                        .InnerJoin("UNIBASE_INSTALLEDAPPS i", Exp.EqColumns("i.INSTALLEDAPPID", "o.INSTALLEDAPPID"))
                                        .Columns("concat(contactname,'  ','(',i.apptitle,')') as contactname,g.gstinno,c.contactid,g.gstindetailid")
                                        .Where("gstinno", GSTNO)
                                        .Union(new Select("galmeliocrm_gstindetails g")
                                        .InnerJoin("GALMELIOCRM_CONTACTS c", Exp.EqColumns("c.contactid", "g.contactid"))
                                        .InnerJoin("UNIBASE_INSTALLEDAPPS i", Exp.EqColumns("i.INSTALLEDAPPID", "c.INSTALLEDAPPID"))
                                        .Columns("concat(contactname,'  ','(',i.apptitle,')') as contactname,g.gstinno,c.contactid,g.gstindetailid")
                                        .Where("gstinno", GSTNO));


                    var parama = new List<Unibase.Data.Parameter>();
                    // The query parameters come from the select itself under the default SQL
                    // dialect, and GetDataTableAsync is inherited from the base provider.
                    var ConfirmDts = await GetDataTableAsync(srequest, select, select.GetParameters(SqlDialect.Default()));
                if (ConfirmDts.Rows.Count > 0)
                {
                    for (int i = 0; i < ConfirmDts.Rows.Count; i++)
                    {
                        string gstinno = ConfirmDts.Rows[i]["gstinno"].ToString();
                        long _gstInDetailId = Convert.ToInt64(ConfirmDts.Rows[i]["gstindetailid"].ToString());
                        long _contactId = Convert.ToInt64(ConfirmDts.Rows[i]["contactid"].ToString());

                        // The number is compared again as exact text, and a row is a conflict only
                        // when its gstindetailid differs from the one being saved.
                        if (gstinno == GSTNO && (!(_gstInDetailId == GstinDetailId)))
                        {
                            string _contactname = ConfirmDts.Rows[i]["contactname"].ToString();
                            // The first conflicting row ends the scan, and its formatted contact
                            // name appears in the error message.
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("101", $"GSTIN No Already Exists For  {_contactname}");
                        }
                    }
                }
            }

            // When there is no conflict, the form object is passed through unmodified with the
            // caller's default primary key.
            FormActionResponse Returnresponse = new FormActionResponse
            {
                Obj = dictObj as ExpandoObject,
                PkValue = the_defaultPKValue


            };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.GstinValidation };
    }
}
