/*
 * Holds a collapsed flag and an auto flag that view models read and write; every write to
 * IsCollapsed also clears IsAuto.
 */
namespace EvtBaseLibrary.ViewModels
{
    public class PersistentCollapsableElement
    {
        #region Members
        bool _IsCollapsed;
        #endregion

        #region Properties
        public bool IsCollapsed
        {
            get
            {
                return _IsCollapsed;
            }
            set
            {
                _IsCollapsed = value;
                IsAuto = false;
            }
        }
        #endregion

        #region Fields
        public bool IsAuto { get; set; }
        #endregion
    }
}
