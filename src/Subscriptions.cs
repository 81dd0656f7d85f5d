/*
 * Three camera subscriptions are grouped by SubscriptionManager, and the abstract Subscription
 * class implements the shared operations by passing the native handle from Sub to the
 * CInterface.Subscriptions functions, turning any nonzero result into an SdkException. Each
 * subclass keeps its own internal CsC_Subscription field and returns it from Sub.
 * LiveViewSubscription adds crop, size, lightness, white balance and description calls over the
 * same handle. Nothing is cached on the managed side: every getter asks the native side again, and
 * every setter writes at once.
 */
using GARTARO.CameraSdk.CInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Gives access to the subscriptions of a camera: previews, live view and full images.
    /// </summary>
    public class SubscriptionManager
    {
        /// <summary>Previews of each new capture.</summary>
        public IPreviewSubscription Previews { get; internal set; }

        /// <summary>The camera's live view.</summary>
        public ILiveViewSubscription LiveView { get; internal set; }

        /// <summary>Each new capture, saved on the host.</summary>
        public ISubscription FullImages { get; internal set; }
    }

    /// <summary>
    /// What every subscription does over its <see cref="CsC_Subscription"/>.
    /// </summary>
    public abstract class Subscription : ISubscription
    {
        /// <summary>
        /// Every member of this class hands this handle to the native call, so each subclass must
        /// return its own field here.
        /// </summary>
        internal abstract CsC_Subscription Sub { get; }

        /// <inheritdoc/>
        public bool IsSupported
        {
            get
            {
                byte supported = 0;
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_Subscription_IsSupported(Sub, out supported));
                // The native call reports the flag as a byte, and only an exact match with
                // CFunctions.kTrue counts as true.
                return supported == CFunctions.kTrue;
            }
        }

        /// <inheritdoc/>
        public bool IsSubscribed
        {
            get
            {
                byte subscribed = 0;
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_Subscription_IsSubscribed(Sub, out subscribed));
                return subscribed == CFunctions.kTrue;
            }
        }

        /// <inheritdoc/>
        public void Subscribe()
        {
            SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_Subscription_Subscribe(Sub));
        }

        /// <summary>Request a subscription using the indicated image format.</summary>
        public void Subscribe(ImageFormat imageFormat)
        {
            // Setting Format first makes the subscription request that format; if the format is
            // refused, SdkException is thrown and Subscribe is never reached.
            Format = imageFormat;
            Subscribe();
        }

        /// <inheritdoc/>
        public void Unsubscribe()
        {
            SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_Subscription_Unsubscribe(Sub));
        }

        /// <summary>Retrieves a list of available image format types.</summary>
        public ImageFormat[] ImageFormatsSupported
        {
            get
            {
                List<uint> formats = new List<uint>();
                // The list starts empty and is read only after the call, so the native side adds
                // the formats through the CsC_UIntList wrapper; the using block releases the
                // cleaner's handles before the list is read.
                using (GcHandleCleaner gca = new GcHandleCleaner(nameof(ImageFormatsSupported)))
                {
                    SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_Subscription_ImageFormatsSupported(Sub, new CsC_UIntList(formats, gca)));
                }
                // Each value is cast to ImageFormat without checking that it is a defined member.
                return formats.Select(f => (ImageFormat)f).ToArray();
            }
        }

        /// <summary>The image format currently requested.</summary>
        public ImageFormat Format
        {
            get
            {
                uint format = 0;
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_Subscription_Format(Sub, out format));
                // The stored value is cast without a check, so an unknown format comes back as an
                // undefined ImageFormat value.
                return (ImageFormat)format;
            }
            set
            {
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_Subscription_SetFormat(Sub, (uint)value));
            }
        }
    }

    /// <summary>
    /// Subscription to a preview of each new capture, which arrives as a <see cref="EventType.CameraImageReady"/> notification.
    /// </summary>
    public class PreviewSubscription : Subscription, IPreviewSubscription
    {
        internal CsC_Subscription cSub;
        internal override CsC_Subscription Sub { get { return cSub; } }
    }

    /// <summary>
    /// Subscription to each new capture, saved on the host and announced as a <see cref="EventType.CameraImageReady"/> notification.
    /// </summary>
    public class FullImageSubscription : Subscription
    {
        internal CsC_Subscription fiSub;
        internal override CsC_Subscription Sub { get { return fiSub; } }
    }

    /// <summary>
    /// Subscription to the camera's live view, whose frames arrive as <see cref="EventType.CameraNewLiveViewImage"/> notifications.
    /// </summary>
    public class LiveViewSubscription : Subscription, ILiveViewSubscription
    {
        internal CsC_Subscription lvSub;
        internal override CsC_Subscription Sub { get { return lvSub; } }

        /// <inheritdoc/>
        public ValueRect Crop
        {
            get
            {
                CsC_ValueRect crop = new CsC_ValueRect();
                // A fresh native rectangle is passed for the call to fill, then converted into a
                // new managed ValueRect.
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_Crop(lvSub, crop));
                return Camera.ConvertFrom(crop);
            }
            set
            {
                CsC_ValueRect crop = new CsC_ValueRect();
                // The managed rectangle is copied into the native struct first, because the native
                // setter takes only the native type.
                Camera.ConvertFromTo(value, crop);
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_SetCrop(lvSub, crop));
            }
        }

        /// <inheritdoc/>
        public void ResetCrop()
        {
            // Clears any crop set through Crop.
            SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_ResetCrop(lvSub));
        }

        /// <inheritdoc/>
        public uint PreferredMaxDimension
        {
            get
            {
                uint maxDimension = 0;
                // The native call writes the value through the out parameter; the 0 initializer
                // only satisfies definite assignment.
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_PreferredMaxDimension(lvSub, out maxDimension));
                return maxDimension;
            }
            set
            {
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_SetPreferredMaxDimension(lvSub, value));
            }
        }

        /// <inheritdoc/>
        public ValueArea FullImageSize
        {
            get
            {
                CsC_ValueArea size = new CsC_ValueArea();
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_FullImageSize(lvSub, size));
                // Same fill-then-convert pattern as Crop, but read-only: the full size can't be
                // set here.
                return Camera.ConvertFrom(size);
            }
        }

        /// <inheritdoc/>
        public float Lightness
        {
            get
            {
                float lightness = 0;
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_Lightness(lvSub, out lightness));
                return lightness;
            }
            set
            {
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_SetLightness(lvSub, value));
            }
        }

        /// <inheritdoc/>
        public void SetWhiteBalancePoint(ValuePoint whitePoint)
        {
            CsC_ValuePoint point = new CsC_ValuePoint();
            // The point is copied into a native struct before the call, as Crop's setter does.
            Camera.ConvertFromTo(whitePoint, point);
            SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_SetWhiteBalancePoint(lvSub, point));
        }

        /// <returns>The state of the live view subscription.</returns>
        public override string ToString()
        {
            using (GcHandleCleaner gca = new GcHandleCleaner(nameof(ToString)))
            {
                // The native call writes the description into this wrapped StringBuilder, whose
                // handle the cleaner holds.
                CsC_String desc = new CsC_String(new StringBuilder(), gca);
                SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_LiveViewSubscription_ToString(lvSub, desc));
                // The string is read inside the using block, because leaving the block disposes
                // the cleaner and releases the handles the wrapper relies on.
                return desc.Cs_GetString();
            }
        }
    }
}
