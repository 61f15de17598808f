// Stand-in for the PayU billing library (BILLING.API.PayuControllers): it builds the form that
// would be posted to the payment gateway from the order and the user, and takes no payment.
namespace BILLING.API.PayuControllers
{
    public class PayUPaymentViewModel
    {
        public decimal? Amount { get; set; }
        public string DesBusiness { get; set; }
        public string Email { get; set; }
        public string Fname { get; set; }
        public string Lname { get; set; }
        public string Mobileno { get; set; }
        public string CustomerId { get; set; }
        public string OrderId { get; set; }
    }

    public class RemotePostvm
    {
        public string Url { get; set; }
        public string Method { get; set; }
        public System.Collections.Generic.Dictionary<string, string> Fields { get; set; }
    }

    public class Upay
    {
        public RemotePostvm PayAmount(PayUPaymentViewModel payment)
        {
            return new RemotePostvm
            {
                Url = "about:blank",
                Method = "post",
                Fields = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "txnid", payment.OrderId },
                    { "amount", payment.Amount.ToString() },
                    { "productinfo", payment.DesBusiness },
                    { "firstname", payment.Fname },
                    { "lastname", payment.Lname },
                    { "email", payment.Email },
                    { "phone", payment.Mobileno },
                    { "udf1", payment.CustomerId }
                }
            };
        }
    }
}
