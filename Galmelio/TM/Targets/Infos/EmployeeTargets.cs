/*
 * Carries one contact's target report: identity and tag fields, parent, date range, totals for
 * target, achievement and pending amount, and lists of per-breakup values and tenure names. The
 * class has no logic of its own, so the code that fills it decides which list entries line up with
 * which breakup.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace Galmelio.TM.Targets.Infos
{
    public class EmployeeTargets
    {

        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public string TargetDefinitionname { get; set; }       
        public string TagName { get; set; }
        public long TagId { get; set; }
        public List<BreakupTenures> Breakups { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// ParentId is nullable here, so a contact without a parent can carry null.
        /// </summary>
        public long? ParentId { get; set; }
        public string ParentName { get; set; }
       
        public decimal Target { get; set; }
        public decimal Acheive { get; set; }
        public decimal PendingTarget { get; set; }
        public decimal TotalT { get; set; }
        public decimal TotalA { get; set; }
        public decimal AchievePercentage { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string breakuplist { get; set; }
        public List<decimal> AchieveStatus { get; set; }  
        public List<decimal>  Breakupdatalist { get; set; }
        public List<decimal> AchivedList { get; set; }
        public List<string> BreakUpTenureNames { get; set; }
        public List<TargetAchive> TargetAchive { get; set; }
    }
}
