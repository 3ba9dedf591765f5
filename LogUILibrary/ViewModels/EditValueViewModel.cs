/*
 * Holds one named text value for editing, built through ViewModelSource so its virtual members
 * gain POCO change notification.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

namespace LogUILibrary.ViewModels {
    [POCOViewModel]
    public class EditValueViewModel {
        protected EditValueViewModel() { }
        public static EditValueViewModel Create() {
            return ViewModelSource.Create<EditValueViewModel>(() => new EditValueViewModel());
        }
        /// <summary>
        /// Only Value is virtual, so ValueName raises no change notification.
        /// </summary>
        public virtual string Value { get; set; }
        public string ValueName { get; set; }
    }
}
