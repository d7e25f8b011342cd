/*
 * Describes a delivery challan for reading. The Property enum ties field names to columns of
 * galmeliotransact_dcs, plus one column of the orders table, through SqlColumn attributes. The
 * class properties hold the values a read fills in. GetQuery builds the list select from the dcs
 * table, joining orders, invoices, stages, series, lines of business, contacts, addresses, GST
 * details, payment terms and currency, and aliases computed columns to match the GenericField
 * aliases on the properties. PrintQuery builds a separate select for printing, with formatted
 * dates, each address's city, district and state, and fallback text. GetDefaultSort orders by
 * DcId, and no method shares state with another or needs a call order.
 */
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Data.Sql.Definitions;
using System;

using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;


namespace Galmelio.Transact.Inventory.Infos
{

	/// <summary>
	/// Holds one challan row together with its looked-up names. The id properties marked
	/// GenericField carry the alias of the column they are read from, and several of those aliases,
	/// such as branchid and dcinstallappid, are computed in GetQuery rather than stored on the dcs
	/// table.
	/// </summary>
	public class Dc : BaseInfo, IInfo
	{

		/// <summary>
		/// MaxLength follows the byte size for numeric types, as with DcId (Long, 8), DcTypeId
		/// (Int, 4), VersionGuid (Guid, 16) and IsTransfer (Bool, 1). For Varchar it is a character
		/// count, so DcNo takes up to 50 characters and ShipperRefNo up to 500.
		/// </summary>
		public enum Property
		{
			/// <summary>
			/// Each SqlColumn attribute ties a member to a table, column, type and maximum length.
			/// Members without one, such as ShipperNotes, BranchId, RefDcId, InvoiceId, description
			/// and IsTaxInclusive, have no direct column mapping here.
			/// </summary>
			[SqlColumn("galmeliotransact_dcs", "dcid", Pk = true, Type = (int) DataType.Long, MaxLength = 8)]
			DcId,

			[SqlColumn("galmeliotransact_dcs", "dcno", Pk = false, Type = (int) DataType.Varchar, MaxLength = 50)]
			DcNo,

			[SqlColumn("galmeliotransact_dcs", "dcdate", Pk = false, Type = (int) DataType.DateTime, MaxLength = 8)]
			DcDate,

