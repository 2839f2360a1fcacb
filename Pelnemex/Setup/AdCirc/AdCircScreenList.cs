/*
 * Holds the seventeen AdCirc screen entries and moves them to and from a binary stream. Each entry
 * pairs a fixed description with an editable screen file name. The constructor fills in default
 * names. Reader discards the current entries and rebuilds them by reading one string per
 * description, in screenTypeList order. Writer writes only each Name, in list order. Descriptions
 * are never written, so the stream is purely positional: the constructor's Add order,
 * screenTypeList and the stream order must agree, or names end up on the wrong screens when read
 * back.
 */
namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Class to hold a list of <see cref="AdCircScreen"/> in an ordered manner.
    /// </summary>
    [Serializable]
    public class AdCircScreenList : List<AdCircScreen>
    {
        /// <summary>
        /// Descriptions in stream order. Reader gives the n-th string it reads to the n-th entry
        /// here, so the 17 entries are also the number of strings Reader consumes. Keep this in
        /// step with the constructor's Add order, because Writer writes in list order.
        /// </summary>
        private readonly string[] screenTypeList = new[]
                                     {
                                         "issueScreen",
                                         "renewalScreen",
                                         "dischargeScreen",
                                         "copyReservationScreen",
                                         "globalReservationScreen",
                                         "locationSpecificReservationScreen",
                                         "locationAndLoanCategorySpecificReservationScreen",
                                         "cancelReservationScreen",
                                         "interSiteIssueScreen",
                                         "interSiteReceiptScreen",
                                         "rapidDischargeScreen",
                                         "finesPaymentScreen",
                                         "loanFeesPaymentScreen",
                                         "loginScreen",
                                         "menuScreen",
                                         "borrowerInformationScreen",
                                         "subscriptionFeePaymentScreen"
                                     };

        /// <summary>
        /// Create new AdCirc screen list object.
        /// </summary>
        public AdCircScreenList()
        {
            // Defaults for a new configuration, in the same order as screenTypeList. For example,
            // Writer emits "loans" first, and Reader gives that first string back to
            // "issueScreen".
            Add(new AdCircScreen("issueScreen", "loans", ScreenHasChanged));
            Add(new AdCircScreen("renewalScreen", "renew", ScreenHasChanged));
            Add(new AdCircScreen("dischargeScreen", "returns", ScreenHasChanged));
            Add(new AdCircScreen("copyReservationScreen", "copyresv", ScreenHasChanged));
            Add(new AdCircScreen("globalReservationScreen", "titleres", ScreenHasChanged));
            Add(new AdCircScreen("locationSpecificReservationScreen", "tilocres", ScreenHasChanged));
            Add(new AdCircScreen("locationAndLoanCategorySpecificReservationScreen", "tilocare", ScreenHasChanged));
            Add(new AdCircScreen("cancelReservationScreen", "resvcanc", ScreenHasChanged));
            Add(new AdCircScreen("interSiteIssueScreen", "relocate", ScreenHasChanged));
            Add(new AdCircScreen("interSiteReceiptScreen", "receive", ScreenHasChanged));
            Add(new AdCircScreen("rapidDischargeScreen", "rapidisc", ScreenHasChanged));
            Add(new AdCircScreen("finesPaymentScreen", "finepay", ScreenHasChanged));
            Add(new AdCircScreen("loanFeesPaymentScreen", "loanfees", ScreenHasChanged));
            Add(new AdCircScreen("loginScreen", "login", ScreenHasChanged));
            Add(new AdCircScreen("menuScreen", "mainmenu", ScreenHasChanged));
            Add(new AdCircScreen("borrowerInformationScreen", "borrinfo", ScreenHasChanged));
            // Each entry gets ScreenHasChanged as its callback, which the entry's Name setter
            // invokes only when the assigned value differs from the current one.
            Add(new AdCircScreen("subscriptionFeePaymentScreen", "subscpay", ScreenHasChanged));
        }

        /// <summary>
        /// Read the most optimized version from stream.
        /// </summary>
        /// <param name="binaryReader">Stream reader.</param>
        /// <param name="characterSet">Characterset.</param>
        public void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            /*  
             * issueScreen
             * renewalScreen
             * dischargeScreen
             * copyReservationScreen
             * globalReservationScreen
             * locationSpecificReservationScreen
             * locationAndLoanCategorySpecificReservationScreen
             * cancelReservationScreen
             * interSiteIssueScreen
             * interSiteReceiptScreen
             * rapidDischargeScreen
             * finesPaymentScreen
             * loanFeesPaymentScreen
             * loginScreen
             * menuScreen
             * borrowerInformationScreen
             * subscriptionFeePaymentScreen
             */

            if (binaryReader == null)
                throw new NullReferenceException();

            // Clearing first drops the constructor's defaults. Without it, a freshly built list
            // would hold 34 entries after reading, and Writer would then write all 34 names.
            Clear();
            // Entries are added one at a time as strings are read, so if a read throws partway,
            // the list keeps only the screens read before it.
            foreach (var screenType in screenTypeList)
                Add(new AdCircScreen(screenType, PelnemexFileIO.StringReader(binaryReader, characterSet), ScreenHasChanged));
        }

        /// <summary>
        /// Write the most optimized version to stream.
        /// </summary>
        /// <param name="binaryWriter">Stream writer.</param>
        /// <param name="characterSet">Characterset.</param>
        public void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            /*  
             * issueScreen
             * renewalScreen
             * dischargeScreen
             * copyReservationScreen
             * globalReservationScreen
             * locationSpecificReservationScreen
             * locationAndLoanCategorySpecificReservationScreen
             * cancelReservationScreen
             * interSiteIssueScreen
             * interSiteReceiptScreen
             * rapidDischargeScreen
             * finesPaymentScreen
             * loanFeesPaymentScreen
             * loginScreen
             * menuScreen
             * borrowerInformationScreen
             * subscriptionFeePaymentScreen
             */

            foreach (var adcircScreen in this)
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, adcircScreen.Name);
        }

        /// <summary>
        /// Receive notification that a configuration screen has changed.
        /// </summary>
        void ScreenHasChanged()
        {
        }
    }
}
