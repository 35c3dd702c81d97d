using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CashDrawerAPI.Common.ReceiptPrinter
{
    /// <summary>
    /// A receipt read from the JSON that the point of sale sends (single quotes allowed). A sale
    /// item is an array of strings: quantity, name and price, or quantity, name, cost and price; a
    /// payment item is name and amount. The receipt is validated as it is read.
    /// </summary>
    [Serializable]
    public class Receipt : ReceiptData
    {
        public Receipt(string json)
        {
            var missing = new List<string>();
            try
            {
                JObject data = JObject.Parse(json);
                foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                    property.SetValue(this, (string)data[property.Name]);

                foreach (JArray item in (data["SaleItemList"] as JArray ?? new JArray()).OfType<JArray>())
                {
                    string[] fields = item.Select(f => (string)f).ToArray();
                    if (fields.Length >= 3)
                        _listSaleItem.Add(new SaleItem { Quantity = fields[0], Name = fields[1], Cost = fields.Length > 3 ? fields[2] : null, Price = fields[fields.Length > 3 ? 3 : 2] });
                }
                foreach (JArray item in (data["PaymentItemList"] as JArray ?? new JArray()).OfType<JArray>())
                {
                    if (item.Count >= 2)
                        _listPaymentItem.Add(new PaymentItem { Name = (string)item[0], Amount = (string)item[1] });
                }

                missing.AddRange(_listRequiredParameters.Where(name => string.IsNullOrWhiteSpace((string)GetType().GetProperty(name).GetValue(this))));
                Validate(missing);
            }
            catch (Exception ex)
            {
                Validate(new List<string>(_listRequiredParameters));
                _error = "Invalid receipt data: " + ex.Message;
            }
        }
    }
}
