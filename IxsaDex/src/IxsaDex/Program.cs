/*
 * Starts the program: reads the settings, makes sure only one instance runs (a second one leaves a
 * .mutex file that brings the first one forward), creates the package that Application.package
 * names and runs the check list with the pipe file named by the first argument, if any.
 */
using System;
using System.Windows.Forms;
using IxsaDex.Packages;
using SyriRel;
using TALVORIA;

namespace IxsaDex
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Config.read();

            SyriRel.Mutex mutex = new SyriRel.Mutex();
            if (!mutex.singleProgramOwnershipCheck(true)) return;

            IPackage package = createPackage(Config.get("Application", "package", ""));
            if (package == null) return;

            Application.EnableVisualStyles();
            Application.Run(new CheckListForm(args.Length > 0 ? args[0] : null, package));
        }

        /// <summary>
        /// The package whose id constant is given, or null for an unknown id.
        /// </summary>
        internal static IPackage createPackage(string id)
        {
            switch (id)
            {
                case MoneyWorksPackage.id:
                    return new MoneyWorksPackage();
                case QuotePlusPackage.id:
                    return new QuotePlusPackage();
                case MYOBLivePackage.id:
                    return new MYOBLivePackage();
                case MYOBLiveLocalPackage.id:
                    return new MYOBLiveLocalPackage();
                default:
                    Debug.writeLine("Unknown package '" + id + "' in Application.package", ErrorLevel.Error);
                    return null;
            }
        }
    }
}
