using System.Collections.Generic;

namespace Galmelio.TM.Targets.Infos
{
    /// <summary>
    /// The target grid of one contact under a target definition: one row per tag, one cell per
    /// breakup tenure, and the tenure names as column headers.
    /// </summary>
    public class ContactTargetDefinition
    {
        public long Contactid { get; set; }
        public string ContactName { get; set; }
        public string CIN { get; set; }
        public int BreakupTenureid { get; set; }
        public List<string> BreakupTenureName { get; set; }
        public List<EditContactTargets> ContactList { get; set; }
        public List<Breakuptotals> BreakupTenurelist { get; set; }
    }

    /// <summary>A row of the grid: a tag and its target per breakup tenure.</summary>
    public class EditContactTargets
    {
        public long TagId { get; set; }
        public string TagName { get; set; }
        public List<ContactTargets> TargetValues { get; set; }
    }

    /// <summary>A cell of the grid: the stored target (ContactTargetId 0 when none is stored).</summary>
    public class ContactTargets
    {
        public long ContactTargetId { get; set; }
        public int BreakupTenureId { get; set; }
        public string BreakupTenureName { get; set; }
        public decimal TargetValue { get; set; }
    }

    /// <summary>A breakup tenure name with a target value.</summary>
    public class Breakuptotals
    {
        public string BreakupTenureName { get; set; }
        public decimal totalValue { get; set; }
    }
}
