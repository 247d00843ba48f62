/*
 * Abstract base for in-app product stores. Subclasses implement querying inventory, checking,
 * buying, restoring and purging purchases, and they report progress by invoking the public Action
 * fields. When logging is on, the constructor attaches a handler to each of the eleven actions
 * that writes the event through Serilog's static Log. Each log helper checks _DoLog again and adds
 * a TAG property to the entry.
 */
using System;
using System.Collections.Generic;

using Serilog;

namespace SelreBex.ProductManagerXamarin
{
    //---------------------------------------------
    // Provides APIs to check availability, purchase, 
    // and query inventory for purchases.
    //
    public abstract class IProductManager
    {
        //
        // Actions
        //
        public Action<string> ProductManagerPurchaseProcessingError;
        /// <summary>
        /// These are public delegate fields, not events. Any code can invoke them, and assigning
        /// with = instead of += drops the logging handlers that the constructor attached.
        /// </summary>
        public Action ProductManagerInventoryUpdated;
        public Action<IInAppProduct> ProductManagerProductPurchaseStarted;
        public Action<IInAppProduct> ProductManagerProductPurchaseSucceeded;
        public Action<IInAppProduct> ProductManagerProductPurchaseFailed;
        public Action<IInAppProduct> ProductManagerProductPurchaseCanceled;
        public Action ProductManagerProductRestoreStarted;
        public Action<IInAppProduct> ProductManagerProductRestoreSucceed;
        public Action ProductManagerProductRestoreFinished;
        public Action ProductManagerProductRestoreFailed;
        public Action ProductManagerProductRestoreCanceled;


        
        //------------------
        // Fields 
        //
        protected Dictionary<string, IInAppProduct> _ContentPackByProductId;


        //------------------
        // Fields 
        //
        protected readonly bool _DoLog;


        /// <summary>
        /// Abstract, so each subclass decides how the product list is fetched and when
        /// ProductManagerInventoryUpdated is raised.
        /// </summary>
        public abstract void QueryInventory(List<IInAppProduct> products);
        public abstract void RequeryInventory();

        public abstract bool ProductIsPurchased(string productId);
        public abstract void PurchaseProduct(string productId); 
        public abstract void RestorePreviousPurchases();
        public abstract void PurgePurchases();

        //
        // Constructor
        //
        protected IProductManager(bool doLog = true)
        {
            // Set before the subscriptions because the Log helpers read this flag on every call.
            _DoLog = doLog;

            if(_DoLog)
            {
                // The lambdas read the static TAG field when they run, not when they are attached.
                // A later change to TAG therefore changes what these handlers log.
                ProductManagerPurchaseProcessingError += (msg) => { LogError(TAG, "ProductManagerPurchaseProcessingError {0}", msg); };
                ProductManagerInventoryUpdated += () => { LogInfo(TAG, "ProductManagerInventoryUpdated"); };
                // A null product is logged with an empty name instead of throwing.
                ProductManagerProductPurchaseStarted += (product) => { LogInfo(TAG, "ProductManagerProductPurchaseStarted {0}", (product != null ? product.name : string.Empty)); };
                ProductManagerProductPurchaseSucceeded += (product) => { LogInfo(TAG, "ProductManagerProductPurchaseSucceeded {0}", (product != null ? product.name : string.Empty)); };
                // Purchase and restore failures, and processing errors, log at Error level.
                // Cancellations log at Warning, and all other events at Information.
                ProductManagerProductPurchaseFailed += (product) => { LogError(TAG, "ProductManagerProductPurchaseFailed {0}", (product != null ? product.name : string.Empty)); };
                ProductManagerProductPurchaseCanceled += (product) => { LogWarn(TAG, "ProductManagerProductPurchaseCanceled {0}", (product != null ? product.name : string.Empty)); };
                ProductManagerProductRestoreStarted += () => { LogInfo(TAG, "ProductManagerProductRestoreStarted"); };
                ProductManagerProductRestoreSucceed += (product) => { LogInfo(TAG, "ProductManagerProductRestoreSucceed {0}", (product != null ? product.name : string.Empty)); };
                ProductManagerProductRestoreFinished += () => { LogInfo(TAG, "ProductManagerProductRestoreFinished"); };
                ProductManagerProductRestoreFailed += () => { LogError(TAG, "ProductManagerProductRestoreFailed"); };
                ProductManagerProductRestoreCanceled += () => { LogWarn(TAG, "ProductManagerProductRestoreCanceled"); };
            }
        }


        //------------------------
        // Logger
        //
        protected static string TAG = "IProductManager";

        /// <summary>
        /// Serilog's ForContext attaches the tag as a "TAG" property, and the {0} placeholders in
        /// the templates are filled by position from propertyValues.
        /// </summary>
        protected void LogInfo(string tag, string messageTemplate, params object[] propertyValues)
        {
            if (_DoLog) { Log.ForContext("TAG", tag).Information(messageTemplate, propertyValues); }
        }

        /// <summary>
        /// None of the constructor's handlers log at Debug level, so only subclasses can reach this
        /// helper.
        /// </summary>
        protected void LogDebug(string tag, string messageTemplate, params object[] propertyValues)
        {
            if (_DoLog) { Log.ForContext("TAG", tag).Debug(messageTemplate, propertyValues); }
        }

        protected void LogWarn(string tag, string messageTemplate, params object[] propertyValues)
        {
            if (_DoLog) { Log.ForContext("TAG", tag).Warning(messageTemplate, propertyValues); }
        }

        protected void LogError(string tag, string messageTemplate, params object[] propertyValues)
        {
            if (_DoLog) { Log.ForContext("TAG", tag).Error(messageTemplate, propertyValues); }
        }

        /// <summary>
        /// This overload passes the exception to Serilog, so its details are recorded with the
        /// entry.
        /// </summary>
        protected void LogError(string tag, Exception e, string messageTemplate, params object[] propertyValues)
        {
            if (_DoLog) { Log.ForContext("TAG", tag).Error(e, messageTemplate, propertyValues); }
        }
    }

}
