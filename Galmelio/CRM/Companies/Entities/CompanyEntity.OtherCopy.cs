using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Companies.Entities;

/// <summary>
/// Entity class for company.
/// </summary>
public class CompanyEntity : BaseEntity, IEntity<System.Int64>
{
    /// <summary>
    /// Gets or sets the company id.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public long companyid { get; set; }


    /// <summary>
    /// Gets or sets the seriesid.
    /// </summary>
    public long seriesid { get; set; }


    /// <summary>
    /// Gets or sets the companyname.
    /// </summary>
    public string? companyname { get; set; }


    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string? description { get; set; }


    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    public string? code { get; set; }

    /// <summary>
    /// Gets or sets the shortcode.
    /// </summary>
    public string? shortcode { get; set; }

    /// <summary>
    /// Gets or sets whether future invoice is enabled.
    /// </summary>
    public bool enablefutureinvoice { get; set; }

    /// <summary>
    /// Gets table name.
    /// </summary>
    public string __TableName
    {
        // Returned verbatim as the company table name; lower-case property names follow its
        // columns directly.
        get
        {
            return "galmeliocrm_companies";
        }
    }


    /// <summary>
    /// Gets primary key column name.
    /// </summary>
    public string __PkColumn
    {
        // Primary key column; it must match the companyid property name so the key value held in
        // __Id maps onto it.
        get
        {
            return "companyid";
        }

    }


    /// <summary>
    /// Gets or sets the primary key value.
    /// </summary>
    public long __Id { get; set; }


    /// <summary>
    /// Gets default sort columns.
    /// </summary>
    public SortList GetDefaultSort()
    {
        // Default order is alphabetical by companyname, not by id; null names group together,
        // placed wherever the database sorts nulls.
        var sorts = new SortList();
        sorts.Add(new Sort("companyname", SortOrder.Asc));
        return sorts;
    }




    /// <summary>
    /// Specifies the properties of Company that can be used with selecting, sorting, and search filters.
    /// </summary>
    public new enum Property
    {
        /// <summary>
        /// The id of the account business unit the Company is assigned to.
        /// </summary> 
        companyid,


        /// <summary>
        /// The seriesid value.
        /// </summary>
        seriesid,


        /// <summary>
        /// The companyname value.
        /// </summary>
        companyname,


        /// <summary>
        /// The description value.
        /// </summary>
        description,


        /// <summary>
        /// The code value.
        /// </summary>
        code,


        /// <summary>
        /// The id of the account business unit the Company is created by.
        /// </summary> 
        createdby,


        /// <summary>
        /// The shortcode value.
        /// </summary>
        shortcode,


        /// <summary>
        /// The imageurl value.
        /// </summary>
        imageurl,


        /// <summary>
        /// The id of the account business unit the Company is tenant.
        /// </summary> 
        tenantid,


        /// <summary>
        /// The id of the account business unit the Company is status.
        /// </summary> 
        statusid,

        /// <summary>
        /// Future invoice enable flag
        /// </summary>
        enablefutureinvoice,
    }

}
