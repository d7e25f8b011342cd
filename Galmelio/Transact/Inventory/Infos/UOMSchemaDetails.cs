/*
 * Relates a default unit to an alternate unit, with a size on each side. GetQuery joins the unit
 * table twice, as duom and auom, to return both unit names. The highest schemadetailid comes first
 * by default.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class UOMSchemaDetails : BaseInfo, IInfo
    {
        public long SchemaDetailId { get; set; }
        public string DefaultUnitName { get; set; }
        public string AlternateUnitName { get; set; }
        public long DefaultUnitId { get; set; }
        public long AlternateUnitId { get; set; }
        public decimal DefaultSize { get; set; }
        public decimal AlternateSize { get; set; }

        public string __TableName
        {
            get { return "galmeliotransact_uomschemadetails"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("schemadetailid", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }
        public override Select GetQuery()
        {

            // Example: a row with defaultunitid 1, defaultsize 1, alternateunitid 2 and
            // alternatesize 12 returns both ids, both sizes and each unit's name. The sizes are
            // returned as stored, and nothing is computed from them.
            string[] columns = { "sc.schemadetailid", "duom.unitname as defaultunitname", "auom.unitname as alternateunitname", "sc.defaultunitid", "sc.alternateunitid", "sc.defaultsize", "sc.alternatesize" };
            // Both joins are inner, so a row whose default or alternate unit is missing from the
            // unit table is not returned.
            Select sql = new Select("galmeliotransact_uomschemadetails sc")
                           .Columns(columns)
                          .InnerJoin("galmeliotransact_unitofmeasurement duom", Exp.EqColumns("sc.defaultunitid", "duom.unitid"))
                            .InnerJoin("galmeliotransact_unitofmeasurement auom", Exp.EqColumns("sc.alternateunitid", "auom.unitid"));
            return sql;
        }

        public enum Property
        {
            SchemaDetailId,
            DefaultUnitId,
            AlternateUnitId,
            DEFAULTUNITID, ALTERNATEUNITID, SCHEMADETAILID // ItemManager names the columns in capitals

        }
    }
}
