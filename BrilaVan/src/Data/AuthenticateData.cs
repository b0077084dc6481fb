/*
 * Holds an access token with its user id and lifetime, and reports it as expiring 60 seconds
 * before its TTL runs out.
 */
using System;

namespace BrilaVan.Data
{
    class AuthenticateData
    {
        private static int DELAY_SECONDS = 60;

        public string AccessToken { get; set; } = "";
        public string UserId { get; set; } = "";
        public int TTL { get; set; }
        private DateTime createdTime;
        public DateTime CreatedTime
        {
            set
            {
                createdTime = value.AddSeconds(-DELAY_SECONDS);
            }
        }

        public bool IsExpiring()
        {
            // With TTL 3600 set at time T, this is true from T+3540 s.
            return (createdTime.AddSeconds(TTL) <= DateTime.Now);
        }
    }
}
