using SelsaRio.Classes;

namespace Restaurant.Stores
{
    /// <summary>
    /// What the app keeps of the client's orders while it runs.
    /// </summary>
    public static class OrderStore
    {
        /// <summary>The client's orders as rows of the order history (date, store, value), by order number.</summary>
        public static TransactionItemStore TransactionItems { get; } = new();
    }

    public class TransactionItemStore
    {
        private Dictionary<string, TransactionMovementDataTemplate> items = new();

        public event EventHandler TransactionItemAdded;
        public event EventHandler TransactionItemDeleted;

        public int Count => items.Count;

        /// <summary>The rows in the order they were loaded.</summary>
        public List<TransactionMovementDataTemplate> Items => items.Values.ToList();

        /// <summary>
        /// Keeps the loaded rows in place of the current ones. TransactionItemDeleted is raised once
        /// when rows went, TransactionItemAdded once when rows came; the same rows raise nothing.
        /// </summary>
        public void Load(Dictionary<string, TransactionMovementDataTemplate> rows)
        {
            bool deleted = items.Keys.Except(rows.Keys).Any();
            bool added = rows.Keys.Except(items.Keys).Any();
            items = rows;

            if (deleted)
                TransactionItemDeleted?.Invoke(this, EventArgs.Empty);
            if (added)
                TransactionItemAdded?.Invoke(this, EventArgs.Empty);
        }
    }
}
