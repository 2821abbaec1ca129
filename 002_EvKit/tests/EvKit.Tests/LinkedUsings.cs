// Linked files name WPF namespaces in `using` lines they do not use.
namespace System.Windows { }
namespace System.Windows.Threading { }
