/*
 * Registers the parser, file and set handler services and both view models in the shared default
 * SimpleIoc container, then hands view model instances to bindings. Each getter registers its view
 * model again if that registration is missing before resolving it, and Cleanup releases whichever
 * view models are registered.
 */
using EvKit.SensorInfrastructure.Helpers;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Parsers;
using GalaSoft.MvvmLight.Ioc;


namespace EvKit.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            SimpleIoc.Default.Register<IXmlParser, XmlParser>();
            SimpleIoc.Default.Register<IFileHandler, FileHandler>();
            SimpleIoc.Default.Register<ISetHandler, SetHandler>();
            SimpleIoc.Default.Register<SensorViewModel>();
            SimpleIoc.Default.Register<PWMViewModel>();
        }

        public SensorViewModel SensorViewModel
        {
            get
            {
                if(!SimpleIoc.Default.IsRegistered<SensorViewModel>())
                {
                    SimpleIoc.Default.Register<SensorViewModel>();
                }
                
                // SimpleIoc keeps the default instance, so repeated calls return the same
                // SensorViewModel.
                return SimpleIoc.Default.GetInstance<SensorViewModel>();
            }
        }

        public PWMViewModel PWMViewModel
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<PWMViewModel>())
                {
                    SimpleIoc.Default.Register<PWMViewModel>();
                }

                return SimpleIoc.Default.GetInstance<PWMViewModel>();
            }
        }

        public static void Cleanup()
        {
            // Static, so it needs no locator instance; GetInstance builds a registered view model
            // that was never resolved, just to clean it up.
            if (SimpleIoc.Default.IsRegistered<SensorViewModel>())
                SimpleIoc.Default.GetInstance<SensorViewModel>().Cleanup();
            if (SimpleIoc.Default.IsRegistered<PWMViewModel>())
                SimpleIoc.Default.GetInstance<PWMViewModel>().Cleanup();
        }
    }
}
