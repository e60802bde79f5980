/*
 * Signals an FCM unauthorized reply by passing HTTP 401 and "Unauthorized" to FCMException.
 */
using System.Net;

namespace ZenroTix.Services
{
    public class FCMUnauthorizedException :FCMException
    {
        public FCMUnauthorizedException()
            : base(HttpStatusCode.Unauthorized, "Unauthorized")
        {
        }

    }
}
