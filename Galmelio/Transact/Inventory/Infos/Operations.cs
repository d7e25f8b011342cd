/*
 * Describes one row of the galmeliotransact_operations table and builds the query that reads such
 * rows. GetQuery selects the table's columns and joins employees and operation masters, so each
 * row also carries ResourceName and OperationName. GetDefaultSort orders results by operation id,
 * ascending.
 */
namespace Galmelio.Transact.Inventory.Infos
{
	using Unibase.Platform.Data;
	using Unibase.Data;
	using Unibase.Data.Sql;
	using Unibase.Data.Expressions;
			using Unibase.Data.Sorting;

	
	public class Operations : BaseInfo, IInfo
	{
		public enum Property
		{
			OperationId, BomItemId, OperationMasterId, WorkStation, CostPerHour, Time, Cost, ResourceId
		};
		
		public string __TableName
		{
			get { return "galmeliotransact_operations"; }
		}
		
		
public long OperationId {get;set;}
public long BomItemId {get;set;}
public long OperationMasterId {get;set;}
public string WorkStation {get;set;}
public decimal CostPerHour {get;set;}
public string Time {get;set;}
public decimal Cost {get;set;}
public long ResourceId {get;set;}

/// <summary>
/// Not a column of the operations table; the query fills it from the joined employee's first name.
/// </summary>
public string ResourceName {get; set;}
/// <summary>
/// Filled from the joined operation master row, not from the operations table.
/// </summary>
public string OperationName { get; set; }

	

		
public  SortList GetDefaultSort() {



			var list = new SortList();
			list.Add(new Sort("Operationid", Unibase.Data.Enums.SortOrder.Asc)); 
			return list;

		


		}

		public override Select GetQuery()
		{
			var query = new Select("galmeliotransact_operations operations");
			string [] columns = new string [] { 
				"operations.operationid",
				"operations.bomitemid",
				"operations.operationmasterid",
				"operations.workstation",
				"operations.costperhour",
				"operations.time",
				"operations.cost",
				"operations.resourceid","emp.firstname as resourcename" ,"operations.workstation_text as workstation","operationmasters.operationname"				
				
			};
			
			query.Columns(columns);
			
		 
			
			// Inner join, so an operation whose resourceid matches no employee is left out of the
			// results.
			query.InnerJoin("galmeliocrm_employees emp",Exp.EqColumns("emp.employeeid","operations.resourceid"));

			// Also an inner join: operations without a matching operation master are dropped as
			// well.
			query.InnerJoin("galmeliotransact_operationmasters operationmasters", Exp.EqColumns("operations.operationmasterid", "operationmasters.operationmasterid"));

			return query;
		}
	}
}
