/*
 * Reads per-designation expense limits from galmelioexpense_designationexplimit without joining
 * another table, and orders rows by expdesignid ascending by default.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Expenses.Infos
{
    public class ExpDesignationLimit : BaseInfo, IInfo
    {
        public long TireId { get; set; }
        public long DesignationId { get; set; }
        public decimal ExpLimit { get; set; }
        public long ExpenseCategoryId { get; set; }
        public long ExpDesignId { get; set; }
        public decimal ProofLimit { get; set; }
        public string __TableName
        {
            get
            {
                return "galmelioexpense_designationexplimit";
            }
        }
        public override Select GetQuery()
        {
            // Six columns under alias d, one for each property of this class; the alias matches
            // the one in the Select's FROM text.
            string[] Query = new string[] {"d.tireid", "d.designationid", "d.explimit", "d.expensecategoryid", "d.expdesignid", "d.prooflimit"};
            return new Select("galmelioexpense_designationexplimit d").Columns(Query);
        }

        public SortList GetDefaultSort()
        {
            SortList Sorts = new SortList();
            Sorts.Add(new Sort("expdesignid", Unibase.Data.Enums.SortOrder.Ascending));
            return Sorts;
        }
        /// <summary>
        /// Lists five property names as enum members for callers; ProofLimit is not among them.
        /// </summary>
        public enum Property
        {
            ExpDesignId, TireId, DesignationId, ExpLimit, ExpenseCategoryId
        }
    }
}
