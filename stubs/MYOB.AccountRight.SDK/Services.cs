// Stand-in for the AccountRight SDK's services and the API server behind them. The server's
// company files are listed in MYOB/companyfiles.json beside the program; each one's records lie in
// MYOB/<company file id>/<record type>.json (TaxCode, Category, Supplier, Account), and the bills
// it is sent are kept in MiscellaneousBill.json there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using MYOB.AccountRight.SDK.Contracts;
using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;
using MYOB.AccountRight.SDK.Contracts.Version2.Contact;
using MYOB.AccountRight.SDK.Contracts.Version2.Purchase;

namespace MYOB.AccountRight.SDK.Services
{
    public class OAuthService
    {
        /// <summary>
        /// The configuration and web request factory are ignored, and no request reaches a server,
        /// in this and the other constructors here.
        /// </summary>
        public OAuthService(IApiConfiguration configuration, object webRequestFactory)
        {
        }

        // exchanges a sign-in code for tokens
        public OAuthTokens GetTokens(string code)
        {
            // The stub hands the code back as the access token without exchanging it, unlike the
            // SDK, which asks the OAuth server for the tokens.
            OAuthTokens tokens = new OAuthTokens();
            tokens.AccessToken = code;
            return tokens;
        }
    }

    public class CompanyFileService
    {
        public CompanyFileService(IApiConfiguration configuration, object webRequestFactory = null, IOAuthKeyService keyService = null)
        {
        }

        public CompanyFile[] GetRange()
        {
            // Company files come from companyfiles.json rather than from the API, and a missing
            // file gives an empty array.
            return Server.read<CompanyFile>(Path.Combine(Server.folder(), "companyfiles.json"));
        }
    }

    // the records of one type in a company file
    public class RecordService<T>
    {
        public RecordService(IApiConfiguration configuration, object webRequestFactory = null, IOAuthKeyService keyService = null)
        {
        }

        // the records that a query string of $filter, $orderby, $skip and $top selects
        public PagedCollection<T> GetRange(CompanyFile companyFile, string queryString, ICompanyFileCredentials apiCredentials)
        {
            IEnumerable<T> records = Server.read<T>(Server.recordFile(companyFile, typeof(T)));
            int skip = 0, top = int.MaxValue;

            Dictionary<string, string> query = queryString.Split('&').Select(part => part.Split(new[] { '=' }, 2)).ToDictionary(part => part[0], part => part[1]);
            if (query.ContainsKey("$filter"))
            {
                string[] filter = query["$filter"].Split(' ');
                // Only one filter of the form field eq value is understood, matched as text
                // ignoring case. Any other OData filter throws here, whereas the SDK would pass it
                // on to the server.
                if (filter.Length != 3 || filter[1] != "eq") throw new ArgumentException("Cannot read the filter '" + query["$filter"] + "'");
                records = records.Where(record => String.Equals(Server.field(record, filter[0]), filter[2], StringComparison.OrdinalIgnoreCase));
            }
            if (query.ContainsKey("$orderby"))
            {
                string[] order = query["$orderby"].Split(' ');
                records = order.Length > 1 && order[1] == "desc"
                    ? records.OrderByDescending(record => Server.field(record, order[0]), StringComparer.OrdinalIgnoreCase)
                    : records.OrderBy(record => Server.field(record, order[0]), StringComparer.OrdinalIgnoreCase);
            }
            if (query.ContainsKey("$skip")) skip = int.Parse(query["$skip"]);
            if (query.ContainsKey("$top")) top = int.Parse(query["$top"]);

            List<T> matched = records.ToList();
            PagedCollection<T> collection = new PagedCollection<T>();
            collection.Count = matched.Count;
            collection.Items = matched.Skip(skip).Take(top).ToArray();
            return collection;
        }
    }

    // the server's files
    static class Server
    {
        public static string folder()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "MYOB");
        }

        public static string recordFile(CompanyFile companyFile, Type type)
        {
            if (companyFile == null) throw new ArgumentNullException("companyFile");
            return Path.Combine(folder(), companyFile.Id.ToString(), type.Name + ".json");
        }

        public static T[] read<T>(string file)
        {
            if (!File.Exists(file)) return new T[0];
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<T[]>(File.ReadAllText(file));
        }

        public static void write<T>(string file, T[] records)
        {
            File.WriteAllText(file, new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(records));
        }

        // a field's value as text, or null
        public static string field(object record, string name)
        {
            PropertyInfo property = record.GetType().GetProperty(name);
            if (property == null) throw new ArgumentException("No field '" + name + "' in " + record.GetType().Name);
            object value = property.GetValue(record, null);
            return value == null ? null : value.ToString();
        }
    }
}

namespace MYOB.AccountRight.SDK.Services.GeneralLedger
{
    public class TaxCodeService : RecordService<TaxCode>
    {
        public TaxCodeService(IApiConfiguration configuration, object webRequestFactory = null, IOAuthKeyService keyService = null) : base(configuration, webRequestFactory, keyService) { }
    }

    public class CategoryService : RecordService<Category>
    {
        public CategoryService(IApiConfiguration configuration, object webRequestFactory = null, IOAuthKeyService keyService = null) : base(configuration, webRequestFactory, keyService) { }
    }

    public class AccountService : RecordService<Account>
    {
        public AccountService(IApiConfiguration configuration, object webRequestFactory = null, IOAuthKeyService keyService = null) : base(configuration, webRequestFactory, keyService) { }
    }
}

namespace MYOB.AccountRight.SDK.Services.Contact
{
    public class SupplierService : RecordService<Supplier>
    {
        public SupplierService(IApiConfiguration configuration, object webRequestFactory = null, IOAuthKeyService keyService = null) : base(configuration, webRequestFactory, keyService) { }
    }
}

namespace MYOB.AccountRight.SDK.Services.Purchase
{
    public class MiscellaneousBillService
    {
        public MiscellaneousBillService(IApiConfiguration configuration, object webRequestFactory = null, IOAuthKeyService keyService = null)
        {
        }

        // keeps the bill in the company file and answers its address
        public string Insert(CompanyFile companyFile, MiscellaneousBill entity, ICompanyFileCredentials credentials)
        {
            if (entity.Supplier == null) throw new ApiValidationException("The bill has no supplier");
            if (entity.Lines == null || entity.Lines.Length == 0) throw new ApiValidationException("The bill has no lines");

            string file = Server.recordFile(companyFile, typeof(MiscellaneousBill));
            // The bill gets a new UID and is appended to MiscellaneousBill.json, and the
            // credentials go unchecked, whereas the SDK posts the bill to the API.
            entity.UID = Guid.NewGuid();
            Server.write(file, Server.read<MiscellaneousBill>(file).Concat(new[] { entity }).ToArray());
            return companyFile.Uri + "/Purchase/Bill/Miscellaneous/" + entity.UID;
        }
    }
}

namespace MYOB.AccountRight.SDK.Services.Sale
{
    // the sale services, of which the packages call none
    static class SaleServices
    {
    }
}
