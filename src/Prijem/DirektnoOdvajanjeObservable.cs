using System.Collections.ObjectModel;
using System.Linq;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// The loaded lines of the direct separation list.
    /// </summary>
    public class DirektnoOdvajanjeObservable<T> : ObservableCollection<T> where T : DirektnoOdvajanjeModel
    {
        /// <summary>
        /// The line with that doID, or null when it is not loaded.
        /// </summary>
        public T getItemByKey(int doID)
        {
            return this.FirstOrDefault(i => i.doID == doID);
        }
    }
}
