/*
 * Models tires and designation expense limits. Tires bundles lists of designations,
 * per-designation limits and tire names, each of which is a plain holder class. TiresInfo reads
 * tire ids and names from galmelioexpense_tires, ordered by tireid ascending.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.Collections.Generic;

namespace Galmelio.Transact.Expenses.Infos
{
    /// <summary>
    /// Container only; its three lists are null until assigned, and its Property enum names TireId
    /// and TireName although the class has no such properties.
    /// </summary>
    public class Tires
    {
        public enum Property
        {
            TireId, TireName
        }
        public List<Designations> Designationslist { get; set; }
        public List<DesignationExpLimit> DesignationExpLimit { get; set; }

        public List<TiresList> TiresList { get; set; }
    }
    /// <summary>
    /// Holds one designation's expense limit and proof limit within one tire.
    /// </summary>
    public class DesignationExpLimit
    {
        public long DesignationId { get; set; }
        public long TireId { get; set; }
        public decimal ExpLimit { get; set; }
        public decimal ProofLimit { get; set; }
    }
    public class Designations
    {
        public long DesignationId { get; set; }
        public string DesignationName { get; set; }
    }

    public class TiresList
    {
        public long TireId { get; set; }
        public string TireName { get; set; }
    }
    public class TiresInfo : BaseInfo, IInfo
    {
        public long TireId { get; set; }
        public string TireName { get; set; }
        public string __TableName
        {
            get
            {
                return "galmelioexpense_tires t";
            }
        }
        public override Select GetQuery()
        {
            string[] Query = new string[] { "t.tireid", "t.tirename" };
            return new Select("galmelioexpense_tires t").Columns(Query);
        }
        public SortList GetDefaultSort()
        {
            SortList Sorts = new SortList();
            Sorts.Add(new Sort("tireid", Unibase.Data.Enums.SortOrder.Ascending));
            return Sorts;
        }
    }
}
