/*
 * Billing service built on the shared REST base, with its HTTP client and error callbacks; PayBill
 * completes with true.
 */
namespace BrilaVan.Rest {
    using BrilaVan.Data;
    using System.Net.Http;
    using System.Threading.Tasks;


    internal class BillingInfoService: ApiBaseService<IBillingInfo>
    {
        public async Task<bool> PayBill(IBillingInfo billingInfo, string accessToken)
        {
            return true;
        }
    }
}
