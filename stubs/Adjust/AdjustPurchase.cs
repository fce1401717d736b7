// Stand-in for the Adjust purchase verification SDK (namespace com.adjust.sdk.purchase): sends nothing,
// one Debug.Log line per call; a verification answers at once as not verified.
using System;
using UnityEngine;

namespace com.adjust.sdk.purchase
{
    public enum ADJPVerificationState
    {
        ADJPVerificationStatePassed,
        ADJPVerificationStateFailed,
        ADJPVerificationStateUnknown,
        ADJPVerificationStateNotVerified
    }

    public class ADJPVerificationInfo
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public ADJPVerificationState VerificationState { get; set; }
    }

    public static class AdjustPurchase
    {
        public static void Init()
        {
            Debug.Log("[AdjustPurchase] init");
        }

        /// <summary>
        /// itemToken, developerPayload and sceneName are ignored; unlike the real SDK, this stub
        /// has no server check the purchase.
        /// </summary>
        public static void VerifyPurchaseAndroid(string itemSku, string itemToken, string developerPayload,
            Action<ADJPVerificationInfo> verificationInfoDelegate, string sceneName = "Adjust")
        {
            Debug.Log("[AdjustPurchase] verify " + itemSku + ": not verified (no verification server)");
            if (verificationInfoDelegate != null)
            {
                verificationInfoDelegate(new ADJPVerificationInfo
                {
                    StatusCode = 0,
                    Message = "not verified: no verification server",
                    VerificationState = ADJPVerificationState.ADJPVerificationStateNotVerified
                });
            }
        }
    }
}
