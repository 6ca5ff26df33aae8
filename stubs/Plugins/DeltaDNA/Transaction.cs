// Stand-in for DeltaDNA.Transaction (DeltaDNA analytics SDK; the real SDK is not available here).
namespace DeltaDNA
{
    /// <summary>
    /// A "transaction" event: what was received and what was spent, plus store details.
    /// </summary>
    public class Transaction : GameEvent<Transaction>
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }

        public Transaction SetProductId(string productId)
        {
            return AddParam("productID", productId);
        }

        public Transaction SetReceipt(string receipt)
        {
            return AddParam("transactionReceipt", receipt);
        }

        public Transaction SetServer(string server)
        {
            return AddParam("transactionServer", server);
        }
    }
}
