/*
 * Declares part of a partial class derived from BLL.BllDisposable, with an empty constructor.
 */
namespace clientdashboard {

    public partial class clientdashboard  : BLL.BllDisposable {

        /// <summary>
        /// Only the implicit base constructor call runs here.
        /// </summary>
        public clientdashboard() {
        }

    }
}
