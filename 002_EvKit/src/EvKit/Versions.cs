using System.Collections.Generic;

namespace EvKit
{
	/// <summary>
	/// The structure versions of the configuration files that this build can read. A file whose
	/// version is not listed is shown as unsupported.
	/// </summary>
	public static class Versions
    {
        public static List<double> supported_board_structure_versions = new List<double>() { 1.0, 2.0, 2.1, 2.2, 2.3, 2.4, 2.5, 2.6 };
        public static List<double> supported_stream_structure_versions = new List<double>() { 1.0, 2.0, 2.1 };
        public static List<double> supported_macro_structure_versions = new List<double>() { 1.0 };
        public static List<double> supported_register_xml_versions = new List<double>() { 1.0, 2.0, 3.2 };
        /// <summary>
        /// The layout of the cloud's client version reply that this build understands.
        /// </summary>
        public static double gcp_client_structure_version = 1.0;
    }
}
