using System;

namespace BrilaVan.Data
{
    ///
    /// DataFactory is the access point for all interface operations in this Namespace.
    /// 
    public static class DataFactory
    {
        ///
        /// Created the customer interface that is not initialized with any data.  Likely, 
        /// It will be used for signup.
        /// 
        /// <returns>Customer not invokkved with any data</returns>
        public static ICustomer CreateCustomer()
        {
            // Nothing is filled in here; the caller sets the fields after creation, as at signup.
            return new Customer();
        }

        ///
        /// Creates the customer interface that is initialized with email and password.  
        /// Likely, this will be used for Login.
        /// 
        /// <param name="config"> ICustomerConfig is a basis for an empty password customer </param>
        /// 
        /// <returns> ICustomer</returns>
        public static ICustomer CreateCustomer(ICustomerConfig config)
        {
            // The concrete Customer is hidden behind ICustomer, so callers only ever see the
            // interface.
            return new Customer(config);
        }

        ///
        /// Create monitor interface.
        ///
        /// <returns>A new Monitor Object</returns>
        public static IMonitor CreateMonitor()
        {
            return new Monitor();
        }

        ///
        /// Create BillingInterface
        /// <returns>new BillingINfo object</returns>
        /// 
        public static IBillingInfo CreateBillingInfo()
        {
            return new BillingInfo();
        }

        /// <summary>
        /// Builds billing info from an existing address, so a saved address can be reused for
        /// billing.
        /// </summary>
        public static IBillingInfo CreateBillingInfo(IAddress address)
        {
            return new BillingInfo(address);
        }
    }
}
