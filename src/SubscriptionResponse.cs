/*
 * Carries a subscription result as one flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class SubscriptionResponse
{
    /// <summary>
    /// Starts false, so an unset response reads as not subscribed.
    /// </summary>
    public bool isSubscribed = false;
}
