/*
 * Drives the payments API on node 8080 and checks its answers against the CustomerOrder rows it
 * writes. Every test creates its own orders through Order, and the consecutive-numbering check
 * relies on the assembly running tests one at a time.
 */
using Xunit;

namespace DMS.API.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Creates an order and returns its id, which is the whole JSON answer as a string;
        /// PlanType is fixed at 2.
        /// </summary>
        static string Order(string customer, int amount, int gst) =>
            (string)Node.Json("POST", "api/Payments/GetOrderPayments", new { CustomerId = customer, Amount = amount, PlanType = 2, GST = gst });

        [Fact]
        public void OrdersAreNumberedAndTotalIncludesGst()
        {
            // Two orders placed in a row must get consecutive numbers: if the first is ORD0000041,
            // the second must be ORD0000042, with seven zero-padded digits.
            string first = Order("CUST1001", 1000, 18), second = Order("CUST1001", 500, 12);
            Assert.Matches("^ORD[0-9]{7}$", first);
            Assert.Equal("ORD" + (int.Parse(first.Substring(3)) + 1).ToString("D7"), second);
            // Total is Amount plus GST percent of it, so 1000 + 1000 × 18 / 100 = 1180, and a new
            // order starts unpaid.
            Assert.Equal("1000|18|1180|0", Node.Sql("SELECT Amount || '|' || GST || '|' || Total || '|' || IsPaid FROM CustomerOrder WHERE OrderId = @p0", first));
            // Here 500 + 500 × 12 / 100 = 560.
            Assert.Equal("560", Node.Sql("SELECT CAST(Total AS TEXT) FROM CustomerOrder WHERE OrderId = @p0", second));
        }

        [Fact]
        public void PaymentFormCarriesTheOrderAndItsUser()
        {
            string order = Order("CUST1002", 750, 18);
            var fields = Node.Json("POST", "api/Payments/GetOrderDetailsforPayment", new { CustomerId = order })["Fields"];
            Assert.Equal(string.Join("|", order, "750", "Vikram", "Shetty", "vikram.shetty@mail.example", "9800000002"),
                string.Join("|", fields["txnid"], fields["amount"], fields["firstname"], fields["lastname"], fields["email"], fields["phone"]));
        }

        [Fact]
        public void PaymentStatusMarksTheOrderPaidOnlyWhenTheTransactionSaysSo()
        {
            string paid = Order("CUST1001", 100, 18), unpaid = Order("CUST1001", 200, 18);
            // Transaction rows are inserted directly; GetPaymentStatus reads them and copies
            // IsPaid onto the matching CustomerOrder row, as the next checks show.
            Node.Sql("INSERT INTO TransactionTable (OrderId, IsPaid) VALUES (@p0, 1), (@p1, 0)", paid, unpaid);
            Assert.True((bool)Node.Json("POST", "api/Payments/GetPaymentStatus", new { OrderId = paid })["IsPaid"]);
            Assert.False((bool)Node.Json("POST", "api/Payments/GetPaymentStatus", new { OrderId = unpaid })["IsPaid"]);
            Assert.Equal(true, Node.Sql("SELECT IsPaid FROM CustomerOrder WHERE OrderId = @p0", paid));
            Assert.Equal(false, Node.Sql("SELECT IsPaid FROM CustomerOrder WHERE OrderId = @p0", unpaid));
            // An order with no transaction row at all is reported unpaid.
            Assert.False((bool)Node.Json("POST", "api/Payments/GetPaymentStatus", new { OrderId = Order("CUST1001", 300, 18) })["IsPaid"]);
        }
    }
}
