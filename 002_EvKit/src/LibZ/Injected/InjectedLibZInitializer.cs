namespace LibZ.Injected
{
    /// <summary>
    /// Do not edit! This code will be injected.
    /// </summary>
    /// <remarks>
    /// This solves the problem with parallel loading of assemblies. 
    /// 
    /// .NET assembly class constructors (static constructors) are executed 
    /// inside lock synchonization block (specifically per type, i.e. 
    /// multiple threads can execute on multiple different types simultaneously)
    /// 
    /// In our case multiple threads try to load multiple different assemblies 
    /// at the same time, which causes a new thread to start. However LibZ 
    /// (the assembly that locks the types) was not yet initialized and thus it 
    /// will re-spin, execute this class constructor, lock on it and wait for 
    /// other running thread to finish. This will result in deadlock.
    /// </remarks>
    class LibZInitializer
    {
        private static int _initialized;

        // ReSharper disable once UnusedMember.Global
        // is injected into weaved modules
        public static void Initialize()
        {
            // using compare-exchange with full barier (aka Interlocked.Exchange) so that 
            // all static field setters and static constructors finish before the libz is initialized
            // this prevents first usages of libz before all other static constructors are initialized
            if (System.Threading.Interlocked.CompareExchange(ref _initialized, 1, 0) != 0) return;

            InitializeAsmZ();
            InitializeLibZ();
            InitializeDecoders();
        }

        // ReSharper disable once UnusedMember.Local
        // executed via weaved call in Initialize
        private static void InitializeAsmZ() => AsmZResolver.Initialize();

        // ReSharper disable once UnusedMember.Local
        // executed via weaved call in Initialize
        private static void InitializeLibZ()
        {
        }

        // ReSharper disable once UnusedMember.Local
        // executed via weaved call in Initialize
        private static void InitializeDecoders()
        {
        } 
	}
}
