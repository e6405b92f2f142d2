/*
 * Holds a named mutex so only one UI instance runs. A second process gets false from
 * TryAcquireInstance and can call BroadcastActivation, and ReleaseInstance frees the mutex on
 * exit.
 */
using System;
using System.Threading;
using tntdrive_ui_wpf;

namespace App
{
    internal static class SingleInstance
    {
        public static bool TryAcquireInstance()
        {
            Mutex instance = new(true, InstanceName, out bool createdNew);
            if (false == createdNew)
            {
                instance.Dispose();
                return false;
            }

            _instance = createdNew ? instance : null;
            return createdNew;
        }

        public static void BroadcastActivation()
        {
            // The message id is registered by name, so every process gets the same value for
            // ActivationMessageId.
            User32.PostMessage(
                new IntPtr(0xFFFF),
                ActivationMessageId,
                IntPtr.Zero,
                IntPtr.Zero);
        }

        public static void ReleaseInstance()
        {
            if (null == _instance)
                return;

            // ReleaseMutex must run on the thread that created the mutex in TryAcquireInstance.
            _instance.ReleaseMutex();
            _instance.Dispose();
            _instance = null;
        }

        private static Mutex _instance;

        private static readonly string InstanceName = Constants.UserInterfaceSingleInstanceName;
        public static readonly int ActivationMessageId = User32.RegisterWindowsMessage(Constants.UserInterfaceRestoreMessageName);
    }
}
