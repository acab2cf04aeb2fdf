namespace clientdashboard {
    using Microsoft.VisualBasic;

    public partial class clientdashboard  : BLL.BllDisposable {

        public clientdashboard() {
        }

    }
}
