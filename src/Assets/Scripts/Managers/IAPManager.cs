/*
 * Lazily created singleton, not a component, that wraps the Soomla store for the single patron
 * pack item. The constructor starts store initialization, and IsInitialized turns true only once
 * Soomla calls back. Ownership checks and purchases both go through StoreInventory with the same
 * item id.
 */
using UnityEngine;
using Soomla.Store;

public class IAPManager
{
    private const string PatronPackItemId = "com.examplegame.dustbunnysweep.patronpack";

    public delegate void PurchaseSuccessDelegate();

    private static IAPManager _singleton;

    public static IAPManager Singleton
    {
        get
        {
            if (_singleton == null)
                _singleton = new IAPManager();
            return _singleton;
        }
    }

    /// <summary>
    /// Debug only: act as if the patron pack were owned
    /// </summary>
    public bool _DebugOwnershipOverride;

    private bool initialized;

    private IAPManager()
    {
        SoomlaStore.Initialize(() => initialized = true);
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    public bool DoWeOwnPatronPack()
    {
        // Owned when the debug override is set or the store balance for the item is above zero.
        return _DebugOwnershipOverride || StoreInventory.GetItemBalance(PatronPackItemId) > 0;
    }

    public void BuyPatronPack(PurchaseSuccessDelegate onSuccess)
    {
        StoreInventory.BuyItem(PatronPackItemId, success =>
        {
            if (success)
            {
                // The caller's delegate runs only on success; a failure logs and shows a localized
                // error box instead.
                onSuccess();
            }
            else
            {
                Debug.Log("patron pack purchase failed");
                GenericTextBoxController.PopUpTextBox(LocalizationManager.GetString(DBSString.ErrorPurchaseFailed));
            }
        });
    }
}
