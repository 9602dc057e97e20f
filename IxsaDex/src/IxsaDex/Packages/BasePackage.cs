/*
 * Holds the state and behaviour that every package shares. Subclass constructors overwrite the
 * name and flag fields. Test bookkeeping lives in parallel lists of threads, names and status
 * text, plus a success counter that is compared against the thread count. The helpers build an
 * invoice description from a configurable template and return HTML help text for the invoice and
 * association tabs. That HTML is returned with its {package} markers still in place.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;

using SyriRel;

namespace IxsaDex.Packages
{
    abstract class BasePackage
    {
        /// <summary>
        /// Defaults only; each subclass constructor replaces these.
        /// </summary>
        protected string shortName = "";
        protected string name = "";
        protected bool showGLCodes = true;
        protected bool showInvoicesTab = false;

        /// <summary>
        /// threads, testNames and testStatus are handed out by reference through the getters, so
        /// callers share and can change the same lists.
        /// </summary>
        protected List<Thread> threads = new List<Thread>();
        protected List<string> testNames = new List<string>();
        protected List<string> testStatus = new List<string>();
        /// <summary>
        /// Compared with threads.Count in allTestsPassed; nothing in this class increments it.
        /// </summary>
        protected int successCount = 0;

        /// <summary>
        /// A subclass declaring its own const id hides this one, so the value seen depends on the
        /// type name used: BasePackage.id stays "-1".
        /// </summary>
        public const string id = "-1";

        public bool hasGLCodes()
        {
            return showGLCodes;
        }

        public bool hasInvoices()
        {
            return showInvoicesTab;
        }

        public string getShortName()
        {
            return shortName;
        }

        public string getName()
        {
            return name;
        }

        public List<string> getTestStatus()
        {
            return testStatus;
        }

        public List<string> getTestNames()
        {
            return testNames;
        }

        public List<Thread> getTestThreads()
        {
            return threads;
        }

        /// <summary>
        /// Calls Abort only on threads that are still alive; finished threads are skipped.
        /// </summary>
        public void stopTests()
        {
            foreach (Thread thread in threads)
                if (thread.IsAlive)
                    thread.Abort();
        }

        /// <summary>
        /// Uses &gt;= so a package with no threads passes (0 &gt;= 0), and a counter above the
        /// thread count also passes.
        /// </summary>
        public bool allTestsPassed()
        {
            return successCount >= threads.Count;
        }

        /// <summary>
        /// Starts from invoice["lineDescn"]. If the Application/customInvoiceDescription setting is
        /// non-empty, that template replaces the default entirely. Each {marker} in the template is
        /// looked up as an invoice key.
        /// </summary>
        public string getInvoiceDescription(Invoice invoice)
        {
            string description = invoice["lineDescn"];
            string customDescription=Config.get("Application","customInvoiceDescription","");
            if (customDescription != "")
            {
                // \S+? stops at the first closing brace and cannot span whitespace, so "{a b}" is
                // never treated as a marker.
                Regex markerRegex = new Regex(@"{\S+?}", RegexOptions.IgnoreCase);
                MatchCollection matches = markerRegex.Matches(customDescription);
                foreach (Match match in matches)
                {
                    // Example: template "Ref {abc}" with invoice["abc"] = "42" gives marker "abc"
                    // and the description "Ref 42".
                    string marker = match.Value.Replace("{", "").Replace("}", "");
                    string replace = "";
                    try
                    {                        
                        replace = invoice[marker];
                        // Replace swaps every occurrence of this marker at once, so a repeated
                        // marker is already gone when its later matches come round.
                        customDescription = customDescription.Replace(match.Value, replace);
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup leaves that marker's literal text in the template and
                        // only logs a warning; the remaining markers are still processed.
                        Debug.writeLine("Couldnt find marker invoice.'" + marker + "' for customInvoiceDescription", ErrorLevel.Warning, ErrorType.Unknown, ex);
                    }
                }
                // The partly substituted template is used even if some markers failed.
                description = customDescription;
            }
			return description;
        }

        public string getInvoiceTabText()
        {

            string autoPush = "Leave Invoices Pending until checked.";
            // Only this sentence varies; it depends on Application/automaticPush, which defaults
            // to false.
            if (Config.get("Application", "automaticPush", false))
                autoPush = "Automatically Post Invoices to MoneyWorks.";
            string text = @"<html>
<head>
    <style>
        .body
        {
            font-family: verdana;
            font-size: 11px;
            background-color: #d4d0c8;
        }
    </style>
</head>
<body class=body >This utility performs two functions, and are both accessible via the tabs across the top of the screen.<br/>
<br/>
<b>Invoices</b><br/>
<br/>
This section will list all invoices that have been generated from PartsCheck, and have not yet been processed into {package}. There are two options to process the incoming invoices. The first is an automated process, whereby all invoices that have an associated {package} Account will be posted directly into {package}. The second option will hold all invoices in this utility until you have checked the invoice's tick box and clicked on 'Send to {package}'. <br/>
<br/>
Currently, this utility is set to " + autoPush + "<br/>\n<br/>\nAny invoices that have not yet had association setup will remain in this list until the association is performed. You can either go through the association tab to perform this, or right click on the invoice. <br/>\n" + 
@"<br/>
For users that have opted to leave invoices pending until checked, you have the option to modify key details on the invoice prior to posting the invoice through to {package}. These modifications include updating the Invoice Number, Invoice Total and {package} Account and GL Codes. In addition, if for whatever you do not want to process an invoice, you can also opt to Ignore Invoice through this same screen. <br/>
</body></html>";

            return text;
        }

        /// <summary>
        /// Returns fixed HTML with no configuration input.
        /// </summary>
        public string getAssociationTabText()
        {
            string text = @"<html>
<head>
    <style>
        .body
        {
            font-family: verdana;
            font-size: 11px;
            background-color: #d4d0c8;
        }
    </style>
</head>
<body class=body >This utility performs two functions, and are both accessible via the tabs across the top of the screen.<br/>
<br/>
<b>Association</b><br/>
Before an invoice can be processed into {package}, you need to associate the incoming supplier with the account code in {package}. In addition, the default General Ledger code for that supplier must also be identified. <br/>
<br/>
To do this, click on the Association tab. You will be presented with a list of accounts that require association. Right click on each and select the appropriate Account Code and General Ledger Item. These are populated directly from your local {package} installation. <br/>
<br/>
When you have selected the appropriate information, click on Save. If in the future this association requires adjustment, you can modify this information on your next invoice via the invoice tab. This will allow all subsequent invoices downloaded to use the new supplier account code. <br/>
</body></html>";
            return text;
        }

    }
}
