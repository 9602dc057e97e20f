/*
 * Connects to an AccountRight API server on the same machine. It reads the company file's
 * suppliers, accounts and categories as the program's Company, Account and Department objects, and
 * posts invoices as miscellaneous bills. The constructor reads settings and at once fills the
 * tax-code and category caches from the server, so the server must be reachable to build the
 * package. Every read or write first calls openCompanyFile, which creates the shared configuration
 * and credentials once and then finds the configured company file. Each list is fetched by
 * requesting one record to learn the total count, then reading pages of 400.
 */
namespace IxsaDex.Packages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SyriRel;
    using MYOB.AccountRight.SDK;
    using MYOB.AccountRight.SDK.Contracts;
    using MYOB.AccountRight.SDK.Contracts.Version2;
    using MYOB.AccountRight.SDK.Contracts.Version2.Contact;
    using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;
    using MYOB.AccountRight.SDK.Contracts.Version2.Purchase;
    using MYOB.AccountRight.SDK.Contracts.Version2.Sale;
    using MYOB.AccountRight.SDK.Services;
    using MYOB.AccountRight.SDK.Services.Contact;
    using MYOB.AccountRight.SDK.Services.GeneralLedger;
    using MYOB.AccountRight.SDK.Services.Purchase;
    using MYOB.AccountRight.SDK.Services.Sale;

    class MYOBLiveLocalPackage : BasePackage, IPackage
    {
        public const String id = "MYOBLiveLocal";

        /// <summary>
        /// Used once, by openConnection, to build apiConfig.
        /// </summary>
        protected String apiURL = "http://localhost:8080/accountright";
        protected int companyFileIndex = 0;
        protected String companyFileUsername = "Sam Example";
        protected String companyFilePassword = "YOUR_COMPANY_FILE_PASSWORD";

        /// <summary>
        /// Stays null until openConnection runs; every service object is built from it.
        /// </summary>
        protected IApiConfiguration apiConfig = null;
        /// <summary>
        /// Created on first use in openCompanyFile and reused for every later call.
        /// </summary>
        protected ICompanyFileCredentials apiCompanyFileCredentials = null;

        /// <summary>
        /// Maps each tax code's Code to its UID. push looks up the "GST" entry.
        /// </summary>
        protected Dictionary<String, Guid> taxCodes = new Dictionary<string, Guid>();
        /// <summary>
        /// Maps each active category's Name to its UID. push resolves the configured category
        /// through it, and pullDepartments lists it.
        /// </summary>
        protected Dictionary<String, Guid> categories = new Dictionary<string, Guid>();

        public MYOBLiveLocalPackage() : base()
        {
            base.showGLCodes = true;
            base.showInvoicesTab = true;
            base.shortName = "MYOB Live";
            base.name = "MYOB Live";

            // Each setting is read from the MyobLiveLocal section, with the field's initial value
            // passed as the third argument.
            companyFileIndex = Config.get("MyobLiveLocal", "companyFileIndex", companyFileIndex);
            companyFileUsername = Config.get("MyobLiveLocal", "companyFileUsername", companyFileUsername);
            companyFilePassword = Config.get("MyobLiveLocal", "companyFilePassword", companyFilePassword);
            
            //now load the tax codes and cache them
            setupTaxCodes();

            //now load the categories and cache them
            setupCategories();
        }

        /// <summary>
        /// Rebuilds the tax-code map from the server. It reads one record to learn the total count,
        /// then pages through every tax code.
        /// </summary>
        protected void setupTaxCodes()
        {
            //Reset the map
            taxCodes = new Dictionary<string, Guid>();

            //You need to get a connection before the settings are good.
            CompanyFile apiCompanyFile = openCompanyFile();

            TaxCodeService apiService = new TaxCodeService(apiConfig);

            //Fetch a single item to get the total count
            string filter = string.Format("$top={1}", 0, 1);
            // The format string uses only index 1, so the filter is "$top=1". This call is made
            // only to read Count.
            PagedCollection<TaxCode> collection = apiService.GetRange(apiCompanyFile,     filter, apiCredentials: this.apiCompanyFileCredentials);

            //now loop get all values
            int pageSize = 400;
            // Gives the number of pages rounded up: for example, 950 codes / 400 = 2.375, which
            // becomes 3 pages starting at 0, 400 and 800. A count of 0 gives no pages and an empty
            // map.
            int pages = (int)Math.Ceiling((float)collection.Count.Value / pageSize);
            for (int i = 0; i < pages; i++)
            {
                filter = string.Format("$skip={0}&$top={1}", i * pageSize, pageSize);

                collection = apiService.GetRange(apiCompanyFile, filter, apiCredentials: this.apiCompanyFileCredentials);
                foreach (var taxcode in collection.Items)
                {
                    // Dictionary.Add throws on a repeated key. A duplicate code would therefore
                    // escape the constructor.
                    taxCodes.Add(taxcode.Code, taxcode.UID);
                }
            }
        }

        /// <summary>
        /// Builds the same kind of map for categories, but only active ones, in name order. It
        /// returns with an empty map when the server gives no count.
        /// </summary>
        protected void setupCategories()
        {
            //Reset the map
            categories = new Dictionary<string, Guid>();

            //You need to get a connection before the settings are good.
            CompanyFile apiCompanyFile = openCompanyFile();

            CategoryService apiService = new CategoryService(this.apiConfig);

            //Fetch a single item to get the total count
            string filter = string.Format("$top={1}", 0, 1);
            PagedCollection<MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger.Category> collection = apiService.GetRange(apiCompanyFile, filter, apiCredentials: this.apiCompanyFileCredentials);
            // With no usable count the page math can't run, so the map stays empty.
            if (collection == null || !collection.Count.HasValue)
            {
                return;
            }

            //now loop get all values
            int pageSize = 400;
            int pages = (int)Math.Ceiling((float)collection.Count.Value / pageSize);
            for (int i = 0; i < pages; i++)
            {
                filter = string.Format("$skip={0}&$top={1}&$filter=IsActive eq true&$orderby=Name asc", i * pageSize, pageSize);

                collection = apiService.GetRange(apiCompanyFile, filter, apiCredentials: this.apiCompanyFileCredentials);
                foreach (var category in collection.Items)
                {
                    // Keyed by Name, so two active categories with the same name make Add throw.
                    categories.Add(category.Name, category.UID);
                }
            }
        }

        public bool hasSendAccounts()
        {
            return true;
        }

        public bool hasChecks()
        {
            return false;
        }

        public void startTests()
        {
            //does nothing
        }

        /// <summary>
        /// Turns one invoice into a single-line, tax-inclusive miscellaneous bill and inserts it.
        /// It returns true once the insert succeeds; any failure surfaces as an exception instead
        /// of false.
        /// </summary>
        public bool push(Invoice invoice)
        {
            //You need to get a connection before the settings are good.
            CompanyFile apiCompanyFile = openCompanyFile();

            //setup the line itmes
            List<MiscellaneousBillLine> lineitems = new List<MiscellaneousBillLine>();

            TaxCodeLink taxLink = new TaxCodeLink();
            // Throws KeyNotFoundException if the company file has no tax code "GST". The same link
            // is also used for freight.
            taxLink.UID = taxCodes["GST"];

            MiscellaneousBillLine itemLine = new MiscellaneousBillLine();
            AccountLink itemAccountLink = new AccountLink();
            // The GL code must be GUID text, the same form that pullAccounts gives as an account
            // id; other text makes the Guid constructor throw.
            itemAccountLink.UID = new Guid(invoice.getGLAccountCode());
            itemLine.Account = itemAccountLink;
            itemLine.Description = getInvoiceDescription(invoice);
            itemLine.Job = null;
            itemLine.TaxCode = taxLink;
            // Decimal.Parse uses the current culture. Math.Round on a decimal rounds half to even,
            // so "12.345" becomes 12.34 and "12.355" becomes 12.36.
            itemLine.Total = Math.Round(Decimal.Parse(invoice.getTotalValue()),2);
            itemLine.Type = InvoiceLineType.Transaction;
            lineitems.Add( itemLine );

            //Setup the MiscellaneousBill object
            MiscellaneousBill newbill = new MiscellaneousBill();
            newbill.AppliedToDate = 0;
            newbill.BalanceDueAmount = 0;
            newbill.BillDeliveryStatus = DocumentAction.Nothing;
            newbill.BillType = BillType.Service;
            CategoryLink categoryLink = null;
            // An empty setting leaves the bill without a category. Any other value must match an
            // active category name exactly, or the lookup below throws.
            String category = Config.get("MyobLiveLocal", "category", "");
            if (category != "")
            {
                categoryLink = new CategoryLink();
                categoryLink.UID = categories[category];
            }
            newbill.Category = categoryLink;
            newbill.Comment = "TEST";
            // Uses the invoice's indexer. DateTime.Parse follows the current culture and throws if
            // the text is not a date.
            newbill.Date = DateTime.Parse(invoice["purchaseOrderDate"]);
            newbill.Freight = 0;
            newbill.FreightTaxCode = taxLink;
            newbill.IsReportable = true;
            // Tax-inclusive, matching the line Total and TotalAmount, which both come from
            // getTotalValue.
            newbill.IsTaxInclusive = true;
            newbill.JournalMemo = ""; //Not in our XML
            newbill.Lines = lineitems.ToArray();
            String billNumber = invoice.getPurchaserOrderNr();
            // Longer numbers are cut to their first 8 characters; for example, "PO12345678"
            // becomes "PO123456".
            if (billNumber.Length > 8)
            {
                billNumber = billNumber.Substring(0, 8);
            }
            newbill.Number = billNumber;
            newbill.Order = null; //Not in our XML
            newbill.PromisedDate = null;  //Not in our XML
            newbill.RowVersion = ""; //Not in our XML
            newbill.ShippingMethod = "";  //Not in our XML
            newbill.ShipToAddress = ""; //Not in our XML
            newbill.Status = PurchaseStatus.Open;
            newbill.Subtotal = Math.Round(Decimal.Parse(invoice.getInvoiceCostTotal()),2);  
            SupplierLink supplier = new SupplierLink();
            // Must be a supplier's UID text, the id that pullCompanies assigns to each Company.
            supplier.UID = new Guid(invoice.getSupplierAccountCode());
            newbill.Supplier = supplier;
            newbill.SupplierInvoiceNumber = invoice.getSupplierInvoiceNr();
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
            newbill.Terms = terms;
            newbill.TotalAmount = Math.Round(Decimal.Parse(invoice.getTotalValue()),2);
            newbill.TotalTax = Math.Round(Decimal.Parse(invoice.getTaxValue()),2);
                
            try
            {
                // Insert the bill record into the database
                MiscellaneousBillService billService = new MiscellaneousBillService(this.apiConfig);
                // Errors from the server, including validation errors, propagate to the caller, so
                // the final return is reached only after a successful insert.
                billService.Insert(apiCompanyFile, newbill, this.apiCompanyFileCredentials);
            }
            catch (ApiValidationException apie)
            {
                throw apie;
            }

            return true;
        }

        /// <summary>
        /// Runs once per package, because later calls return early while apiConfig is set.
        /// </summary>
        protected void openConnection()
        {
            //We only open this once so return if it is valid
            if (apiConfig != null) return;

            // When connecting to a server hosted on the same machine as the 
            // client application, we can connection to 'localhost', or the 
            // hostname. If the server is running on a different machine, you 
            // can specify the IP address of that server here instead.
            apiConfig = new ApiConfiguration(apiURL);
        }
        
        /// <summary>
        /// Chooses the company file for every operation. It asks the server for the full file list
        /// on each call. An empty companyFileId setting picks the file at companyFileIndex; otherwise
        /// the file whose Id text equals the setting is used.
        /// </summary>
        protected MYOB.AccountRight.SDK.Contracts.CompanyFile openCompanyFile()
        {
            openConnection();
            
            // If all the calls in your service are going to be authenticated 
            // with the same username and password, create one instance of the 
            // CompanyFileCredentials class for convenience.
            if (apiCompanyFileCredentials == null)
            {
                apiCompanyFileCredentials = new CompanyFileCredentials(companyFileUsername, companyFilePassword);
            }
            
            // Get all the company files available on the server.
            var apiService = new CompanyFileService(this.apiConfig);
            // The file list is requested without the company file credentials, which are only
            // passed to the record services.
            CompanyFile[] companyFiles = apiService.GetRange();
        
            String companyFileId = Config.get("MyobLiveLocal", "companyFileId", "");
            if (companyFileId == "") 
            {
                // An index past the files the server lists throws.
                return companyFiles[companyFileIndex];
            }
            else 
            {
                //Find the specified file
                foreach (CompanyFile companyFile in companyFiles)
                {
                    // This is an exact string match against Guid.ToString(), so the setting must
                    // use the lowercase, hyphenated form.
                    if (companyFile.Id.ToString() == companyFileId) return companyFile;
                }
            }

            // No matching id gives null, which callers pass straight on to their service calls.
            return null;
        }

        /// <summary>
        /// Reads active suppliers page by page, in company-name order. Each one becomes a Company
        /// whose id is the supplier UID text.
        /// </summary>
        public List<Company> pullCompanies(Boolean filtered)
        {
            List<Company> companies = new List<Company>();

            //Open our Connection
            CompanyFile apiCompanyFile = openCompanyFile();
            
            SupplierService apiService = new SupplierService(this.apiConfig);

            // Only fetch 1 item.  We will take the count and then reset the
            // filter to the true count.
            string filter = string.Format("$top={1}", 0, 1);
            PagedCollection<Supplier> collection = apiService.GetRange(apiCompanyFile, filter, apiCredentials: this.apiCompanyFileCredentials);

            //now loop get all values
            int pageSize = 400;
            // The count comes from the unfiltered one-record request, so the page count covers all
            // suppliers while each page asks only for active ones.
            int pages = (int)Math.Ceiling((float)collection.Count.Value / pageSize);
            for (int i = 0; i < pages; i++)
            {
                filter = string.Format("$skip={0}&$top={1}&$filter=IsActive eq true&$orderby=CompanyName asc",
                                        i * pageSize, pageSize);
                
                collection = apiService.GetRange(apiCompanyFile, filter, apiCredentials: this.apiCompanyFileCredentials);

                //Step through the suppliers returned.
                foreach (var supplier in collection.Items)
                {
                    //Create our Company
                    String name = supplier.CompanyName;
                    if (name == null || name.Trim() == "")
                    {
                        // Individuals have no company name, so the name is built from first and
                        // last name; for example, "A" and "B" give "A B". A missing part leaves
                        // only a trailing or leading space.
                        name = supplier.FirstName + " " + supplier.LastName;
                    }
                    String id = supplier.UID.ToString();
                    String group = "";
                    String defaultAccount = "";
                    // Suppliers without buying details or an expense account keep an empty default
                    // account. Otherwise it is account UID text, the same form pullAccounts uses
                    // for ids.
                    if (supplier.BuyingDetails != null && supplier.BuyingDetails.ExpenseAccount != null) 
                    {
                        defaultAccount = supplier.BuyingDetails.ExpenseAccount.UID.ToString();
                    }

                    //Create the company
                    Company company = new Company(name, id, group, defaultAccount);
                    companies.Add(company);
                }
            }

            return companies;
        }

        /// <summary>
        /// Reads active ledger accounts the same way, in name order. Each id is the account UID
        /// text that push later parses back into a Guid.
        /// </summary>
        public List<Account> pullAccounts(Boolean filtered)
        {
            List<Account> accounts = new List<Account>();

            //Open our Connection
            CompanyFile apiCompanyFile = openCompanyFile();
            
            AccountService apiService = new AccountService(this.apiConfig);

            // Only fetch 1 item.  We will take the count and then reset the
            // filter to the true count.
            string filter = string.Format("$top={1}", 0, 1);
            PagedCollection<MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger.Account> collection = apiService.GetRange(apiCompanyFile, filter, apiCredentials: this.apiCompanyFileCredentials);

            //now loop get all values
            int pageSize = 400;
            int pages = (int)Math.Ceiling((float)collection.Count.Value / pageSize);
            for (int i = 0; i < pages; i++)
            {
                filter = string.Format("$skip={0}&$top={1}&$filter=IsActive eq true&$orderby=Name asc",
                                        i * pageSize, pageSize);
                
                collection = apiService.GetRange(apiCompanyFile, filter, apiCredentials: this.apiCompanyFileCredentials);

                //Step through the accounts returned.
                foreach (var account in collection.Items)
                {
                    String id = account.UID.ToString();
                    String name = account.Name;

                    //Create the account
                    Account accountObj = new Account(id, name);
                    accounts.Add(accountObj);
                }
            }

            return accounts;
        }

        /**
         * Returns a list of departments or categories for the purposes of this 
         * system.  Some software may implement this differently than others.
         */
        public List<Department> pullDepartments(Boolean filtered)
        {
            List<Department> departments = new List<Department>();

            //we have created a hashmap of existing departments, so step through these
            List<String> keys = categories.Keys.ToList<String>();
            foreach (String key in keys)
            {
                Department department = new Department(key, categories[key].ToString());
                departments.Add(department);
            }

            return departments;
        }
    }
}
