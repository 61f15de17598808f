/*
 * Creates customer orders, prepares the payment request for an order, and reports whether it was
 * paid. GetOrderPayments stores an unpaid order with a generated order id and returns that id;
 * GetOrderDetailsforPayment takes the id back, looks up the customer's profile in the
 * user-management service and hands both to Upay.PayAmount. GetPaymentStatus reads the transaction
 * recorded for the order and, when it is paid, flags the order as paid.
 */
using Application.Dal.DataModel;
using BILLING.API.PayuControllers;
using DMS.DAL.ViewModel;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
namespace DMS.API.Controllers
{
    public class PaymentsController : ApiController
    {
      private  BSDMSEntities db = new BSDMSEntities();
        public class PayModel
        {
            public string OrderId { get; set; }
        }
        public class CustomerDetails
        {
            public int Id { get; set; }
            public string CustomerId { get; set; }
            public string CustomerName { get; set; }
            public string MobileNumber { get; set; }
            public string Email { get; set; }
        }
        public class Users
        {
            public string CustomerId { get; set; }
            public int Amount { get; set; }
            public int PlanType { get; set; }
            public object GST { get; set; }
        }
        public class Customer
        {
            public string CustomerId { get; set; }
        }
        [HttpPost]
        public IHttpActionResult GetOrderPayments(Users order)
        {
            // GST is taken as a whole percent and the math is integer, so the tax part is
            // truncated, e.g. Amount 999 with GST 18 gives 17982 / 100 = 179 and a total of 1178.
            int gst = Convert.ToInt32(order.GST);
            int total = (((order.Amount*gst)/100)+order.Amount);
            var custorder = new CustomerOrder()
            {
                CustomerId = order.CustomerId,
                Amount = order.Amount,
                GST = Convert.ToDecimal(order.GST),
                Total = total,
                PlanType = order.PlanType,
                OrderId = GenerateOrderId(),
                OrderedDate = DateTime.Now,
                IsPaid = false

            };

            db.CustomerOrders.Add(custorder);
            db.SaveChanges();
            return Ok(custorder.OrderId);

        }
        [HttpPost]
        public IHttpActionResult GetOrderDetailsforPayment(Customer data)
        {
            // The order id arrives in the CustomerId field of the body.
            var orderId = data.CustomerId;
            var orderDetails = db.CustomerOrders.Where(c => c.OrderId == orderId).FirstOrDefault();
            if (orderDetails == null)
            {
                return NotFound();
            }
            var client = new HttpClient { BaseAddress = new System.Uri("http://usermgmt.example/usrmapi/") };

            UserDetails us = new UserDetails()
            {
                Accountid = orderDetails.CustomerId
            };
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string urls = "api/AuManagement/PostUserDetails/";
            // Blocks on the user-management call; its reply supplies the e-mail, names and phone
            // number placed in the payment details.
            HttpResponseMessage response = client.PostAsJsonAsync(urls, us).Result;

            string resultContent = response.Content.ReadAsStringAsync().Result;
            var Users = JsonConvert.DeserializeObject<A_U_Management>(resultContent);
            PayUPaymentViewModel payment_detail = new PayUPaymentViewModel()
            {
                Amount = orderDetails.Amount,
                DesBusiness = "Orders",
                Email = Users.Email,
                Fname = Users.FirstName,
                Lname = Users.LastName,
                Mobileno = Users.PhoneNumber,
                CustomerId = orderDetails.CustomerId,
                OrderId = orderId
            };
            Upay m = new Upay();
            RemotePostvm remote = m.PayAmount(payment_detail);              
            return Ok(remote);
        }
        [HttpPost]
        public IHttpActionResult GetPaymentStatus(PayModel payment)
        {
            // When no transaction exists yet, an unsaved placeholder with IsPaid false is
            // returned, so callers still get an object.
            var paymentDetails = db.TransactionTables.Where(c => c.OrderId == payment.OrderId).FirstOrDefault() ?? new TransactionTable { OrderId = payment.OrderId, IsPaid = false };
            if (paymentDetails.IsPaid == true)
            {
                // If several orders share the id, the one with the highest Id is marked paid; this
                // write repeats on every status check for a paid order.
                var orders = db.CustomerOrders.Where(c => c.OrderId == paymentDetails.OrderId).OrderByDescending(c => c.Id).FirstOrDefault();
                orders.IsPaid = true;
                db.Entry(orders).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }          
                return Ok(paymentDetails);
        }
        public string GenerateOrderId()
        {
            var newId = "";
            // Max on a string column compares text, which orders these ids by number while they
            // all share the same prefix and seven digits.
            var oid = db.CustomerOrders.Max(c => c.OrderId);
            if (oid != null)
            {
                // Splits the latest id into its letters and digits and increments the number, e.g.
                // ORD0000041 becomes ORD0000042; D7 pads to at least seven digits. An id with no
                // digits, or digits too large for int, yields null.
                string Digit = (new string(oid.Where(char.IsDigit).ToArray()));
                string Character = (new string(oid.Where(char.IsLetter).ToArray()));
                int outcome;
                if (!int.TryParse(Digit, out outcome))
                {
                    return null;
                }
                newId = Character + (++outcome).ToString("D7");

            }
            else
            {
                // Starting id used when the table has no orders.
                newId = "ORD0000001";
            }
            return newId;

        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
