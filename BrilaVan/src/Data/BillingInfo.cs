/*
 * Carries a payment card and a billing address, set field by field or copied from an IAddress that
 * is also kept whole.
 */
namespace BrilaVan.Data
{
    internal class BillingInfo : IBillingInfo
    {
        public BillingInfo()
        {
        }

        /// <summary>
        /// Takes the address's fields as the billing address.
        /// </summary>
        public BillingInfo(IAddress billingAddress)
        {
            // The address object is kept by reference, but its fields are copied as they are now.
            // Later edits to it therefore show through address but not through name, street and
            // the rest. A null argument throws NullReferenceException on the first field read.
            address = billingAddress;
            name = billingAddress.name;
            street = billingAddress.street;
            apartment = billingAddress.apartment;
            city = billingAddress.city;
            stateCode = billingAddress.stateCode;
            zipCode = billingAddress.zipCode;
        }

        public string name { get; set; }
        public string street { get; set; }
        public string apartment { get; set; }
        public string city { get; set; }
        public string stateCode { get; set; }
        public string zipCode { get; set; }

        public string cardType { get; set; }
        public string cardNumber { get; set; }
        public string securityCode { get; set; }
        public int expirationMonth { get; set; }
        public int expirationYear { get; set; }
        public IAddress address { get; set; }
    }
}
