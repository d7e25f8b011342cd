/*
 * Represents one term row of an invoice with its discount, tax and total amounts, tax group and
 * ledger. GetQuery joins each term to its invoice, to the journal entry whose id equals the term
 * id (which supplies the tax group), and to the tax group name. It also computes an assessable
 * amount in SQL from the invoice's tax-inclusive flag. ToRequest copies a term into the request
 * contract of the same name.
 */
using System;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Infos
{
    [Serializable]
    public class InvoiceTerm : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceTermId,
            InvoiceId,
            Description,
            AddlDiscountPercent,
            AddlDiscountValue,
            TaxGroupId,
            TaxGroupName,
            DiscountAmount,
            TaxAmount,
            TotalAmount,
            LedgerId
        }

        public long InvoiceTermId { get; set; }
        public long InvoiceId { get; set; }
        public string Description { get; set; }

        public decimal AddlDiscountPercent { get; set; }

        public decimal AddlDiscountValue { get; set; }

        public long TaxGroupId { get; set; }

        public string TaxGroupName { get; set; }

        public decimal DiscountAmount { get; set; }

        public decimal  TaxAmount { get; set; }

        public decimal  TotalAmount { get; set; }

        public decimal TermAssessableAmount { set; get; }

        public long LedgerId { set; get; }
        /// <summary>
        /// Names a view, while GetQuery builds its own select from base tables.
        /// </summary>
        public string __TableName { get { return "vw_GalmelioTransact_InvoiceTermInfo"; } }

        public SortList GetDefaultSort()
        {
            return new SortList { new Sort("InvoiceTermId") };
        }
        /// <summary>
        /// Reads only from its info argument, not from the instance it is called on. LedgerId is
        /// copied into AccountId, while TaxGroupName and TermAssessableAmount are not carried over.
        /// </summary>
        public Galmelio.Transact.Invoices.Requests.InvoiceTerm ToRequest(InvoiceTerm info)
        {
            var invReq = new Galmelio.Transact.Invoices.Requests.InvoiceTerm
            {
                InvoiceTermId=info.InvoiceTermId,
                InvoiceId=info.InvoiceId,
                Description=info.Description,
                AddlDiscountPercent=info.AddlDiscountPercent,
                AddlDiscountValue=info.AddlDiscountValue,
                TaxGroupId=info.TaxGroupId,
                DiscountAmount=info.DiscountAmount,
                TaxAmount=info.TaxAmount,
                TotalAmount=info.TotalAmount,
                AccountId=info.LedgerId
            };
            return invReq;
        }
        public override Select GetQuery()
        {
            // When istaxinclusive is false, the assessable amount is total minus discount;
            // otherwise tax is also subtracted. For example, a total of 1000, discount of 100 and
            // tax of 90 gives 900 for a tax-exclusive invoice and 810 for a tax-inclusive one. A
            // null istaxinclusive does not satisfy the = false test, so it takes the ELSE branch.
            string[] cols = new string[] 
            {
                "galmeliotransact_invoiceterms.invoicetermid",
                "galmeliotransact_invoiceterms.invoiceid", 
                "galmeliotransact_invoiceterms.description", 
                "galmeliotransact_invoiceterms.addldiscountpercent", 
                "galmeliotransact_invoiceterms.addldiscountvalue", 
                "galmeliotransact_invoiceterms.discountamount", 
                "galmeliotransact_invoiceterms.taxamount", 
                "galmeliotransact_invoiceterms.totalamount",
                "galmeliotransact_taxgroups.taxgroupname", 
                "galmeliotransact_invoiceterms.ledgerid", 
                @"CASE WHEN galmeliotransact_invoices.istaxinclusive = false THEN 
                        galmeliotransact_invoiceterms.totalamount - galmeliotransact_invoiceterms.discountamount  
                    ELSE 
                        galmeliotransact_invoiceterms.totalamount - galmeliotransact_invoiceterms.taxamount - galmeliotransact_invoiceterms.discountamount  
                    END AS termassessableamount",
                "galmeliotransact_journalentries.taxgroupid"                
            };
            // With inner joins throughout, a term is dropped if it lacks its invoice, a journal
            // entry with the same id, or that entry's tax group. Taxgroupid is read from the
            // journal entry, not from the term table.
            return new Select("galmeliotransact_invoiceterms")
                .Columns(cols)
                .InnerJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_invoiceterms.invoiceid", "galmeliotransact_invoices.invoiceid"))
                .InnerJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_invoiceterms.invoicetermid", "galmeliotransact_journalentries.journalentryid"))
                .InnerJoin("galmeliotransact_taxgroups", Exp.EqColumns("galmeliotransact_journalentries.taxgroupid", "galmeliotransact_taxgroups.taxgroupid"));
        }
    }
}
