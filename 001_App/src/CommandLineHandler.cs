/*
 * Maps the first command-line argument to ServiceManager actions and returns true only for one of
 * three known verbs, which ServiceManager passes when it relaunches this executable elevated.
 */
namespace App
{
    internal static class CommandLineHandler
    {
        public static bool HandleArguments(string[] arguments)
        {
            if (null == arguments || arguments.Length < 1)
                return false;

            // This verb only calls StartService, which returns at once if the service is already
            // running.
            if ("restart-service" == arguments[0])
            {
                ServiceManager.StartService();
                return true;
            }

            if ("stop-service" == arguments[0])
            {
                ServiceManager.StopService();
                return true;
            }

            if ("stop-and-restart-service" == arguments[0])
            {
                ServiceManager.StopService();
                ServiceManager.StartService();
                return true;
            }

            return false;
        }
    }
}
