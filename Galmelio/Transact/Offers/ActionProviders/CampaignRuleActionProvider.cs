/*
 * Reacts to a stage change on an organization record. It matches the organization against
 * automatic, current offers in its lines of business and saves an offer contact for each offer its
 * tags qualify it for. OnChangedAsync finds the organization by version guid and the new stage by
 * NewId, and collects distinct LOB ids through the organization's group-wise tags. Only when the
 * new stage's RefStatusId is 3 does it loop over the filtered offers in one request transaction,
 * turning each offer's tag groups into raw SQL through ToIdList and saving a row with clamped
 * dates on a match. For any other stage it returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Requests;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using OfferContact = Galmelio.Transact.Offers.Infos.OfferContact;

namespace Galmelio.Transact.Offers.ActionProviders
{
	public class CampaignRuleActionProvider : BaseFormActionProvider, IDocPropertyActionProvider
	{
		/// <summary>
		/// A fixed type-name string is returned here, not the name of this class.
		/// </summary>
		public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.CampaignRuleProvider";
		public UniqueKey UniqueId => Actions.CampaignRulePostProvider;
		public string FormActionName => "CampaignRuleProvider";
		public string Description => "Manage the Customers for Camapigns";
		public int ActionType => 2;
		public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CampaignRulePostProvider };

		/// <summary>
		/// Splits on '|' and ',', trims the pieces and keeps only those that parse as long; "3|x|4"
		/// becomes "3,4", and all-text input gives an empty string.
		/// </summary>
		private static string ToIdList(string value)
		{
			return string.Join(",", value.Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => long.TryParse(v, out _)));
		}

		public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
		{
			string Versionguid = obj.Versionguid;
			long OldId = obj.OldId;
			long NewId = obj.NewId;
			IOfferManager OfferManager = DependencyConfig.Resolve<IOfferManager>();
			IContactManager contactmanager = DependencyConfig.Resolve<IContactManager>();
			IOrganizationManager OManager = DependencyConfig.Resolve<IOrganizationManager>();
			IStageManager stagemanager = DependencyConfig.Resolve<IStageManager>();
			SelectRequest srequest = SelectRequest.FromRequest(request);
			SelectResponse<Organization> OrgList = await OManager.GetOrganizationByGuidAsync(srequest, Versionguid);
			SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageinfo = await stagemanager.GetStageAsync(srequest, NewId);
			// If no organization matches the guid, the id stays 0 and the LOB query below looks
			// for refid 0.
			long organizationid = 0;
			if (OrgList.Result != null)
			{
				organizationid = OrgList.Result.OrganizationId;
			}
			// Distinct LOB ids are collected from the organization's group-wise tags, through tag
			// groups shared with galmeliocmn_lobs; only offers in those LOBs are considered.
			var selectSQL = new Select()
		 .From("unibasecmn_groupwisetags gt")
		 .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("gt.taggroupid", "l.taggroupid"))
		 .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("gt.refid", "c.contactid"))
		 .Where("gt.refid", organizationid)
		 .Columns("l.lobid")
		 .Distinct();

			var exp = srequest.Filter();
			exp &= Exp.Eq(Offer.Property.RefStatusId.ToString(), 1);
			exp &= Exp.In(Offer.Property.LOBId.ToString(), selectSQL);
			exp &= Exp.Ge(Offer.Property.ToDate.ToString(), DateTime.Now);
			// IsAuto is tested with Eq against true here, together with RefStatusId 1 and a ToDate
			// not before now.
			exp &= Exp.Eq(Offer.Property.IsAuto.ToString(), true);
			srequest.Filter(exp);
			SelectResponse<List<Offer>> offerslist = await OfferManager.GetOffersAsync(srequest);
			// Only a new stage whose RefStatusId is 3 triggers any saving; stageinfo.Result is
			// read without a null check.
			if (stageinfo.Result.RefStatusId == 3)
			{
				using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
				{
					try
					{

						foreach (Offer CInfo in offerslist.Result)
						{

							string[] includedTags = CInfo.IncludedTags != null ? CInfo.IncludedTags.Split('&') : null;
							string[] excludedTags = CInfo.ExcludedTags != null ? CInfo.ExcludedTags.Split('&') : null;

							string sql = "";
							string insql = "";
							string exsql = "";
							var exp1 = srequest.Filter();
							// Contacts are limited to the tenant and to organizations whose
							// installed app has the listed unique id; unlike a tag-joined query,
							// contacts without group-wise tags are not filtered out here.
							sql = "SELECT GalmelioCrm_Contacts.contactname,GalmelioCrm_Contacts.ContactId,GalmelioCrm_Contacts.DecidedDate FROM GalmelioCrm_Organizations right join GalmelioCrm_Contacts on GalmelioCrm_Contacts.ContactId = GalmelioCrm_Organizations.OrganizationId left join unibase_stages s on s.stageid = GalmelioCrm_Organizations.stageid left join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid left join unibase_installedapps on galmeliocrm_organizations.installedappid = unibase_installedapps.installedappid   where  GalmelioCrm_Contacts.TenantId=" + srequest.Identity.TenantId.ToString() + "  and lower(unibase_installedapps.uniqueid) in ('galmelio_platform_crm_customers_app_customers') ";

							if (includedTags != null)
							{
								foreach (var item in includedTags)

								{
									if (!string.IsNullOrEmpty(item) && item != "|")
									{
										// Included groups are joined with INTERSECT, so a contact
										// must carry a listed tag, or a child of one, in every
										// group.
										if (!string.IsNullOrEmpty(insql))
										{
											insql += "intersect ";
										}
										var inctag = ToIdList(item);
										if (inctag.Length > 0)
										{
											insql = insql + " select coalesce(refid,0) from unibasecmn_TagItems where   unibasecmn_TagItems.tagid in (select tagid from UnibaseCmn_TagParents  where parentid in (" + inctag + ")) or unibasecmn_TagItems.tagid in  (" + inctag + ") ";
										}


									}

								}

								if (!string.IsNullOrEmpty(insql))
									sql = sql + "and ContactId in(" + insql + ")";
								// Exclusions are applied only when IncludedTags is non-null.
								if (excludedTags != null)
								{/*using unibasecmn_TagItems as internal_tagitems*/
									foreach (var excluditem in excludedTags)
									{
										// A group with no numeric id is skipped before any UNION
										// keyword is added, so the excluded list never starts or
										// ends with a bare UNION.
										if (!string.IsNullOrEmpty(excluditem) && excluditem != "|" && ToIdList(excluditem).Length > 0)
										{
											if (!string.IsNullOrEmpty(exsql))
											{
												exsql += "union ";
											}
											var exctag = ToIdList(excluditem);
											exsql = exsql + " select coalesce(refId,0) from unibasecmn_TagItems as internal_tagitems where internal_tagitems.tagid in (select tagid from UnibaseCmn_TagParents where parentid in (" + exctag + ")) or internal_tagitems.tagid in (" + exctag + ") ";


										}

									}
									if (!string.IsNullOrEmpty(exsql))
										sql = sql + "and ContactId not in (" + exsql + ")";

								}

							}
							if (Versionguid != null)
							{
								// Single quotes are doubled so the guid forms a valid SQL string
								// literal.
								sql = sql + " and  galmeliocrm_organizations.VersionGuid='" + Versionguid.ToString().Replace("'", "''") + "'";
							}




							DataTable OrgList1 = await BaseManager._dbContext.GetTableAsync(this.GetConnectionAsync(request), sql, InstructionType.Sql, null);


							SelectRequest selectRequest = SelectRequest.FromRequest(request);
							DateTime DecidedDate = DateTime.MinValue;
							SelectRequest srequest1 = SelectRequest.FromRequest(request);
							if (OrgList1.Rows.Count > 0 && OrgList1 != null)
							{

								// The contact is fetched by the organization's id; a missing
								// organization would fail here and roll back the whole loop.
								SelectResponse<Contact> contactinfo = await contactmanager.GetContactAsync(selectRequest, OrgList.Result.OrganizationId);
							
								Requests.OfferContact ReqObj = new Requests.OfferContact();
								long OfferContactId = 0;
								// An unparsable decided date leaves DecidedDate at
								// DateTime.MinValue, so the offer's FromDate is used below.
								DateTime.TryParse(contactinfo.Result.DecidedDate.ToString(), out DecidedDate);
								if (contactinfo.Result  != null && OrgList1.Rows.Count > 0)
								{
									SelectResponse<OfferContact> existingCgcontact = await OfferManager.GetOfferContactAsync(srequest1, contactinfo.Result.ContactId, CInfo.OfferId);
									if (existingCgcontact.Result != null)
										OfferContactId = existingCgcontact.Result.OfferContactId;
									if (OrgList1.Rows.Count == 0 && existingCgcontact != null)
									{

										ReqObj.FromDate = existingCgcontact.Result.FromDate;
										ReqObj.ToDate = CInfo.ToDate >= DateTime.Now.Date ? DateTime.Now.Date : CInfo.ToDate;
										ReqObj.StatusId = 2;
									}
									else
									{
										// FromDate becomes the later of DecidedDate and the
										// offer's FromDate, capped at the offer's ToDate; for
										// offer days 10 to 40 and a decided day of 50, it becomes
										// 40.
										ReqObj.FromDate = DecidedDate < CInfo.FromDate ? CInfo.FromDate : DecidedDate;
										ReqObj.FromDate = ReqObj.FromDate >= CInfo.ToDate ? CInfo.ToDate.Value : ReqObj.FromDate;
										ReqObj.ToDate = CInfo.ToDate;
										ReqObj.StatusId = 1;
									}

									// The saved organization id comes from the first row's
									// ContactId column.
									ReqObj.OrganizationId = OrgList1.Rows.Count == 0 ? OrgList.Result.OrganizationId : Convert.ToInt64(OrgList1.Rows[0]["ContactId"].ToString());
									ReqObj.OfferId = CInfo.OfferId;
									ReqObj.CurrentTag = 0;
									ReqObj.PreviousTagId = 0;
									ReqObj.OfferContactId = OfferContactId;
									// Scheme type 5 resets FromDate to the offer's own FromDate,
									// bypassing the clamp above.
									if (CInfo.SchemeTypeId == 5)
									{
										ReqObj.FromDate = CInfo.FromDate;
									}
									ActionResponse<OfferContact> result = await OfferManager.SaveOfferContactAsync(request, ReqObj);
								}


							}

						}
						// Commits only when StartedLocal is true; a success response carries no
						// payload.
						if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
						return ActionResponse.CreateSuccessResponse("Offer Rule reconfigured successfully", null);
					}
					catch (Exception ex)
					{
						// On any exception, every save made in this loop is rolled back when
						// StartedLocal is true, and error code "1" is returned with the message.
						if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
						return ActionResponse.CreateErrorResponse("1", "Campaign Rule reconfiguration failed due to " + ex.Message);
					}
				}
			}
			else
			{

				// Callers receive null, not an error response, when the new stage is not status 3.
				return null;
			}
		}
	}
}
