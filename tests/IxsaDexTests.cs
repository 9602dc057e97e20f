/*
 * Drives IxsaDex's windows through their named WinForms controls. The tests check which package
 * each setting creates, the hand-over from the check list to the main window, sending checked
 * invoices to MoneyWorks, associating a supplier with a MYOB company, account and department, and
 * automatic pushing on open. Pending invoices are written as JSON lines to the .invoices file
 * beside the settings, and results are read back from that file, the MoneyWorks import record and
 * the company file's MiscellaneousBill.json. Dispose removes the invoices file, the automaticPush
 * setting and every open form so tests don't see each other's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using IxsaDex;
using IxsaDex.Packages;
using MYOB.AccountRight.SDK.Contracts.Version2.Purchase;
using SyriRel;
using TALVORIA;
using Xunit;

namespace Tests
{
    // a pending invoice as the program keeps it
    static class PendingInvoice
    {
        /// <summary>
        /// Every value is a string, and the number goes into the quote, order and supplier invoice
        /// numbers and the line description, so each invoice can be told apart as INV plus its
        /// number.
        /// </summary>
        public static Dictionary<string, string> data(string number, string supplier, string supplierCode, string glCode)
        {
            return new Dictionary<string, string> {
                { "purchaserOrderID", "1" }, { "purchaserQuoteNr", "Q" + number }, { "purchaserOrderNr", "PO" + number },
                { "supplierInvoiceNr", "INV" + number }, { "supplierAccountName", supplier }, { "supplierAccountCode", supplierCode },
                { "supplierAccountNumber", "" }, { "invoiceCostTotal", "100" }, { "invoiceItemCount", "1" }, { "glAccountCode", glCode },
                { "purchaseOrderItemIDList", number }, { "purchaseOrderDate", "2026-12-05" }, { "lineDescn", "Front bumper " + number },
                { "detail", "" }, { "supplierContactName", "" }, { "supplierAddress1", "" }, { "supplierAddress2", "" },
                { "supplierAddress3", "" }, { "supplierState", "" }, { "supplierPostCode", "" }, { "supplierPhone", "" },
                { "supplierFax", "" }, { "supplierEmail", "" }, { "customerType", "" }, { "supplierType", "" }
            };
        }

        public static string json(string number, string supplier, string supplierCode, string glCode)
        {
            return JSON.encode(data(number, supplier, supplierCode, glCode));
        }
    }

    public class IxsaDexTests : IDisposable
    {
        // the stand-in company file of MYOBLive
        static string companyFile = Path.Combine(MyobTests.server, MyobTests.clearwater);
        /// <summary>
        /// Named after the settings file with .invoices in place of its extension, and deleted in
        /// Dispose.
        /// </summary>
        string invoicesFile;

        public IxsaDexTests()
        {
            invoicesFile = Config.getFileNameWithoutExtension() + ".invoices";
            // Bills from earlier tests are removed so a test can expect exactly its own bill.
            File.Delete(Path.Combine(companyFile, "MiscellaneousBill.json"));
        }

        public void Dispose()
        {
            File.Delete(invoicesFile);
            Config.remove("Application", "automaticPush");
            // The forms are copied to a list first because disposing a form drops it from
            // OpenForms while the collection is being walked.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
        }

        static T control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        static MainWindow openMainWindow(string packageId)
        {
            // DoEvents lets the window's pending messages run after Show, before the test reads
            // its controls.
            MainWindow window = new MainWindow(null, Program.createPackage(packageId));
            window.Show();
            Application.DoEvents();
            return window;
        }

        [Fact]
        public void StartCreatesThePackageThatTheSettingNames()
        {
            Config.set("Partscheck", "clientHash", "TESTCLIENT");

            Assert.Equal("MoneyWorks", Program.createPackage("2").getName());
            Assert.Equal("QuotePlus", Program.createPackage("7").getName());
            Assert.IsNotType<MYOBLiveLocalPackage>(Program.createPackage("MYOBLive"));
            Assert.IsType<MYOBLiveLocalPackage>(Program.createPackage("MYOBLiveLocal"));
            Assert.Null(Program.createPackage("9"));
        }

        [Fact]
        public void CheckListHandsOverToTheMainWindowOnceTheTestsPass()
        {
            CheckListForm checkList = new CheckListForm(null, Program.createPackage("MYOBLive"));
            checkList.Show();

            // Messages are pumped for up to 100 rounds of 50 ms, about five seconds, until a
            // MainWindow opens.
            for (int i = 0; i < 100 && !Application.OpenForms.OfType<MainWindow>().Any(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }

            MainWindow window = Application.OpenForms.OfType<MainWindow>().Single();
            Assert.Equal("MYOB Live", window.Text);
            Assert.False(checkList.Visible);
        }

        [Fact]
        public void SendPushesTheCheckedInvoicesAndKeepsTheOthers()
        {
            string importMaps = MoneyWorksTests.importMaps;
            // An empty map file is enough for the import to be accepted, and the old .imported
            // file is removed so only this test's record is checked.
            File.WriteAllText(Path.Combine(importMaps, "PCSupplierInvoiceNoTax.impo"), "");
            File.Delete(Path.Combine(importMaps, "PCSupplierInvoiceNoTax.imported"));
            File.WriteAllLines(invoicesFile, new[] { PendingInvoice.json("2001", "Acme Parts", "ACME", "5000"), PendingInvoice.json("2002", "Acme Parts", "ACME", "5000") });

            MainWindow window = openMainWindow("2");
            CheckedListBox invoices = control<CheckedListBox>(window, "invoiceList");
            Assert.Equal(2, invoices.Items.Count);
            // Each entry shows invoice number, supplier, amount and description separated by two
            // spaces, and the invoiceCostTotal of 100 shows as 110.
            Assert.StartsWith("INV2001  Acme Parts  110  Front bumper 2001", (string)invoices.Items[0]);
            Assert.Equal("Send to MoneyWorks", control<Button>(window, "sendButton").Text);

            // Only the second invoice is checked, so only INV2002 is sent and dropped from the
            // list and the file, while INV2001 stays.
            invoices.SetItemChecked(1, true);
            control<Button>(window, "sendButton").PerformClick();

            Assert.Single(invoices.Items);
            Assert.StartsWith("INV2001", (string)invoices.Items[0]);
            Assert.Contains("INV2001", File.ReadAllText(invoicesFile));
            Assert.DoesNotContain("INV2002", File.ReadAllText(invoicesFile));
            // The import record is tab-separated, so the invoice number sits between tabs.
            Assert.Contains("\tINV2002\t", File.ReadAllText(Path.Combine(importMaps, "PCSupplierInvoiceNoTax.imported")));
        }

        [Fact]
        public void AssociationSavesTheCompanyAccountAndDepartmentOnTheSuppliersInvoices()
        {
            File.WriteAllLines(invoicesFile, new[] { PendingInvoice.json("3001", "Zenith", "", ""), PendingInvoice.json("3002", "Zenith", "", ""), PendingInvoice.json("3003", "Acme", "ACME", "") });

            MainWindow window = openMainWindow("MYOBLive");
            control<TabControl>(window, "tabs").SelectedIndex = 1;
            ListBox suppliers = control<ListBox>(window, "supplierList");
            // Only Zenith is listed: Acme's invoice already carries a supplier code, and Zenith's
            // two invoices give one entry.
            Assert.Equal(new object[] { "Zenith" }, suppliers.Items.Cast<object>().ToArray());

            suppliers.SelectedIndex = 0;
            ComboBox companies = control<ComboBox>(window, "companyBox");
            companies.SelectedItem = companies.Items.Cast<Company>().First(company => company.getName() == "Zenith Glass");
            // Choosing the company selects Parts Purchases in the account box on its own.
            Assert.Equal("Parts Purchases", ((IxsaDex.Packages.Account)control<ComboBox>(window, "accountBox").SelectedItem).getName());
            ComboBox departments = control<ComboBox>(window, "departmentBox");
            departments.SelectedItem = departments.Items.Cast<Department>().First(department => department.getName() == "Panel");
            control<Button>(window, "saveButton").PerformClick();

            Assert.Empty(suppliers.Items);
            List<Invoice> saved = File.ReadAllLines(invoicesFile).Select(Invoice.getInvoice).ToList();
            string partsPurchases = ((IxsaDex.Packages.Account)control<ComboBox>(window, "accountBox").SelectedItem).getId();
            // Both Zenith invoices take the Zenith Glass supplier code and the account's id, while
            // the Acme invoice keeps its code and empty GL code.
            Assert.Equal(new[] { MyobTests.zenithGlass, MyobTests.zenithGlass, "ACME" }, saved.Select(invoice => invoice.getSupplierAccountCode()));
            Assert.Equal(new[] { partsPurchases, partsPurchases, "" }, saved.Select(invoice => invoice.getGLAccountCode()));
        }

        [Fact]
        public void AutomaticPushSendsEveryAssociatedInvoiceWhenTheWindowOpens()
        {
            Config.set("Application", "automaticPush", true);
            File.WriteAllLines(invoicesFile, new[] { PendingInvoice.json("4001", "Zenith", MyobTests.zenithGlass, MyobTests.partsPurchases), PendingInvoice.json("4002", "Nobody", "", "") });

            MainWindow window = openMainWindow("MYOBLive");

            // Only INV4001 has both a supplier code and a GL account, so it alone is pushed when
            // the window opens, leaving INV4002 in the list and the file.
            Assert.Single(control<CheckedListBox>(window, "invoiceList").Items);
            Assert.Contains("INV4002", File.ReadAllText(invoicesFile));
            // The pushed invoice is the single bill in the company file, with its invoice number
            // as SupplierInvoiceNumber.
            MiscellaneousBill[] bills = new JavaScriptSerializer().Deserialize<MiscellaneousBill[]>(File.ReadAllText(Path.Combine(companyFile, "MiscellaneousBill.json")));
            Assert.Equal("INV4001", bills.Single().SupplierInvoiceNumber);
        }
    }
}
