/*
 * Numbered stages of a purchase and activation flow, from opening the cart to activation.
 */
namespace TORVOVO.Shell.Helpers
{
    public enum WebViewTrackingStatus
    {
        None = 0,
        CartOpened = 1,
        OrderReviewed = 2,
        OrderPlaced = 3,
        Downloaded = 4,
        ActivateNow = 5,
        ActivateLater = 6,
        ActivatedByActivateNow = 7,
        Activated = 8
    }


}
