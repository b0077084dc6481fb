/*
 * Creates one instance of each of six REST service clients when constructed, exposes them through
 * read-only getters, and disposes all of them together.
 */
using System;

namespace BrilaVan.Rest
{
    class ServiceManager : IDisposable
    {
        /// <summary>
        /// Field initializers create every service up front, so each ServiceManager owns its own
        /// set.
        /// </summary>
        private CustomerService customerService_ = new CustomerService();
        private MonitorService monitorService_ = new MonitorService();
        private AlertTypeService alertTypeService_ = new AlertTypeService();
        private AlertService alertService_ = new AlertService();
        private BillingInfoService billingInfoService_ = new BillingInfoService();
        private CarrierService carrierService_ = new CarrierService();

        /// <summary>
        /// Disposes the services in declaration order, but the getters keep returning the same
        /// instances afterwards, so callers must stop using them once this manager is disposed.
        /// </summary>
        public void Dispose()
        {
            customerService_.Dispose();
            monitorService_.Dispose();
            alertTypeService_.Dispose();
            alertService_.Dispose();
            billingInfoService_.Dispose();
            carrierService_.Dispose();
        }

        public CustomerService customerService { get { return customerService_; } }
        public MonitorService monitorService { get { return monitorService_; } }
        public AlertTypeService alertTypeService { get { return alertTypeService_; } }
        public AlertService alertService { get { return alertService_; } }
        public BillingInfoService billingInfoService { get { return billingInfoService_; } }
        public CarrierService carrierService { get { return carrierService_; } }
    }
}
