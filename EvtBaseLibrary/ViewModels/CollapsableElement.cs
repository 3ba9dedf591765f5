/*
 * View model for a collapsible UI element whose collapsed state lives in a
 * PersistentCollapsableElement rather than in the view model itself. IsHidden is the single source
 * of that state. IsVisible and HideShow are derived from it, and their change notifications are
 * raised when it changes.
 */
using DevExpress.Mvvm;

namespace EvtBaseLibrary.ViewModels
{


    /// <summary>
    /// Single visual element collapsable
    /// </summary>
    public class CollapsableElement : ViewModelBase
    {
        internal CollapsableElement(PersistentCollapsableElement persistentCollapsableElement)
        {
            PersistentCollapsableElement = persistentCollapsableElement;
        }

        PersistentCollapsableElement PersistentCollapsableElement { get; set; }

        public virtual bool IsHidden
        {
            get
            {
                return PersistentCollapsableElement.IsCollapsed;
            }
            set
            {
                // Returning early on no change avoids needless notifications and avoids clearing
                // IsAuto, which the persisted setter resets on every write.
                if (PersistentCollapsableElement.IsCollapsed == value)
                    return;

                PersistentCollapsableElement.IsCollapsed = value;

                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => HideShow);
            }
        }

        public bool IsVisible
        {
            get
            {
                return !IsHidden;
            }
            set
            {
                IsHidden = !value;
            }
        }

        /// <summary>
        /// Writes pass straight to the persisted object; any later change through IsHidden sets it
        /// back to false.
        /// </summary>
        public bool IsAuto
        {
            get { return PersistentCollapsableElement.IsAuto; }
            set { PersistentCollapsableElement.IsAuto = value; }
        }

        public string HideShow
        {
            get
            {
                return IsHidden ? "Show" : "Hide";
            }
        }
    }
}
