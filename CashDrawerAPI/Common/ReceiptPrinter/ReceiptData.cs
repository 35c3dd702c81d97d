/*
 * Holds a receipt's text fields and item lists and decides whether the receipt can be printed.
 * Validate receives the names of missing required fields from its caller and records the first
 * problem it finds in Error. It also applies Language to the current thread's culture and records
 * a Warning if that culture cannot be created. IsValid stays false until Validate succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;

namespace CashDrawerAPI.Common.ReceiptPrinter
{
    [Serializable]
    public class ReceiptData
    {
        #region private properties
        private bool _isValid = false;
        protected string _error = string.Empty;
        protected string _warning = string.Empty;
        /// <summary>
        /// SaleItemList and PaymentItemList return these lists themselves, so callers fill them in
        /// place. Validate treats an empty list as invalid.
        /// </summary>
        protected List<SaleItem> _listSaleItem = new List<SaleItem>();
        protected List<PaymentItem> _listPaymentItem = new List<PaymentItem>();
        /// <summary>
        /// Names of the fields a receipt must carry. Validate does not read this list; it takes the
        /// missing names as an argument.
        /// </summary>
        protected readonly List<string> _listRequiredParameters = new List<string> { "ReceiptNumber", "Date", "Time", "Total" };
        #endregion

        #region Public Properties
        public bool IsValid { get { return _isValid; } }
        public string Error { get { return _error; } }
        public string Warning { get { return _warning; } }

        public string Language { get; set; }
        public string ClubName { get; set; }
        public string ClubAddress { get; set; }
        public string ClubPhone { get; set; }
        public string ReceiptNumber { get; set; }
        public string Register { get; set; }
        public string RemainingBalance { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string CustomerName { get; set; }
        public string SalesPerson { get; set; }
        public string SaleType { get; set; }
        public string Subtotal { get; set; }
        public string Tax { get; set; }
        public string Total { get; set; }
        public string Change { get; set; }
        public string Comments { get; set; }
        public string Footer { get; set; }
        public DataSet SaleItemDataSet { get; set; }
        public DataSet PaymentItemDataSet { get; set; }
        public List<SaleItem> SaleItemList { get { return _listSaleItem; } }
        public List<PaymentItem> PaymentItemList { get { return _listPaymentItem; } }
        #endregion

        /// <summary>
        /// Checks run in a fixed order and only the first failure is reported. For example, missing
        /// Date and Total give "Required parameters missing: Date,Total" before the item lists are
        /// examined. The language step runs whether or not the receipt is valid and never changes
        /// the result.
        /// </summary>
        public bool Validate(List<string> missingFields)
        {

            if (missingFields.Count > 0)
            {
                _isValid = false;
                _error = "Required parameters missing: " + string.Join(",", missingFields);
            }
            else if (_listSaleItem.Count == 0)
            {
                _isValid = false;
                _error = "Missing or invalid Sale Item List.";
            }
            else if (_listPaymentItem.Count == 0)
            {
                _isValid = false;
                _error = "Missing or invalid Payment List.";
            }
            else
            {
                _isValid = true;
            }

            if (string.IsNullOrWhiteSpace(Language) == false)
            {
                Language = Language.Trim();
                try
                {
                    // Switches the culture only when it differs from the current one. Setting both
                    // the thread and the CultureInfo defaults makes later formatting use it. An
                    // unknown culture name makes the CultureInfo constructor throw, and the catch
                    // turns that into a warning instead of a validation failure.
                    if (CultureInfo.CurrentCulture.Name != Language)
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(Language);
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(Language);

                        CultureInfo.CurrentCulture = new CultureInfo(Language);
                        CultureInfo.CurrentUICulture = new CultureInfo(Language);
                    }
                }
                catch
                {
                    _warning = string.Format("Unable to set Language ({0}).", Language);
                }
            }

            return IsValid;
        }
    }

    [Serializable]
    public class SaleItem
    {
        public string Quantity { get; set; }
        public string Name { get; set; }
        public string Cost { get; set; }
        public string Price { get; set; }
    }

    [Serializable]
    public class PaymentItem
    {
        public string Name { get; set; }
        public string Amount { get; set; }
    }
}
