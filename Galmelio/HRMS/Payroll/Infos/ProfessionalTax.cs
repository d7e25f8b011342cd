/*
 * Describes one professional tax slab item, with its start, end and monthly range, and reads it
 * with the component number, statutory component and location of the tax it belongs to. GetQuery
 * left joins each item in galmeliopayroll_professionaltaxitems to its parent in
 * galmeliopayroll_professionaltax by ptid. An item whose parent is missing therefore still
 * appears, with the parent columns empty. GetDefaultSort puts the newest items first.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class ProfessionalTax : BaseInfo, IInfo
    {
        public long ProfessionalId { get; set; }
        public decimal StartRange { get; set; }
        public decimal EndRange { get; set; }
        public decimal MonthlyRange { get; set; }
        public long StatutoryComponentId { get; set; }
        public long InstalledAppId { get; set; }
        public long LocationId { get; set; }
        public string ComponentNo { get; set; }

        public string __TableName
        {
            get
            {
                return "public.galmeliopayroll_professionaltaxitems";
            }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("Createddate", SortOrder.Descending));
            return sortlist;
        }

        public override Select GetQuery()
        {
            return new Select("public.galmeliopayroll_professionaltaxitems pti")
                .Columns(new string[]
                {
                    "pti.ptitemid",
                    "pt.componentno",
                    "pti.startrange",
                    "pti.endrange",
                    "pti.monthlyrange",
                    "pti.ptid",
                    "pti.installedappid",
                    "pti.createddate",
                    "pt.statutorycomponentid",
                    "pt.locationid"
                })
                .LeftOuterJoin("galmeliopayroll_professionaltax pt", Exp.EqColumns("pt.ptid", "pti.ptid"));
        }           

        /// <summary>
        /// PTItemId and PTId name the ptitemid and ptid columns that GetQuery selects.
        /// </summary>
        public enum Property
        {
            PTItemId,
            PTId,
            StatutoryComponentId,
            LocationId
        }
    }
}
