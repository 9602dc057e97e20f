/*
 * Links the package interface to MoneyWorks through the MoneyWorksCOM bridge. It reads companies,
 * accounts and departments from MWCOM.export rows and sends each invoice as one tab-separated
 * record through MWCOM.import. Before sending, push checks the ledger for a matching transaction
 * using getMatchString and invoiceValueMatch. Settings come from the "MoneyWorks" config domain.
 * Its two self-tests run on separate threads, each writing its own testStatus slot and raising the
 * shared successCount through Interlocked when it succeeds.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using SyriRel;
using MoneyWorksCOM;
using System.IO;
using System.Reflection;

namespace IxsaDex.Packages
{
    class MoneyWorksPackage : BasePackage, IPackage
    {
        public const string id = "2";
        /// <summary>
        /// The exact folder name searched for on every drive; its "Import Maps" subfolder receives
        /// the bundled map files.
        /// </summary>
        private string customPluginFolder = "MoneyWorks Custom Plug-Ins";

        public MoneyWorksPackage()
        {
            showGLCodes = true;
            showInvoicesTab = true;
            shortName = "MW";
            name = "MoneyWorks";
            // Names and statuses are added in matching order, so index 0 belongs to
            // checkImportMaps and index 1 to checkMoneyWorksAccess, the indexes those methods
            // write to.
            testNames.Add("Check Import Maps");
            testNames.Add("Check MoneyWorks Connection");
            testStatus.Add("");
            testStatus.Add("");
        }

        public bool hasSendAccounts()
        {
            return false;
        }

        public bool hasChecks()
        {
            return true;
        }

        public void startTests()
        {
            threads.Add(new Thread(
                checkImportMaps));
            threads.Add(new Thread(
                checkMoneyWorksAccess));
            // Both tests run at the same time; indexes 0 and 1 assume the threads list was empty
            // before this call.
            threads[0].Start();
            threads[1].Start();
        }

        public void checkImportMaps()
        {
            foreach (string drive in Storage.getDriveList())
            {
                Debug.writeLine("Checking Drive: " + drive, ErrorLevel.Notice);
                // The drive being scanned is shown as the test's progress text.
                testStatus[0] = drive;

                List<string> searchResults = Storage.findExact(drive, customPluginFolder);
                foreach (string folder in searchResults)
                {
                    Debug.writeLine("Checking Directory: " + folder, ErrorLevel.Notice);
                    checkImportDirectory(folder);
                }
            }

            // This test counts as passed once the scan finishes; copy failures inside
            // checkImportDirectory are only logged.
            testStatus[0] = "Done";
            Interlocked.Increment(ref successCount);
        }

        protected void checkImportDirectory(string directory)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(directory);

            IEnumerable<DirectoryInfo> subDirs =
                dirInfo.GetDirectories("Import Maps");

            // If there is no "Import Maps" subfolder, or more than one, this plug-in folder is
            // left untouched.
            if (subDirs.Count() != 1)
                return;

            string exeLocation = Path.GetDirectoryName(
                Assembly.GetEntryAssembly().Location) +
                Path.DirectorySeparatorChar;
            // Every .impo file anywhere under the running program's folder is a candidate map.
            string[] sourceFiles = Directory.GetFiles(
                exeLocation, "*.impo", SearchOption.AllDirectories);

            DirectoryInfo destinationDir = subDirs.ElementAt(0);

            foreach (string sourceFile in sourceFiles)
            {
                string fileName = Path.GetFileName(sourceFile);
                string destinationFile = destinationDir.FullName + Path.DirectorySeparatorChar + fileName;
                // Existing files are never replaced, so maps already in place keep their content;
                // if two source subfolders hold the same file name, only one of them is copied.
                if (!File.Exists(destinationFile))
                {
                    try
                    {
                        Debug.writeLine("Adding Import map: " + destinationFile, ErrorLevel.Information);
                        File.Copy(sourceFile, destinationFile, true);
                    }
                    catch (Exception)
                    {
                        // A failed copy is logged and the loop moves on to the next map.
                        Debug.writeLine("Failed copying file " + sourceFile +
                            " to " + destinationFile, ErrorLevel.Error);
                    }
                }
            }
        }

        public void checkMoneyWorksAccess()
        {
            try
            {
                // A throwaway export serves as a connection probe; any exception marks the test
                // failed and leaves successCount unchanged.
                MoneyWorksCOM.MWCOM.export("Name");
                testStatus[1] = "Success";
                Interlocked.Increment(ref successCount);
            }
            catch (Exception)
            {
                testStatus[1] = "Failed";
            }
        }

        //  returns a list of all the companies from moneyworks
        public List<Company> pullCompanies(bool filtered)
        {
            List<Company> companies = new List<Company>();

            string requiredGroup = Config.get("MoneyWorks", "companyGroupId", null);
            Dictionary<string, string> exceptions =
                Config.getDomainKeysStartingWith("MoneyWorks", "companyException");

            // With filtering on and companyGroupId set, a row is kept when column 21 equals that
            // group or column 3 equals the value of any companyException key, and kept rows get an
            // empty third field. Otherwise every row is kept, with column 21 as the third field.
            // For example, with group "S" and companyException1 = "AB01", a row whose column 3 is
            // "AB01" and column 21 is "C" is still kept.
            foreach (List<string> moneyWorksCompany in MWCOM.export("Name"))
            {
                Company company;
                if (requiredGroup != null && filtered)
                {
                    bool excepted = false;
                    foreach (string key in exceptions.Keys)
                    { 
                        if (exceptions[key] == moneyWorksCompany[3])
                            excepted = true;
                    }
                    if (excepted || moneyWorksCompany[21] == requiredGroup)
                        company = new Company(moneyWorksCompany[4], moneyWorksCompany[3], "");
                    else
                        continue;
                }
                else
                    company = new Company(moneyWorksCompany[4], moneyWorksCompany[3], moneyWorksCompany[21]);
                companies.Add(company);
            }

            return companies;
        }

        //  returns a list of all the gl Accounts from moneyworks
        public List<Account> pullAccounts(bool filtered)
        {
            List<Account> accounts = new List<Account>();
            List<List<string>> moneyWorksAccounts = MWCOM.export("Account");

            string accountGroup = Config.get("MoneyWorks", "accountsGroupId", null);
            string accountType = Config.get("MoneyWorks", "accountsTypeId", null);

            foreach (List<string> moneyWorksAccount in moneyWorksAccounts)
            {
                // Because && binds tighter than ||, unfiltered calls keep every account, while
                // filtered calls must pass both checks; an unset group or type setting passes its
                // check. With accountsGroupId "EX" and no type set, only rows whose column 6 is
                // "EX" remain.
                if (!filtered || (accountGroup == null || moneyWorksAccount[6] == accountGroup) &&
                    (accountType == null || moneyWorksAccount[4] == accountType))
                {
                    // The description joins column 6 and column 7, so "EX" and "Rent" give "EX:
                    // Rent".
                    Account account = new Account(moneyWorksAccount[3], moneyWorksAccount[6] + ": " + moneyWorksAccount[7]);
                    accounts.Add(account);
                }
            }

            return accounts;
        }

        //  returns a list of all the departments from moneyworks
        public List<Department> pullDepartments(bool filtered)
        {
            List<Department> departments = new List<Department>();
            List<List<string>> moneyWorksDepartments = MWCOM.export("Department");

            // The filtered flag has no effect here; every department row is returned.
            foreach (List<string> moneyWorksDepartment in moneyWorksDepartments)
            {
                Department department = new Department(moneyWorksDepartment[4], moneyWorksDepartment[3]);
                departments.Add(department);
            }

            return departments;
        }

        protected string getMatchString(
            string invoiceNumber,
            string quoteNumber,
            string invoiceDate,
            string invoiceValue,
            string description)
        {
            // Padding to fixed widths lines up the S: and T: debug lines column by column; longer
            // values are not cut and just push the later columns right.
            return string.Format(
                "InvNr '{0}', QteNr '{1}', InvDate '{2}', InvVal '{3}', Desc '{4}'",
                    invoiceNumber.PadRight(10, ' '),
                    quoteNumber.PadRight(10, ' '),
                    invoiceDate.PadRight(12, ' '),
                    invoiceValue.PadRight(10, ' '),
                    description.PadRight(50, ' '));
        }

        protected bool invoiceValueMatch(double invoiceValueA, double invoiceValueB)
        {
            // The setting is read on every call, so a config change applies at once, and a
            // non-numeric value makes double.Parse throw. With the default of 0.2, totals of
            // 100.00 and 100.15 match, but 100.00 and 100.25 do not.
            double roundingError = double.Parse(Config.get("MoneyWorks", "roundingError", "0.2"));
            return Math.Abs(invoiceValueA - invoiceValueB) <= roundingError;
        }

        protected bool doesInvoiceLineAlreadyExist(Invoice invoice)
        {
            string invoiceNumber = invoice["supplierInvoiceNr"];
            string quoteNumber = invoice["purchaserQuoteNr"];
            // The date is formatted as dd/MMM/yyyy because it is compared as text with column 4 of
            // each exported transaction.
            string invoiceDate = DateTime.Parse(
                invoice["purchaseOrderDate"]).ToString("dd/MMM/yyyy");
            string invoiceValue = invoice["invoiceCostTotal"];
            string description = invoice["lineDescn"];

            // The where setting is a string.Format template that receives the invoice number as
            // {0}, quote number {1}, date {2}, value {3} and description {4}. The default selects
            // transactions whose OurRef equals the quote number.
            List<List<string>> results = MWCOM.export(
                "transaction",
                string.Format(Config.get(
                    "MoneyWorks",
                    "where",
                    "OurRef = \"{1}\""),
                    invoiceNumber,
                    quoteNumber,
                    invoiceDate,
                    invoiceValue,
                    description));

            string matchString = getMatchString(
                invoiceNumber,
                quoteNumber,
                invoiceDate,
                invoiceValue,
                description);

            Debug.writeLine("Looking for line matching:", ErrorLevel.Notice, ErrorType.Debugging);
            Debug.writeLine("S: " + matchString, ErrorLevel.Notice, ErrorType.Debugging);

            foreach (List<string> result in results)
            {
                String resultInvoiceNumber = result[9].Trim();
                String resultQuoteNumber = result[3].Trim();
                String resultInvoiceDate = result[4].Trim();
                String resultInvoiceValue = result[13].Trim();
                String resultDiscountValue = result[24].Trim();
                String resultDescription = result[12].Trim();

                // The stored total is column 13 minus column 24; a non-numeric cell makes
                // double.Parse throw, and the exception passes up through push.
                double resultInvoiceTotal = 
                    double.Parse(resultInvoiceValue) - 
                    double.Parse(resultDiscountValue);

                string resultString = getMatchString(
                    resultInvoiceNumber,
                    resultQuoteNumber,
                    resultInvoiceDate,
                    resultInvoiceTotal.ToString(),
                    resultDescription);

                Debug.writeLine("T: " + resultString, ErrorLevel.Notice, ErrorType.Debugging);

                // All five fields must agree. Text is compared exactly and case-sensitively after
                // trimming, while the total only has to fall within the rounding tolerance.
                if (resultInvoiceNumber == invoiceNumber &&
                    resultQuoteNumber == quoteNumber &&
                    resultInvoiceDate == invoiceDate &&
                    invoiceValueMatch(resultInvoiceTotal, double.Parse(invoiceValue)) &&
                    resultDescription == description)
                {
                    Debug.writeLine("Found Match", ErrorLevel.Notice, ErrorType.Debugging);
                    return true;
                }
            }

            Debug.writeLine("No Match Found", ErrorLevel.Notice, ErrorType.Debugging);
            return false;
        }

        // send invoices to MoneyWorks
        public bool push(Invoice invoice)
        {
            // A matching transaction already in MoneyWorks counts as a successful push, so sending
            // the same invoice again does not import a second copy.
            if (doesInvoiceLineAlreadyExist(invoice))
                return true;

            DateTime invoiceDate = DateTime.Parse(invoice["purchaseOrderDate"]);
            string department = Config.get("MoneyWorks", "department", "");

            Debug.writeLine(
                "Writing PO to Moneyworks Quote#: '" +
                invoice.getPurchaserQuoteNr() + "' Order#: '" +
                invoice.getPurchaserOrderNr() + "'", ErrorLevel.Information);

            // Fields follow the column order that the import map reads; each one ends with a tab,
            // and a doubled tab leaves an empty column.
            string reference = invoice["purchaserQuoteNr"] + "\t" +
                invoiceDate.ToString("dd/MM/yyyy") + "\t" +
                invoice["supplierInvoiceNr"] + "\t" +
                getInvoiceDescription(invoice) + "\t";

            string record;
            // The GL code gets a department suffix from the invoice first, then from the
            // department setting, and otherwise none; for example, code "5000" with invoice
            // department "ADM" becomes "5000-ADM".
            if (invoice.getDepartment() != "")
                record = reference + 
                    invoice["glAccountCode"] + "-" + 
                    invoice.getDepartment() + "\t";
            else if (department != "")
                record = reference +
                    invoice["glAccountCode"] + "-" +
                    department + "\t";
            else
                record = reference +
                    invoice["glAccountCode"] + "\t";
            record = record +
                invoice["detail"] + "\t" +
                invoice["invoiceCostTotal"] + "\t" +
                invoice["supplierAccountCode"] + "\t\t" +
                invoice["supplierContactName"] + "\t" +
                invoice["supplierAddress1"] + "\t" +
                invoice["supplierAddress2"] + "\t" +
                invoice["supplierAddress3"] + "\t" +
                invoice["supplierState"] + "\t" +
                invoice["supplierPostCode"] + "\t" +
                invoice["supplierPhone"] + "\t" +
                invoice["supplierFax"] + "\t" +
                invoice["supplierEmail"] + "\t\t" +
                invoice["customerType"] + "\t" +
                invoice["supplierType"] + "\t" +
                invoice.getTax() + "\t";

            // The record is also written to temp.txt in the working directory, replacing any
            // earlier copy.
            FileStream scriptFile = new FileStream("temp.txt", FileMode.Create);
            StreamWriter scriptWriter = new StreamWriter(scriptFile);
            scriptWriter.Write(record);
            scriptWriter.Close();
            try
            {
                // The import map is chosen by whether the invoice carries tax; any import
                // exception is passed on to the caller, so push returns true only after an import
                // or a found match.
                if (invoice.hasTax())
                    MWCOM.import(record, "PCSupplierInvoiceWithTax");
                else 
                    MWCOM.import(record, "PCSupplierInvoiceNoTax");
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }
    }
}
