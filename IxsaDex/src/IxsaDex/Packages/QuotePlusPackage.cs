/*
 * Posts an invoice into the package's own database as a set of journal rows, then adjusts running
 * balances there. The constructor registers that database with FennoTro.Database under the key
 * kept in the database field, and every query passes that key. push drives the work. It loads the
 * two account codes into the apAccount and gstAccount fields, which the write and update methods
 * read. It then takes three new sequence numbers from SYS_OPT counters, writes the session and AP
 * rows, writes per-line rows into COATRAN and COATRAN2, writes tax and summary rows, and finally
 * updates the APMAST and COAMAST balances. Supplier companies are read from APMAST; the accounts
 * and departments lists are returned empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SyriRel;
using PartscheckSoap;

namespace IxsaDex.Packages
{
    class QuotePlusPackage : BasePackage, IPackage
    {
        /// <summary>
        /// Hides BasePackage.id; code must refer to QuotePlusPackage.id to get "7".
        /// </summary>
        public const string id = "7";
        /// <summary>
        /// apAccount and gstAccount stay null until push sets them, so the write methods depend on
        /// push having run first.
        /// </summary>
        protected string apAccount;
        protected string gstAccount;
        protected string database="";

        public QuotePlusPackage()
        {
            showGLCodes = false;
            showInvoicesTab = false;

            shortName = "QP";
            name = "QuotePlus";

            // Creating the package makes a PCSoap.getConfig call with the configured
            // Partscheck/clientHash, and the config it returns supplies the database path.
            PartscheckService.ConfigData config = PCSoap.getConfig(Config.get("Partscheck", "clientHash", ""));

            database = "QuotePlus";
            FennoTro.Database.add(database,
                new DalleVo.PSQLDatabase(
                    config.ConfigPath,
                    "Master",
                    "DB_PASSWORD_PLACEHOLDER"));
        }

        public bool hasSendAccounts()
        {
            return false;
        }

        public bool hasChecks()
        {
            return false;
        }

        /// <summary>
        /// Starts no threads, so threads stays empty and allTestsPassed returns true.
        /// </summary>
        public void startTests()
        {
        }

        /// <summary>
        /// Reads the LastSesTrans# counter, increments it in a separate statement, and returns the
        /// value read plus one, which matches the stored value after the increment. Example: stored
        /// 41 becomes 42, and "42" is returned. data[0] throws if the option row is missing.
        /// </summary>
        protected string getSessionId()
        {
            List<Dictionary<string, string>> data = FennoTro.Database.select(
                database,
                "SELECT \"INTEGER\" FROM \"SYS_OPT\" where \"OPTION\" = 'LastSesTrans#';");

            FennoTro.Database.update(
                database,
                "UPDATE \"SYS_OPT\" set \"INTEGER\" = \"INTEGER\" + 1 where \"OPTION\" = 'LastSesTrans#';");

            string sessTransId = (int.Parse(data[0]["INTEGER"]) + 1).ToString();
            Debug.writeLine("Created new Session Id '" + sessTransId + "'", ErrorLevel.Information);
            return sessTransId;
        }

        /// <summary>
        /// Same read-then-increment pattern as getSessionId, on the LastSysTrans# counter; push
        /// uses the result for the AP and COATRAN rows.
        /// </summary>
        protected string getCoaTransSysTrans()
        {
            List<Dictionary<string, string>> data = FennoTro.Database.select(
                database,
                "SELECT \"INTEGER\" FROM \"SYS_OPT\" where \"OPTION\" = 'LastSysTrans#';");

            FennoTro.Database.update(
                database,
                "UPDATE \"SYS_OPT\" set \"INTEGER\" = \"INTEGER\" + 1 where \"OPTION\" = 'LastSysTrans#';");

            string sysTransId = (int.Parse(data[0]["INTEGER"]) + 1).ToString();
            Debug.writeLine("Created new CoaTran SysTrans Id '" + sysTransId + "'", ErrorLevel.Information);
            return sysTransId;
        }

        /// <summary>
        /// Same pattern on the LastCoaSysTrans counter; push uses the result for every COATRAN2
        /// row.
        /// </summary>
        protected string getCoaTransTwoSysTrans()
        {
            List<Dictionary<string, string>> data = FennoTro.Database.select(
                database,
                "SELECT \"INTEGER\" FROM \"SYS_OPT\" where \"OPTION\" = 'LastCoaSysTrans';");

            FennoTro.Database.update(
                database,
                "UPDATE \"SYS_OPT\" set \"INTEGER\" = \"INTEGER\" + 1 where \"OPTION\" = 'LastCoaSysTrans';");

            string sysTransId = (int.Parse(data[0]["INTEGER"]) + 1).ToString();
            Debug.writeLine("Created new CoaTran2 SysTrans Id '" + sysTransId + "'", ErrorLevel.Information);
            return sysTransId;
        }

        /// <summary>
        /// The array positions line up with {0} to {4}. {1}, the purchase-order date, fills both
        /// SYSTEM_DATE and TRANS_DATE. GST_AMT is the negated result of calculatePriceDifference.
        /// Returns the insert's int result as a string, which push does not use.
        /// </summary>
        protected string writeSession(Invoice invoice, string sessionId)
        {
            string query = @"INSERT INTO SESSION
(""RECID"", ""SESSION#"", ""AUDIT#"", ""SESSION_RECORDS"", ""SESSION_TYPE"",
""SYSTEM_DATE"", ""SYSTEM_TIME"", ""USER_ID"", ""MACHINE_ID"", ""TRANS_REF#"",
""TRANS_DATE"", ""TRANS_TOTAL"",""GST_IN_OUT"",""GST_AMT"", ""V8_CONVERTED"")
VALUES
(NULL, '{0}', null, null, 'J',
'{1}','00:00',null, 'PARTSCHECK','{2}',
'{1}',{3}, 'I', -({4}),'Y');";

            int id = FennoTro.Database.insert(database,
                query,
                new object[] {
                    sessionId,
                    invoice["purchaseOrderDate"],
                    invoice.getSupplierInvoiceNr(),
                    invoice.getTotalValue(),
                    calculatePriceDifference(invoice)
                });
            Debug.writeLine("Written new Session of value '" + invoice.getTotalValue() + "'", ErrorLevel.Information);
            return id.ToString();
        }

        protected string writeAPTrans(Invoice invoice, string sysTrans, string sessionId)
        {
            // {8} (sysTrans) comes last in the array but fills SYS_TRANS#. {0} fills both
            // CREDITOR_CODE and ORIG_CR_CODE, and {3} fills both DATE and DUE_DATE.
            string query = @"INSERT INTO APTRAN 
(""RECID"", ""CREDITOR_CODE"", ""SYS_TRANS#"", ""SESSION#"", ""TRANS_TYPE"",
""REF#"", ""POSTING"", ""DATE"", ""DESCRIPTION"", ""COMMENTS"",
""AMOUNT"", ""RECEIVED"", ""PAID"", ""ALLOC_AMT"", ""ALLOC_TRAN#"",
""PMT_METHOD"", ""USER_NO"", ""DUE_DATE"", ""TERMS"", ""DISC_DUE_DATE"",
""S_DISC_OFFERED"", ""DISC_PERCENT"", ""DISC_AMOUNT"", ""DISC_ACCOUNT"", ""PPS_PERCENT"",
""PPS_AMOUNT"", ""PPS_ACCOUNT"", ""CLOSED_TRANS"", ""QUOTE#_ADDIT#"", ""JOB#"",
""CHEQUE#"", ""TOT_LIST_PRICE"", ""ORIG_SESSION#"", ""ORIG_CR_CODE"")
VALUES
(NULL, '{0}', '{8}','{1}','IN',
'{2}','','{3}','PO#: {4}','',
{5},null,null,null,null,
null,'1','{3}','0',null,
0,null,0,'',0,
0,'','','{6}','{7}',
null,null,null,'{0}');";

            // Only the first invoice line supplies the supplement, quote-addition and job values,
            // so an invoice with no lines throws here.
            Dictionary<string, string> lineData = invoice.getLines()[0].getQuotePlusDetailLine();
            string quoteAdditNr = lineData["suppNumber"];
            string quoteAddit = lineData["QUOTE#_ADDIT#"];
            string jobNumber = lineData["jobNumber"];
            // Zero-pads the purchaser quote number to 8 digits and the supplement number to 2.
            // Example: quote "1234" and supplement "3" give "0000123403", written as "PO#:
            // 0000123403".
            string checkNumber = invoice.getPurchaserQuoteNr().PadLeft(8, '0') + quoteAdditNr.PadLeft(2, '0');
            int id = FennoTro.Database.insert(database,
                query,
                new object[] {
                    invoice.getSupplierAccountCode(), 
                    sessionId,
                    invoice.getSupplierInvoiceNr(),
                    invoice["purchaseOrderDate"],
                    checkNumber,
                    invoice.getTotalValue(),
                    quoteAddit,
                    jobNumber,
                    sysTrans});
            Debug.writeLine("Written new APTrans of value '" + invoice.getTotalValue() + "'", ErrorLevel.Information);
            return id.ToString();
        }

        /// <summary>
        /// Multiplies the line's "cost" by its quantity, both parsed with double.Parse. Example:
        /// "12.5" × "2" returns "25". The part rows and calculatePriceDifference all use this
        /// result.
        /// </summary>
        protected string calculateExtendedCost(InvoiceLine line)
        {
            double cost = double.Parse(
                line.getQuotePlusDetailLine()["cost"]) * double.Parse(line.getQuantity());
            return cost.ToString();
        }

        /// <summary>
        /// One COATRAN row per line, posted to the account returned by invoice.getCOACode for the
        /// supplier code. The amount is the extended cost. sysTrans and sessionId go in unquoted,
        /// as numbers.
        /// </summary>
        protected string writeCoaTransPart(Invoice invoice, string sysTrans, string sessionId, InvoiceLine invoiceLine)
        {
            string query = @"INSERT INTO COATRAN 
(""RECID"", ""ACCOUNT_CODE"", ""SYS_TRANS#"", ""SESSION#"", ""TRANS_TYPE"",
""DATE"", ""REF#"", ""AMOUNT"", ""NAME_DESC"", ""PURCH_FROM"",
""JOB#"", ""LIST_PRICE"", ""PART#"", ""MARK_UP_PERCENT"", ""CREDITOR_CODE"",
""GRA#"", ""ORIG_ACC_CODE"", ""QUOTE#_ADDIT#"", ""ITEM_CODE"", ""QTY"", ""PART_CREDIT"")
VALUES
(NULL, '{0}',{1},{2},'IN',
'{3}','{4}',{5},'{6}','',
'{7}',{8},'{9}',0, '{10}',
0,'{0}', '{11}','{12}',{13},'');";

            Dictionary<string, string> data = invoiceLine.getQuotePlusDetailLine();
            string coaCode = invoice.getCOACode(invoice.getSupplierAccountCode());
            string value = calculateExtendedCost(invoiceLine);
            int id = FennoTro.Database.insert(database,
                query,
                new object[] {
                    coaCode,
                    sysTrans,
                    sessionId,
                    invoice["purchaseOrderDate"],
                    invoice.getSupplierInvoiceNr(),
                    value,
                    data["description"],
                    data["jobNumber"],
                    data["list"],
                    data["partNumber"],
                    invoice.getSupplierAccountCode(),
                    data["QUOTE#_ADDIT#"],
                    data["itemCode"],
                    invoiceLine.getQuantity()
                });
            Debug.writeLine("Written new CoaTran Part of value '" + data["cost"] + "' x '" + invoiceLine.getQuantity() + "' = '" + value + "', '" + data["list"] + "'", ErrorLevel.Information);
            return id.ToString();
        }

        /// <summary>
        /// Writes the tax row to gstAccount with the amount negated in the query text: a tax of
        /// "10" is stored as -10. The line argument supplies only the supplement and job numbers
        /// for the reference.
        /// </summary>
        protected string writeCoaTransTax(Invoice invoice, string sysTrans, string sessionId, InvoiceLine invoiceLine, string tax)
        {
            string query = @"INSERT INTO COATRAN 
(""RECID"", ""ACCOUNT_CODE"", ""SYS_TRANS#"", ""SESSION#"", ""TRANS_TYPE"",
""DATE"", ""REF#"", ""AMOUNT"", ""NAME_DESC"", ""PURCH_FROM"",
""JOB#"", ""LIST_PRICE"", ""PART#"", ""MARK_UP_PERCENT"", ""CREDITOR_CODE"",
""GRA#"", ""ORIG_ACC_CODE"", ""QUOTE#_ADDIT#"", ""ITEM_CODE"", ""QTY"", ""PART_CREDIT"")
VALUES
(NULL, '{7}',{0},{1},'IN',
'{2}','{3}',-{4},'PO#: {5}','',
'{6}',0,'',0, '',
0,'{7}', '0','',0,'');";

            Dictionary<string, string> data = invoiceLine.getQuotePlusDetailLine();
            string suppNr = data["suppNumber"];
            string jobNumber = data["jobNumber"];
            string checkNumber = invoice.getPurchaserQuoteNr().PadLeft(8, '0') + suppNr.PadLeft(2, '0');
            int id = FennoTro.Database.insert(database,
                query,
                new object[] {
                    sysTrans,
                    sessionId,
                    invoice["purchaseOrderDate"],
                    invoice.getSupplierInvoiceNr(),
                    tax,
                    checkNumber,
                    jobNumber,
                    gstAccount
                });
            Debug.writeLine("Written new CoaTrans Tax of value '" + tax + "'", ErrorLevel.Information);
            return id.ToString();
        }

        /// <summary>
        /// Books the whole invoice total against apAccount, with the supplier as creditor. The row
        /// carries the 'Y','C','C' values in SKIP_JOB_COSTS, AMT_IS_DR_CR and ACC_IS_DR_CR.
        /// </summary>
        protected string writeCoaTrans2Summary(Invoice invoice, string sysTrans, string sessionId, InvoiceLine invoiceLine)
        {
            string query = @"INSERT INTO COATRAN2
(""RECID"", ""ACCOUNT_CODE"", ""SYS_TRANS#"", ""SESSION#"", ""TRANS_TYPE"",
""DATE"", ""REF#"", ""AMOUNT"", ""NAME_DESC"", ""PURCH_FROM"",
""JOB#"", ""LIST_PRICE"", ""PART#"", ""MARK_UP_PERCENT"", ""CREDITOR_CODE"",
""GRA#"", ""ORIG_ACC_CODE"", ""QUOTE#_ADDIT#"", ""ITEM_CODE"", ""QTY"",
""PART_CREDIT"", ""SKIP_JOB_COSTS"", ""AMT_IS_DR_CR"", ""ACC_IS_DR_CR"", ""FLAGS"")
VALUES
(NULL, '{8}','{0}','{1}','IN',
'{2}','{3}',{4},'PO#: {5}','',
'{6}',null,null,null,'{7}',
null, '{8}', null,'',null,
'','Y','C','C','');";

            Dictionary<string, string> data = invoiceLine.getQuotePlusDetailLine();
            string suppNr = data["suppNumber"];
            string jobNumber = data["jobNumber"];
            string checkNumber = invoice.getPurchaserQuoteNr().PadLeft(8, '0') + suppNr.PadLeft(2, '0');
            int id = FennoTro.Database.insert(database,
                query,
                new object[] {
                    sysTrans,
                    sessionId,
                    invoice["purchaseOrderDate"],
                    invoice.getSupplierInvoiceNr(),
                    invoice.getTotalValue(),
                    checkNumber,
                    jobNumber,
                    invoice.getSupplierAccountCode(),
                    apAccount
                });
            Debug.writeLine("Written new CoaTran2 Summary of value '" + invoice.getTotalValue() + "'", ErrorLevel.Information);
            return id.ToString();
        }

        /// <summary>
        /// Mirrors writeCoaTransPart in COATRAN2, with 'D','D' debit/credit flags and the COATRAN2
        /// sequence number that push passes in.
        /// </summary>
        protected string writeCoaTrans2Part(Invoice invoice, string sysTrans, string sessionId, InvoiceLine invoiceLine)
        {
            string query = @"INSERT INTO COATRAN2
(""RECID"", ""ACCOUNT_CODE"", ""SYS_TRANS#"", ""SESSION#"", ""TRANS_TYPE"",
""DATE"", ""REF#"", ""AMOUNT"", ""NAME_DESC"", ""PURCH_FROM"",
""JOB#"", ""LIST_PRICE"", ""PART#"", ""MARK_UP_PERCENT"", ""CREDITOR_CODE"",
""GRA#"", ""ORIG_ACC_CODE"", ""QUOTE#_ADDIT#"", ""ITEM_CODE"", ""QTY"",
""PART_CREDIT"", ""SKIP_JOB_COSTS"", ""AMT_IS_DR_CR"", ""ACC_IS_DR_CR"", ""FLAGS"")
VALUES
(NULL, '{0}','{1}','{2}','IN',
'{3}','{4}',{5},'{6}','',
'{7}',{8},'{9}',0,'{10}',
0, '{0}', '{11}','{12}',{13},
'','','D','D','');";

            Dictionary<string, string> data = invoiceLine.getQuotePlusDetailLine();
            string coaCode = invoice.getCOACode(invoice.getSupplierAccountCode());
            string suppNr = data["suppNumber"];
            string jobNumber = data["jobNumber"];
            string checkNumber = invoice.getPurchaserQuoteNr().PadLeft(8, '0') + suppNr.PadLeft(2, '0');
            string value = calculateExtendedCost(invoiceLine);
            int id = FennoTro.Database.insert(database,
                query,
                new object[] {
                    coaCode,
                    sysTrans,
                    sessionId,
                    invoice["purchaseOrderDate"],
                    invoice.getSupplierInvoiceNr(),
                    value,
                    data["description"],
                    data["jobNumber"],
                    data["list"],
                    data["partNumber"],
                    invoice.getSupplierAccountCode(),
                    data["QUOTE#_ADDIT#"],
                    data["itemCode"],
                    invoiceLine.getQuantity()
                });
            Debug.writeLine("Written new CoaTran2 Part of value '" + data["cost"] + "' x '" + invoiceLine.getQuantity() + "' = '" + value + "', '" + data["list"] + "'", ErrorLevel.Information);
            return id.ToString();
        }

        /// <summary>
        /// COATRAN2 counterpart of writeCoaTransTax: the same negated tax on gstAccount, with flags
        /// 'Y','D','C'.
        /// </summary>
        protected string writeCoaTrans2Tax(Invoice invoice, string sysTrans, string sessionId, InvoiceLine invoiceLine, string tax)
        {
            string query = @"INSERT INTO COATRAN2
(""RECID"", ""ACCOUNT_CODE"", ""SYS_TRANS#"", ""SESSION#"", ""TRANS_TYPE"",
""DATE"", ""REF#"", ""AMOUNT"", ""NAME_DESC"", ""PURCH_FROM"",
""JOB#"", ""LIST_PRICE"", ""PART#"", ""MARK_UP_PERCENT"", ""CREDITOR_CODE"",
""GRA#"", ""ORIG_ACC_CODE"", ""QUOTE#_ADDIT#"", ""ITEM_CODE"", ""QTY"",
""PART_CREDIT"", ""SKIP_JOB_COSTS"", ""AMT_IS_DR_CR"", ""ACC_IS_DR_CR"", ""FLAGS"")
VALUES
(NULL, '{7}','{0}','{1}','IN',
'{2}','{3}',-{4},'PO#: {5}','',
'{6}',0,'',0,'',
0, '{7}', '0','',0,
'','Y','D','C','');";

            Dictionary<string, string> data = invoiceLine.getQuotePlusDetailLine();
            string coaCode = invoice.getCOACode(invoice.getSupplierAccountCode());
            string suppNr = data["suppNumber"];
            string jobNumber = data["jobNumber"];
            string checkNumber = invoice.getPurchaserQuoteNr().PadLeft(8, '0') + suppNr.PadLeft(2, '0');
            int id = FennoTro.Database.insert(database,
                query,
                new object[] {
                    sysTrans,
                    sessionId,
                    invoice["purchaseOrderDate"],
                    invoice.getSupplierInvoiceNr(),
                    tax,
                    checkNumber,
                    jobNumber,
                    gstAccount
                });
            Debug.writeLine("Written new CoaTrans2 Tax of value '" + tax + "'", ErrorLevel.Information);
            return id.ToString();
        }

        /// <summary>
        /// Adds the invoice total to the supplier's BAL_CURRENT. LAST_PURCHASE is stamped with
        /// today's local date, not the invoice date.
        /// </summary>
        protected void updateAPMast(Invoice invoice)
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            FennoTro.Database.update(database,
                "update \"APMAST\" set \"BAL_CURRENT\" = (\"BAL_CURRENT\" + {1}), \"LAST_PURCHASE\" = '{2}' where \"CREDITOR_CODE\" = '{0}';",
                new object[] {
                    invoice.getSupplierAccountCode(),
                    invoice.getTotalValue(),
                    date
                });
            Debug.writeLine("Updated APMast for '" + invoice.getSupplierAccountCode() + "' value by '" + invoice.getTotalValue() + "'", ErrorLevel.Information);
        }

        /// <summary>
        /// Two balance updates: apAccount grows by the invoice total and gstAccount by the price
        /// difference, which is recalculated for each use.
        /// </summary>
        protected void updateCOAMast(Invoice invoice)
        {
            FennoTro.Database.update(database,
                "update \"COAMAST\" set \"CURRENT_BALANCE\" = (\"CURRENT_BALANCE\" + {1}) where \"ACCOUNT_CODE\" = '{0}';",
                new object[] {
                        apAccount,
                        invoice.getTotalValue()
                });
            FennoTro.Database.update(database,
                "update \"COAMAST\" set \"CURRENT_BALANCE\" = (\"CURRENT_BALANCE\" + {1}) where \"ACCOUNT_CODE\" = '{0}';",
                new object[] {
                        gstAccount,
                        calculatePriceDifference(invoice)
                });
            Debug.writeLine("Updated COAMast for '" + apAccount + "' value by '" + invoice.getTotalValue() + "'", ErrorLevel.Information);
            Debug.writeLine("Updated COAMast for '" + gstAccount + "' value by ('" + calculatePriceDifference(invoice) + "'", ErrorLevel.Information);
        }

        /// <summary>
        /// Returns value × 1.1 − value, roughly a tenth of the value. Example: "100" gives about
        /// 10, and double arithmetic can leave a small residue in the string.
        /// </summary>
        public string calculateTax(string valueString)
        {
            double value = double.Parse(valueString);
            return (value * 1.1 - value).ToString();
        }

        /// <summary>
        /// The AP control account is a fixed code rather than a database lookup.
        /// </summary>
        protected string getAccountsPayableAccount()
        {
            return "APCTRL";
        }

        /// <summary>
        /// Reads the ASCII column of the GSTAccount option in SYS_OPT and takes the first row;
        /// throws if none is found.
        /// </summary>
        protected string getGSTAccount()
        {
            List<Dictionary<string, string>> accounts = FennoTro.Database.select(
                database,
                "SELECT \"ASCII\" FROM \"SYS_OPT\" where \"OPTION\" = 'GSTAccount'");

            return accounts[0]["ASCII"];
        }

        /// <summary>
        /// Updates the QTEDTL row whose RECID is the invoice line's id, writing that line's list
        /// price and cost together with the invoice number and date.
        /// </summary>
        protected void updateQuoteDetail(Invoice invoice, InvoiceLine invoiceLine)
        {
            string query = @"update ""QTEDTL"" set 
                                ""PRT_LIST_VARIED"" = {1}, 
                                ""PRT_INVOICE#"" = '{2}', 
                                ""PRT_INV_DATE"" = '{3}', 
                                ""PRT_COST"" = {4} 
                                where ""RECID"" = {0};";
            
            Dictionary<string, string> data = invoiceLine.getQuotePlusDetailLine();
            FennoTro.Database.update(database,
                query,
                new object[] {
                    invoiceLine.getId(),
                    data["list"],
                    invoice.getSupplierInvoiceNr(),
                    invoice["purchaseOrderDate"],
                    data["cost"]
                });
            Debug.writeLine("Updating QTEDTL setting Invoice List Price, '" + data["list"] + "' for '" + invoiceLine.getId() + "'", ErrorLevel.Information);
        }

        public string calculatePriceDifference(Invoice invoice)
        {
            double invoiceValue = 0;
            foreach (InvoiceLine line in invoice.getLines())
            {
                double value = double.Parse(calculateExtendedCost(line));
                invoiceValue += value;
            }

            return (double.Parse(invoice.getTotalValue()) - invoiceValue).ToString();
        }

        /// <summary>
        /// Order matters. The account fields must be set before any write, and the three counters
        /// are taken before the rows that carry them. Balances are updated last. Returns true when
        /// every step completes; any exception from parsing or the database propagates instead.
        /// </summary>
        public bool push(Invoice invoice)
        {
            apAccount = getAccountsPayableAccount();
            gstAccount = getGSTAccount();
            string sessionId = getSessionId();
            string sysTrans = getCoaTransSysTrans();
            string coaTwoSysTrans = getCoaTransTwoSysTrans();

            writeSession(invoice, sessionId);
            writeAPTrans(invoice, sysTrans, sessionId);
            List<InvoiceLine> lines = invoice.getLines();
            // Every line gets one COATRAN row, one COATRAN2 row and a QTEDTL update. All lines
            // share the same session and sequence numbers.
            foreach (InvoiceLine line in lines)
            {
                writeCoaTransPart(invoice, sysTrans, sessionId, line);
                writeCoaTrans2Part(invoice, coaTwoSysTrans, sessionId, line);
                updateQuoteDetail(invoice, line);
            }

            // the first line gives the job and supplement numbers of the tax and summary rows
            string tax = calculatePriceDifference(invoice);
            writeCoaTransTax(invoice, sysTrans, sessionId, lines[0], tax);
            writeCoaTrans2Tax(invoice, coaTwoSysTrans, sessionId, lines[0], tax);
            writeCoaTrans2Summary(invoice, coaTwoSysTrans, sessionId, lines[0]);

            updateAPMast(invoice);
            updateCOAMast(invoice);
            return true;
        }

        /// <summary>
        /// Maps each APMAST row to a Company built from NAME and CREDITOR_CODE, with an empty third
        /// argument; the filtered flag does not change the query.
        /// </summary>
        public List<Company> pullCompanies(bool filtered)
        {
            List<Dictionary<string, string>> suppliers = FennoTro.Database.select(
                database,
                "SELECT CREDITOR_CODE,NAME FROM \"APMAST\"");
            List<Company>  returnData = new List<Company>();
            foreach (Dictionary<string, string> supplier in suppliers)
                returnData.Add(new Company(supplier["NAME"], supplier["CREDITOR_CODE"], ""));

            return returnData;
        }

        /// <summary>
        /// Returns a new empty list whatever filtered is.
        /// </summary>
        public List<Account> pullAccounts(bool filtered)
        {
            List<Account> data = new List<Account>();

            return data;
        }

        /// <summary>
        /// Returns a new empty list whatever filtered is.
        /// </summary>
        public List<Department> pullDepartments(bool filtered)
        {
            List<Department> data = new List<Department>();

            return data;
        }
    }
}
