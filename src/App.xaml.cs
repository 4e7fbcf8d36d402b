using System.Windows;

namespace GarriNor {
    public partial class App : Application {
    }
}
