/*
 * Wraps the winmm joystick API around one set of static buffers. InitJoy resets the driver state,
 * queries device 0 once, stores its capabilities and first position in a private device list, and
 * prints the button help text. joy_event_captur is then polled. For each stored device it reads
 * the position through joyGetPosEx or joyGetPos, compares it with the reading kept from the
 * previous poll, and turns the difference into a list of button and axis events. Other classes
 * read the shared js, jsx and joycap buffers directly after these calls, so InitJoy must run
 * before any polling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace TMQuickControl
{
    /// <summary>
    /// Every member is static, so the process has one joystick state and all callers share the same
    /// jsx buffer.
    /// </summary>
    class JoyParameter
    {
        #region Dll

        //Import joyGetPos function from winmm.dll
        [DllImport(@"winmm.dll", EntryPoint = "joyGetPos")]
        public static extern int joyGetPos(int uJoyID, ref JOYINFO pji);

        //Import joyGetPosEx function from winmm.dll
        [DllImport(@"winmm.dll", EntryPoint = "joyGetPosEx")]
        public static extern int joyGetPosEx(int uJoyID, ref JOYINFOEX pji);

        //Import joyGetDevCaps function from winmm.dll
        [DllImport(@"winmm.dll", EntryPoint = "joyGetDevCaps")]
        public static extern int joyGetDevCaps(int uJoyID, ref JOYCAPS pjc, int cbjc);

        //Import joyConfigChanged function from winmm.dll
        [DllImport(@"winmm.dll", EntryPoint = "joyConfigChanged")]
        public static extern int joyConfigChanged(int dwFlags);

        //Import joyReleaseCapture function from winmm.dll
        [DllImport(@"winmm.dll", EntryPoint = "joyReleaseCapture")]
        public static extern int joyReleaseCapture(int uJoyID);

        /// <summary>
        /// Zeroes every field of the shared jsx buffer, dwSize and dwFlags included. Both must be
        /// set again before jsx is passed to joyGetPosEx.
        /// </summary>
        public static void Reset_jsx()
        {
            jsx.dwButtonNumber = 0;
            jsx.dwButtons = 0;
            jsx.dwFlags = 0;
            jsx.dwPOV = 0;
            jsx.dwReserved1 = 0;
            jsx.dwReserved2 = 0;
            jsx.dwRpos = 0;
            jsx.dwSize = 0;
            jsx.dwUpos = 0;
            jsx.dwVpos = 0;
            jsx.dwXpos = 0;
            jsx.dwYpos = 0;
            jsx.dwZpos = 0;
        }
        #endregion
        #region Enum

        /// <summary>
        /// Mirrors the native JOYCAPS layout field for field. joyGetDevCaps writes into it, and
        /// InitJoy passes Marshal.SizeOf of this struct as cbjc, so adding, removing or reordering
        /// fields changes what the native call fills in.
        /// </summary>
        public struct JOYCAPS
        {
            public ushort wMid;
            public ushort wPid;
            /// <summary>
            /// ByValTStr with SizeConst embeds a fixed 32-character buffer in the struct rather
            /// than a pointer, and that size is part of the marshalled layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public int wXmin;
            public int wXmax;
            public int wYmin;
            public int wYmax;
            public int wZmin;
            public int wZmax;
            public int wNumButtons;
            public int wPeriodMin;
            public int wPeriodMax;
            public int wRmin;
            public int wRmax;
            public int wUmin;
            public int wUmax;
            public int wVmin;
            public int wVmax;
            public int wCaps;
            public int wMaxAxes;
            public int wNumAxes;
            public int wMaxButtons;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szRegKey;
            /// <summary>
            /// The 260-character buffer is also inline and counts toward JOYCAPS_size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szOEMVxD;
        }

        /// <summary>
        /// Filled by joyGetPos, which returns only X, Y, Z and the button mask. joy_event_captur
        /// uses it for devices whose extended read failed in InitJoy.
        /// </summary>
        public struct JOYINFO
        {
            public int wXpos;
            public int wYpos;
            public int wZpos;
            public int wButtons;
        }

        /// <summary>
        /// joyGetPosEx reads dwSize and dwFlags as input and fills the position and button fields
        /// as output. dwButtons is a bit mask in which bit 0 is button 1.
        /// </summary>
        public struct JOYINFOEX
        {
            public int dwSize;
            public int dwFlags;
            public int dwXpos;
            public int dwYpos;
            public int dwZpos;
            public int dwRpos;

            public int dwUpos;
            public int dwVpos;
            public int dwButtons;
            public int dwButtonNumber;
            public int dwPOV;
            public int dwReserved1;
            public int dwReserved2;
        }

        /// <summary>
        /// One record per device in joyinfo_list. Because it is a struct, a copy taken from the
        /// list must be written back by index for any update to persist.
        /// </summary>
        public struct DeviceJoyInfo
        {
            public bool JoyEx;              //if it is JOYCAPS 
            public int ButtonCount;         //the numbers of button
            public int ID;                  //JoyId: 0 to 1
            public int Button_old;          //Pressed Button
            public int Way_X_old;           //Old X's direction   
            public int Way_Y_old;           //Old Y's direction   
        }

        /// <summary>
        /// Axis events set only event_type to 0. button_id and button_event stay 0, so consumers
        /// read the axis values from jsx themselves.
        /// </summary>
        public struct joystickEvent
        {
            public int event_type;          //0 = Way_XY; 1 = Button
            public int button_id;           //Button_id
            public int button_event;        //0 = Release; 1 = Pressed
        }

        /// <summary>
        /// MyBackgroundTask re-reads jsx in its settling loop only when this is true. InitJoy
        /// records the extended-read result per device in DeviceJoyInfo.JoyEx.
        /// </summary>
        public static bool joyEx = false;                   //if it is JOYCAPS or not
        /// <summary>
        /// Device number used by MyBackgroundTask and Move_Thread. InitJoy and JoyStickJob query
        /// device 0 directly.
        /// </summary>
        public static int joyId = 0;                        //joystick ID
        /// <summary>
        /// Filled only by InitJoy and updated in place by joy_event_captur. It is empty until
        /// InitJoy succeeds, and then no events are produced.
        /// </summary>
        private static List<DeviceJoyInfo> joyinfo_list = new List<DeviceJoyInfo>();    //JoyInfo
        public static JOYCAPS joycap = new JOYCAPS();       //joystick cap
        public static JOYINFO js = new JOYINFO();           //joystick info
        public static JOYINFOEX jsx = new JOYINFOEX();      //joystick infoex
        public static int JOYERR_NOERROR = 0;               //joystick OK
        private static int JOYCAPS_size;                    //JOYCAPS size
        /// <summary>
        /// JoyStickJob treats the device as missing unless this equals 0x33. It is reset to 0 at
        /// the start of InitJoy and stays 0 if joyGetDevCaps fails.
        /// </summary>
        public static int JOYCAPS_wCaps = 0;                //mean 51 is JOYSTICK
        #endregion
        #region Func
        /// <summary>
        /// initialize joystick 
        /// </summary>
        public static void InitJoy()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();
            // joyConfigChanged asks the driver to reload its configuration, and joyReleaseCapture
            // releases any capture of device 0. Their return codes are ignored.
            int iRet = joyConfigChanged(0);
            iRet = joyReleaseCapture(0);
            // Clearing the list and the shared buffers lets JoyStickJob call InitJoy again after
            // the device goes missing without keeping stale entries.
            joyinfo_list.Clear();
            JOYCAPS_wCaps = 0;
            joycap = new JOYCAPS();
            jsx = new JOYINFOEX();
            // Waits 500 ms between the driver reset and the first query.
            Thread.Sleep(500);
            // Both sizes must be set before the native calls. joyGetDevCaps takes the JOYCAPS size
            // as cbjc, and joyGetPosEx reads dwSize from the struct itself.
            JOYCAPS_size = Marshal.SizeOf(typeof(JOYCAPS));
            jsx.dwSize = Marshal.SizeOf(typeof(JOYINFOEX));
            // 0x00FF is JOY_RETURNALL, so the axes and the buttons of jsx are filled on the reads
            // made here.
            jsx.dwFlags = 0x00FF;
            // The loop body returns on its first pass in every case, so device 0 is queried once
            // per InitJoy call.
            while (true)
            {
                try
                {
                    // Only device 0 is queried. If the call fails, the list stays empty and
                    // JOYCAPS_wCaps stays 0.
                    if (joyGetDevCaps(0, ref joycap, JOYCAPS_size) == JOYERR_NOERROR)
                    {
                        DeviceJoyInfo info = new DeviceJoyInfo(); //include JOYCAPS or not, number of button, joyID, old button, way_x, way_y
                        JOYCAPS_wCaps = joycap.wCaps;
                        info.ID = 0;
                        // A successful extended read also seeds the stored X and Y, so the first
                        // poll compares against a real position. When it fails, both stay 0.
                        if (joyGetPosEx(0, ref jsx) == JOYERR_NOERROR)
                        {
                            info.JoyEx = true;
                            info.Way_X_old = jsx.dwXpos;
                            info.Way_Y_old = jsx.dwYpos;
                        }
                        else
                        {
                            info.JoyEx = false;
                        }
                        info.ButtonCount = joycap.wNumButtons;          //button number
                        // Button_old starts at 0, so any button already held is reported as
                        // pressed on the first poll.
                        info.Button_old = 0;                            //initialize old button
                        joyinfo_list.Add(info);                         //Put info into joyinfo_list
                    }
                }
                catch (Exception e)
                {
                    // On an exception the help text is not printed, and the device list may be
                    // empty.
                    Console.WriteLine(e);
                    return;
                }
                stopwatch.Stop();
                Console.WriteLine("Version: 1.0.0.2");
                Console.WriteLine("X: Change Move Mode: (1) X, Y, Z (2) Rx, RY, RZ");
                Console.WriteLine("Y: Reference Coordinate: (1) Base (2) Tool");
                Console.WriteLine("A: Hold to enable Continuous Code");
                Console.WriteLine("Arrow key[R, U, L, D]: [X+, Y+, X-, Y-] or [RX+, RY+, RX-, RY-]");
                Console.WriteLine("LB: [Z+] or [RZ+]");
                Console.WriteLine("LT: [Z-] or [RZ-]");
                Console.WriteLine("RB: Change Speed: (1) High (2) Low");
                Console.WriteLine("RT: Change Gripper Status: (1) Grip (2) Release");
                Console.WriteLine( "-------------------------------------------------------------------------");
                Console.WriteLine();
                return;
            }
        }
        /// <summary>
        /// get joystick pos from buffer or joy position
        /// </summary>
        /// <returns>joystick event list</returns>
        public static List<joystickEvent> joy_event_captur()
        {
            // Events from all devices go into one list. Each device adds at most one event per
            // button and at most two axis events per call.
            List<joystickEvent> evt_list = new List<joystickEvent>();
            for (int i = 0; i < joyinfo_list.Count(); i++)
            {
                DeviceJoyInfo info = joyinfo_list[i];
                int id = info.ID;                           //JoyID
                int button_cnt = info.ButtonCount;          //Button Cnt
                int btnpos;
                int xpos, ypos;

                // A device with JoyEx false is read through the older joyGetPos; InitJoy sets
                // JoyEx false for a device whose extended read failed. A failed read gives no
                // events.
                if (!info.JoyEx)
                {
                    if (joyGetPos(id, ref js) != JOYERR_NOERROR)
                        continue;
                    btnpos = js.wButtons;
                    xpos = js.wXpos;
                    ypos = js.wYpos;
                }
                else
                {
                    if (joyGetPosEx(id, ref jsx) != JOYERR_NOERROR)
                        continue;
                    btnpos = jsx.dwButtons;
                    xpos = jsx.dwXpos;
                    ypos = jsx.dwYpos;
                }
                // The previous reading is kept in locals and the new one is stored before any
                // events are built. The next call therefore compares against this reading whether
                // or not an event is produced.
                int old_btnpos = info.Button_old; 
                int old_xpos = info.Way_X_old;
                int old_ypos = info.Way_Y_old;

                info.Button_old = btnpos; 
                info.Way_X_old = xpos;  
                info.Way_Y_old = ypos;
                // info is a copy of the list element, so this write back by index is what saves
                // the new reading.
                joyinfo_list[i] = info;

                // The bit loop runs when the mask changed or any button is down. A held button
                // therefore gives a pressed event on every poll, while an idle, unchanged mask
                // gives nothing.
                if (old_btnpos != btnpos || btnpos != 0 )//Pressing the same button
                {
                    // Bits are tested from bit 0 upward, and both masks shift together, so bit j
                    // maps to button_id j + 1. Bits at or above ButtonCount are never examined.
                    // Example: old mask 0b0101 and new mask 0b0001 give pressed for button 1 and
                    // released for button 3.
                    for (int j = 0; j < button_cnt; ++j) //while j < button number
                    {
                        if ((btnpos & 0x01) != 0)
                        {
                            joystickEvent evt = new joystickEvent();
                            evt.event_type = 1; //Button
                            evt.button_id = j + 1;
                            evt.button_event = 1;
                            evt_list.Add(evt); //Add pressed in evt_list
                        }
                        else
                        {
                            // A release is reported only when the bit was set in the previous mask
                            // and is clear now.
                            if (((btnpos & 0x01) ^ (old_btnpos & 0x01)) != 0) //Pressed button is not the same
                            {
                                joystickEvent evt = new joystickEvent();
                                evt.event_type = 1; //Button
                                evt.button_id = j + 1;
                                evt.button_event = 0;
                                evt_list.Add(evt); //Add released in evt_list
                            }
                        }
                        btnpos >>= 1;       //Button Right move 1
                        old_btnpos >>= 1;   //Old Button Right move 1
                    }
                }
                // An X event is added when X changed since the last poll, or when X is none of
                // 32767, 32254 and 32511. Example: X at 32767 on two polls in a row gives no
                // event, while X at 5000 gives one on every poll.
                if ((old_xpos != xpos) || (xpos != 32767 && xpos != 32254 && xpos != 32511))
                { 
                    if (xpos != 32767 && xpos != 32511)
                    {
                        joystickEvent evt = new joystickEvent();
                        evt.event_type = 0; //Way_XYZ
                        evt_list.Add(evt); 
                    }
                    else
                    {
                        joystickEvent evt = new joystickEvent();
                        evt.event_type = 0; //Way_XYZ
                        evt_list.Add(evt); 
                    }
                }
                // Y follows the same rule as X, with the same three values.
                if ((old_ypos != ypos) || (ypos != 32767 && ypos != 32254 && ypos != 32511))
                { 
                    if (ypos != 32767 && ypos != 32511)
                    {
                        joystickEvent evt = new joystickEvent();
                        evt.event_type = 0; //Way_XYZ
                        evt_list.Add(evt); 
                    }
                    else
                    {
                        joystickEvent evt = new joystickEvent();
                        evt.event_type = 0; //Way_XYZ
                        evt_list.Add(evt); 
                    }
                }
            }
            return evt_list;
        }

        #endregion
    }
}
