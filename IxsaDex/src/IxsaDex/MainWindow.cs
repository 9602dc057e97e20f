/*
 * The main window: the invoices waiting to be sent to the package, kept one JSON line each in
 * <program>.invoices, and the association of their suppliers with the package's companies,
 * accounts and departments. Checked invoices go to the package with the Send button; with
 * Application.automaticPush every associated invoice goes when the window opens and after each
 * Save. A timer reads the pipe as the check list does. Closing this window ends the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxsaDex.Packages;
using SyriRel;

namespace IxsaDex
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Null when no pipe file was given; pipeChecker_Tick then does nothing.
        /// </summary>
        private String communicationFilename = null;
        private IPackage package = null;
        /// <summary>
        /// Kept in the same order as the rows of invoiceList, because sendButton_Click maps checked
        /// row indices straight to positions in this list.
        /// </summary>
        private List<Invoice> invoices = new List<Invoice>();

        public MainWindow(String communicationFilename, IPackage package)
        {
            InitializeComponent();
            this.communicationFilename = communicationFilename;
            this.package = package;

            Text = package.getName();
            sendButton.Text = "Send to " + package.getName();
            // Each "{package}" in the package's tab text is replaced by the package's name before
            // it is shown.
            invoicesBrowser.DocumentText = package.getInvoiceTabText().Replace("{package}", package.getName());
            associationBrowser.DocumentText = package.getAssociationTabText().Replace("{package}", package.getName());
            if (!package.hasInvoices()) tabs.TabPages.Remove(invoicesTab);
            accountBox.Enabled = package.hasGLCodes();

            // Loaded here so the list is ready before MainWindow_Load runs the automatic push.
            loadInvoices();
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
            if (Config.get("Application", "automaticPush", false)) pushAutomatically();
            // The pipe is only polled once any automatic push has finished.
            pipeChecker.Enabled = true;
        }

        /// <summary>
        /// The pending invoices lie beside the program, one invoice a line.
        /// </summary>
        private String invoicesFilename()
        {
            return Config.getFileNameWithoutExtension() + ".invoices";
        }

        private void loadInvoices()
        {
            // A missing file gives an empty list, and blank lines are skipped.
            invoices = new List<Invoice>();
            if (File.Exists(invoicesFilename()))
            {
                foreach (String line in File.ReadAllLines(invoicesFilename()))
                {
                    if (line.Trim() != "") invoices.Add(Invoice.getInvoice(line));
                }
            }
            showInvoices();
        }

        private void saveInvoices()
        {
            // Rewrites the whole file from the current list, so invoices removed by push are gone
            // from it.
            File.WriteAllLines(invoicesFilename(), invoices.Select(invoice => invoice.getJSON()).ToArray());
            showInvoices();
        }

        private void showInvoices()
        {
            invoiceList.Items.Clear();
            foreach (Invoice invoice in invoices)
            {
                invoiceList.Items.Add(invoice.getSupplierInvoiceNr() + "  " + invoice.getSupplierAccountName() + "  " +
                    invoice.getTotalValue() + "  " + package.getInvoiceDescription(invoice));
            }

            // The selection is kept across the refresh and restored if that supplier is still
            // listed.
            Object selected = supplierList.SelectedItem;
            supplierList.Items.Clear();
            // Only suppliers of invoices with no supplier account code are listed, once per name;
            // with two unassociated "Acme" invoices and one associated "Bolt" invoice the list
            // shows just "Acme".
            supplierList.Items.AddRange(invoices.Where(invoice => invoice.getSupplierAccountCode() == "")
                .Select(invoice => invoice.getSupplierAccountName()).Distinct().ToArray<Object>());
            if (selected != null && supplierList.Items.Contains(selected)) supplierList.SelectedItem = selected;
        }

        /// <summary>
        /// Sends each invoice to the package. One that is taken leaves the list; one that fails
        /// stays, and its error is logged and shown.
        /// </summary>
        private void push(List<Invoice> sending)
        {
            foreach (Invoice invoice in sending)
            {
                try
                {
                    // A push that returns false keeps the invoice without any message.
                    if (package.push(invoice)) invoices.Remove(invoice);
                }
                catch (Exception ex)
                {
                    Debug.writeLine("Failed sending invoice '" + invoice.getSupplierInvoiceNr() + "' to " + package.getName(), ErrorLevel.Error, ex);
                    MessageBox.Show("Invoice '" + invoice.getSupplierInvoiceNr() + "' could not be sent to " + package.getName() + ": " + ex.Message);
                }
            }
            // Saved once after every attempt, including failed ones, so the file matches what is
            // left.
            saveInvoices();
        }

        private void pushAutomatically()
        {
            // Only invoices already given a supplier account code, which saveButton_Click sets,
            // are sent.
            push(invoices.Where(invoice => invoice.getSupplierAccountCode() != "").ToList());
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            // Checked rows 0 and 2 send invoices[0] and invoices[2]; the indices are resolved into
            // a new list before push removes anything, so removal cannot shift them.
            push(invoiceList.CheckedIndices.Cast<int>().Select(index => invoices[index]).ToList());
        }

        private void supplierList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The boxes are filled from the package only on the first supplier selection; later
            // selections reuse them.
            if (supplierList.SelectedItem == null || companyBox.Items.Count > 0) return;

            companyBox.Items.AddRange(package.pullCompanies(true).ToArray<Object>());
            // The account box is only filled when the package has general ledger codes, matching
            // its Enabled state.
            if (package.hasGLCodes()) accountBox.Items.AddRange(package.pullAccounts(true).ToArray<Object>());
            departmentBox.Items.AddRange(package.pullDepartments(true).ToArray<Object>());
        }

        /// <summary>
        /// A company with a default account presets the account.
        /// </summary>
        private void companyBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Company company = companyBox.SelectedItem as Company;
            if (company == null || company.getDefaultAccount() == "") return;

            foreach (Account account in accountBox.Items)
            {
                // If no account's id matches the default, the current selection is left unchanged.
                if (account.getId() == company.getDefaultAccount()) accountBox.SelectedItem = account;
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            String supplier = supplierList.SelectedItem as String;
            Company company = companyBox.SelectedItem as Company;
            // A supplier and a company are required; account and department are optional and
            // stored as empty strings when not chosen.
            if (supplier == null || company == null) return;

            Account account = accountBox.SelectedItem as Account;
            Department department = departmentBox.SelectedItem as Department;
            // Every invoice with that supplier name gets the same codes, including any already
            // associated.
            foreach (Invoice invoice in invoices.Where(invoice => invoice.getSupplierAccountName() == supplier))
            {
                invoice.setSupplierAccountCode(company.getId());
                invoice.setGLAccountCode(account != null ? account.getId() : "");
                invoice.setDepartment(department != null ? department.getCode() : "");
            }
            saveInvoices();

            if (Config.get("Application", "automaticPush", false)) pushAutomatically();
        }

        private void pipeChecker_Tick(object sender, EventArgs e)
        {
            if (communicationFilename == null) return;

            // The pipe file is opened anew on each one-second tick; any line other than "kill" is
            // ignored.
            String line = new Pipe(communicationFilename).read();
            if (line == "kill")
            {
                Debug.writeLine("Received Kill command.", ErrorLevel.Warning);
                Application.Exit();
            }
        }

        private void MainWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the window ends the whole program.
            Application.Exit();
        }
    }
}
