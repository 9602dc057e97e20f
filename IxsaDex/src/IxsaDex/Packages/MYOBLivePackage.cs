/*
 * Connects the program to the accounting service through its SDK: it signs in, reads reference
 * data from a company file and posts invoices as miscellaneous bills. Every service call goes
 * through openCompanyFile, which first runs openConnection. The API configuration, OAuth key store
 * and company file credentials are therefore created once and shared by all services. Construction
 * already needs a live connection, because it loads tax codes and categories into dictionaries
 * that push and pullDepartments read later. All list loads page the same way: one small request
 * for the total count, then pages of 400.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyriRel;
using MYOB.AccountRight.SDK;
using MYOB.AccountRight.SDK.Contracts;
using MYOB.AccountRight.SDK.Contracts.Version2;
using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;
using MYOB.AccountRight.SDK.Contracts.Version2.Contact;
using MYOB.AccountRight.SDK.Contracts.Version2.Purchase;
using MYOB.AccountRight.SDK.Contracts.Version2.Sale;
using MYOB.AccountRight.SDK.Services;
using MYOB.AccountRight.SDK.Services.Contact;
using MYOB.AccountRight.SDK.Services.GeneralLedger;
using MYOB.AccountRight.SDK.Services.Purchase;

namespace IxsaDex.Packages {
	class MYOBLivePackage : BasePackage, IPackage {
		public const string id = "MYOBLive";

		protected string MYOBLiveKey = "YOUR_MYOB_API_KEY";
		protected string MYOBLiveSecret = "YOUR_MYOB_API_SECRET";
		protected int companyFileIndex = 0;
		protected string companyFileUsername = "Sample User";
		protected string companyFilePassword = "YOUR_COMPANY_FILE_PASSWORD";
		protected IApiConfiguration apiConfig = null;
		protected IOAuthKeyService apiKeystore = null;
		protected ICompanyFileCredentials apiCompanyFileCredentials = null;

        /// <summary>
        /// Maps tax code to UID. It is filled by setupTaxCodes, and push looks up the GST entry
        /// here.
        /// </summary>
        protected Dictionary<string, Guid> taxCodes = new Dictionary<string, Guid>();
        /// <summary>
        /// Maps category name to UID. It is filled by setupCategories, read by push for the
        /// configured category and listed by pullDepartments.
        /// </summary>
        protected Dictionary<string, Guid> categories = new Dictionary<string, Guid>();

		public MYOBLivePackage(): base() {
            showGLCodes = true;
            showInvoicesTab = true;
            shortName = "MYOB Live";
            name = "MYOB Live";
            // Each field's initial value is passed as the default for its setting. These must be
            // read before the loads below, since those open the company file with this username
            // and password.
            companyFileIndex = Config.get("MyobLive", "companyFileIndex", companyFileIndex);
			companyFileUsername = Config.get("MyobLive", "companyFileUsername", companyFileUsername);
			companyFilePassword = Config.get("MyobLive", "companyFilePassword", companyFilePassword);

            // Both loads open the connection, so creating the package triggers the OAuth sign-in.
            setupTaxCodes();
            setupCategories();
		}

        protected void setupTaxCodes() {
            taxCodes = new Dictionary<string, Guid>();
            var companyFile = openCompanyFile(companyFileIndex);
            TaxCodeService service = new TaxCodeService(apiConfig, null, apiKeystore);
            // With these arguments the filter is "$top=1". One item is enough, since only the
            // collection's Count is used, to size the pages.
            string filter = string.Format("$top={1}", 0, 1);
            PagedCollection<TaxCode> collection = service.GetRange(companyFile, filter, apiCompanyFileCredentials);
            int perPage = 400;
            // For example, 950 codes give 950/400 = 2.375, rounded up to 3 pages, fetched with
            // $skip of 0, 400 and 800.
            int pages = (int)Math.Ceiling((float)collection.Count / perPage);
            for (int page = 0; page < pages; page++) {
                filter = string.Format("$skip={0}&$top={1}", page * perPage, perPage);
                collection = service.GetRange(companyFile, filter, apiCompanyFileCredentials);
                for (int i=0; i<collection.Items.Length; i++) { 
                    TaxCode taxCode = collection.Items[i];
                    // Add throws ArgumentException on a repeated code, which would abort
                    // construction.
                    taxCodes.Add(taxCode.Code, taxCode.UID);
                }
            }
        }

        protected void setupCategories() {
            categories = new Dictionary<string, Guid>();
            var companyFile = openCompanyFile(companyFileIndex);
            CategoryService service = new CategoryService(apiConfig, null, apiKeystore);
            string filter = string.Format("$top={1}", 0, 1);
            PagedCollection<Category> collection = service.GetRange(companyFile, filter, apiCompanyFileCredentials);
            int perPage = 400;
            // The count comes from the unfiltered query while the pages ask only for active
            // categories, so the last pages can hold fewer items or none. The inner loop copes
            // because it walks Items.Length.
            int pages = (int)Math.Ceiling((float)collection.Count / perPage);
            for (int page = 0; page < pages; page++) {
                filter = string.Format("$skip={0}&$top={1}&$filter=IsActive eq true&$orderby=Name asc", page * perPage, perPage);
                collection = service.GetRange(companyFile, filter, apiCompanyFileCredentials);
                for (int i = 0; i < collection.Items.Length; i++) {
                    Category category = collection.Items[i];
                    // Keyed by name, so two active categories with the same name make Add throw.
                    categories.Add(category.Name, category.UID);
                }
            }
        }

		public bool hasSendAccounts() {
			return true;
		}

		public bool hasChecks() {
			return false;
		}

		public void startTests() {
		}

		/// <summary>
		/// Builds one bill line and one bill from the invoice and inserts it. It returns true only
		/// when Insert does not throw. Parse, lookup and service errors all reach the caller as
		/// exceptions.
		/// </summary>
		public bool push(Invoice invoice) {
			CompanyFile companyFile = openCompanyFile(companyFileIndex);

            // line items (should just be 1 from what I can tell)
            List<MiscellaneousBillLine> lines = new List<MiscellaneousBillLine>();
            TaxCodeLink taxCodeLink = new TaxCodeLink();
            // Throws KeyNotFoundException if the company file has no GST code. The same link is
            // reused for freight below.
            taxCodeLink.UID = taxCodes["GST"];
            MiscellaneousBillLine line = new MiscellaneousBillLine();
            AccountLink account = new AccountLink();
            // The GL account code must be an account UID string, like those pullAccounts returns;
            // anything else makes the Guid constructor throw FormatException.
            account.UID = new Guid(invoice.getGLAccountCode());
            line.Account = account;
            line.Description = getInvoiceDescription(invoice);
            line.Job = null;
            line.TaxCode = taxCodeLink;
            // decimal.Parse uses the current culture, and Math.Round rounds half to even, so 2.345
            // becomes 2.34 and 2.355 becomes 2.36.
            line.Total = Math.Round(decimal.Parse(invoice.getTotalValue()), 2);
            line.Type = InvoiceLineType.Transaction;
            lines.Add(line);

            // misc bill
            MiscellaneousBill miscBill = new MiscellaneousBill();
            miscBill.AppliedToDate = 0;
            miscBill.BalanceDueAmount = 0;
            miscBill.BillDeliveryStatus = DocumentAction.Nothing;
            miscBill.BillType = BillType.ItemsAndServices;
            CategoryLink categoryLink = new CategoryLink();
            string categoryCode = Config.get("MyobLive", "category", "");
            // With no category configured, the link keeps its default UID. A name not among the
            // active categories loaded at construction throws KeyNotFoundException.
            if (categoryCode != "") categoryLink.UID = categories[categoryCode];
            miscBill.Category = categoryLink;
            miscBill.Comment = "TEST";
            // Parsed with the current culture; text it cannot read throws FormatException.
            miscBill.Date = DateTime.Parse(invoice["purchaseOrderDate"]);
            miscBill.Freight = 0;
            miscBill.FreightTaxCode = taxCodeLink;
            miscBill.IsReportable = true;
            // The line total and TotalAmount carry the same tax-inclusive figure, with the tax
            // given separately in TotalTax.
            miscBill.IsTaxInclusive = true;
            miscBill.JournalMemo = "";
            miscBill.Lines = lines.ToArray();
            string miscBillNumber = invoice.getPurchaserOrderNr();
            // The number is cut to its first 8 characters, so ABCDEFGHIJ is sent as ABCDEFGH.
            // Orders sharing those 8 characters get the same bill number.
            if (miscBillNumber.Length > 8) {
                miscBillNumber = miscBillNumber.Substring(0, 8);
            }
            miscBill.Number = miscBillNumber;
            miscBill.Order = null;
            miscBill.PromisedDate = null;
            miscBill.RowVersion = "";
            miscBill.ShippingMethod = "";
            miscBill.ShipToAddress = "";
            miscBill.Status = PurchaseStatus.Open;
            // Subtotal comes from the invoice cost total, a different figure from the total value
            // used for the line and TotalAmount.
            miscBill.Subtotal = Math.Round(decimal.Parse(invoice.getInvoiceCostTotal()), 2);
            SupplierLink supplierLink = new SupplierLink();
            // Must be a supplier UID string, as pullCompanies stores in each Company.
            supplierLink.UID = new Guid(invoice.getSupplierAccountCode());
            miscBill.Supplier = supplierLink;
            miscBill.SupplierInvoiceNumber = invoice.getSupplierInvoiceNr();
            InvoiceTerms terms = new InvoiceTerms();
            terms.BalanceDueDate = 0;
            terms.Discount = 0;
            terms.DiscountDate = 0;
            terms.DiscountExpiryDate = null;
            terms.DiscountForEarlyPayment = 0;
            terms.DueDate = null;
            terms.FinanceCharge = 0;
            terms.MonthlyChargeForLatePayment = 0;
            terms.PaymentIsDue = TermsPaymentType.InAGivenNumberOfDays;
            miscBill.Terms = terms;
            miscBill.TotalAmount = Math.Round(decimal.Parse(invoice.getTotalValue()), 2);
            miscBill.TotalTax = Math.Round(decimal.Parse(invoice.getTaxValue()), 2);
            // Validation errors from the service are passed on to the caller with their type
            // unchanged.
            try {
                MiscellaneousBillService miscBillService = new MiscellaneousBillService(apiConfig, null, apiKeystore);
                miscBillService.Insert(companyFile, miscBill, apiCompanyFileCredentials);
            } catch (ApiValidationException e) {
                throw e;
            }
			return true;
		}

		protected void openConnection() {
			// After the first call both fields are set, so later calls return at once and every
			// service shares one sign-in.
			if (apiConfig != null || apiKeystore != null) return;
			apiConfig = new ApiConfiguration(
				MYOBLiveKey,
				MYOBLiveSecret,
				"http://desktop",
				"https://api.myob.com/accountright",
				true
			);
			OAuthService oauthService = new OAuthService(apiConfig, null);
			// GetAuthorizationCode obtains a code through an interactive login, and GetTokens
			// exchanges it for tokens. The key store then supplies them to each service built with
			// it.
			var tokens = oauthService.GetTokens(OAuthLogin.GetAuthorizationCode(apiConfig));
			apiKeystore = new SimpleOAuthKeyService();
			apiKeystore.OAuthResponse = tokens;
		}

		/// <summary>
		/// Callers pass the companyFileIndex setting. An index past the end of the returned files
		/// throws IndexOutOfRangeException. The file list is fetched again on every call.
		/// </summary>
		protected CompanyFile openCompanyFile(int companyFileIndex) {
			openConnection();
			// Built once from the configured username and password and reused for all later
			// requests.
			if (apiCompanyFileCredentials == null) {
				apiCompanyFileCredentials = new CompanyFileCredentials(
					companyFileUsername,
					companyFilePassword
				);
			}
			CompanyFileService service = new CompanyFileService(apiConfig, null, apiKeystore);
			CompanyFile[] companyFiles = service.GetRange();
			return companyFiles[companyFileIndex];
		}

		/// <summary>
		/// Lists active suppliers as Company objects, ordered by company name across the pages
		/// fetched.
		/// </summary>
		public List<Company> pullCompanies(bool filtered) {
			List<Company> companies = new List<Company>();

			var companyFile = openCompanyFile(companyFileIndex);
			SupplierService supplierService = new SupplierService(apiConfig, null, apiKeystore);
			string filter = string.Format("$top={1}", 0, 1);
			PagedCollection<Supplier> collection = supplierService.GetRange(companyFile, filter, apiCompanyFileCredentials);
			int perPage = 400;
            int pages = (int)Math.Ceiling((float)collection.Count / perPage);
			for (int page = 0; page < pages; page++) {
				filter = string.Format("$skip={0}&$top={1}&$filter=IsActive eq true&$orderby=CompanyName asc", page * perPage, perPage);
				collection = supplierService.GetRange(companyFile, filter, apiCompanyFileCredentials);
				for (int i=0; i<collection.Items.Length; i++) {
					Supplier supplier = collection.Items[i];
					string name = supplier.CompanyName;
					// Suppliers without a company name fall back to first and last name joined by
					// a space.
					if (name == null || name.Trim()=="") {
						name = supplier.FirstName + " " + supplier.LastName;
					}
					string uid = supplier.UID.ToString();
					// Stays empty when the supplier has no buying details or no default expense
					// account.
					string accountUid = "";
					if (supplier.BuyingDetails != null && supplier.BuyingDetails.ExpenseAccount != null) {
						accountUid = supplier.BuyingDetails.ExpenseAccount.UID.ToString();
					}
					Company company = new Company(name, uid, "", accountUid);
					companies.Add(company);
				}
			}

			return companies;
		}

		/// <summary>
		/// Lists active ledger accounts as the program's own Account type, built from each UID
		/// string and name. The SDK type is written out in full to tell the two types apart.
		/// </summary>
		public List<Account> pullAccounts(bool filtered) {
			List<Account> accounts = new List<Account>();

			var companyFile = openCompanyFile(companyFileIndex);
			AccountService service = new AccountService(apiConfig, null, apiKeystore);
			string filter = string.Format("$top={1}", 0, 1);
			PagedCollection<MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger.Account> collection = service.GetRange(companyFile, filter, apiCompanyFileCredentials);
			int perPage = 400;
			int pages = (int)Math.Ceiling((float)collection.Count / perPage);
			for (int page = 0; page < pages; page++) {
				filter = string.Format("$skip={0}&$top={1}&$filter=IsActive eq true&$orderby=Name asc", page * perPage, perPage);
				collection = service.GetRange(companyFile, filter, apiCompanyFileCredentials);
				for (int i = 0; i < collection.Items.Length; i++) {
					MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger.Account account = collection.Items[i];
				    string uid = account.UID.ToString();
					string name = account.Name;
					Account act = new Account(uid, name);
					accounts.Add(act);
				}
			}

			return accounts;
		}

		/// <summary>
		/// Built from the categories loaded at construction, without a new query, so categories
		/// added since then do not appear. Each becomes a Department holding the name and the UID
		/// string.
		/// </summary>
		public List<Department> pullDepartments(bool filtered) {
            List<Department> departments = new List<Department>();
            List<string> keys = categories.Keys.ToList();
            foreach (string key in keys) {
                Department department = new Department(key, categories[key].ToString());
                departments.Add(department);
            }
			return departments;
		}
	}
}
