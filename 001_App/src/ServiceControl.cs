/*
 * Queries, starts and stops the Windows service named by Constants.ServiceName. QueryStatus
 * reports an unreachable service as a failed ServiceState instead of throwing. Each OrElevate
 * method acts directly first. On any exception it relaunches this executable with the runas verb
 * and an argument that CommandLineHandler maps back to StartService or StopService.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Reflection;
using tntdrive_ui_wpf;

namespace App
{
    /// <summary>
    /// Snapshot of one status query; when IsSuccess is false, Status is not a real reading.
    /// </summary>
    internal readonly struct ServiceState
    {
        public ServiceState(bool isSuccess, ServiceControllerStatus status)
        {
            IsSuccess = isSuccess;
            Status = status;
        }

        public bool IsSuccess { get; }

        public ServiceControllerStatus Status { get; }

        public bool IsRunning => IsSuccess && ServiceControllerStatus.Running == Status;

        public bool IsStopped => IsSuccess && ServiceControllerStatus.Stopped == Status;
    }

    internal static class ServiceManager
    {
        public static ServiceState QueryStatus()
        {
            try
            {
                using ServiceController controller = new(Constants.ServiceName);
                ServiceControllerStatus status = controller.Status;
                return new ServiceState(true, status);
            }
            catch (InvalidOperationException)
            {
                // Stopped is stored, but IsRunning and IsStopped both return false here, so
                // callers can tell a failed query from a stopped service.
                return new ServiceState(false, ServiceControllerStatus.Stopped);
            }
        }

        public static void StartOrElevate()
        {
            try
            {
                StartService();
            }
            catch (Exception)
            {
                // Lacking rights and a timed-out wait both land here and trigger the elevated
                // retry.
                StartElevatedAction("restart-service");
            }
        }

        public static void StopOrElevate()
        {
            try
            {
                StopService();
            }
            catch (Exception)
            {
                StartElevatedAction("stop-service");
            }
        }

        public static void RestartOrElevate()
        {
            try
            {
                // The stop has to come first, since StartService returns at once while the service
                // is still Running.
                StopService();
                StartService();
            }
            catch (Exception)
            {
                StartElevatedAction("stop-and-restart-service");
            }
        }

        public static void StartService()
        {
            using ServiceController controller = new(Constants.ServiceName);
            controller.Refresh();

            if (ServiceControllerStatus.Running == controller.Status)
                return;

            // A start already under way is only awaited, not issued again.
            if (ServiceControllerStatus.StartPending == controller.Status)
            {
                controller.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                return;
            }

            // A stopping service is first waited on until Stopped, then falls through to Start.
            if (ServiceControllerStatus.StopPending == controller.Status)
            {
                controller.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
            }

            controller.Start();
            controller.WaitForStatus(ServiceControllerStatus.Running, Timeout);
        }

        public static void StopService()
        {
            using ServiceController controller = new(Constants.ServiceName);
            controller.Refresh();

            if (ServiceControllerStatus.Stopped == controller.Status)
                return;

            if (ServiceControllerStatus.StopPending == controller.Status)
            {
                controller.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                return;
            }

            controller.Stop();
            controller.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
        }

        private static void StartElevatedAction(string action)
        {
            try
            {
                using Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = Environment.ProcessPath,
                    Arguments = action,
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden,
                });

                // Process.Start can return null when no new process is started; otherwise this
                // blocks until the elevated process exits, so callers see the final state.
                process?.WaitForExit();
            }
            catch (System.ComponentModel.Win32Exception exception)
            {
                // A declined elevation prompt shows up as Win32Exception and is rethrown with a
                // localized message.
                throw new InvalidOperationException(Strings.GetText("Error_ServiceElevationCancelled"), exception);
            }
        }

        /// <summary>
        /// Limit for every WaitForStatus call; exceeding it throws.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    }
}
