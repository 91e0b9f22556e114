// Stand-in for the Soomla store (namespace Soomla.Store), the billing service behind IAPManager: only what
// IAPManager calls. It answers UNPAID: every purchase fails and every balance is 0. Only a test may make
// it answer paid, by setting StoreInventory.TestAnswerPaid; then purchases succeed and are counted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
    public static class SoomlaStore
    {
        /// <summary>Initialises the store and reports it through onInitialized.</summary>
        public static void Initialize(Action onInitialized)
        {
            Debug.Log("Soomla: store initialized");
            onInitialized();
        }
    }

    public static class StoreInventory
    {
        private static bool testAnswerPaid;

        /// <summary>
        /// Set by tests only: purchases succeed and bought items are owned. Turning it off forgets what
        /// was bought, so each test that turns it on starts owning nothing.
        /// </summary>
        public static bool TestAnswerPaid
        {
            get { return testAnswerPaid; }
            set
            {
                testAnswerPaid = value;
                if (!value)
                {
                    balances.Clear();
                }
            }
        }

        private static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

        /// <summary>Buys one of the item; onDone answers whether the purchase succeeded.</summary>
        public static void BuyItem(string itemId, Action<bool> onDone)
        {
            if (!TestAnswerPaid)
            {
                Debug.Log("Soomla: purchase of " + itemId + " failed (not paid)");
                onDone(false);
                return;
            }
            int balance;
            balances.TryGetValue(itemId, out balance);
            balances[itemId] = balance + 1;
            Debug.Log("Soomla: purchase of " + itemId + " succeeded");
            onDone(true);
        }

        public static int GetItemBalance(string itemId)
        {
            int balance;
            if (!TestAnswerPaid || !balances.TryGetValue(itemId, out balance))
            {
                return 0;
            }
            return balance;
        }
    }
}
