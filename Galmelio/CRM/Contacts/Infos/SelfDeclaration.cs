/*
 * Holds a user's PciDeclared flag for a month, stored in GalmelioCrm_SelfDeclaration. GetQuery
 * reads that single table with no joins and adds derived columns. Month is copied from
 * MonthOfDeclaration, Year and DeclarationMonth are taken from DeclarationDate, and Declared is a
 * Yes/No label. Default listings order by SelfDeclarationId ascending.
 */
using System;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    [Serializable]
    public class SelfDeclaration : BaseInfo, IInfo
    {
        public long SelfDeclarationId
        {
            get;
            set;
        }
        public bool PciDeclared
        {
            get;
            set;
        }
        public long UserId
        {
            get;
            set;
        }
        public DateTime DeclarationDate
        {
            get;
            set;
        }
        public string MonthOfDeclaration
        {
            get;
            set;
        }
        public string Month
        {
            get;
            set;
        }
        public int Year
        {
            get;
            set;
        }
        public string __TableName
        {
            get { return "GalmelioCrm_SelfDeclaration"; }
        }
        public SortList GetDefaultSort()
        {
            var fm1 = new SortList();
            fm1.Add(new Sort("SelfDeclarationId", SortOrder.Asc));
            return fm1;
        }
        public override Select GetQuery()
        {
            // MonthOfDeclaration is selected twice, once under its own name and once as Month, so
            // both properties hold the same text. Year and DeclarationMonth are the calendar parts
            // of DeclarationDate. Declared is 'No' only when PciDeclared is false; a NULL
            // PciDeclared makes the comparison NULL, so the CASE falls through to 'Yes'.
            string[] selectColumns = new[]
				{ 
                    "GalmelioCrm_SelfDeclaration.MonthOfDeclaration AS Month"
                    ,"YEAR(galmelioCrm_SelfDeclaration.DeclarationDate) AS Year"
                    ,"GalmelioCrm_SelfDeclaration.PciDeclared"
				    ,"GalmelioCrm_SelfDeclaration.SelfDeclarationId"
				    ,"GalmelioCrm_SelfDeclaration.MonthOfDeclaration"
                    ,"GalmelioCrm_SelfDeclaration.DeclarationDate"
					,"GalmelioCrm_SelfDeclaration.UserId"
                    ,"MONTH(GalmelioCrm_SelfDeclaration.DeclarationDate) AS DeclarationMonth"
                    ,"CASE WHEN GalmelioCrm_SelfDeclaration.PciDeclared =false THEN 'No' ELSE 'Yes' END AS Declared"
                    ,"GalmelioCrm_SelfDeclaration.createdby"
                    ,"GalmelioCrm_SelfDeclaration.tenantid"
                    ,"GalmelioCrm_SelfDeclaration.versionguid"
                    ,"GalmelioCrm_SelfDeclaration.statusid"
                    ,"GalmelioCrm_SelfDeclaration.createddate"
                    ,"GalmelioCrm_SelfDeclaration.lastupdateddate"
                    ,"GalmelioCrm_SelfDeclaration.lastupdatedby"
                    ,"GalmelioCrm_SelfDeclaration.latid"
                    ,"GalmelioCrm_SelfDeclaration.lngid"
                    ,"GalmelioCrm_SelfDeclaration.ownerid"
                    ,"GalmelioCrm_SelfDeclaration.remoteid"
                    ,"GalmelioCrm_SelfDeclaration.sourceid"
                    ,"GalmelioCrm_SelfDeclaration.ipaddress"
                    ,"GalmelioCrm_SelfDeclaration.deviceid"
                    ,"GalmelioCrm_SelfDeclaration.installedappid"
                };
            return new Select("GalmelioCrm_SelfDeclaration")
                .Columns(selectColumns);
        }
        /// <summary>
        /// Lists Month and Year alongside the stored columns, though GetQuery derives both rather
        /// than reading them from columns of their own.
        /// </summary>
        public enum Property
        {
            SelfDeclarationId,
            PciDeclared,
            UserId,
            DeclarationDate,
            MonthOfDeclaration,
            Month,
            Year
        }
    }
}
