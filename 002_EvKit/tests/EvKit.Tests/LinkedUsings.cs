// Enums.cs names WPF and PropertyTools namespaces in `using` lines; it uses only the
// [Description] attribute of PropertyTools, which the framework's attribute stands for here.
global using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;

namespace System.Windows { }
namespace System.Windows.Threading { }
namespace PropertyTools.DataAnnotations { }
