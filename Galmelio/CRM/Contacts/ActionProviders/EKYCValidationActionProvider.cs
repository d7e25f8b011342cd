/*
 * Validates a submitted contact form before the form action runs, checking its GST, PAN and
 * Aadhaar numbers. The request object's dictionary view is read for the three fields: the request
 * is rejected when all three are present but blank. Otherwise the GST link fields are zeroed when
 * the GST number is blank, and the same object is returned with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.ActionProviders;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
	public class EKYCValidationActionProvider : BaseFormActionProvider, IFormActionProvider
	{
		public string ControllerClass
		{
			// Gives the runtime type's assembly-qualified name, so a subclass reports its own
			// type.
			get { return base.GetType().AssemblyQualifiedName; }
		}
		public string FormActionName
		{
			get { return "EKYC Valiadtion"; }
		}
		public string Description
		{
			get { return "E-KYC Validation PreActionProvider"; }
		}
		public UniqueKey UniqueId
		{
			get { return Actions.E_KYCValidation; }
		}
		public int ActionType
		{
			get { return Convert.ToInt32(ActionTypes.Pre); }
		}

		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			object IdValue = providerObject.IdValue;
			ExpandoObject obj = providerObject.RequestObject;
			List<DocParameter> docParametersList = providerObject.DocParametersList;
			long DefaultPKValue = providerObject.DefaultPKValue;

			Unibase.Platform.Data.IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
			SelectRequest sRequest = SelectRequest.FromRequest(request);

			// A missing key yields an empty string, so the later blank checks treat an absent
			// field like an empty one.
			dynamic _gstInNo = (obj as IDictionary<string, object>).ContainsKey("gstinno") == false ? "" : Convert.ToString((obj as IDictionary<string, object>)["gstinno"]);
			dynamic _panNo = (obj as IDictionary<string, object>).ContainsKey("panno") == false ? "" : Convert.ToString((obj as IDictionary<string, object>)["panno"]);
			dynamic _aadharNo = (obj as IDictionary<string, object>).ContainsKey("aadhaarno") == false ? "" : Convert.ToString((obj as IDictionary<string, object>)["aadhaarno"]);

			// Check if at least one of the three values is populated
			if ((obj as IDictionary<string, object>).ContainsKey("gstinno")
					&& (obj as IDictionary<string, object>).ContainsKey("panno")
					&& (obj as IDictionary<string, object>).ContainsKey("aadhaarno")
					&& string.IsNullOrEmpty(_gstInNo)
					&& string.IsNullOrEmpty(_panNo)
					&& string.IsNullOrEmpty(_aadharNo)
				)
			{
				// Reached only when all three keys exist; a request sending just "panno" as empty
				// skips this error and succeeds.
				return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "At least one of GST No, PAN No, or Aadhar No is required");
			}

			// With no GST number, both GST link fields are written as 0 into the same object
			// returned below.
			if (string.IsNullOrEmpty(_gstInNo))
			{
				(obj as IDictionary<string, object>)["contactid_gstinno"] = 0;
				(obj as IDictionary<string, object>)["gstindetailid"] = 0;
			}

			// The response carries the possibly modified request object and the provider's default
			// key, not a stored record.
			FormActionResponse returnresponse = new FormActionResponse();
			returnresponse.Obj = obj;
			returnresponse.PkValue = DefaultPKValue;

			return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);
		}

		/// <summary>
		/// A new list is built on each read, holding only the Customers key.
		/// </summary>
		public List<UniqueKey> AppliedApps
		{
			get
			{
				return new List<UniqueKey>()
						{
								Actions.Customers,
						};
			}
		}
	}
}
