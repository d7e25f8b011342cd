using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Companies.Entities;

/// <summary>
/// Entity class for BranchEntity
/// </summary>
public class BranchEntity : BaseEntity, IEntity<System.Int64>
{
    /// <summary>
    /// Gets or sets the Branch id.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public long branchid { get; set; }


    /// <summary>
    /// Gets or sets the seriesid.
    /// </summary>
    public long seriesid { get; set; }


    /// <summary>
    /// Gets or sets the companyname.
    /// </summary>
    public string? CompanyName { get; set; }


    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string? Description { get; set; }


    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// Gets or sets the shortcode.
    /// </summary>
    public string? shortcode { get; set; }

    /// <summary>
    /// Gets or sets whether future invoice is enabled.
    /// </summary>
    public bool EnableFutureInvoice { get; set; }

    /// <summary>
    /// Gets table name.
    /// </summary>
    public string __TableName
    {
        // Returned verbatim as the storage table name; property names are mapped against its
        // columns, which explains the lower-case spellings.
        get
        {
            return "galmeliocrm_branches";
        }
    }


    /// <summary>
    /// Gets primary key column name.
    /// </summary>
    public string __PkColumn
    {
        // Primary key column name; it must stay equal to the branchid property name so the key
        // maps to both the column and the value held in __Id.
        get
        {
            return "branchid";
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
        // Branches sort by id ascending, whereas companies sort by name, so listings of the two
        // differ in order.
        var sorts = new SortList();
        sorts.Add(new Sort("branchid", SortOrder.Asc));
        return sorts;
    }




    /// <summary>
    /// Specifies the properties of Branch that can be used with selecting, sorting, and search filters.
    /// </summary>
    public new enum Property
    {
        /// <summary>
        /// The companyid of the account business unit the Branch is assigned to.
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
        /// The createdby of the account business unit the Branch is created by.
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
        /// The tenantid of the account business unit the Branch is tenant.
        /// </summary> 
        tenantid,


        /// <summary>
        /// The statusid of the account business unit the Branch is status.
        /// </summary> 
        statusid,

        /// <summary>
        /// Future invoice enable flag
        /// </summary>
        enablefutureinvoice,  
    }
}
