/*
 * GenerateOTPToken issues a six-digit code valid for five minutes, VerifyOTP trades a matching
 * code once for an id token valid for fifteen minutes, and VerifyIdToken checks that token later;
 * ConvertIdTokenToPhone reads the phone back out of the token.
 */
using System;
using System.Security.Cryptography;

namespace Garvilor.User.Infrastructure.Entity
{
    /// <summary>
    /// The OTP sent to one phone, and the token handed out once that OTP is verified.
    /// </summary>
    public class SMSOTP
    {
        private static readonly TimeSpan OTPLifetime = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan IdTokenLifetime = TimeSpan.FromMinutes(15);

        public Guid Id { get; set; }
        public string Phone { get; set; }
        public string OTP { get; set; }
        public DateTime OTPExpiredOn { get; set; }
        public string IdToken { get; set; }
        public DateTime? IdTokenExpiredOn { get; set; }

        public void GenerateOTPToken()
        {
            // GetInt32 excludes its upper bound, so codes run from 000000 to 999999, and 4217 pads
            // to "004217". Clearing the token voids any earlier one.
            OTP = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            OTPExpiredOn = DateTime.Now.Add(OTPLifetime);
            IdToken = null;
            IdTokenExpiredOn = null;
        }

        public bool VerifyOTP(string phone, string otp, out string idToken)
        {
            idToken = null;
            // A null OTP means the code was already used, so a second attempt with the same code
            // fails here.
            if (OTP == null || phone != Phone || otp != OTP || DateTime.Now > OTPExpiredOn)
            {
                return false;
            }
            // The OTP is used once; the token carries the phone it was verified for.
            OTP = null;
            // Guid format N gives 32 hex digits without dashes, so a token reads as the phone, a
            // dot, then those digits, and splitting on the first dot recovers the phone.
            IdToken = idToken = $"{Phone}.{Guid.NewGuid():N}";
            IdTokenExpiredOn = DateTime.Now.Add(IdTokenLifetime);
            return true;
        }

        public static string ConvertIdTokenToPhone(string idToken)
        {
            return idToken?.Split('.')[0];
        }

        public bool VerifyIdToken(string idToken)
        {
            return IdToken != null && idToken == IdToken && DateTime.Now <= IdTokenExpiredOn;
        }
    }
}
