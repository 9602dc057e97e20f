/*
 * Declares what an accounting package offers: a name, a short name and feature flags, self-tests
 * run on threads with lists of test names and statuses, pushing one invoice, pulling companies,
 * accounts and departments with an optional filter, and tab texts.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IxsaDex.Packages
{
    public interface IPackage
    {
        string getShortName();
        string getName();
        bool hasGLCodes();
        bool hasSendAccounts();
        bool hasChecks();
        bool hasInvoices();
        List<Thread> getTestThreads();
        List<String> getTestNames();
        List<String> getTestStatus();
        void startTests();
        void stopTests();
        bool allTestsPassed();
        string getInvoiceTabText();
        string getAssociationTabText();

        bool push(Invoice invoice);
        List<Company> pullCompanies(bool filtered);
        List<Account> pullAccounts(bool filtered);
        List<Department> pullDepartments(bool filtered);

        string getInvoiceDescription(Invoice invoice);
    }
}
