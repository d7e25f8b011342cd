/*
 * Holds averages on invoicing, payment and cheque clearance plus a count of returned cheques, all
 * as plain settable values. Unlike the other classes here it does not implement IInfo and defines
 * no query or sort.
 */
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;


// ReSharper disable once CheckNamespace
namespace Galmelio.Transact.Orders.Infos
{
    public class SalesFrequency : BaseInfo
    {
        public decimal AveInvoiceDays { get; set; }
        public decimal AvePaymentsDays { get; set; }
        public decimal AvePaidAmount { get; set; }
        public decimal AveInvoiceAmount { get; set; }
        public int ReturnedCheques { get; set; }
        public decimal AveClearanceDays { get; set; }
    }

}
