/*
 * Runs both MYOB Live package variants against company-file folders of JSON records kept in a MYOB
 * folder beside the test assembly. Before each test, the bill file of one company file is deleted,
 * so the bills a test pushes are the only ones read back. The bills are read by deserialising that
 * file with JavaScriptSerializer into the SDK's MiscellaneousBill contract. Dispose removes the
 * category and company-file settings of both domains. Theories repeat each check once for each
 * package id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using IxsaDex;
using IxsaDex.Packages;
using MYOB.AccountRight.SDK.Contracts.Version2.Purchase;
using SyriRel;
using Xunit;

namespace Tests
{
    public class MyobTests : IDisposable
    {
        // the stand-in's company files and records
        internal static string server = Path.Combine(Path.GetDirectoryName(typeof(MyobTests).Assembly.Location), "MYOB");
        /// <summary>
        /// The first identifiers name company-file folders; clearwater's folder receives the pushed
        /// bills and harbour is chosen by id in one test.
        /// </summary>
        internal const string clearwater = "98a69601-1204-562e-aa98-6f0c9f5117aa", harbour = "a5f4fb07-72ae-5b77-b072-1aab0c3519f5";
        /// <summary>
        /// UIDs that the pushed bill and the departments are expected to carry.
        /// </summary>
        internal const string gst = "fc864056-ccb5-5e53-b3fe-f663e2e89022", panel = "cc1dcf1d-c597-534d-86eb-ccaa72fa2e5f";
        internal const string zenithGlass = "8d820d79-eaab-5abf-95b4-a3c52483abe2", partsPurchases = "42ee9237-8dd9-5e3a-baa2-3f54804f0221";

        public MyobTests()
        {
            // File.Delete does not throw when the file is absent, so a test can start before any
            // bill has been written.
            File.Delete(Path.Combine(server, clearwater, "MiscellaneousBill.json"));
        }

        public void Dispose()
        {
            Config.remove("MyobLive", "category");
            Config.remove("MyobLiveLocal", "category");
            Config.remove("MyobLiveLocal", "companyFileId");
            Config.remove("MyobLive", "companyFileIndex");
            Config.remove("MyobLiveLocal", "companyFileIndex");
        }

        static MiscellaneousBill[] bills()
        {
            // This reads every bill pushed into clearwater's file, in the order they were written.
            return new JavaScriptSerializer().Deserialize<MiscellaneousBill[]>(File.ReadAllText(Path.Combine(server, clearwater, "MiscellaneousBill.json")));
        }

        [Theory]
        [InlineData(MYOBLivePackage.id)]
        [InlineData(MYOBLiveLocalPackage.id)]
        public void ConstructionLoadsTheActiveCategoriesOfTheFirstCompanyFile(string id)
        {
            // With no company file index set, construction reads the first company file's
            // departments.
            IPackage package = Program.createPackage(id);

            Assert.Equal("MYOB Live", package.getName());
            Assert.Equal(new[] { "Mechanical", "Panel" }, package.pullDepartments(true).Select(department => department.getName()));
            // The second department's code is the panel UID, so a department's code is its record
            // UID.
            Assert.Equal(panel, package.pullDepartments(true)[1].getCode());
        }

        [Fact]
        public void ConstructionChoosesTheConfiguredCompanyFileAndFailsOnNone()
        {
            // Index 1 picks the second company file, whose only department is Workshop.
            Config.set("MyobLive", "companyFileIndex", 1);
            Assert.Equal(new[] { "Workshop" }, Program.createPackage(MYOBLivePackage.id).pullDepartments(true).Select(department => department.getName()));
            Config.set("MyobLiveLocal", "companyFileIndex", 1);
            Assert.Equal(new[] { "Workshop" }, Program.createPackage(MYOBLiveLocalPackage.id).pullDepartments(true).Select(department => department.getName()));

            // A configured companyFileId picks harbour directly and yields the same Workshop list.
            Config.set("MyobLiveLocal", "companyFileId", harbour);
            Assert.Equal(new[] { "Workshop" }, Program.createPackage(MYOBLiveLocalPackage.id).pullDepartments(true).Select(department => department.getName()));

            // An id that matches none of the company files makes construction throw.
            Config.set("MyobLiveLocal", "companyFileId", Guid.Empty.ToString());
            Assert.ThrowsAny<Exception>(() => Program.createPackage(MYOBLiveLocalPackage.id));
        }

        [Theory]
        [InlineData(MYOBLivePackage.id)]
        [InlineData(MYOBLiveLocalPackage.id)]
        public void CompaniesAreTheActiveSuppliersByNameAndAccountsTheActiveAccounts(string id)
        {
            IPackage package = Program.createPackage(id);

            List<Company> companies = package.pullCompanies(true);
            Assert.Equal(new[] { "Jo Bloggs", "Acme Parts", "Zenith Glass" }, companies.Select(company => company.getName()));
            // Only Zenith Glass carries a default account; the other suppliers give empty text.
            Assert.Equal(new[] { "", "", partsPurchases }, companies.Select(company => company.getDefaultAccount()));
            Assert.Equal(zenithGlass, companies[2].getId());
            Assert.Equal(new[] { "Consumables", "Freight Inwards", "Parts Purchases" }, package.pullAccounts(true).Select(account => account.getName()));
        }

        [Theory]
        [InlineData(MYOBLivePackage.id, "MyobLive")]
        [InlineData(MYOBLiveLocalPackage.id, "MyobLiveLocal")]
        public void PushKeepsOneTaxInclusiveBillWithTheGstCodeFromTheSecondPage(string id, string domain)
        {
            // The category is set by name, and the bill is expected to carry the panel UID.
            Config.set(domain, "category", "Panel");
            Dictionary<string, string> data = PendingInvoice.data("12345678", "Zenith", zenithGlass, partsPurchases);
            // A third decimal place tests how amounts are rounded when written to the bill.
            data["invoiceCostTotal"] = "100.005";

            Assert.True(Program.createPackage(id).push(new Invoice(data)));

            // Single fails unless the push wrote exactly one bill.
            MiscellaneousBill bill = bills().Single();
            Assert.Equal("PO123456", bill.Number);
            Assert.True(bill.IsTaxInclusive);
            Assert.Equal(new Guid(zenithGlass), bill.Supplier.UID);
            Assert.Equal(new Guid(panel), bill.Category.UID);
            Assert.Equal("INV12345678", bill.SupplierInvoiceNumber);
            Assert.Equal(110.01m, bill.TotalAmount);
            Assert.Equal(10.00m, bill.TotalTax);
            Assert.Equal(100.00m, bill.Subtotal);
            MiscellaneousBillLine line = bill.Lines.Single();
            Assert.Equal(new Guid(gst), line.TaxCode.UID);
            Assert.Equal(new Guid(partsPurchases), line.Account.UID);
            // The bill is tax-inclusive, so the line total equals the bill total rather than the
            // subtotal.
            Assert.Equal(110.01m, line.Total);
            Assert.Equal("Front bumper 12345678", line.Description);
        }

        [Fact]
        public void PushWithoutACategoryLeavesItUnsetAndAnUnknownOneFails()
        {
            Invoice invoice = new Invoice(PendingInvoice.data("1", "Zenith", zenithGlass, partsPurchases));

            // The Live bill is written first, then the Local one, which fixes their order in the
            // file.
            Program.createPackage(MYOBLivePackage.id).push(invoice);
            Program.createPackage(MYOBLiveLocalPackage.id).push(invoice);
            // With no category set, the Live variant writes an empty UID, while the Local variant
            // leaves the category null.
            Assert.Equal(Guid.Empty, bills()[0].Category.UID);
            Assert.Null(bills()[1].Category);

            Config.set("MyobLive", "category", "Retired");
            // A category name not found in the company file makes push throw KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => Program.createPackage(MYOBLivePackage.id).push(invoice));
        }
    }
}
