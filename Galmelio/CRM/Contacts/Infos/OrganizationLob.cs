/*
 * Lists the lobs attached through manager records. Each row is a lob from galmeliocmn_lobs joined
 * to a galmeliocrm_managers row with the same lobid, and carries that manager's contact address.
 * Every row also gets a constant contact point status of 1 and a reference pair (refid,
 * reftableid). Listings default to the highest LobId first.
 */
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    public class OrganizationLob : BaseInfo, IInfo
    {
        #region Properties
         
        public long LobId { get; set; }
        public long OrganizationId { get; set; }
        public long ContactAddressId { get; set; }

        #endregion

        #region Methods

        public long ColorCode { get; set; }
        public string ShortCode { get; set; }
        public string LobName { get; set; }

        public long TagGroupId { get; set; }

        public int ContactPointStatusId { get; set; } 
        public string __TableName
        {
            get { return "vw_GalmelioCrm_OrganizationLobInfo"; }
        }

        public SortList GetDefaultSort()
        {
            var fm1 = new SortList();
            fm1.Add(new Sort("LobId", SortOrder.Desc));
            return fm1;
        }

        public override Select GetQuery()
        {

            // contactpointstatusid is the literal 1 cast to bigint, so every row reports status 1
            // whatever the stored data.
            string[] columns = new[] { 
				@"galmeliocmn_lobs.shortcode",
				@"galmeliocmn_lobs.colorcode",
				@"galmeliocmn_lobs.tenantid",
				@"galmeliocmn_lobs.lobname",
				@"galmeliocmn_lobs.lobid",
				@"galmeliocmn_lobs.createddate",
				@"galmeliocmn_lobs.createdby",
				@"galmeliocmn_lobs.lastupdateddate",
				@"galmeliocmn_lobs.lastupdatedby",
				@"galmeliocmn_lobs.latid",
				@"galmeliocmn_lobs.lngid",
				@"galmeliocmn_lobs.sourceid",
				@"galmeliocmn_lobs.ownerid",
				@"galmeliocmn_lobs.remoteid",
				@"galmeliocmn_lobs.versionguid",
				@"galmeliocmn_lobs.taggroupid",
                "'1'::bigint AS contactpointstatusid",
                "galmeliocrm_managers.contactaddressid",
                // The record a lob is looked up by (OrganizationManager's RefId/RefTableId): the manager's address, table 1.
                "galmeliocrm_managers.contactaddressid AS refid",
                "1 AS reftableid"
                };

            // The join to managers is inner, so a lob with no manager row is left out. A lob with
            // three manager rows appears three times, once per contact address.
            return new Select("galmeliocmn_lobs")
                .Columns(columns)

                .InnerJoin("galmeliocrm_managers", Exp.EqColumns("galmeliocmn_lobs.lobid", "galmeliocrm_managers.lobid"))

                ;

        }


        #endregion


        #region Enums

        public enum Property
        {
            OrganizatoinId,
            ContactAddressId,
            ContactPointStatusId,
            LobId,
            LobName,
            RefId,
            RefTableId
        }

        #endregion


    }
}
