/*
 * Exercises the MoneyWorks package against import map files in a folder beside the test assembly,
 * checking what each push writes or skips. xUnit builds a new instance for every test, so each
 * test gets a fresh package. The constructor then clears the folder and writes two empty maps.
 * Dispose removes every MoneyWorks and Application setting the tests change, because Config is
 * static and would otherwise carry into the next test. A push is judged by reading the .imported
 * text for a map: tab-separated fields, one newline-terminated record per push, in push order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxsaDex;
using IxsaDex.Packages;
using SyriRel;
using Xunit;
using Debug = SyriRel.Debug;

namespace Tests
{
    public class MoneyWorksTests : IDisposable
    {
        /// <summary>
        /// Built from the test assembly's location, so the folder is found whatever the current
        /// directory is; Directory.GetFiles in the constructor throws if the folder is missing.
        /// </summary>
        internal static string importMaps = Path.Combine(Path.GetDirectoryName(typeof(MoneyWorksTests).Assembly.Location), "MoneyWorks", "MoneyWorks Custom Plug-Ins", "Import Maps");
        /// <summary>
        /// A field initialiser runs before the constructor body, so the package is created before
        /// the import maps are cleared and rewritten.
        /// </summary>
        IPackage package = Program.createPackage(MoneyWorksPackage.id);

        public MoneyWorksTests()
        {
            // The pattern matches both the .impo maps and the .imported results, so records left
            // by an earlier test are wiped too.
            foreach (string file in Directory.GetFiles(importMaps, "*.imp*")) File.Delete(file);
            // These are the two maps a push chooses between, with or without tax; each starts
            // empty.
            foreach (string map in new[] { "PCSupplierInvoiceWithTax", "PCSupplierInvoiceNoTax" }) File.WriteAllText(Path.Combine(importMaps, map + ".impo"), "");
        }

        public void Dispose()
        {
            // Removing these keys leaves the next test with no group, exception, type, lookup,
            // rounding or department filter set.
            foreach (string key in new[] { "companyGroupId", "companyException1", "accountsGroupId", "accountsTypeId", "where", "roundingError", "department", "companyTaxException1" })
                Config.remove("MoneyWorks", key);
            foreach (string key in new[] { "customInvoiceDescription", "removePurchaseOrderIncrement", "automaticPush" })
                Config.remove("Application", key);
        }

        /// <summary>
        /// An empty result is the tests' sign that nothing was pushed through that map.
        /// </summary>
        static string imported(string map)
        {
            string file = Path.Combine(importMaps, map + ".imported");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        // the invoice of the transaction that the stand-in MoneyWorks already holds
        static Dictionary<string, string> alreadyThere()
        {
            // Quote, supplier invoice number, line description and a cost total of 110.1 are set
            // so the push test can compare them with the transaction MoneyWorks holds.
            Dictionary<string, string> data = PendingInvoice.data("77", "Acme Parts", "ACME", "5000");
            data["purchaserQuoteNr"] = "Q1001";
            data["supplierInvoiceNr"] = "INV-77";
            data["lineDescn"] = "Front bumper";
            data["invoiceCostTotal"] = "110.1";
            return data;
        }

        [Fact]
        public void CheckListCopiesTheImportMapsIntoMoneyWorksAndReachesIt()
        {
            // With the maps gone, the final assertion can only pass if running the checks copies
            // both maps back in.
            foreach (string file in Directory.GetFiles(importMaps, "*.impo")) File.Delete(file);

            package.startTests();
            // The checks run on their own threads; joining each one keeps the results from being
            // read while a check is still running.
            foreach (System.Threading.Thread test in package.getTestThreads()) test.Join();

            Assert.True(package.allTestsPassed());
            // The status list is compared in order, so a different order of statuses fails the
            // test.
            Assert.Equal(new[] { "Done", "Success" }, package.getTestStatus());
            // The names are sorted because Directory.GetFiles does not guarantee an order.
            Assert.Equal(new[] { "PCSupplierInvoiceNoTax.impo", "PCSupplierInvoiceWithTax.impo" }, Directory.GetFiles(importMaps, "*.impo").Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void CompaniesAreFilteredByGroupExceptTheExceptions()
        {
            // With no group configured, the filtered pull returns all three companies.
            Assert.Equal(new[] { "Acme Parts (ACME)", "Bolt Supplies (BOLT)", "Corner Cafe (CAFE)" }, package.pullCompanies(true).Select(company => company.ToString()));

            Config.set("MoneyWorks", "companyGroupId", "OTHER");
            // Group OTHER keeps only CAFE, while passing false skips the filter and still returns
            // all three.
            Assert.Equal(new[] { "Corner Cafe (CAFE)" }, package.pullCompanies(true).Select(company => company.ToString()));
            Assert.Equal(3, package.pullCompanies(false).Count);

            // An exception code lets BOLT in despite its group, and the list keeps its original
            // order rather than appending BOLT.
            Config.set("MoneyWorks", "companyException1", "BOLT");
            Assert.Equal(new[] { "Bolt Supplies (BOLT)", "Corner Cafe (CAFE)" }, package.pullCompanies(true).Select(company => company.ToString()));
        }

        [Fact]
        public void AccountsAreFilteredByGroupAndTypeAndDepartmentsListed()
        {
            Assert.Equal(4, package.pullAccounts(true).Count);

            Config.set("MoneyWorks", "accountsGroupId", "EXP");
            // Only the two accounts of group EXP remain.
            Assert.Equal(new[] { "EXP: Parts purchases (5000)", "EXP: Freight (5100)" }, package.pullAccounts(true).Select(account => account.ToString()));
            Config.set("MoneyWorks", "accountsTypeId", "CS");
            // Group and type filters combine, and no account is both EXP and CS.
            Assert.Empty(package.pullAccounts(true));
            Assert.Equal(4, package.pullAccounts(false).Count);
            Config.remove("MoneyWorks", "accountsGroupId");
            // With the group removed, type CS alone leaves account 6000.
            Assert.Equal(new[] { "COGS: Cost of parts (6000)" }, package.pullAccounts(true).Select(account => account.ToString()));

            Assert.Equal(new[] { "Panel shop (PANEL)", "Mechanical (MECH)" }, package.pullDepartments(true).Select(department => department.ToString()));
        }

        [Fact]
        public void PushSkipsATransactionAlreadyThereWithinTheRoundingError()
        {
            // With no roundingError setting, the 110.1 invoice counts as the transaction already
            // held, so push reports success yet writes nothing.
            Assert.True(package.push(new Invoice(alreadyThere())));
            Assert.Equal("", imported("PCSupplierInvoiceNoTax"));

            Config.set("MoneyWorks", "roundingError", "0.05");
            // Once roundingError is 0.05, the same invoice is no longer treated as already there
            // and is written.
            Assert.True(package.push(new Invoice(alreadyThere())));
            Assert.Contains("\tINV-77\t", imported("PCSupplierInvoiceNoTax"));

            Config.remove("MoneyWorks", "roundingError");
            // With a lookup template on TheirRef, changing only the quote number to Q1002 makes
            // the invoice new, and its record starts with that quote.
            Config.set("MoneyWorks", "where", "TheirRef = \"{0}\"");
            Dictionary<string, string> otherQuote = alreadyThere();
            otherQuote["purchaserQuoteNr"] = "Q1002";
            Assert.True(package.push(new Invoice(otherQuote)));
            Assert.Contains("Q1002\t", imported("PCSupplierInvoiceNoTax"));
        }

        [Fact]
        public void PushRecordsTheDepartmentInOrderAndChoosesTheMapByTax()
        {
            Invoice withDepartment = new Invoice(PendingInvoice.data("11", "Acme Parts", "ACME", "5000"));
            // The invoice's own department is set before any configured department exists.
            withDepartment.setDepartment("PANEL");
            package.push(withDepartment);
            // Although MECH is now configured, the second push of the same invoice still records
            // PANEL (record 1), and MECH goes only to invoice 12, which has no department (record
            // 2).
            Config.set("MoneyWorks", "department", "MECH");
            package.push(withDepartment);
            package.push(new Invoice(PendingInvoice.data("12", "Acme Parts", "ACME", "5000")));
            // With no department at all, invoice 13's account is plain 5000 (record 3).
            Config.remove("MoneyWorks", "department");
            package.push(new Invoice(PendingInvoice.data("13", "Acme Parts", "ACME", "5000")));

            string[] records = imported("PCSupplierInvoiceNoTax").Split('\n');
            // The first record's fields are the quote, the date, the supplier invoice, the line
            // description, the account with its department suffix, an empty field, the cost of 100
            // and the supplier code.
            Assert.StartsWith("Q11\t05/12/2026\tINV11\tFront bumper 11\t5000-PANEL\t\t100\tACME\t", records[0]);
            Assert.Contains("\t5000-PANEL\t", records[1]);
            Assert.Contains("\t5000-MECH\t", records[2]);
            Assert.Contains("\tFront bumper 13\t5000\t", records[3]);

            Dictionary<string, string> taxed = PendingInvoice.data("14", "Acme Parts", "ACME", "5000");
            // A modified tax-inclusive total makes the push choose the WithTax map.
            taxed["isInvoiceCostTotalIncGSTModified"] = "1";
            taxed["invoiceCostTotalIncGSTModifiedValue"] = "112.5";
            package.push(new Invoice(taxed));
            // The record ends with the tax, 112.5 − 100 = 12.5, and a newline.
            Assert.EndsWith("\t12.5\t\n", imported("PCSupplierInvoiceWithTax"));
        }

        [Fact]
        public void InvoiceRulesForDescriptionTaxAndOrderNumber()
        {
            Invoice invoice = new Invoice(PendingInvoice.data("21", "Acme Parts", "ACME", "5000"));
            // Without a custom template, the description is the line description.
            Assert.Equal("Front bumper 21", package.getInvoiceDescription(invoice));
            int stream = Debug.debugStream;
            // Memory output is switched on and cleared so that the missing-marker message can be
            // read back; the finally block restores the old stream even if an assertion fails.
            Debug.debugStream = (int)DebugStream.Memory;
            Debug.clearMemoryLog();
            Config.set("Application", "customInvoiceDescription", "{supplierInvoiceNr} {nowhere} for {purchaserQuoteNr}");
            try
            {
                // Known markers are replaced with invoice fields, and an unknown marker is left as
                // written and logged.
                Assert.Equal("INV21 {nowhere} for Q21", package.getInvoiceDescription(invoice));
                Assert.Contains("Couldnt find marker invoice.'nowhere'", Debug.getMemoryLog());
            }
            finally
            {
                Debug.debugStream = stream;
            }

            Assert.False(invoice.hasTax());
            // The default data gives a total of 110 and a tax of 10. The values come back as text
            // and are compared to six decimal places.
            Assert.Equal(110.0, double.Parse(invoice.getTotalValue()), 6);
            Assert.Equal(10.0, double.Parse(invoice.getTaxValue()), 6);
            Dictionary<string, string> taxed = PendingInvoice.data("22", "Acme Parts", "ACME", "5000");
            taxed["isInvoiceCostTotalIncGSTModified"] = "1";
            taxed["invoiceCostTotalIncGSTModifiedValue"] = "105";
            // A modified tax-inclusive 105 replaces the total, and the tax becomes 105 − 100 = 5.
            Assert.Equal("5", new Invoice(taxed).getTaxValue());
            Assert.Equal("105", new Invoice(taxed).getTotalValue());
            Config.set("MoneyWorks", "companyTaxException1", "ACME");
            taxed["isInvoiceCostTotalIncGSTModified"] = "0";
            // A tax exception for ACME makes hasTax true even though the modified flag is now 0,
            // while the tax itself reads 0.
            Assert.True(new Invoice(taxed).hasTax());
            Assert.Equal("0", new Invoice(taxed).getTax());

            Dictionary<string, string> incremented = PendingInvoice.data("23", "Acme Parts", "ACME", "5000");
            incremented["purchaserOrderNr"] = "B2026-1";
            Assert.Equal("B2026-1", new Invoice(incremented).getPurchaserOrderNr());
            Config.set("Application", "removePurchaseOrderIncrement", true);
            // With the setting on, the trailing -1 is removed from the order number.
            Assert.Equal("B2026", new Invoice(incremented).getPurchaserOrderNr());

            // The invoice tab text depends on automaticPush, which defaults to leaving invoices
            // pending.
            Assert.Contains("Leave Invoices Pending until checked.", package.getInvoiceTabText());
            Config.set("Application", "automaticPush", true);
            Assert.Contains("Automatically Post Invoices to MoneyWorks.", package.getInvoiceTabText());
        }
    }
}
