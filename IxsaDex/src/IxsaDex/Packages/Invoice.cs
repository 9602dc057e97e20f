/*
 * Wraps one invoice held as a string-to-string map, typically decoded from JSON by getInvoice and
 * written back by getJSON. The constructor copies the known keys into fields and works out the tax
 * state, using a configured list of supplier codes that count as tax-excluded. Setters update both
 * the field and the map, so later JSON output reflects the edits. Derived values such as totals,
 * line items and the expense code come from the map or from a QuotePlus database lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyriRel;
using FennoTro;

namespace IxsaDex.Packages
{
    public class Invoice
    {
        protected string purchaserOrderID = "";
        protected string purchaserQuoteNr = "";
        protected string purchaserOrderNr = "";
        protected string supplierInvoiceNr = "";
        protected string supplierAccountName = "";
        protected string supplierAccountCode = "";
        protected string supplierAccountNumber = "";
        protected string invoiceCostTotal = "";
        protected string originalSupplierInvoiceCostTotal = "";
        protected string invoiceItemCount = "";
        protected string purchaseOrderItemIDList = "";
        protected string glAccountCode = "";
        protected string taxMethod = "";
        protected string tax = "";
        protected string department = "";

        protected bool hasTaxInformation = false;
        protected bool isTaxExcludedCompany = false;

        /// <summary>
        /// Backing map for everything not held in a field; the default indexer branch and getJSON
        /// read it directly.
        /// </summary>
        protected Dictionary<string, string> data = null;
        protected List<InvoiceLine> invoiceLines = null;

        protected string coaCode = null;

        /// <summary>
        /// Named keys go through their getters, so for example purchaserOrderNr honours the
        /// increment-stripping setting; any other key reads the raw map and throws if absent.
        /// </summary>
        public string this[string key]
        {
            get
            {
                switch (key)
                {
                    case "purchaserOrderID": return getPurchaserOrderID();
                    case "purchaserQuoteNr": return getPurchaserQuoteNr();
                    case "purchaserOrderNr": return getPurchaserOrderNr();
                    case "supplierInvoiceNr": return getSupplierInvoiceNr();
                    case "supplierAccountName": return getSupplierAccountName();
                    case "supplierAccountCode": return getSupplierAccountCode();
                    case "supplierAccountNumber": return getSupplierAccountNumber();
                    case "invoiceCostTotal": return getInvoiceCostTotal();
                    case "invoiceItemCount": return getInvoiceItemCount();
                    case "purchaseOrderItemIDList": return getPurchaseOrderItemIDList();
                    case "glAccountCode": return getGLAccountCode();
                    default: return data[key];
                }
            }
        }

        public Invoice(Dictionary<string, string> data)
        {
            this.data = data;

            // Each of these keys must be present, since the Dictionary indexer throws
            // KeyNotFoundException on a missing key.
            purchaserOrderID = data["purchaserOrderID"];
            purchaserQuoteNr = data["purchaserQuoteNr"];
            purchaserOrderNr = data["purchaserOrderNr"];
            supplierInvoiceNr = data["supplierInvoiceNr"];
            supplierAccountName = data["supplierAccountName"];
            supplierAccountCode = data["supplierAccountCode"];
            supplierAccountNumber = data["supplierAccountNumber"];
            invoiceCostTotal = data["invoiceCostTotal"];
            // Keeps the first cost total so getOriginalInvoiceCostTotal still returns it after
            // setInvoiceCostTotal changes the current one.
            originalSupplierInvoiceCostTotal = invoiceCostTotal;
            invoiceItemCount = data["invoiceItemCount"];
            glAccountCode = data["glAccountCode"];
            purchaseOrderItemIDList = data["purchaseOrderItemIDList"];
            // Without this flag the constructor stops here: tax stays empty, hasTaxInformation
            // stays false and the exception list is never checked.
            if (!data.ContainsKey("isInvoiceCostTotalIncGSTModified"))
                return;

            taxMethod = data["isInvoiceCostTotalIncGSTModified"];

            if (taxMethod == "1")
            {
                hasTaxInformation = true;
                // Tax is the modified inclusive total minus the plain cost total, e.g. 110 minus
                // 100 gives "10"; both strings must parse as doubles under the current culture.
                tax = (Double.Parse(data["invoiceCostTotalIncGSTModifiedValue"]) - Double.Parse(invoiceCostTotal)).ToString();
            }
            else
                tax = "0";

            //Is supplier account code in the exception list for Tax?
            isTaxExcludedCompany = false;
            Dictionary<string, string> companyExceptions = Config.getDomainKeysStartingWith("MoneyWorks", "companyTaxException");
            foreach (string exceptionKey in companyExceptions.Keys)
            {
                string exceptionValue = companyExceptions[exceptionKey];
                if (exceptionValue == supplierAccountCode)
                {
                    isTaxExcludedCompany = true;
                    break;
                }
            }
            // A matching supplier is treated as having tax information with zero tax, overriding
            // whatever the flag said.
            if (isTaxExcludedCompany)
            {
                hasTaxInformation = true;
                taxMethod = "1";
                tax = "0";
            }

        }

        public string getDepartment()
        {
            return department;
        }
        /// <summary>
        /// Department lives only in the field and is not written into data, so getJSON does not
        /// carry it.
        /// </summary>
        public void setDepartment(string department)
        {
            this.department = department;
        }

        public string getPurchaserOrderID() { return purchaserOrderID; }
        public string getPurchaserQuoteNr() { return purchaserQuoteNr; }
        public string getPurchaserOrderNr()
        {
            if (Config.get("Application", "removePurchaseOrderIncrement", false))
            {
                //if PO is displayed like, as an example, 'B2026-1' it will be stripped to 'B2026'
                int pos = purchaserOrderNr.IndexOf("-");
                // Only the first hyphen counts: "A-1-2" becomes "A".
                if (pos > -1)
                    return purchaserOrderNr.Substring(0, pos);
                else
                    return purchaserOrderNr;
            }
            else
            {
                return purchaserOrderNr;
            }
        }
        public string getSupplierInvoiceNr() { return supplierInvoiceNr; }
        /// <summary>
        /// Writing to data as well keeps getJSON and the raw indexer in step with the field.
        /// </summary>
        public void setSupplierInvoiceNr(string value)
        {
            supplierInvoiceNr = value;
            data["supplierInvoiceNr"] = value;
        }
        public string getSupplierAccountName() { return supplierAccountName; }
        public void setSupplierAccountName(string value)
        {
            supplierAccountName = value;
            data["supplierAccountName"] = value;
        }
        public string getSupplierAccountCode() { return supplierAccountCode; }
        public void setSupplierAccountCode(string code)
        {
            supplierAccountCode = code;
            data["supplierAccountCode"] = code;
        }

        public string getSupplierAccountNumber() { return supplierAccountNumber; }
        public string getInvoiceCostTotal() { return invoiceCostTotal; }
        public void setInvoiceCostTotal(string value)
        {
            invoiceCostTotal = value;
            data["invoiceCostTotal"] = value;
        }
        public string getOriginalInvoiceCostTotal() { return originalSupplierInvoiceCostTotal; }
        public string getInvoiceItemCount() { return invoiceItemCount; }
        public string getPurchaseOrderItemIDList() { return purchaseOrderItemIDList; }
        public string getGLAccountCode() { return glAccountCode; }
        public void setGLAccountCode(string code)
        {
            glAccountCode = code;
            data["glAccountCode"] = code;
        }
        public bool hasTax() { return hasTaxInformation; }
        public string getTax() { return tax; }

        
        /// <summary>
        /// The first result, including the "PC_UNK" fallback, is cached in coaCode, so later calls
        /// return it whatever creditorCode they pass.
        /// </summary>
        public string getCOACode(string creditorCode)
        {
            if (coaCode != null)
                return coaCode;
            else
            {
                var select = "select DEFAULT_EXPENSE from \"APMAST\" WHERE CREDITOR_CODE = '{0}';";
                var res = Database.select("QuotePlus", select, creditorCode);
                // Zero or several matching rows both fall back to "PC_UNK".
                if (res.Count != 1)
                {
                    Debug.writeLine("Cannot determine COACode for '" + creditorCode + "'", ErrorLevel.Notice);
                    coaCode = "PC_UNK";
                    return coaCode;
                }
                else
                {
                    coaCode = res[0]["DEFAULT_EXPENSE"];
                    return coaCode;
                }
            }
        }

        /// <summary>
        /// With tax information the stored inclusive value is returned as-is; otherwise the cost
        /// total is scaled by 1.10, so a cost of 100 yields about 110 as a double-formatted string.
        /// </summary>
        public string getTotalValue()
        {
            if (this.hasTax())
            {
                return data["invoiceCostTotalIncGSTModifiedValue"];
            }
            else
            {
                return (Double.Parse(this.getInvoiceCostTotal()) * 1.10).ToString();
            }
        }

        /// <summary>
        /// Mirrors getTotalValue: stored tax when known, otherwise one tenth of the cost, e.g.
        /// about 10 for a cost of 100.
        /// </summary>
        public string getTaxValue()
        {
            if (this.hasTax())
            {
                return this.getTax();
            }
            else
            {
                var cost = Double.Parse(getInvoiceCostTotal());
                return ((cost * 1.10) - cost).ToString();
            }
        }

        

        /// <summary>
        /// Parses lineItemData, whose lines are separated by "||" with empty segments dropped; a
        /// missing key throws.
        /// </summary>
        public List<InvoiceLine> getLines()
        {
            string[] lineSeparator = { "||" };
            if (invoiceLines != null)
                return invoiceLines;
            else
            {
                List<InvoiceLine> lines = new List<InvoiceLine>();

                string data = this.data["lineItemData"];
                Debug.writeLine("Original Line Data: '" + data + "'", ErrorLevel.Notice);

                string[] lineData = data.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lineData)
                {
                    lines.Add(new InvoiceLine(line));
                }
                return lines;
            }
        }

        public override bool Equals(object obj)
        {
            // Two invoices of the same runtime type are equal when their purchase order item ID
            // lists match as strings; otherwise reference equality applies.
            if (obj != null && obj.GetType() == this.GetType())
                return this.purchaseOrderItemIDList == ((Invoice)obj).purchaseOrderItemIDList;
            
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same field Equals compares, so equal invoices share a hash code.
            return purchaseOrderItemIDList == null ? 0 : purchaseOrderItemIDList.GetHashCode();
        }
        public static Invoice getInvoice(string jsonData)
        {
            Dictionary<string, string> data = JSON.decode<Dictionary<string, string>>(jsonData);

            return new Invoice(data);
        }

        public string getJSON()
        {
            return SyriRel.JSON.encode(data);
        }
    }
}