			/// <summary>
			/// GenericField marks this as a foreign key under the alias "stageid", which is the
			/// column name GetQuery returns.
			/// </summary>
			[GenericField(Foreign = true, AliasName = "stageid")]
			[SqlColumn("galmeliotransact_dcs", "stageid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			DcStageId,

			[SqlColumn("galmeliotransact_dcs", "lrno", Pk = false, Type = (int) DataType.Varchar, MaxLength = 50)]
			LRNo,

			/// <summary>
			/// Unlike LRNo above, this id also carries a GenericField alias, which marks it as a
			/// foreign key rather than a plain value column.
			/// </summary>
			[GenericField(Foreign = true, AliasName = "lrid")]
			[SqlColumn("galmeliotransact_dcs", "lrid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			LRId,

			[GenericField (Foreign = true, AliasName = "lobid")]
			[SqlColumn("galmeliotransact_dcs", "lobid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			LobId,

			[SqlColumn("galmeliotransact_dcs", "lrdate", Pk = false, Type = (int) DataType.DateTime, MaxLength = 8)]
			LRDate,

			[GenericField(Foreign = true, AliasName = "seriesid")]
			[SqlColumn("galmeliotransact_dcs", "seriesid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			SeriesId,

			/// <summary>
			/// The order the challan belongs to. GetQuery left-joins galmeliotransact_orders
			/// through it for the order number, date, payment terms, currency, tax and dispatch
			/// flags, so those fields fall back to their coalesce defaults when it matches no
			/// order.
			/// </summary>
			[GenericField (Foreign = true, AliasName = "orderid")]
			[SqlColumn("galmeliotransact_dcs", "orderid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			OrderId,

			[SqlColumn("galmeliotransact_dcs", "shipperrefno", Pk = false, Type = (int) DataType.Varchar, MaxLength = 500)]
			ShipperRefNo,

			ShipperNotes,

			/// <summary>
			/// A contact id without a GenericField attribute; GetQuery joins it to the contacts
			/// table under the alias organization to select shippername.
			/// </summary>
			[SqlColumn("galmeliotransact_dcs", "shipperid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			ShipperId,

			[SqlColumn("galmeliotransact_dcs", "shippercontactperson", Pk = false, Type = (int) DataType.Varchar, MaxLength = 500)]
			ShipperContactPerson,

			[SqlColumn("galmeliotransact_dcs", "shippercontactno", Pk = false, Type = (int) DataType.Varchar, MaxLength = 500)]
			ShipperContactNo,

			[SqlColumn("galmeliotransact_dcs", "shipmentDate", Pk = false, Type = (int) DataType.DateTime, MaxLength = 8)]
			ShipmentDate,

			[SqlColumn("galmeliotransact_dcs", "shipmentDueDate", Pk = false, Type = (int) DataType.DateTime,MaxLength = 8)]
			ShipmentDueDate,

			[GenericField(Foreign = true, AliasName = "shipfromaddressid")]
			[SqlColumn("galmeliotransact_dcs", "shipfromaddressid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			ShipFromAddressId,

			[GenericField(Foreign = true, AliasName = "shiptoaddressid")]
			[SqlColumn("galmeliotransact_dcs", "shiptoaddressid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			ShipToAddressId,

			/// <summary>
			/// Declared as Int rather than Long, matching the int DcTypeId property; its value
			/// decides how GetQuery derives organizationname, gstinno and branchid.
			/// </summary>
			[GenericField(Foreign = true, AliasName = "dctypeid")]
			[SqlColumn("galmeliotransact_dcs", "dctypeid", Pk = false, Type = (int) DataType.Int, MaxLength = 4)]
			DcTypeId,

			[SqlColumn("galmeliotransact_dcs", "dcstatusid", Pk = false, Type = (int) DataType.Int, MaxLength = 4)]
			DcStatusId,

			[SqlColumn("galmeliotransact_dcs", "versionguid", Pk = false, Type = (int) DataType.Guid, MaxLength = 16)]
			VersionGuid,

			[SqlColumn("galmeliotransact_dcs", "remoteid", Pk = false, Type = (int) DataType.Varchar, MaxLength = 50)]
			RemoteId,

			/// <summary>
			/// This column is mapped to the dcs table.
			/// </summary>
			[SqlColumn("galmeliotransact_dcs", "lastupdateddate", Pk = false, Type = (int) DataType.DateTime, MaxLength = 4)]
			LastUpdatedDate,

			BranchId,

			[SqlColumn("galmeliotransact_dcs", "orgcontactid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			OrgContactId,

			[SqlColumn("galmeliotransact_dcs", "portabilityrefid", Pk = false, Type = (int) DataType.Varchar, MaxLength = 250)]
			PortabilityRefId,

			[SqlColumn("galmeliotransact_dcs", "refno", Pk = false, Type = (int) DataType.Varchar, MaxLength = 100)]
			RefNo,

			/// <summary>
			/// Has no column attribute here, yet the RefDcId property carries the refdcid alias and
			/// GetQuery selects galmeliotransact_dcs.refdcid directly.
			/// </summary>
			RefDcId,

			InvoiceId,

			/// <summary>
			/// Written in lower case, while the matching class property is Description; GetQuery
			/// selects the column as description.
			/// </summary>
			description,

			/// <summary>
			/// The column sits on the orders table. GetQuery reads it through the order join and
			/// returns 0 when the order has none.
			/// </summary>
			[SqlColumn("galmeliotransact_orders", "paymentmethodid", Pk = false, Type = (int) DataType.Long, MaxLength = 8)]
			PaymentMethodId,

			IsTaxInclusive,

			/// <summary>
			/// PrintQuery also reads istransfer, to choose where the printed organization name
			/// comes from.
			/// </summary>
			[SqlColumn("galmeliotransact_dcs", "istransfer", Pk = false, Type = (int) DataType.Bool, MaxLength = 1)]
			IsTransfer,
		}

		/// <summary>
		/// Primary key of the challan; GetDefaultSort orders by it, and GetQuery matches invoices
		/// to the challan on dcid.
		/// </summary>
		public long DcId { get; set; }

		public string DcNo { get; set; }

		public DateTime DcDate { get; set; }

		/// <summary>
		/// Both this and StageId below refer to the stageid column, so a change to how the stage is
		/// read has to keep the two in step.
		/// </summary>
		public long DcStageId { get; set; }
		public long StageId { get; set; } // the challan's stage (column stageid; ItemRecStageChangeActionProvider)

		public long LobId { get; set; }

		public string LobName { get; set; }

		public string LRNo { get; set; }

		public DateTime LRDate { get; set; }

		public long SeriesId { get; set; }

		public string SeriesName { get; set; }

		/// <summary>
		/// GetQuery takes invoiceid from the invoices row left-joined on dcid and coalesces it to 0
		/// when there is none, which is how HasInvoice becomes false.
		/// </summary>
		public long InvoiceId { get; set; }
		/// <summary>Whether the challan has been invoiced (InvoiceId set); the auto invoice reads it.</summary>
		public bool HasInvoice => InvoiceId != 0;
		public long Endstageid { get; set; } // the end stage the challan reached (the auto invoice)
		public string TaxinvoiceNo { get; set; } // the number of the challan's tax invoice (DcManager)
		public string VouchernoBillable { get; set; } // the challan's billable voucher number (DcManager)

		public long OrderId { get; set; }

		public string OrderNo {get;set;}

		public string ShipperRefNo { get; set; }

		public string ShipperNotes { get; set; }

		public long ShipperId { get; set; }

		public long DcItemID { get; set; }

		public string ShipperName { get; set; }

		public string ShipperContactPerson { get; set; }

		public string ShipperContactNo { get; set; }

		public DateTime ShipmentDate { get; set; }

		public DateTime ShipmentDueDate { get; set; }

		public long ShipFromAddressId { get; set; }

		public long ShipToAddressId { get; set; }

		/// <summary>
		/// Drives GetQuery's computed columns: with dctypeid 1, branchid is the ship-to address id
		/// and gstinno comes from the ship-from address, so a challan of type 1 with ship-to
		/// address 42 gets branchid 42. Any other type takes branchid from the ship-from address
		/// and gstinno from the ship-to address.
		/// </summary>
		public int DcTypeId { get; set; }

		public int DcStatusId { get; set; }

		public int ItemCount { get; set; }

		public string RemoteId { get; set; }

		public long LRId { get; set; }

		public int InventoryApplyType { get; set; }

		public string JournalNo {get;set;}

		/// <summary>
		/// GetQuery coalesces refno to an empty string, so its result never carries null here.
		/// </summary>
		public string RefNo { get; set; }

		public DateTime RefDate { get; set; }

		/// <summary>
		/// The alias matches the computed branchid column in GetQuery, not a stored column on the
		/// dcs table.
		/// </summary>
		[GenericField(Foreign = true, AliasName = "branchid")]
		public long BranchId { get; set; }

		public long ItemId { get; set; }

		public string ItemName { get; set; }

		public string PortalName { get; set; }

		[GenericField(Foreign = true, AliasName = "Transportorganizationid")]
		public long TransporterId { get; set; }

		public string TransporterGstNo { get; set; }

		public string TransporterName { get; set; }

		public string WayBillNo { get; set; }

		public string WayBillDate { get; set; }

		public string WayBillValidDate { get; set; }

		public string EwayBillCancelDate { get; set; }
		public int ManageDc { get; set; }

		public string CustomerName { get; set; }

		public bool IsSplitDc {get;set;}

		public string StateCode { get; set; }

		public string Reason { get; set; }

		public string BillFrom_CityName { get; set; }

		public string TransDocNo { get; set; }

		public string TransMode { get; set; }

		/// <summary>
		/// The only nullable date in the class, so a missing transport document date stays null;
		/// the other DateTime properties default to DateTime.MinValue when unset.
		/// </summary>
		public DateTime? TransDocDate { get; set; }

		public string BillTo_ZipCode { get; set; }

		public string  UnitType { get; set; }

		public string Trasactiontype { get; set; }

		public string Doctype { get; set; }

		public string SubSupplyType { get; set; }

		public string SupplyType { get; set; }

		public string TransDistance { get; set; }

		public string VehicleNo { get; set; }

		public string  VehicleType { get; set; }

		public string InputShipToGSTIN { get; set; }

		public string InputShipToTradeName { get; set; }

		public string InputDispatchFromGSTIN { get; set; }

		public string InputDispatchFromTradeName { get; set; }

		public string QRCodePath { get; set; }

		public bool IsCustomerPaid { get; set; }

		/// <summary>
		/// GetQuery selects organizationid straight from the dcs table, and it is also the key of
		/// the org contact join that supplies OrganizationName.
		/// </summary>
		[GenericField(Foreign=true, AliasName="organizationid")]
		public long OrganizationId { get; set; }

		/// <summary>
		/// GetQuery derives this from DcTypeId. Types 3 and 4 take the organization contact's name.
		/// Type 1 takes that name or else the ship-to alias, type 2 that name or else the ship-from
		/// alias, and any other type gets null.
		/// </summary>
		public string OrganizationName { get; set; }

		[GenericField(Foreign=true, AliasName="templateid")]
		public long TemplateId { get; set; }

		[GenericField(Foreign=true, AliasName="spocid")]
		public long SpocId { get; set; }

		[GenericField(Foreign=true, AliasName="billfromaddressid")]
		public long BillFromAddressId { get; set; }

		[GenericField(Foreign=true, AliasName="billtoaddressid")]
		public long BillToAddressId { get; set; }

		[GenericField(Foreign=true, AliasName="salespersonid")]
		public long SalesPersonId { get; set; }

		[GenericField(Foreign=true, AliasName="companyid")]
		public long CompanyId { get; set; }

		[GenericField(Foreign=true, AliasName="orgcontactid")]
		public long OrgContactId { get; set; }

		[GenericField(Foreign=true, AliasName="installedappid")]
		public long OrderInstalledAppId { get; set; }

		/// <summary>
		/// This matches the dcinstallappid alias that GetQuery gives to the challan's own
		/// installedappid.
		/// </summary>
		[GenericField(Foreign=true, AliasName="dcinstallappid")]
		public long DcInstallAppId { get; set; }

		public string SpocName { get; set; }

		/// <summary>
		/// The sales person contact's name, or its alias name when the contact name is null.
		/// </summary>
		public string SalesPersonName { get; set; }

		public string CompanyName { get; set; }

		/// <summary>
		/// Each of the four address names prefers the address's alias name. An alias that is null
		/// or empty falls back to the address name, so an alias of '' with the address name 'Main
		/// Store' yields 'Main Store'.
		/// </summary>
		public string BillFromAddressName { get; set; }

		public string BillToAddressName { get; set; }

		public string ShipToAddressName { get; set; }

		public string ShipFromAddressName { get; set; }

		public string DcApptitle { get; set; }

		public string OrgContactName { get; set; }

		/// <summary>
		/// The refstatusid of the stage's status, or 0 when that value is null. The inner joins on
		/// stages and stage status mean that a row reaching this property always has both of them.
		/// </summary>
		public int StageStatusId { get; set; }

		/// <summary>
		/// GetQuery returns an empty name and a PaymentTermId of 0 when the challan has no order or
		/// the order has no payment term.
		/// </summary>
		public string PaymentTermName { get; set; }

		[GenericField(Foreign=true, AliasName="paymenttermid")]
		public long PaymentTermId { get; set; }

		/// <summary>
		/// Read from the joined order and coalesced to 0, so a challan without an order reads 0
		/// here.
		/// </summary>
		[GenericField(Foreign=true, AliasName="paymentmethodid")]
		public long PaymentMethodId { get; set; }

		public string PortabilityRefId { get; set; }

		public bool IsTransfer { get; set; }

		/// <summary>
		/// False when the challan has no order or the order's istaxinclusive is null, because
		/// GetQuery coalesces it.
		/// </summary>
		public bool IsTaxInclusive {get;set;}

		public string Description { get; set; }

		public string BranchName { get; set; }

		public string BranchShortCode  { get; set; }

		public string ItemType { get; set; }

		public string CheckAvailability  { get; set; }

		public string AutoMrp { get; set; }

		[GenericField(Foreign=true, AliasName="refdcid")]
		public long RefDcId {get;set;}

		public string PurchaseRefno {get;set;}

		/// <summary>
		/// Taken from the GST details of the ship-from address when dctypeid is 1, and from those
		/// of the ship-to address for every other type; it is null when that address has no GST
		/// detail row.
		/// </summary>
		public string GSTInNo { get; set; }

		public string DefaultWarehouseName { get; set; }

		public long DefaultWarehouseId { get; set; }

		public long OrganizationTypeId { get; set; }

		public bool MultipleAddress { get; set; }

		public string ShipFromZipCode { get; set; }

		public string BillFromZipCode { get; set; }

		public string ShipToZipCode { get; set; }

		public string BillToZipCode { get; set; }

		/// <summary>
		/// GetQuery coalesces the order's conversion rate to 1, so a challan with no order or no
		/// rate gets a neutral rate rather than 0.
		/// </summary>
		public decimal ConversionRate { get; set; }

		/// <summary>
		/// Coalesced to 0 when the order has no currency or the challan has no order.
		/// </summary>
		public long CurrencyId { get; set; }

		public string OperatorType { get; set; }

		/// <summary>
		/// Joined through the order's currencyid, so it is null whenever CurrencyId is 0.
		/// </summary>
		public string CurrencyName { get; set; }

		/// <summary>
		/// False when there is no order or the order's flag is null.
		/// </summary>
		public bool IsFullyDispatch { get; set; }

		public bool IsSystemLock { get; set; }

		/// <summary>
		/// GetQuery and PrintQuery build their selects from galmeliotransact_dcs directly and do
		/// not use this name.
		/// </summary>
		public string __TableName {
			get {
				// Reads are made against this view rather than the base dcs table.
				return "vw_GalmelioTransact_DcsInfo";
				
			}
		}
		/// <summary>
		/// Ascending dcid gives the default order, which follows the order of the challan ids.
		/// </summary>
		public SortList GetDefaultSort()
		{
			// A new list on every call, so a caller adding sorts does not change the default for
			// later calls.
			SortList sort = new SortList();

			// The sort uses the property name DcId, not the column name dcid.
			sort.Add(new Sort("DcId", SortOrder.Ascending));

			return sort;
		}


		/// <summary>
		/// Builds the select for the challan list from galmeliotransact_dcs. It adds no filter and
		/// no ordering, so as built the query covers every challan that has a matching stage, stage
		/// status, series and line of business.
		/// </summary>
		public override Select GetQuery()
		{
			// Computed columns take the aliases the properties expect: installedappid becomes
			// dcinstallappid and the creator's contact name becomes createdbyname. Coalesce keeps
			// refno, invoiceid, paymenttermid, paymentmethodid, currencyid, istaxinclusive and
			// isfullydispatch from being null when the order or invoice join finds nothing.
			string[] columns = new string[]
			{
				"galmeliotransact_dcs.dcid",

				"galmeliotransact_dcs.dcno",

				"galmeliotransact_dcs.dcdate",

				"galmeliotransact_dcs.versionguid",

				"galmeliotransact_dcs.orderid",

				"galmeliotransact_orders.orderno",

				"galmeliotransact_dcs.shipfromaddressid",

				"galmeliotransact_dcs.shiptoaddressid",

				"galmeliotransact_dcs.dctypeid",

				"coalesce(galmeliotransact_dcs.refno, '') as refno",

				"galmeliotransact_dcs.createddate",

				"galmeliotransact_dcs.createdby",

				"galmeliotransact_dcs.lastupdateddate",

				"galmeliotransact_dcs.lastupdatedby",

				"galmeliotransact_dcs.stageid",

				 "galmeliotransact_dcs.tenantid",

				 "galmeliocrm_contacts.contactname AS createdbyname",


				"galmeliotransact_dcs.organizationid",

				"galmeliotransact_dcs.seriesid",

				"unibase_series.seriesname",

				"galmeliotransact_dcs.billtoaddressid",

				"galmeliotransact_dcs.billfromaddressid",



				"CASE WHEN COALESCE(billto.aliasname, ''::character varying)::text = ''::text THEN billto.addressname ELSE billto.aliasname END AS billtoaddressname",

				"CASE WHEN COALESCE(billfrom.aliasname, ''::character varying)::text = ''::text THEN billfrom.addressname ELSE billfrom.aliasname END AS billfromaddressname",

				"CASE WHEN COALESCE(shipto.aliasname, ''::character varying)::text = ''::text THEN shipto.addressname ELSE shipto.aliasname END AS shiptoaddressname",

				" CASE WHEN COALESCE(shipfrom.aliasname, ''::character varying)::text = ''::text THEN shipfrom.addressname ELSE shipfrom.aliasname END AS shipfromaddressname",

				"case WHEN galmeliotransact_dcs.dctypeid = 3 OR galmeliotransact_dcs.dctypeid = 4 THEN org.contactname WHEN galmeliotransact_dcs.dctypeid = 1 THEN COALESCE(org.contactname, shipto.aliasname) WHEN galmeliotransact_dcs.dctypeid = 2 THEN COALESCE(org.contactname, shipfrom.aliasname) ELSE NULL::character varying END AS organizationname",

				"galmeliotransact_dcs.lobid",

				"galmeliocmn_lobs.lobname AS lobname",

				"galmeliotransact_dcs.companyid AS companyid",

				"galmeliocrm_companies.companyname AS companyname",

				"galmeliotransact_dcs.salespersonid ",

				"COALESCE(sp.contactname, sp.aliasname) AS salespersonname",

				"unibase_stages.stagename",

				"galmeliotransact_dcs.shipperid",

				"galmeliotransact_orders.orderdate",

				"COALESCE(unibase_stagestatus.refstatusid, 0) AS stagestatusid",

				"COALESCE(galmeliotransact_invoices.invoiceid, 0::bigint) AS invoiceid",

				"galmeliotransact_dcs.installedappid AS dcinstallappid",

				"galmeliotransact_dcs.templateid",

				"orgcontact.contactname AS orgcontactname",

				"galmeliotransact_dcs.portabilityrefid",

				"organization.contactname AS shippername",

				"COALESCE(galmeliotransact_orders.paymenttermid,0) as paymenttermid",

				"COALESCE(Galmeliotransact_paymentterms.paymenttermname, ''::character varying) AS paymenttermname",

				"galmeliotransact_dcs.istransfer",

				"galmeliotransact_dcs.refdcid",

				"galmeliotransact_dcs.description",

				"galmeliotransact_dcs.purchaserefno",

				"case when galmeliotransact_dcs.dctypeid=1 then tblshipfromgstDetails.gstinno else tblshiptogstDetails.gstinno end as " +
						" gstinno",

				 "galmeliotransact_dcs.orgcontactid ",

				 "coalesce(galmeliotransact_orders.istaxinclusive,false) as istaxinclusive ",
				"coalesce(galmeliotransact_orders.paymentmethodid,0) as " +
						" paymentmethodid",

				"shipfrom.zipcode as shipfromzipcode",

				"shipto.zipcode as shiptozipcode",

				"billfrom.zipcode as billfromzipcode",

				"billto.zipcode as billtozipcode",

				"case when galmeliotransact_dcs.dctypeid=1 then galmeliotransact_dcs.shiptoaddressid else galmeliotransact_dcs.shipfromaddressid end as " +
						" branchid",

						"coalesce(galmeliotransact_orders.currencyid, 0) as currencyid",

						"coalesce(galmeliotransact_orders.conversionrate, 1) as conversionrate",

						"galmeliotransact_orders.operatortype",

						"Unibase_currency.currencyname",

						"coalesce(galmeliotransact_orders.isfullydispatch,false) as isfullydispatch",

						"galmeliotransact_dcs.issystemlock",


			};
			// Stage, stage status, series and line of business are inner joins, so a challan
			// without a matching row in any of them drops out of this list entirely. Every other
			// join is outer and only leaves its columns null.
			Select query = new Select("galmeliotransact_dcs")
					.Columns(columns)
					 .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_dcs.createdby", "galmeliocrm_contacts.contactid"))
					.LeftOuterJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_invoices.dcid", "galmeliotransact_dcs.dcid"))
					.LeftOuterJoin("galmeliotransact_orders", Exp.EqColumns("galmeliotransact_dcs.orderid", "galmeliotransact_orders.orderid"))
					.LeftOuterJoin("Galmeliotransact_paymentterms", Exp.EqColumns("Galmeliotransact_paymentterms.Paymenttermid", "galmeliotransact_orders.paymenttermid"))
					.InnerJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliotransact_dcs.stageid"))
					.InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid"))
					.LeftOuterJoin("galmeliocrm_contacts sp", Exp.EqColumns("galmeliotransact_dcs.salespersonid", "sp.contactid"))
					.InnerJoin("unibase_series", Exp.EqColumns("galmeliotransact_dcs.seriesid", "unibase_series.seriesid"))
					.InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_dcs.lobid", "galmeliocmn_lobs.lobid"))
					.LeftOuterJoin("galmeliocrm_companies", Exp.EqColumns("galmeliotransact_dcs.companyid", "galmeliocrm_companies.companyid"))
					.LeftOuterJoin("galmeliocrm_contactaddress billto", Exp.EqColumns("galmeliotransact_dcs.billtoaddressid", "billto.contactaddressid"))
					.LeftOuterJoin("galmeliocrm_contactaddress shipto", Exp.EqColumns("galmeliotransact_dcs.shiptoaddressid", "shipto.contactaddressid"))
				.LeftOuterJoin("galmeliocrm_gstindetails tblshiptogstDetails", Exp.EqColumns("tblshiptogstDetails.gstindetailid", "shipto.gstindetailid"))
					.LeftOuterJoin("galmeliocrm_contactaddress shipfrom", Exp.EqColumns("galmeliotransact_dcs.shipfromaddressid", "shipfrom.contactaddressid"))
					 .LeftOuterJoin("galmeliocrm_gstindetails tblshipfromgstDetails", Exp.EqColumns("tblshipfromgstDetails.gstindetailid", "shipfrom.gstindetailid"))
					.LeftOuterJoin("galmeliocrm_contactaddress billfrom", Exp.EqColumns("galmeliotransact_dcs.billfromaddressid", "billfrom.contactaddressid"))
					.LeftOuterJoin("galmeliocrm_contacts org", Exp.EqColumns("org.contactid", "galmeliotransact_dcs.organizationid"))
					.LeftOuterJoin("galmeliocrm_contacts orgcontact", Exp.EqColumns("orgcontact.contactid", "galmeliotransact_dcs.orgcontactid"))
					.LeftOuterJoin("galmeliocrm_contacts organization", Exp.EqColumns("galmeliotransact_dcs.shipperid", "organization.contactid"))
					.LeftOuterJoin("Unibase_currency", Exp.EqColumns("Unibase_currency.currencyid", "galmeliotransact_orders.currencyid"));

			
			// The builder is returned without being run; the SQL uses PostgreSQL casts such as
			// ::character varying and ::bigint, so it depends on that dialect.
			return query;
		}

		/// <summary>
		/// Builds the select for printing from galmeliotransact_Dcs under the alias dc. Dates
		/// become text through to_char with 'DD Month YYYY', which in PostgreSQL gives a two-digit
		/// day and the month name padded to nine characters. companyimageurl uses the template
		/// image when it is neither null nor empty, else the company image. regexp_replace without
		/// a flag removes only the first '~', so '~/img/logo.png' becomes '/img/logo.png'. Missing
		/// GSTINs print as 'NA', and missing branch emails and phones print as ''.
		/// </summary>
		public Select PrintQuery()
		{
			// Each array element becomes one entry of the select list, and most entries here are
			// several column expressions joined with "+" into one string. Keep the trailing comma
			// inside every joined fragment and none after the last fragment of an element, or the
			// generated select list breaks.
			string[] columns = new string[]
			{
				"tblshiptogstDetails.gstinno AS fromgst," +

				 "sp.contactname AS salesperson_name," +

				 "ce.emailaddress AS salesperson_email," +

				 "cn.phonenumber AS salesperson_phone," +

				 "orgc.contactname spocname," +

				 "to_char(dcdate, 'DD Month YYYY') as dcdate," +

				 "to_char(ord.orderdate, 'DD Month YYYY') as orderdate ," +

				 "vehicleno," +

				 "shipperrefno," +

				 "dc.dcid," +

				 "dc.shippername," +

				 "vehicleno," +

				 "dctypeid," +

				 "dcno," +

				 "case when templates.templateimageurl isnull or templates.templateimageurl ='' then regexp_replace(cmp.imageurl, '~', '')  else regexp_replace(templates.templateimageurl, '~', '') end as companyimageurl," +

				 " orgc.contactname AS spocname," +

				 "shipto.landmark as shiptolandmark," +

				 "shipto.addressname shipto_addressname," +

				 "case when (shiptogst.gstinno='' or shiptogst.gstinno is null) then 'NA' else shiptogst.gstinno end as shiptogstinno," +

				 "shipto.addressline1 AS shipto_addressline1," +

				 "shipto.addressline2 AS shipto_addressline2," +

				 " shipto.zipcode as shiptozipcode," +

				 "shipfrom.aliasname AS shipfromaddressname," +

				 "shipfrom.addressname AS shipfrom_addressname," +

				 " shipfrom.addressline1 AS shipfrom_addressline1," +

				 "shipfrom.addressline2 AS shipfrom_addressline2," +

				 "shipfrom.zipcode as shipfromzipcode," +

				 "case when (galmeliocrm_gstindetails.gstinno='' or galmeliocrm_gstindetails.gstinno is null) then 'NA' else galmeliocrm_gstindetails.gstinno end as shipfromgstinno," +

				 "case when istransfer =false then org.contactname when istransfer=true and dctypeid=1  then COALESCE(shipto.aliasname, shipto.addressname)  when istransfer=true and dctypeid=2 then COALESCE(shipfrom.aliasname, shipfrom.addressname) end as organizationname," +

				 "ct.cityname as shipto_cityname," +

				 "sfct.cityname as shipfrom_cityname ," +

				 "sfs.statename as shipfrom_statename," +

				 "sts.statename as shipto_statename," +

				 "ord.orderno," +

				 "dc.refno ," +

				 "COALESCE(spocnumber.phonenumber, ''::character varying) AS spoc_phonenumber," +

				 "ord.terms ," +

				 "coalesce(bnch.email, '') as shiptobranchemailaddress," +

				"coalesce(shipfrombranch.email, '') as shipfrombranchemailaddress",

				"coalesce(shipfrombranch.phone, '') as shipfrombranchphonenumber",

				"coalesce(bnch.phone, '') as shiptobranchphonenumber",


				"inv.waybillno,dc.lrno,dc.shippercontactno," +


				"case when pclm.ordertypeid in (5,6) then coalesce(sclmcontact.contactname, pclmcontact.contactname) else '' end as claimcontactname," +

				" case when pclm.ordertypeid in (5,6) then coalesce(sclm.description,pclm.description) else '' end as claimdescription," +

				"coalesce(sclm.ordertypeid,pclm.ordertypeid) as claimtypeid," +

				" COALESCE(ls.logoimageurl,'') as logoimageurl," +


				" billto.addressname billto_addressname," +

				"case when (billtogst.gstinno='' or billtogst.gstinno is null) then 'NA' else billtogst.gstinno end as billtogstinno," +

				 "billto.addressline1 AS billto_addressline1," +

				 "billto.addressline2 AS billto_addressline2," +

				 " billto.zipcode as billtozipcode," +


				 "billtoct.cityname as billto_cityname," +

				 "billtost.statename as billto_statename," +

				 "cmp.companyname AS companyname",

				 "coalesce(shipbranch.jurisdiction,'') as jurisdiction",

				 "shipbranch.branchname",

				 "sts.statecode as shipto_statecode",

				 "sfs.statecode as shipfrom_statecode",

				 "billtost.statecode as billto_statecode",

				 "ord.description as orderdescription",

				 "COALESCE(Galmeliotransact_paymentterms.paymenttermname, ''::character varying) AS paymenttermname",


			};
			// Company, ship-to, ship-from and bill-to addresses, along with each one's city,
			// district and state chain, are inner joins. A challan missing any of these links
			// returns no print row at all.
			Select query = new Select("galmeliotransact_Dcs dc")
						.Columns(columns)

					 .InnerJoin("galmeliocrm_companies cmp", Exp.EqColumns("cmp.companyid", "dc.companyid"))
					.InnerJoin("galmeliocrm_contactaddress shipto", Exp.EqColumns("shipto.contactaddressid", "dc.shiptoaddressid"))
				.LeftOuterJoin("galmeliocrm_gstindetails tblshiptogstDetails", Exp.EqColumns("tblshiptogstDetails.gstindetailid", "shipto.gstindetailid"))

					.InnerJoin(" galmeliocrm_cities ct", Exp.EqColumns("ct.cityid", "shipto.cityid"))
					.InnerJoin("galmeliocrm_districts stdt", Exp.EqColumns("stdt.districtid ", "ct.districtid"))
					.InnerJoin("galmeliocrm_states sts ", Exp.EqColumns("sts.stateid", "stdt.stateid"))
					.LeftOuterJoin("galmeliocrm_gstindetails shiptogst", Exp.EqColumns("shipto.gstindetailid", "shiptogst.gstindetailid"))
					.InnerJoin("galmeliocrm_contactaddress shipfrom", Exp.EqColumns("shipfrom.contactaddressid", "dc.shipfromaddressid"))
					.InnerJoin("galmeliocrm_cities sfct", Exp.EqColumns("sfct.cityid", "shipfrom.cityid"))
					.InnerJoin("galmeliocrm_districts sfdt", Exp.EqColumns("sfdt.districtid", "sfct.districtid"))
					.InnerJoin("galmeliocrm_states sfs ", Exp.EqColumns("sfs.stateid", "sfdt.stateid"))
					.LeftOuterJoin("galmeliocrm_gstindetails ", Exp.EqColumns("shipfrom.gstindetailid", "galmeliocrm_gstindetails.gstindetailid"))
					.LeftOuterJoin("galmeliocrm_contacts org", Exp.EqColumns(" org.contactid", "dc.organizationid"))
					.LeftOuterJoin("galmeliocrm_contacts orgc", Exp.EqColumns(" orgc.contactid", "dc.orgcontactid"))
					.LeftOuterJoin("Galmeliotransact_orders ord", Exp.EqColumns("ord.orderid", "dc.orderid"))
					.LeftOuterJoin("Galmeliotransact_paymentterms", Exp.EqColumns("Galmeliotransact_paymentterms.Paymenttermid", "ord.paymenttermid"))
					.LeftOuterJoin("galmeliocrm_contacts sp", Exp.EqColumns("dc.salespersonid", "sp.contactid"))
					.LeftOuterJoin("galmeliocrm_contactemails ce", Exp.EqColumns("sp.defaultemailid", "ce.contactemailid"))
					.LeftOuterJoin("galmeliocrm_contactnumbers cn", Exp.EqColumns("cn.contactnumberid", "sp.defaultnumberid"))
					.LeftOuterJoin("galmeliocrm_contactnumbers spocnumber", Exp.EqColumns("orgc.defaultnumberid", "spocnumber.contactnumberid"))
					.LeftOuterJoin("galmeliocrm_branches bnch", Exp.EqColumns("dc.shiptoaddressid", "bnch.branchid"))
					.LeftOuterJoin("galmeliocrm_branches shipfrombranch", Exp.EqColumns("dc.shipfromaddressid", "shipfrombranch.branchid"))
					.LeftOuterJoin("galmeliocrm_branches shipbranch", Exp.EqColumns("dc.shipbranchid", "shipbranch.branchid"))
					.LeftOuterJoin("galmeliotransact_invoices inv", Exp.EqColumns("inv.dcid", "dc.dcid"))
					.LeftOuterJoin("galmeliotransact_orders pclm", Exp.EqColumns("pclm.orderid", "dc.orderid"))
				.LeftOuterJoin("galmeliotransact_orders sclm", Exp.EqColumns("pclm.reforderid", "sclm.orderid"))
				.LeftOuterJoin("galmeliocrm_contacts sclmcontact", Exp.EqColumns("sclmcontact.contactid", "sclm.organizationid"))
				.LeftOuterJoin("galmeliocrm_contacts pclmcontact", Exp.EqColumns("pclmcontact.contactid", "pclm.organizationid"))
				.LeftOuterJoin("unibasecmn_users u", Exp.EqColumns("dc.createdby", "u.userid"))
				.LeftOuterJoin("unibasethemes_themes t", Exp.EqColumns("u.themeid", "t.themeid"))
					.LeftOuterJoin("galmeliocommunications_templates templates", Exp.EqColumns("dc.templateid", "templates.templateid"))
					.LeftOuterJoin("unibasethemes_layoutsettings ls", Exp.EqColumns("ls.layoutid", "t.layoutid"))
					.InnerJoin("galmeliocrm_contactaddress billto", Exp.EqColumns("billto.contactaddressid", "dc.billtoaddressid"))
					.LeftOuterJoin("galmeliocrm_gstindetails tblbilltogstDetails", Exp.EqColumns("tblbilltogstDetails.gstindetailid", "billto.gstindetailid"))
					.InnerJoin(" galmeliocrm_cities billtoct", Exp.EqColumns("billtoct.cityid", "billto.cityid"))
					.InnerJoin("galmeliocrm_districts billtodt", Exp.EqColumns("billtodt.districtid ", "billtoct.districtid"))
					.InnerJoin("galmeliocrm_states billtost ", Exp.EqColumns("billtost.stateid", "billtodt.stateid"))
					.LeftOuterJoin("galmeliocrm_gstindetails billtogst", Exp.EqColumns("billto.gstindetailid", "billtogst.gstindetailid"));
																
			// In the returned select, organizationname follows istransfer. False gives the
			// organization contact's name. True with dctypeid 1 gives the ship-to alias or else
			// its address name, true with dctypeid 2 gives the ship-from one, and any other case
			// gives null. Claim contact and description are filled only when the challan's order
			// has ordertypeid 5 or 6, preferring the order named by its reforderid. logoimageurl
			// follows the creator, theme and layout settings, and is '' when that chain breaks.
			return query;
		}
	}


}
