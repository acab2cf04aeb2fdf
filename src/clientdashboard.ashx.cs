namespace clientdashboard {
    using Microsoft.VisualBasic.Devices;
    using Microsoft.VisualBasic;

    public partial class clientdashboard  : BLL.BllDisposable {

        public clientdashboard() {
        }

    }
}
