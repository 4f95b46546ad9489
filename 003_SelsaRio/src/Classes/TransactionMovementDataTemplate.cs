/*
 * Lists loyalty transactions for display, each as a row of amount paid, date and store name, in
 * the order the loyalty manager returns them.
 */
using RestaurantApp;
using WinRestBooking.Unified;
using SelsaRio.Core;

namespace SelsaRio.Classes
{
    public class TransactionMovementDataTemplate
    {
        #region Properties
        public string Value { get; set; }
        public string Date { get; set; }
        public string Store { get; set; }

        #endregion

        #region

        public static async Task<List<TransactionMovementDataTemplate>> GetTransactionMovementsList()
        {
            var manager = ApplicationManager.Instance.LoyaltyManager;

            // Asks the loyalty manager for transactions, passing null and a date two years before
            // now.
            var transactions = manager.GetTransactions(null, DateTime.Now.AddYears(-2));
            var items = new List<TransactionMovementDataTemplate>();
            foreach (var transaction in transactions)
            {
                // In "dd/MM/yyyy" the slash is replaced by the current culture's date separator,
                // while the amount always uses pt-PT formatting.
                var item = new TransactionMovementDataTemplate(UnifiedUtils.GetCurrencyString(transaction.Valor_pago, "pt-PT", false), transaction.DATAHORA.ToString("dd/MM/yyyy"), transaction.LOJA);
                items.Add(item);
            }

            return items;
        }
        #endregion

        public TransactionMovementDataTemplate(string value, string date, string store)
        {
            Store = store;
            Value = value;
            Date = date;
        }

    }
}
