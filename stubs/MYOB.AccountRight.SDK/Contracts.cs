// Stand-in for the AccountRight SDK's contracts: the records that the packages read and write,
// with the fields they use.
using System;

namespace MYOB.AccountRight.SDK.Contracts
{
    public class CompanyFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Uri { get; set; }
    }

    public class PagedCollection<T>
    {
        public T[] Items { get; set; }
        // the records the request matched, before paging
        public long? Count { get; set; }
    }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2
{
    /// <summary>
    /// Only Nothing is defined in this stub, while the SDK's DocumentAction also has values for
    /// printing and emailing the document.
    /// </summary>
    public enum DocumentAction { Nothing }

    /// <summary>
    /// Only InAGivenNumberOfDays is defined in this stub, while the SDK's TermsPaymentType offers
    /// further ways to set when payment is due, such as cash on delivery.
    /// </summary>
    public enum TermsPaymentType { InAGivenNumberOfDays }

    public class InvoiceTerms
    {
        public TermsPaymentType PaymentIsDue { get; set; }
        public int DiscountDate { get; set; }
        public int BalanceDueDate { get; set; }
        public decimal DiscountForEarlyPayment { get; set; }
        public decimal MonthlyChargeForLatePayment { get; set; }
        public DateTime? DiscountExpiryDate { get; set; }
        public decimal Discount { get; set; }
        public DateTime? DueDate { get; set; }
        public decimal FinanceCharge { get; set; }
    }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger
{
    public class TaxCode
    {
        public Guid UID { get; set; }
        public string Code { get; set; }
    }

    public class Category
    {
        public Guid UID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }

    public class Account
    {
        public Guid UID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }

    public class TaxCodeLink
    {
        public Guid UID { get; set; }
    }

    public class AccountLink
    {
        public Guid UID { get; set; }
    }

    public class CategoryLink
    {
        public Guid UID { get; set; }
    }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2.Contact
{
    using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;

    public class Supplier
    {
        public Guid UID { get; set; }
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsActive { get; set; }
        public SupplierBuyingDetails BuyingDetails { get; set; }
    }

    public class SupplierBuyingDetails
    {
        public AccountLink ExpenseAccount { get; set; }
    }

    public class SupplierLink
    {
        public Guid UID { get; set; }
    }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2.Sale
{
    public enum InvoiceLineType { Transaction }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2.Purchase
{
    using MYOB.AccountRight.SDK.Contracts.Version2.Contact;
    using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;
    using MYOB.AccountRight.SDK.Contracts.Version2.Sale;

    public enum BillType { Service, ItemsAndServices }

    public enum PurchaseStatus { Open }

    public class MiscellaneousBillLine
    {
        public InvoiceLineType Type { get; set; }
        public string Description { get; set; }
        public decimal Total { get; set; }
        public AccountLink Account { get; set; }
        public object Job { get; set; }
        public TaxCodeLink TaxCode { get; set; }
    }

    public class MiscellaneousBill
    {
        // given by the server when the bill is kept
        public Guid UID { get; set; }
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public string SupplierInvoiceNumber { get; set; }
        public SupplierLink Supplier { get; set; }
        public string ShipToAddress { get; set; }
        public InvoiceTerms Terms { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsReportable { get; set; }
        public MiscellaneousBillLine[] Lines { get; set; }
        public decimal Subtotal { get; set; }
        public decimal Freight { get; set; }
        public TaxCodeLink FreightTaxCode { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalAmount { get; set; }
        public CategoryLink Category { get; set; }
        public string Comment { get; set; }
        public string ShippingMethod { get; set; }
        public DateTime? PromisedDate { get; set; }
        public string JournalMemo { get; set; }
        public BillType BillType { get; set; }
        public DocumentAction BillDeliveryStatus { get; set; }
        public decimal AppliedToDate { get; set; }
        public decimal BalanceDueAmount { get; set; }
        public PurchaseStatus Status { get; set; }
        public object Order { get; set; }
        public string RowVersion { get; set; }
    }
}
