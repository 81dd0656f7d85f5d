/*
 * Declares native calls for camera data subscriptions. A CsC_SubscriptionManager call fills a
 * CsC_Subscription for the previews, live view or full images of one camera id. That object is
 * then passed [In] to the subscribe, query and setting calls. Each call returns an int status, and
 * results come back through out parameters or [In, Out] objects, not through the return value.
 */
using System.Runtime.InteropServices;


namespace GARTARO.CameraSdk.CInterface
{
    /// <summary>
    /// Declares C interface functions for subscription objects.
    /// </summary>
    internal static class Subscriptions
    {
        /// <summary>
        /// [In, Out] marshals the caller's subscription object to native code and copies the
        /// written fields back, which is how it gets filled for this camera.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_SubscriptionManager_Previews(int cameraId, [In, Out] CsC_Subscription subs);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_SubscriptionManager_LiveView(int cameraId, [In, Out] CsC_Subscription subs);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_SubscriptionManager_FullImages(int cameraId, [In, Out] CsC_Subscription subs);

        /// <summary>
        /// [In] passes the subscription one way only, so any native change to it is not copied
        /// back.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Subscription_Subscribe([In] CsC_Subscription subs);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Subscription_Unsubscribe([In] CsC_Subscription subs);


        /// <summary>
        /// The flag comes back as a single byte, to be compared with CFunctions.kTrue or kFalse,
        /// not as a marshalled bool.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Subscription_IsSupported([In] CsC_Subscription subs, out byte supported);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Subscription_IsSubscribed([In] CsC_Subscription subs, out byte subscribed);


        /// <summary>
        /// The caller supplies the list object. It is passed [In, Out] so that the entries the
        /// native side writes come back.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Subscription_ImageFormatsSupported([In] CsC_Subscription subs, [In, Out] CsC_UIntList formatList);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Subscription_Format([In] CsC_Subscription subs, out uint format);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_Subscription_SetFormat([In] CsC_Subscription subs, [In] uint format);


        /// <summary>
        /// The crop is read into the caller's rectangle object through [In, Out], whereas SetCrop
        /// passes its rectangle [In] only.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_Crop([In] CsC_Subscription subs, [In, Out] CsC_ValueRect crop);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_SetCrop([In] CsC_Subscription subs, [In] CsC_ValueRect crop);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_ResetCrop([In] CsC_Subscription subs);


        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_PreferredMaxDimension([In] CsC_Subscription subs, out uint maxDimension);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_SetPreferredMaxDimension([In] CsC_Subscription subs, uint maxDimension);


        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_FullImageSize([In] CsC_Subscription subs, [In, Out] CsC_ValueArea size);


        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_Lightness([In] CsC_Subscription subs, out float lightness);

        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_SetLightness([In] CsC_Subscription subs, float lightness);


        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_SetWhiteBalancePoint([In] CsC_Subscription subs, [In] CsC_ValuePoint point);


        /// <summary>
        /// The description text comes back in the caller-supplied CsC_String.
        /// </summary>
        [DllImport(CFunctions._BINDINGS_DLL_NAME)]
        public static extern int CsC_LiveViewSubscription_ToString([In] CsC_Subscription subs, [In, Out] CsC_String descString);
    }
}
