/*
 * Wraps the customer REST endpoints under BASE_URL for signup, login, logout, password-reset email
 * and password set. Each method serializes its input to a UTF-8 JSON body, POSTs it with the
 * inherited httpClient, and passes the response to HandleResponse with a lambda that maps an error
 * object to a failure code string. Signup, Login and SetPassword decrypt the password with the
 * customer's email before sending, while ResetPassword sends the customer unchanged.
 */
using log4net;
using BrilaVan.Data;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Helpers;
using static BrilaVan.Utils.StringUtils;

namespace BrilaVan.Rest
{
    class CustomerService : ApiBaseService<ICustomer>
    {
        /// <summary>
        /// 회원가입 요청
        /// </summary>
        /// <param name="customer">회원가입에 필요한 값</param>
        public async Task<bool> Signup(ICustomer customer)
        {
            // Keep the encrypted value so the caller's object can be restored once the JSON is
            // built.
            string encryptedPassword = customer.password;

            string decryptedPassword = DecryptStringAES(encryptedPassword, customer.email);
            customer.password = decryptedPassword;

            // Json.Encode yields a string at this moment, so the body holds the decrypted password
            // even after the next line puts it back.
            HttpContent content = new StringContent(Json.Encode(customer), Encoding.UTF8, "application/json");

            // Restores the encrypted password so the caller's object leaves this method as it came
            // in.
            customer.password= encryptedPassword;
      
            HttpResponseMessage response = await httpClient.PostAsync(BASE_URL + "/customers", content);

            await HandleResponse(response, error =>
            {
                int statusCode = error.statusCode;
                // The email anywhere in the server message, at its start too, means it is taken.
                return ((string)error.message).IndexOf(customer.email) >= 0
                    ? "SIGNUP_FAILED_EMAIL_EXIST"
                    : "SIGNUP_FAILED";
            });

            // The result reflects only the HTTP status; the failure code chosen above is not
            // returned from here.
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// 로그인 요청
        /// </summary>
        /// <param name="customer">로그인에 필요한 값</param>
        public async Task<AuthenticateData> Login(ICustomerConfig customer)
        {
            // Only email and the decrypted password go out, so other ICustomerConfig fields never
            // reach the server.
            HttpContent content = new StringContent(Json.Encode(new CustomerConfig(customer.email, DecryptStringAES(customer.password, customer.email))), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await httpClient.PostAsync(BASE_URL + "/customers/login", content);

            // Only the exact code LOGIN_FAILED_EMAIL_NOT_VERIFIED is passed through; any other
            // error code becomes LOGIN_FAILED.
            dynamic body = await HandleResponse(response, error => "LOGIN_FAILED_EMAIL_NOT_VERIFIED" == error.code
                ? "LOGIN_FAILED_EMAIL_NOT_VERIFIED"
                : "LOGIN_FAILED");

            if (response.IsSuccessStatusCode)
            {
                // CreatedTime is the local clock at receipt, not a server timestamp.
                return new AuthenticateData { 
                    AccessToken = body.id,
                    UserId = body.userId,
                    TTL = body.ttl,
                    CreatedTime = DateTime.Now,
                };
            }
            // Any non-success status yields null, so callers must check before using the result.
            return null;
        }

        /// <summary>
        /// 로그아웃 요청
        /// </summary>
        /// <param name="accessToken">액세스 토큰</param>
        public async Task<bool> Logout(string accessToken)
        {
            HttpContent content = new StringContent("", Encoding.UTF8, "application/json");
            // The body is empty; the access token travels in the URL built by EnsureAccessToken.
            HttpResponseMessage response = await httpClient.PostAsync(EnsureAccessToken(BASE_URL + "/customers/logout", accessToken), content);

            await HandleResponse(response, error => "LOGOUT_FAILED");

            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// 비밀번호재설정 이메일 요청
        /// </summary>
        /// <param name="customer">유저정보</param>
        public async Task<bool> ResetPassword(ICustomer customer)
        {   
            // The whole customer is serialized as held, so its password field is sent without
            // decryption.
            HttpContent content = new StringContent(Json.Encode(customer), Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(BASE_URL + "/customers/reset", content);

            await HandleResponse(response, error => "RESET_PASSWORD_REQUEST_FAILED");

            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// 비밀번호재설정 요청
        /// </summary>
        /// <param name="customer">유저정보</param>
        public async Task<bool> SetPassword(ICustomer customer)
        {
            // Sends the decrypted password, as Login does, so that the next login matches it.
            HttpContent content = new StringContent(Json.Encode(new CustomerConfig(customer.email, DecryptStringAES(customer.password, customer.email))), Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(BASE_URL + "/customers/reset-password", content);

            await HandleResponse(response, error => "SET_PASSWORD_FAILED");

            return response.IsSuccessStatusCode;
        }
    }
}
