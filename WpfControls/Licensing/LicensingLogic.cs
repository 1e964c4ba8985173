/*
 * Keeps the licence state as dependency properties on one shared instance and passes licence
 * actions to whichever handlers subscribe. Dialogs read Status, DaysRemaining, OrderID,
 * InstallationID and the related flags from Instance. They call ProcessCode or DeactivateLicense,
 * which hand the work to the OnProcessCode or OnDeactivateLicense handler and return that
 * handler's answer. EndUpdate raises Updated so that listeners can re-read the properties after
 * they have been changed.
 */
using System;
using System.Windows;
using System.Security.Cryptography;

namespace WpfControls.Licensing
{
    public class LicensingLogic : DependencyObject
    {
        /// <summary>
        /// Counts Instance getters that are inside the constructor at the moment, so that a nested
        /// access does not build a second instance.
        /// </summary>
        private static int constructionReentranceCount;

        private static LicensingLogic _instance = null;
        public static LicensingLogic Instance
        {
            get
            {
                if (_instance == null)
                {
                    // If the constructor, or anything it triggers, reads Instance while _instance
                    // is still null, the getter returns null here instead of constructing again.
                    // Callers in that window must cope with null.
                    if (constructionReentranceCount > 0)
                        return null;
                    constructionReentranceCount++;
                    _instance = new LicensingLogic();
                    constructionReentranceCount--;
                }
                return _instance; 
            }
        }

        public static readonly DependencyProperty IsNearExpireProperty =
            DependencyProperty.Register("IsNearExpire", typeof(bool), typeof(LicensingLogic),
                new PropertyMetadata(false));
        public bool IsNearExpire
        {
            get { return (bool)GetValue(IsNearExpireProperty); }
            set { SetValue(IsNearExpireProperty, value); }
        }

        public static readonly DependencyProperty IsOfflineActivatedProperty =
            DependencyProperty.Register("IsOfflineActivated", typeof(bool), typeof(LicensingLogic),
                new PropertyMetadata(false));
        public bool IsOfflineActivated
        {
            get { return (bool)GetValue(IsOfflineActivatedProperty); }
            set { SetValue(IsOfflineActivatedProperty, value); }
        }

        /// <summary>
        /// Coercion callback for DaysRemaining: a negative value is stored as 0, so setting -5
        /// makes the property read 0. Zero and positive values pass through unchanged.
        /// </summary>
        private static object CoerceDaysRemaining(DependencyObject d, object baseValue)
        {
            if ((int)baseValue < 0)
                return 0;
            else
                return baseValue;
        }
        public static readonly DependencyProperty DaysRemainingProperty =
            DependencyProperty.Register("DaysRemaining", typeof(int), typeof(LicensingLogic),
                new PropertyMetadata(0, null, CoerceDaysRemaining));
        public int DaysRemaining
        {
            get { return (int)GetValue(DaysRemainingProperty); }
            set { SetValue(DaysRemainingProperty, value); }
        }

        public static readonly DependencyProperty OrderIDProperty =
            DependencyProperty.Register("OrderID", typeof(string), typeof(LicensingLogic),
                new PropertyMetadata(""));
        public string OrderID
        {
            get { return (string)GetValue(OrderIDProperty); }
            set { SetValue(OrderIDProperty, value); }
        }

        public static readonly DependencyProperty InstallationIDProperty =
            DependencyProperty.Register("InstallationID", typeof(string), typeof(LicensingLogic),
                new PropertyMetadata(""));
        public string InstallationID
        {
            get { return (string)GetValue(InstallationIDProperty); }
            set { SetValue(InstallationIDProperty, value); }
        }

        public static readonly DependencyProperty ErrorStringProperty =
            DependencyProperty.Register("ErrorString", typeof(string), typeof(LicensingLogic),
                new PropertyMetadata(""));
        public string ErrorString
        {
            get { return (string)GetValue(ErrorStringProperty); }
            set { SetValue(ErrorStringProperty, value); }
        }

        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(LicenseStatus), typeof(LicensingLogic),
                new PropertyMetadata(LicenseStatus.NotInitialized));
        public LicenseStatus Status
        {
            get { return (LicenseStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public class OnProcessCodeEventArgs : EventArgs
        {
            public string Code { get; set; }
        }

        /// <summary>
        /// Results that an OnProcessCode handler returns. ProcessCode also returns InternalError
        /// when no handler is attached.
        /// </summary>
        public enum ProcessCodeResult { InternalError, Success, ErrorInCode, ServerConnectionError, Failure, Canceled };
        public delegate ProcessCodeResult OnProcessCodeEventHandler(object sender, OnProcessCodeEventArgs e);
        public event OnProcessCodeEventHandler OnProcessCode;
        /// <summary>
        /// Returns InternalError when there is no subscriber and otherwise the handler's result. If
        /// several handlers are attached, the multicast call returns only the last handler's
        /// result.
        /// </summary>
        public ProcessCodeResult ProcessCode(string code)
        {
            if (OnProcessCode == null)
                return ProcessCodeResult.InternalError;

            return OnProcessCode(this, new OnProcessCodeEventArgs() { Code = code });
        }

        public class OnDeactivateLicenseEventArgs : EventArgs
        {
            public string NotifyEmail { get; set; }
        }

        public delegate bool OnDeactivateLicenseEventHandler(object sender, OnDeactivateLicenseEventArgs e);
        public event OnDeactivateLicenseEventHandler OnDeactivateLicense;
        /// <summary>
        /// Follows the same pattern as ProcessCode: it returns false when there is no subscriber
        /// and otherwise the handler's answer. notifyEmail is passed on as given and is null by
        /// default.
        /// </summary>
        public bool DeactivateLicense(string notifyEmail = null)
        {
            if (OnDeactivateLicense == null)
                return false;

            return OnDeactivateLicense(this, new OnDeactivateLicenseEventArgs() { NotifyEmail = notifyEmail });
        }

        public delegate void UpdatedEventHandler(object sender, EventArgs e);
        public event UpdatedEventHandler Updated;
        /// <summary>
        /// Raises Updated with empty arguments and does nothing when no one is subscribed. Nothing
        /// in this class calls it, so the code that sets the properties has to call it for
        /// listeners to refresh.
        /// </summary>
        public void EndUpdate()
        {
            if (Updated != null)
                Updated(this, new EventArgs());
        }
    }
}
