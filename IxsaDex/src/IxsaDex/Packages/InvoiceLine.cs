/*
 * Holds one invoice line parsed from a "^^"-separated list of key=value fields, as produced by
 * Invoice.getLines splitting its line data. Named getters read fixed keys, and
 * getQuotePlusDetailLine uses the "lineno" value to fetch and cache the matching QuotePlus quote
 * and purchase order detail row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyriRel;
using FennoTro;

namespace IxsaDex.Packages
{
    public class InvoiceLine
    {
        protected Dictionary<string, string> values = new Dictionary<string, string>();
        protected Dictionary<string, string> quotePlusLine = null;

        public InvoiceLine(string data)
        {
            Debug.writeLine("InvoiceLine Data: '"+ data + "'", ErrorLevel.Notice);


            string[] fieldSeparator = { "^^" };
            string[] lineData = data.Split(fieldSeparator, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lineData)
            {
                // Splits on the first '=' only, so values may contain '='; a field without '='
                // gets an empty value. For example "lineno=5^^qty=2" yields lineno "5" and qty
                // "2".
                string[] field = line.Split(new char[] { '=' }, 2);
                // Add throws if the same key appears twice in one line.
                values.Add(field[0], field.Length > 1 ? field[1] : "");
            }
        }

        public string this[string key]
        {
            get { return values[key]; }
        }

        public string getDescription() { return values["descn"]; }
        public string getId() { return values["lineno"]; }
        public string getLineCost() { return values["cost"]; }
        public string getQuantity() { return values["qty"]; }
        /// <summary>
        /// The row is fetched once and cached in quotePlusLine for later calls.
        /// </summary>
        public Dictionary<string, string> getQuotePlusDetailLine()
        {
            if (quotePlusLine == null)
            {
                quotePlusLine = getQuotePlusDetailLine(getId());
                return quotePlusLine;
            }
            else
                return quotePlusLine;
        }

        protected Dictionary<string, string> getQuotePlusDetailLine(string recid)
        {
            string select = @"SELECT 
	qd.""QUOTE#_ADDIT#"",
	q.""JOB#"" as jobNumber,
	q.""QUOTE#"",
	FLOOR((qd.""QUOTE#_ADDIT#"" - q.""QUOTE#"")*100) as ""suppNumber"",
	qd.""DESC"" as description,
	ROUND(qd.""PRT_LIST_RECPTD"",4) as list,
	qd.""ITEM_CODE"" as itemCode,
	qd.""PRT_NUMBER"" as partNumber,
	ROUND(pd.""UNIT_PRICE"",4) as cost,
	pd.QTY as quantity
FROM ""QTEDTL"" qd
INNER JOIN ""QUOTE"" q ON FLOOR(qd.""QUOTE#_ADDIT#"") = q.""QUOTE#""
INNER JOIN ""PODTL"" pd ON pd.""QUOTE#_ADDIT#"" = qd.""QUOTE#_ADDIT#"" AND pd.""ITEM_CODE"" = qd.""ITEM_CODE""
WHERE qd.""recid"" = '{0}';";

        // The line id is matched against the detail record's recid, and only the first returned
        // row is used.
        var res = Database.select("QuotePlus", select, recid);
            return res[0];

        }

    }
}
