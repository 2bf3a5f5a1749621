/*
 * Sets the taskbar progress indicator for a window through the shell's ITaskbarList3 COM object.
 * Both public methods first check for Windows 6.1 or later and do nothing otherwise. When the
 * version is supported, they go through TaskbarList, which creates and initialises one shared COM
 * instance on first use and reuses it afterwards.
 */
using System;
using System.Runtime.InteropServices;


namespace CyviNo.Shell
{
    public partial class TaskbarController
    {
        private static ITaskbarList3 _taskbarList;
        private static ITaskbarList3 TaskbarList
        {
            get
            {
                // The unlocked check skips the lock once the instance exists; the second check
                // inside the lock stops two threads that both saw null from each creating one.
                if (_taskbarList == null)
                {
                    lock (typeof(TaskbarController))
                    {
                        if (_taskbarList == null)
                        {
                            // Published only after HrInit, so no other thread uses it before.
                            ITaskbarList3 taskbarList = (ITaskbarList3)new CTaskbarList();
                            taskbarList.HrInit();
                            _taskbarList = taskbarList;
                        }
                    }
                }

                return _taskbarList;
            }
        }

        /// <summary>
        /// The shell's TaskbarList COM class; creating it gives the object behind ITaskbarList3.
        /// </summary>
        [ComImport, Guid("56fdf344-fd6d-11d0-958a-006097c9a090"), ClassInterface(ClassInterfaceType.None)]
        private class CTaskbarList { }

        [ComImport, Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITaskbarList3 {
            [PreserveSig]
            void HrInit();
            [PreserveSig]
            void AddTab(IntPtr hwnd);
            [PreserveSig]
            void DeleteTab(IntPtr hwnd);
            [PreserveSig]
            void ActivateTab(IntPtr hwnd);
            [PreserveSig]
            void SetActiveAlt(IntPtr hwnd);
            [PreserveSig]
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);
            /// <summary>
            /// Without PreserveSig, a failing HRESULT from these two methods is turned into a
            /// thrown exception.
            /// </summary>
            void SetProgressValue(IntPtr hWnd, ulong ullCompleted, ulong ullTotal);
            void SetProgressState(IntPtr hWnd, TaskbarProgressState tbpFlags);
        }

        /// <summary>
        /// Values match the shell's TBPF flags and are passed straight to SetProgressState.
        /// </summary>
        public enum TaskbarProgressState {
            NoProgress = 0,
            Indeterminate = 0x1,
            Normal = 0x2,
            Error = 0x4,
            Paused = 0x8
        }

        private static bool supportedOS {
            get {
                Version q = Environment.OSVersion.Version;
                // Version 6.1 is Windows 7, where taskbar progress first appeared; for example,
                // 6.0 gives false, while 6.1 and 10.0 give true.
                return q.Major > 6 || q.Major == 6 && q.Minor >= 1;
            }
        }

        public static void SetProgressState(IntPtr hWnd, TaskbarProgressState state) {
            if(supportedOS)
                TaskbarList.SetProgressState(hWnd, state);
        }

        public static void SetProgressValue(IntPtr hWnd, ulong current, ulong maximum) {
            if(supportedOS)
                TaskbarList.SetProgressValue(hWnd, current, maximum);
        }
    }
}
