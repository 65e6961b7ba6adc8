// Stand-in for the Cross Platform Native Plugins (VoxelBusters.NativePlugins, with the global
// NPBinding and NPSettings): alert dialogs stay open until the host taps one of their buttons
// (NativeDialogs.Tap), share sheets are recorded and reported closed, and the store answers a
// products request with the products NPSettings.Billing holds and every purchase with a FAILED
// transaction: it takes no payments. A test may subclass Billing to answer otherwise.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public class UI
    {
        public delegate void AlertDialogCompletion(string _buttonPressed);

        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, AlertDialogCompletion onCompletion)
        {
            NativeDialogs.Open(title, message, buttons, onCompletion == null ? null : new Action<string>(onCompletion));
        }

        /// <summary>
        /// The plug-in uses this to anchor an iPad popover at the last touch. Here the body is
        /// empty, so the call has no effect.
        /// </summary>
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public enum eShareResult { CLOSED }

    public class ShareSheet
    {
        public string Text { get; set; }
        public string URL { get; set; }
        public Texture2D Image { get; private set; }

        public void AttachImage(Texture2D image) { Image = image; }
    }

    public class Sharing
    {
        public delegate void SharingCompletion(eShareResult result);

        public void ShowView(ShareSheet sheet, SharingCompletion onCompletion)
        {
            Texture2D image = sheet.Image;
            EngineHost.Record("share", sheet.Text + " | " + sheet.URL + " | "
                + (image != null ? "image " + image.width + "x" + image.height : "no image"));
            // The plug-in shows the system share sheet and reports its result once the user
            // dismisses it. Here nothing appears, and CLOSED reaches the callback before ShowView
            // returns.
            if (onCompletion != null) onCompletion(eShareResult.CLOSED);
        }
    }

    public enum eBillingTransactionState { PURCHASED, RESTORED, FAILED }

    public enum eBillingTransactionVerificationState { SUCCESS, NOT_CHECKED, FAILED }

    public class BillingProduct
    {
        public BillingProduct(string name, string productIdentifier, string localizedPrice)
        {
            Name = name;
            ProductIdentifier = productIdentifier;
            LocalizedPrice = localizedPrice;
        }

        public string Name { get; private set; }
        public string ProductIdentifier { get; private set; }
        public string LocalizedPrice { get; private set; }
    }

    public class BillingTransaction
    {
        public BillingTransaction(string productIdentifier, eBillingTransactionState state, eBillingTransactionVerificationState verification)
        {
            ProductIdentifier = productIdentifier;
            TransactionState = state;
            VerificationState = verification;
        }

        public string ProductIdentifier { get; private set; }
        public eBillingTransactionState TransactionState { get; private set; }
        public eBillingTransactionVerificationState VerificationState { get; private set; }
    }

    public class BillingSettings
    {
        public BillingProduct[] Products { get; set; } = new BillingProduct[0];
    }

    public class Billing
    {
        public delegate void ProductsRequestCompletion(BillingProduct[] _regProductsList, string _error);
        public delegate void TransactionCompletion(BillingTransaction[] _transactionList, string _error);

        public static event ProductsRequestCompletion DidFinishProductsRequestEvent;
        public static event TransactionCompletion DidReceiveTransactionInfoEvent;

        public virtual void RequestForBillingProducts(BillingProduct[] products)
        {
            EngineHost.Record("billing", "products requested");
            // The list passed in is ignored, and the answer is whatever NPSettings.Billing holds,
            // including products that were not asked for. The plug-in instead asks the store about
            // the products it is given.
            BillingProduct[] known = NPSettings.Billing.Products ?? new BillingProduct[0];
            if (DidFinishProductsRequestEvent != null) DidFinishProductsRequestEvent(known, null);
        }

        public virtual void BuyProduct(string productId)
        {
            EngineHost.Record("billing", "buy " + productId);
            RaiseTransactionInfo(new BillingTransaction[] {
                new BillingTransaction(productId, eBillingTransactionState.FAILED, eBillingTransactionVerificationState.NOT_CHECKED) },
                "payment not taken");
        }

        /// <summary>Reports transactions to the listeners, as the store does when a purchase ends.</summary>
        protected static void RaiseTransactionInfo(BillingTransaction[] transactions, string error)
        {
            if (DidReceiveTransactionInfoEvent != null) DidReceiveTransactionInfoEvent(transactions, error);
        }

        internal static void ResetStatics()
        {
            DidFinishProductsRequestEvent = null;
            DidReceiveTransactionInfoEvent = null;
        }
    }
}

/// <summary>Host side: the native dialogs now open, newest last. Tap closes one and runs its callback.</summary>
public static class NativeDialogs
{
    private sealed class Dialog
    {
        public string m_title;
        public string m_message;
        public string[] m_buttons;
        public Action<string> m_onCompletion;

        public override string ToString() { return m_title + " | " + m_message + " | " + string.Join(" / ", m_buttons); }
    }

    private static readonly List<Dialog> s_open = new List<Dialog>();

    internal static void Open(string title, string message, string[] buttons, Action<string> onCompletion)
    {
        Dialog dialog = new Dialog { m_title = title, m_message = message, m_buttons = buttons ?? new string[0], m_onCompletion = onCompletion };
        s_open.Add(dialog);
        EngineHost.Record("dialog", dialog.ToString());
    }

    /// <summary>Taps the button of the newest open dialog that has one with this label.</summary>
    public static bool Tap(string label)
    {
        for (int i = s_open.Count - 1; i >= 0; i--)
        {
            Dialog dialog = s_open[i];
            if (Array.IndexOf(dialog.m_buttons, label) < 0) continue;
            s_open.RemoveAt(i);
            if (dialog.m_onCompletion != null) dialog.m_onCompletion(label);
            return true;
        }
        return false;
    }

    internal static void ResetStatics()
    {
        s_open.Clear();
    }
}

public static class NPBinding
{
    public static VoxelBusters.NativePlugins.UI UI { get; } = new VoxelBusters.NativePlugins.UI();
    public static VoxelBusters.NativePlugins.Sharing Sharing { get; } = new VoxelBusters.NativePlugins.Sharing();
    public static VoxelBusters.NativePlugins.Billing Billing { get; set; } = new VoxelBusters.NativePlugins.Billing();

    internal static void ResetStatics()
    {
        Billing = new VoxelBusters.NativePlugins.Billing();
    }
}

public static class NPSettings
{
    public static VoxelBusters.NativePlugins.BillingSettings Billing { get; private set; } = new VoxelBusters.NativePlugins.BillingSettings();

    internal static void ResetStatics()
    {
        Billing = new VoxelBusters.NativePlugins.BillingSettings();
    }
}
