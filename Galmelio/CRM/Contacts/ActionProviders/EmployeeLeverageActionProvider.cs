/*
 * Validates an employee leverage form before it is saved, so that an employee gets at most one
 * leverage per lob when a new one is created. The public ExecuteAsync unpacks the provider object
 * and passes its parts to the private overload. That overload reads the employee, leverage and lob
 * ids from the request object and queries existing rows for that employee and lob. It then returns
 * either an error or a success response that echoes the request object. The properties identify
 * the provider to the form framework.
 */
using System;
using Unibase.Platform.Forms.Providers;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Dependency;
using System.Dynamic;
using Unibase.Platform.Keys;
using Newtonsoft.Json.Linq;
using Unibase.Data;
using Newtonsoft.Json;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using System.Data;
using System.Linq;


namespace Galmelio.CRM.Contacts.ActionProviders
{
	/// <summary>
	/// This FormActionProvider is to assign leverage to employee in our CRM application
	/// </summary>
	public class EmployeeLeverageActionProvider : BaseFormActionProvider, IFormActionProvider
	{
		/// <summary>
		/// Getter for ControllerClass
		/// </summary>
		public string ControllerClass
		{
			get
			{
				// Uses the runtime type, so a subclass reports its own assembly-qualified name
				// rather than this class's.
				return this.GetType().AssemblyQualifiedName;
			}
		}
		/// <summary>
		/// Getter for FormActionName
		/// </summary>
		public string FormActionName
		{
			get
			{
				return "EmployeeleverageActionprovider";
			}
		}
		/// <summary>
		/// Getter for Description
		/// </summary>
		public string Description
		{
			get
			{
				return "EmployeeLevarage ActionProvider";
			}
		}
		/// <summary>
		/// Getter for UniqueId
		/// </summary>
		public UniqueKey UniqueId
		{
			get
			{
				// The same key is the only entry returned by AppliedApps.
				return Actions.EmployeeleverageActionprovider;
			}
		}
		/// <summary>
		/// Getter for ActionType
		/// </summary>
		public int ActionType
		{
			get
			{
				return 1;
			}
		}
		/// <summary>
		/// To execute the EmployeeLeverageActionProvider
		/// </summary>
		private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList, long defaultPKValue)
		{
			// Viewing the ExpandoObject as a dictionary lets fields be read by name; a missing key
			// throws KeyNotFoundException.
			IDictionary<string, object> dictObj = obj;
			IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
			SelectRequest srequest = SelectRequest.FromRequest(request);
			IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();
			long employeeid, employeeleverageid, lobid;
			// A null field value throws on ToString, and non-numeric text throws FormatException
			// from Convert.ToInt64.
			employeeid = Convert.ToInt64(dictObj["employeeid"].ToString());
			employeeleverageid = Convert.ToInt64(dictObj["employeeleverageid"].ToString());
			lobid = Convert.ToInt64(dictObj["lobid"].ToString());

			// Matches on employee and lob only, so any row for that pair counts, whatever its
			// leverage id.
			string sql = new Select("galmeliotransact_employeeleverages")
							   .AllColumns()
							   .Where("employeeid", employeeid)
							   .Where("lobid", lobid)
							   .ToString();
			List<Parameter> Parameters1 = new List<Parameter>();
			Parameter datatableobjparameters = new Parameter("@employeeid", employeeid);
			Parameters1.Add(datatableobjparameters);
			Parameter datatableobjparameters1 = new Parameter("@employeeleverageid", employeeleverageid);
			Parameters1.Add(datatableobjparameters1);
			Parameter datatableobjparameters2 = new Parameter("@lobid", lobid);
			Parameters1.Add(datatableobjparameters2);
			var innfo = await dbcon.GetTableAsync(GetConnection(request), sql,Unibase.Data.Enums.InstructionType.Select, Parameters1);

			// A leverage id of 0 marks a new assignment. For example, employee 5 with lob 2 and
			// one existing row returns error "1". A nonzero id (an edit) skips the check.
			if (employeeleverageid == 0)
			{
				if (innfo.Rows.Count > 0)
				{
					return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Leverage is already assigned for this lob.");
				}
			}




			// On success the request object is passed back unchanged, with the caller's default
			// primary key.
			FormActionResponse Returnresponse = new FormActionResponse();
			Returnresponse.Obj = dictObj as ExpandoObject;
			Returnresponse.PkValue = defaultPKValue;
			return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse); ;


			

		}
		/// <summary>
		/// Execute the EmployeeLeverageActionProvider
		/// </summary>
		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			// Forwards the provider object's fields to the private overload in that order.
			return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

		}
		/// <summary>
		/// List of AppliedApps
		/// </summary>
		public List<UniqueKey> AppliedApps
		{
			get
			{
				return new List<UniqueKey>()
				{
					Actions.EmployeeleverageActionprovider
				};
			}
		}
	}  
}
