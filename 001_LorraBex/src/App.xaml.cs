using System.Windows;

namespace LorraBex {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
    }
}
