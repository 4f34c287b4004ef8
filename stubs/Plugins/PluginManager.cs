/*
 * Stand-in for the native plug-in manager the game is built against: start-up and remote config,
 * system popups (shown on the console, answered by a button click the host or a test makes),
 * rate-this-app, feature switches, interactive ad-icon places, the offer wall, event logging and
 * the app store. The billing service is not rebuilt: a real-money purchase fails unpaid; only code
 * among the tests may approve payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum PMFunctionality { IAP, CacheTitle }

public interface IPurchaseArgs { }

public static class PluginManager
{
    sealed class PurchaseArgs : IPurchaseArgs { }

    public static event Action PluginManagerIsReadyEvent;
    public static event Action RefreshConfigSuccessEvent;
    public static event Action<string> PopupButtonClickEvent;
    public static event Action RateThisAppWasOpenEvent;
    public static event Action RateThisAppSuccessEvent;
    public static event Action RateThisAppFailEvent;

    /// <summary>Frames the native side takes to start and answer.</summary>
    public static int StartFrames = 1;
    public static bool IsReady { get; private set; }
    /// <summary>Remote configuration the manager serves; the host may fill it before start.</summary>
    public static readonly Dictionary<string, string> RemoteParameters = new Dictionary<string, string>();
    public static readonly HashSet<PMFunctionality> EnabledFunctionalities = new HashSet<PMFunctionality>();
    public static readonly HashSet<PMFunctionality> EnabledInReview = new HashSet<PMFunctionality>();
    public static readonly List<(float x, float y, float size)> InteractiveIconPlaces = new List<(float, float, float)>();
    public static readonly List<(string name, Dictionary<string, string> parameters)> LoggedEvents = new List<(string, Dictionary<string, string>)>();
    public static int OfferWallPoints;
    /// <summary>The popup on screen: its title, message and buttons; null when none is shown.</summary>
    public static (string title, string message, string[] buttons)? CurrentPopup { get; private set; }

    public static void StartPluginManager()
    {
        NativeLayer.Answer(StartFrames, () =>
        {
            IsReady = true;
            PluginManagerIsReadyEvent?.Invoke();
            RefreshConfigSuccessEvent?.Invoke();
        });
    }

    public static bool IsFunctionalityEnable(PMFunctionality functionality) { return EnabledFunctionalities.Contains(functionality); }
    public static bool IsFunctionalityEnableInReview(PMFunctionality functionality) { return EnabledInReview.Contains(functionality); }

    public static void ShowPopup(string title, string message, string[] buttons)
    {
        CurrentPopup = (title, message, buttons);
        Debug.Log("Popup [" + title + "] " + message + " {" + string.Join(" | ", buttons ?? new string[0]) + "}");
    }

    /// <summary>The user taps a button of the popup on screen.</summary>
    public static void ClickPopupButton(int index)
    {
        if (CurrentPopup == null) throw new InvalidOperationException("No popup is shown");
        string button = CurrentPopup.Value.buttons[index];
        CurrentPopup = null;
        PopupButtonClickEvent?.Invoke(button);
    }

    /// <summary>The user answers the rate-this-app prompt.</summary>
    public static void AnswerRateThisApp(bool rated)
    {
        RateThisAppWasOpenEvent?.Invoke();
        if (rated) RateThisAppSuccessEvent?.Invoke(); else RateThisAppFailEvent?.Invoke();
    }

    public static void RegisterInteractiveIconPlace(float x, float y, float size) { InteractiveIconPlaces.Add((x, y, size)); }

    public static void UnregisterInteractiveIconPlace(float x, float y, float hideTime)
    {
        InteractiveIconPlaces.RemoveAll(p => p.x == x && p.y == y);
    }

    public static void ShowOfferWall(string variant) { Debug.Log("Offer wall " + variant + " is not available here"); }
    public static int GetOfferWallPoints(string variant) { return OfferWallPoints; }

    public static void LogEvent(string name) { LogEvent(name, new Dictionary<string, string>()); }

    public static void LogEvent(string name, Dictionary<string, string> parameters)
    {
        LoggedEvents.Add((name, new Dictionary<string, string>(parameters ?? new Dictionary<string, string>())));
        Debug.Log("LogEvent " + name + (parameters == null || parameters.Count == 0 ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
    }

    internal static void Reset()
    {
        IsReady = false; StartFrames = 1; OfferWallPoints = 0; CurrentPopup = null;
        RemoteParameters.Clear(); EnabledFunctionalities.Clear(); EnabledInReview.Clear(); InteractiveIconPlaces.Clear(); LoggedEvents.Clear();
        Store.Reset();
    }

    /// <summary>The app store: products are registered at init; ownership is kept while the app runs.</summary>
    public static class Store
    {
        public static event Action InitPurchasesSucceeded;
        public static event Action InitPurchasesFailed;
        public static event Action<string, IPurchaseArgs> PurchaseSucceeded;
        public static event Action<string> PurchaseFailed;
        public static event Action RestorePurchasesSucceeded;
        public static event Action RestorePurchasesFailed;

        static readonly HashSet<string> products = new HashSet<string>();
        static readonly HashSet<string> boughtForRealMoney = new HashSet<string>();
        static readonly HashSet<string> unlocked = new HashSet<string>();
        /// <summary>Formatted prices the store reports per product.</summary>
        public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
        /// <summary>Set only by tests: the billing service takes the payment.</summary>
        internal static bool PaymentsApproved;

        public static void InitInapps(string[] productIds)
        {
            NativeLayer.Answer(StartFrames, () =>
            {
                products.UnionWith(productIds);
                InitPurchasesSucceeded?.Invoke();
            });
        }

        public static void BuyInapp(string productId, bool consumable)
        {
            NativeLayer.Answer(StartFrames, () =>
            {
                if (!PaymentsApproved || !products.Contains(productId)) { PurchaseFailed?.Invoke(productId); return; }
                if (!consumable) boughtForRealMoney.Add(productId);
                PurchaseSucceeded?.Invoke(productId, new PurchaseArgs());
            });
        }

        public static void RestoreInapps()
        {
            NativeLayer.Answer(StartFrames, () =>
            {
                if (products.Count == 0) { RestorePurchasesFailed?.Invoke(); return; }
                foreach (string id in boughtForRealMoney.ToArray()) PurchaseSucceeded?.Invoke(id, new PurchaseArgs());
                RestorePurchasesSucceeded?.Invoke();
            });
        }

        /// <summary>Unlocks without payment; the store then reports it as a purchase success.</summary>
        public static void UnlockInapp(string productId)
        {
            unlocked.Add(productId);
            NativeLayer.Answer(StartFrames, () => PurchaseSucceeded?.Invoke(productId, new PurchaseArgs()));
        }
        public static bool IsInappBought(string productId) { return boughtForRealMoney.Contains(productId) || unlocked.Contains(productId); }
        public static bool IsInappLock(string productId) { return !IsInappBought(productId); }
        public static bool InappBoughtForRealMoney(string productId) { return boughtForRealMoney.Contains(productId); }
        public static string GetInappFormattedPrice(string productId) { return Prices.TryGetValue(productId, out string price) ? price : string.Empty; }

        internal static void Reset()
        {
            products.Clear(); boughtForRealMoney.Clear(); unlocked.Clear(); Prices.Clear(); PaymentsApproved = false;
        }
    }
}

public static class PluginManagerUtil
{
    public static int GetRemoteParameterInt(string name, int defaultValue)
    {
        return PluginManager.RemoteParameters.TryGetValue(name, out string value) && int.TryParse(value, out int parsed) ? parsed : defaultValue;
    }
}
