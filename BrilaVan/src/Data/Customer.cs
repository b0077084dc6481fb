/*
 * Plain holders for a customer's email and password: Customer serves as both ICustomer and
 * ICustomerConfig, and CustomerConfig only as the latter.
 */
namespace BrilaVan.Data
{
    class Customer : ICustomer, ICustomerConfig
    {
        public Customer()
        {
        }

        /// <summary>
        /// Copies only the email, so password stays null.
        /// </summary>
        public Customer(ICustomerConfig config)
        {
            email = config.email;
        }

        public string email { get; set; }
        public string password { get; set; }
    }

    class CustomerConfig : ICustomerConfig
    {
        public CustomerConfig()
        {
        }

        public CustomerConfig(string theEmail, string thePassword)
        {
            email = theEmail;
            password = thePassword;
        }

        public string email { get; set; }
        public string password { get; set; }
    }
}
