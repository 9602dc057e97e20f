/*
 * Tests the QuotePlus package against its database, queried through Database.select on the
 * QuotePlus connection. The constructor stores a Partscheck client hash before creating the
 * package. The push test records the session counter and three balances, pushes a two-line invoice
 * for quote 1234, and then checks the session, AP and chart-of-account rows written under the new
 * session and how far each balance moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FennoTro;
using IxsaDex;
using IxsaDex.Packages;
using SyriRel;
using Xunit;

namespace Tests
{
    public class QuotePlusTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own package.
        /// </summary>
        IPackage package;

        public QuotePlusTests()
        {
            // Set before createPackage runs, in every test.
            Config.set("Partscheck", "clientHash", "TESTCLIENT");
            package = Program.createPackage(QuotePlusPackage.id);
        }

        // an invoice for the two lines of quote 1234 in the stand-in database
        static Dictionary<string, string> quoteInvoice()
        {
            Dictionary<string, string> data = PendingInvoice.data("31", "Acme Parts", "ACME", "");
            data["purchaserQuoteNr"] = "1234";
            data["invoiceCostTotal"] = "400";
            // Lines are separated by || and fields by ^^ as key=value pairs; 200 × 1 + 100 × 2
            // gives the 400 total.
            data["lineItemData"] = "lineno=9001^^descn=Front bumper^^cost=200^^qty=1||lineno=9002^^descn=Headlight^^cost=100^^qty=2";
            return data;
        }

        static string value(string query, params object[] arguments)
        {
            // Returns the first column of the first row; with no rows, the list indexer throws.
            return Database.select("QuotePlus", query, arguments)[0].Values.First();
        }

        [Fact]
        public void CompaniesAreTheCreditorsAndThereAreNoAccountsOrDepartments()
        {
            Assert.Equal(new[] { "Acme Parts (ACME)", "Bolt Supplies (BOLT)" }, package.pullCompanies(true).Select(company => company.ToString()));
            // QuotePlus gives no accounts or departments, only creditors.
            Assert.Empty(package.pullAccounts(true));
            Assert.Empty(package.pullDepartments(true));
        }

        [Fact]
        public void PushPostsTheSessionTransactionsAndQuoteLinesAndMovesTheBalances()
        {
            // The values from before the push are kept so that the changes can be checked
            // afterwards.
            string session = value("SELECT \"INTEGER\" FROM \"SYS_OPT\" WHERE \"OPTION\" = '{0}'", "LastSesTrans#");
            decimal creditor = decimal.Parse(value("SELECT \"BAL_CURRENT\" FROM \"APMAST\" WHERE \"CREDITOR_CODE\" = '{0}'", "ACME"));
            decimal payable = decimal.Parse(value("SELECT \"CURRENT_BALANCE\" FROM \"COAMAST\" WHERE \"ACCOUNT_CODE\" = '{0}'", "APCTRL"));
            decimal gst = decimal.Parse(value("SELECT \"CURRENT_BALANCE\" FROM \"COAMAST\" WHERE \"ACCOUNT_CODE\" = '{0}'", "GSTPAID"));

            Assert.True(package.push(new Invoice(quoteInvoice())));

            // The push takes the next session number after the stored counter.
            string sessionId = (int.Parse(session) + 1).ToString();
            Assert.Equal(sessionId, value("SELECT \"INTEGER\" FROM \"SYS_OPT\" WHERE \"OPTION\" = '{0}'", "LastSesTrans#"));
            // The GST is 440 − 400 = 40, recorded as negative on the session.
            Assert.Equal(-40m, decimal.Parse(value("SELECT \"GST_AMT\" FROM \"SESSION\" WHERE \"SESSION#\" = {0}", sessionId)));
            Dictionary<string, string> ap = Database.select("QuotePlus", "SELECT * FROM \"APTRAN\" WHERE \"SESSION#\" = {0}", sessionId).Single();
            Assert.Equal("ACME", ap["CREDITOR_CODE"]);
            // The payable amount is the tax-inclusive 440.
            Assert.Equal(440m, decimal.Parse(ap["AMOUNT"]));
            Assert.Equal("PO#: 0000123401", ap["DESCRIPTION"]);
            Assert.Equal("J555", ap["JOB#"]);

            List<Dictionary<string, string>> coa = Database.select("QuotePlus", "SELECT \"ACCOUNT_CODE\", \"AMOUNT\" FROM \"COATRAN\" WHERE \"SESSION#\" = {0} ORDER BY \"RECID\"", sessionId);
            // Each line posts its 200 (1 × 200 and 2 × 100) to account 5000, followed by the GST
            // of −40.
            Assert.Equal(new[] { "5000 200", "5000 200", "GSTPAID -40" }, coa.Select(row => row["ACCOUNT_CODE"] + " " + decimal.Parse(row["AMOUNT"]).ToString("0.##")));
            List<Dictionary<string, string>> coa2 = Database.select("QuotePlus", "SELECT \"ACCOUNT_CODE\", \"AMOUNT\" FROM \"COATRAN2\" WHERE \"SESSION#\" = {0} ORDER BY \"RECID\"", sessionId);
            // COATRAN2 holds the same rows plus the 440 payable to APCTRL.
            Assert.Equal(new[] { "5000 200", "5000 200", "GSTPAID -40", "APCTRL 440" }, coa2.Select(row => row["ACCOUNT_CODE"] + " " + decimal.Parse(row["AMOUNT"]).ToString("0.##")));
            Assert.Equal("INV31", value("SELECT \"PRT_INVOICE#\" FROM \"QTEDTL\" WHERE \"RECID\" = {0}", 9002));

            // Each balance rises by the amount posted against it: 440 for the creditor and
            // payable, 40 for GST.
            Assert.Equal(creditor + 440, decimal.Parse(value("SELECT \"BAL_CURRENT\" FROM \"APMAST\" WHERE \"CREDITOR_CODE\" = '{0}'", "ACME")));
            Assert.Equal(payable + 440, decimal.Parse(value("SELECT \"CURRENT_BALANCE\" FROM \"COAMAST\" WHERE \"ACCOUNT_CODE\" = '{0}'", "APCTRL")));
            Assert.Equal(gst + 40, decimal.Parse(value("SELECT \"CURRENT_BALANCE\" FROM \"COAMAST\" WHERE \"ACCOUNT_CODE\" = '{0}'", "GSTPAID")));
        }

        [Fact]
        public void AnUnknownCreditorGetsPcUnkTheTaxIsThePriceDifferenceAndALineKeepsEveryField()
        {
            Assert.Equal("5000", new Invoice(quoteInvoice()).getCOACode("ACME"));
            // A creditor code the database lacks falls back to PC_UNK.
            Assert.Equal("PC_UNK", new Invoice(quoteInvoice()).getCOACode("NEWCO"));

            Dictionary<string, string> taxed = quoteInvoice();
            taxed["isInvoiceCostTotalIncGSTModified"] = "1";
            taxed["invoiceCostTotalIncGSTModifiedValue"] = "450";
            // A modified tax-inclusive 450 against the 400 cost gives a price difference of 50.
            Assert.Equal("50", ((QuotePlusPackage)package).calculatePriceDifference(new Invoice(taxed)));
            Assert.Equal(2, new Invoice(taxed).getLines().Count);

            InvoiceLine line = new InvoiceLine("lineno=9001^^descn=Bolt M8=10 pcs^^note");
            // Only the first = separates key from value, so the description keeps its own =.
            Assert.Equal("Bolt M8=10 pcs", line.getDescription());
            // A field without = is still stored, with an empty value.
            Assert.Equal("", line["note"]);
        }
    }
}
