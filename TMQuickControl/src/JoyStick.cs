/*
 * Runs the joystick loop that jogs a robot through Communicate. JoyStickJob initialises
 * JoyParameter, then repeatedly checks the device and, while it is present, runs one
 * MyBackgroundTask round: wait for a steady button mask, poll events, and turn them into robot
 * commands. Released buttons toggle shared settings (frame, speed, gripper) or send command 3334.
 * Held buttons 5 and 7 and stick deflection build a seven-entry target (speed plus X, Y, Z, RX,
 * RY, RZ) and send it; in continuous mode they also start Move_Thread, which repeats a start
 * beacon until the input is released. All state is static and shared between the polling thread
 * and Move_Thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TMQuickControl
{
    public class JoyStick
    {
        public static string Modbus_IP = "127.0.0.1";
        /// <summary>
        /// Holds either MoveLineByCoordinates or MoveLineByToolAxis. Button 4 toggles it together
        /// with ToolBase, and the jog code compares it by string to choose both the target layout
        /// and the command number.
        /// </summary>
        public static string Base = "MoveLineByCoordinates";
        /// <summary>
        /// Index into Each_Speed. Within this class, button 6 toggles it only between 0 and 1, so
        /// Current_Speed becomes "0.01" or "0.05".
        /// </summary>
        public static int Speed = 0;
        public static string[] Each_Speed = new [] {"0.01", "0.05", "0.1", "1", "1.5" };  //Low and High Speed Value
        /// <summary>
        /// Point-by-point step sizes. Indexes 0 and 1 are the low and high steps for X, Y, Z, and
        /// indexes 2 and 3 are the same for rotation. Button 6 copies one of them into Speed_Jog.
        /// </summary>
        static string[] step = new[] { "0.2", "0.5", "0.2", "0.5", "1.5", "3" };          //Move Step
        /// <summary>
        /// Sent as the first entry of every jog target.
        /// </summary>
        public static string Current_Speed = "0.01";
        /// <summary>
        /// Set by the jog code before Move_Thread starts. Move_Thread uses it to decide which input
        /// to watch for release.
        /// </summary>
        static string sDirection_Button = null;                              //Camera Jog & Stop Use
        /// <summary>
        /// Defaults for the six pose entries. In tool-frame or rotation mode only the jogged entry
        /// is replaced, so the others are sent with these values.
        /// </summary>
        public static string Target_X = "0";
        public static string Target_Y = "0";
        public static string Target_Z = "0";
        public static string Target_RX = "0";
        public static string Target_RY = "0";
        public static string Target_RZ = "0";
        public static bool Gripper = false;                 //False = Release ,True = Grip
        public static short FreeBot = 0;
        /// <summary>
        /// Eight '0'/'1' characters for the low button byte. Both MyBackgroundTask and Move_Thread
        /// rewrite it.
        /// </summary>
        public static char[] binary = null;
        /// <summary>
        /// Copied from button 2's bit on every event, so continuous mode lasts only while that
        /// button is held.
        /// </summary>
        public static int Jog_Mode = 0;

        /// <summary>
        /// Step used by Jog_Distance_Cal in point-by-point mode. It starts at 0.2 and changes only
        /// when button 6 is released.
        /// </summary>
        static double Speed_Jog = 0.2;                         //Robot Run Point by Point JOG
        static bool Jog_Continue = false;                      //WELDAZO Robot JOG
        /// <summary>
        /// Copied from button 1's bit on every event, so rotation mode lasts only while that button
        /// is held.
        /// </summary>
        public static int Move_Mode = 0;                       //0 = X,Y,Z;  1 = RX,RY,RZ
        public static bool ToolBase = false;                   //0 = Base  ;  1 = Tool
        static Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Runs until MainClass.sControlMode changes. Each pass either re-initialises after a
        /// missing device or runs one MyBackgroundTask round, so the mode is checked again after
        /// every round.
        /// </summary>
        public static void JoyStickJob()
        {
            JoyParameter.InitJoy();

            while (MainClass.sControlMode == "JoyStick")
            {
                //Judge if Joy is missing or not.
                if (JoyParameter.joyGetPosEx(0, ref JoyParameter.jsx) != JoyParameter.JOYERR_NOERROR || JoyParameter.JOYCAPS_wCaps != 0x33)
                {
                    // The device counts as missing when reading device 0 fails or InitJoy did not
                    // record capabilities of 0x33. The UI then gets "3:False", and InitJoy is
                    // retried after a 1 s wait.
                    Console.WriteLine("\nJoyStick missing\n");
                    if (Communicate.bUI_Alive == true)  //if UI existed, pass UI
                    {
                        Communicate.CommShadowStaticWrite("3:False");
                    }
                    Thread.Sleep(1000);
                    JoyParameter.InitJoy();
                }
                else  //if Joy exists, excute BackgroundTask
                {
                    if (Communicate.bUI_Alive == true)
                    {
                        // "3:True" is sent on every pass while the device is present, not only
                        // when presence changes.
                        Communicate.CommShadowStaticWrite("3:True");
                    }
                   
                    MyBackgroundTask();
                }
            }
        }

        public static int iCNT_Socket = 0;
        
        /// <summary>
        /// Handles one round. It waits for a steady button mask, issues read 2054, then acts on the
        /// captured events. It returns early if a joystick read fails, which sends JoyStickJob back
        /// to its presence check.
        /// </summary>
        public static void MyBackgroundTask()
        {
            List<JoyParameter.joystickEvent> evts;
            while (true) //while Joy is working or not, Get Button ID
            {
                // Five samples taken 20 ms apart must all show the same mask before events are
                // captured. The round therefore waits at least about 100 ms, and longer while
                // buttons keep changing.
                string[] Speed_Button_old = new[] { "-1", "-1", "-1", "-1", "-1" };
                for(int i=0; i<5; i++)
                {
                    Thread.Sleep(20);
                    // jsx is re-read here only when JoyParameter.joyEx is true. Otherwise each
                    // sample takes dwButtons from the last read made elsewhere, such as the
                    // presence check in JoyStickJob.
                    if (JoyParameter.joyEx == true)
                    {
                        // dwSize is set before every read, so the read still works after jsx has
                        // been zeroed by Reset_jsx.
                        JoyParameter.jsx.dwSize = Marshal.SizeOf(typeof(JoyParameter.JOYINFOEX));
                        if (JoyParameter.joyGetPosEx(JoyParameter.joyId, ref JoyParameter.jsx) != JoyParameter.JOYERR_NOERROR)
                            return;
                    }
                    Speed_Button_old[i] = JoyParameter.jsx.dwButtons.ToString();
                }
                //avoid while to judge the button change
                if (Speed_Button_old[0] == Speed_Button_old[1] && Speed_Button_old[1] == Speed_Button_old[2] && Speed_Button_old[2] == Speed_Button_old[3] && Speed_Button_old[3] == Speed_Button_old[4])
                    break;
            }
            Communicate.TM_Robot_CMD_Read(2054, "");
            // Events are handled in list order. A button event moves on to the next event, but an
            // axis event ends the loop with break, so any events after it in this round are not
            // handled.
            evts = JoyParameter.joy_event_captur();//get new event
            foreach (JoyParameter.joystickEvent evt in evts)
            {
                // The button mask is written as 8 binary digits, most significant first, so
                // binary[7] is button 1 (bit 0), binary[6] is button 2, binary[3] is button 5 and
                // binary[1] is button 7. Buttons above 8 are masked off, so the indexes stay
                // fixed.
                binary = Convert.ToString(JoyParameter.jsx.dwButtons & 0xFF, 2).PadLeft(8, '0').ToArray();
                // Pos_Send layout: index 0 is speed, 1 to 3 are X, Y, Z, and 4 to 6 are RX, RY,
                // RZ. Pos is the six-value robot position in the same order, without the speed.
                int iCount = 0;
                string[] Pos_Send = new string[7];
                float[] Pos = new float[6];
                string sTemp_X = null;
                string sTemp_Y = null;
                string sTemp_RZ = null;
                Thread Move = null;
                
                ushort Command = 0;

                // Jog_Continue and Move_Mode are recomputed from the mask for each event. Holding
                // button 2 or button 1 while jogging therefore selects continuous or rotation
                // mode.
                Jog_Mode = int.Parse(binary[6].ToString()); // 0 is Point by Point, 1 is Continue catch button_event
                if (Jog_Mode == 1) //X and Y Jog
                {
                    Jog_Continue = true;
                }
                else
                {
                    Jog_Continue = false;
                }
                Move_Mode = int.Parse(binary[7].ToString()); // 0 is X, Y and Z;   1 is RX, RY and RZ
                sw.Reset();
                if (evt.event_type == 1)
                {
                    // Settings change on release only. One press toggles a setting once, even
                    // though the pressed event repeats on every poll.
                    if (evt.button_event == 0) //released
                    {
                        switch (evt.button_id)
                        {
                            case 3://Add New Point
                                // Only this case checks the connection, reconnecting before
                                // writing 3334.
                                if (!Communicate.tcpClient.Connected)
                                {                                   
                                    Communicate.Socket_Reconnect();
                                }
                                Communicate.TM_Robot_CMD_Write(3334, null);
                                Console.WriteLine("\nNew Point\n");
                                Thread.Sleep(10);
                                break;
                            case 4://Base or Tool
                                // Switching to MoveLineByToolAxis also changes the jog layout:
                                // only the jogged entry is sent, as a bare offset, and the command
                                // becomes 1538.
                                if(ToolBase == false)
                                {
                                    Base = "MoveLineByToolAxis";
                                    Console.WriteLine("\nTool Coordinate\n");
                                    ToolBase = true;
                                }
                                else
                                {
                                    Base = "MoveLineByCoordinates";
                                    Console.WriteLine("\nRobot Base\n");
                                    ToolBase = false;
                                }
                                Open_Light();
                                break;
                            // Example: from Speed 0 with Move_Mode 0, a release sets Speed 1,
                            // Current_Speed "0.05" and Speed_Jog 0.5. In rotation mode Speed_Jog
                            // becomes step[3], also 0.5. The step is chosen from Move_Mode at the
                            // moment of release only.
                            case 6: //Speed
                                if (Speed == 0)
                                {
                                    Speed = 1;
                                    Current_Speed = Each_Speed[Speed];
                                    if (Move_Mode == 0)
                                    {
                                        Speed_Jog = float.Parse(step[1]);
                                    }
                                    else
                                    {
                                        Speed_Jog = float.Parse(step[3]);
                                    }
                                    Console.WriteLine("\nHigh Speed\n");
                                }
                                else
                                {
                                    Speed = 0;
                                    Current_Speed = Each_Speed[Speed];
                                    if (Move_Mode == 0)
                                    {
                                        Speed_Jog = float.Parse(step[0]);
                                    }
                                    else
                                    {
                                        Speed_Jog = float.Parse(step[2]);
                                    }
                                    Console.WriteLine("\nLow Speed\n");
                                }
                                Open_Light();
                                Thread.Sleep(10);
                                break;
                            // Gripper tracks the last command sent, not a state read back from the
                            // robot. Each release sends the opposite JSON array through command
                            // 3333.
                            case 8://Gripper
                                if (Gripper == false)
                                {
                                    Communicate.TM_Robot_CMD_Write(3333, "[\"Grip\"]");
                                    Console.WriteLine("\nGrip\n");
                                    Gripper = true;
                                }
                                else
                                {
                                    Communicate.TM_Robot_CMD_Write(3333, "[\"Release\"]");
                                    Console.WriteLine("\nRelease\n");
                                    Gripper = false;
                                }
                                Open_Light();
                                Thread.Sleep(10);
                                break;
                        }
                    }
                    else
                    {
                        // Only buttons 5 and 7 act on press, and their pressed events repeat on
                        // every poll while held.
                        switch (evt.button_id)
                        {
                            case 5://Z+
                                sDirection_Button = "Z+";
                                Pos = Communicate.fRobot_Position;
                                // sTemp_RZ records RZ at the start, so the continuous rotation
                                // loop can measure how far RZ has turned since the last send.
                                sTemp_RZ = Pos[5].ToString();
                                {
                                    // The target starts from the Target_* defaults. In tool frame
                                    // or rotation mode, only index 3 + Move_Mode * 3, which is Z
                                    // (3) or RZ (6), is then overwritten with the bare offset from
                                    // Jog_Distance_Cal.
                                    Pos_Send[0] = Current_Speed;
                                    Pos_Send[1] = Target_X;
                                    Pos_Send[2] = Target_Y;
                                    Pos_Send[3] = Target_Z;
                                    Pos_Send[4] = Target_RX;
                                    Pos_Send[5] = Target_RY;
                                    Pos_Send[6] = Target_RZ;
                                }
                                //if (Pointbypoint or ToolBase = 1 and Rot_Mode = 0)
                                if (Base == "MoveLineByToolAxis" || (Base == "MoveLineByCoordinates" && Move_Mode == 1))
                                {
                                    //Cal_RightNow_Pos_Z
                                    Pos_Send[3 + Move_Mode * 3] = Jog_Distance_Cal(Move_Mode, true);
                                }
                                else //if (BASE or Move = 0 )
                                {
                                    // In base frame with X, Y, Z, the target is absolute: every
                                    // entry comes from the current position and only Z is shifted.
                                    // Example: Z at 300 with step 0.2 gives "300.2"; in continuous
                                    // mode it becomes 300 + 9999.
                                    Pos_Send[1] = Pos[0].ToString();
                                    Pos_Send[2] = Pos[1].ToString();
                                    Pos_Send[3] = (Pos[2] + float.Parse(Jog_Distance_Cal(Move_Mode, true))).ToString();
                                    Pos_Send[4] = Pos[3].ToString();
                                    Pos_Send[5] = Pos[4].ToString();
                                    Pos_Send[6] = Pos[5].ToString();
                                }
                                Thread.Sleep(10);
                                Move = new Thread(Move_Thread);
                                if (Base == "MoveLineByCoordinates" && Move_Mode == 0)  //1537 is base and Point
                                {
                                    Command = 1537;
                                }
                                else //1538 is Tool and XYZ or Base and RXRYRZ
                                {
                                    Command = 1538;
                                }     
                                // There are three send paths. Continuous XYZ sends once, then
                                // blocks in Join until Move_Thread sees the button released.
                                // Continuous rotation does the same but also resends. Point by
                                // point wraps one send in 1540 and 1541, with 100 ms between them.
                                if (Jog_Continue == true && Move_Mode == 0)
                                {
                                    Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                    Move.Start();
                                    Console.WriteLine (Communicate.Trans_To_Json(Pos_Send));
                                    Move.Join();
                                }
                                else if (Jog_Continue == true && Move_Mode == 1)
                                {
                                    Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                    Move.Start();
                                    Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                    // Move_Thread sets Moving_Status true only after its first
                                    // pass, so after 200 ms the loop normally sees it true. If it
                                    // does not, the loop is skipped and Join waits on its own.
                                    Thread.Sleep(200);
                                    while (Moving_Status == true)
                                    {
                                        // The same relative target of ±179 is sent again each time
                                        // RZ has moved 170 or more from the value recorded at the
                                        // last send. A held button therefore keeps turning beyond
                                        // the range of a single command.
                                        if (Math.Abs(Convert.ToSingle(sTemp_RZ) - Communicate.fRobot_Position[5]) >= 170)
                                        {
                                            sTemp_RZ = (Communicate.fRobot_Position[5]).ToString();
                                            Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                        }
                                    }
                                    Move.Join();
                                }
                                else
                                {
                                    Communicate.TM_Robot_CMD_Write(1540, "");
                                    Console.WriteLine ("StartBeacon");
                                    Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                    Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                    Thread.Sleep(100);
                                    Communicate.TM_Robot_CMD_Write(1541, "");
                                    Console.WriteLine("StopBeacon");
                                }
                                break;
                            // Z- mirrors Z+, using a negative offset from Jog_Distance_Cal and
                            // ending Move_Thread when button 7 is released.
                            case 7://Z-
                                sDirection_Button = "Z-";
                                Pos = Communicate.fRobot_Position;
                                sTemp_RZ = Pos[5].ToString();
                                {
                                    Pos_Send[0] = Current_Speed;
                                    Pos_Send[1] = Target_X;
                                    Pos_Send[2] = Target_Y;
                                    Pos_Send[3] = Target_Z;
                                    Pos_Send[4] = Target_RX;
                                    Pos_Send[5] = Target_RY;
                                    Pos_Send[6] = Target_RZ;
                                }
                                //if (Pointbypoint or ToolBase = 1 and Rot_Mode = 0)
                                if (Base == "MoveLineByToolAxis" || (Base == "MoveLineByCoordinates" && Move_Mode == 1))
                                {
                                    //Cal_RightNow_Pos_Z
                                    Pos_Send[3 + Move_Mode * 3] = Jog_Distance_Cal(Move_Mode, false);
                                }
                                else //if (BASE or Move = 0 )
                                {
                                    Pos_Send[1] = Pos[0].ToString();
                                    Pos_Send[2] = Pos[1].ToString();
                                    Pos_Send[3] = (Pos[2] + float.Parse(Jog_Distance_Cal(Move_Mode, false))).ToString();
                                    Pos_Send[4] = Pos[3].ToString();
                                    Pos_Send[5] = Pos[4].ToString();
                                    Pos_Send[6] = Pos[5].ToString();
                                }
                                Thread.Sleep(10);
                                Move = new Thread(Move_Thread);
                                if (Base == "MoveLineByCoordinates" && Move_Mode == 0)  //1537 is base and Point
                                {
                                    Command = 1537;
                                }
                                else //1538 is Tool and XYZ or Base and RXRYRZ
                                {
                                    Command = 1538;
                                }
                                if (Jog_Continue == true && Move_Mode == 0)
                                {
                                    Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                    Move.Start();
                                    Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                    Move.Join();
                                }
                                else if (Jog_Continue == true && Move_Mode == 1)
                                {
                                    Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                    Move.Start();
                                    Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                    Thread.Sleep(200);
                                    while (Moving_Status == true)
                                    {
                                        if (Math.Abs(Convert.ToSingle(sTemp_RZ) - Communicate.fRobot_Position[5]) >= 170)
                                        {
                                            sTemp_RZ = (Communicate.fRobot_Position[5]).ToString();
                                            Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                        }
                                    }
                                    Move.Join();
                                }
                                else
                                {
                                    Communicate.TM_Robot_CMD_Write(1540, "");
                                    Console.WriteLine("StartBeacon");
                                    Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                    Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                    Thread.Sleep(100);
                                    Communicate.TM_Robot_CMD_Write(1541, "");
                                    Console.WriteLine("StopBeacon");
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // For axis events the stick position comes from jsx as left by the last read,
                    // not from the event itself.
                    Pos = Communicate.fRobot_Position;
                    // In rotation mode X and Y jog RX and RY, so these record Pos[3] and Pos[4]
                    // for the resend check below.
                    sTemp_X = Pos[3].ToString();
                    sTemp_Y = Pos[4].ToString();
                    {
                        Pos_Send[0] = Current_Speed;
                        Pos_Send[1] = Target_X;
                        Pos_Send[2] = Target_Y;
                        Pos_Send[3] = Target_Z;
                        Pos_Send[4] = Target_RX;
                        Pos_Send[5] = Target_RY;
                        Pos_Send[6] = Target_RZ;
                    }
                    // Stick motion is ignored while button 5 or button 7 is held, so Z jogging and
                    // stick jogging never combine.
                    if(int.Parse(binary[1].ToString()) != 1 && int.Parse(binary[3].ToString()) != 1 )//X,Y is not double bommon_event
                    {
                        // At most one direction is taken per event, tested in the order X-, Y-,
                        // X+, Y+. A reading between 10000 and 60000 on both axes selects nothing
                        // and leaves iCount at 0. Example: X 5000 with Y 65000 jogs X- only.
                        if (JoyParameter.jsx.dwXpos < 10000)
                        {
                            iCount = 1;
                            sDirection_Button = "X-";
                            //Cal_RightNow_Pos_X
                            //Point by Point or Rot
                            if (Base == "MoveLineByToolAxis" || (Base == "MoveLineByCoordinates" && Move_Mode == 1))
                            {
                                Pos_Send[1 + Move_Mode * 3] = Jog_Distance_Cal(Move_Mode, false);
                            }
                            else
                            {
                                // In base frame with X, Y, Z, the target is absolute with X
                                // shifted. Otherwise the bare offset goes into index 1 + Move_Mode
                                // * 3, which is X (1) or RX (4).
                                Pos_Send[1] = (Pos[0] + float.Parse(Jog_Distance_Cal(Move_Mode, false))).ToString();
                                Pos_Send[2] = Pos[1].ToString();
                                Pos_Send[3] = Pos[2].ToString();
                                Pos_Send[4] = Pos[3].ToString();
                                Pos_Send[5] = Pos[4].ToString();
                                Pos_Send[6] = Pos[5].ToString();
                            }
                        }
                        else if (JoyParameter.jsx.dwYpos > 60000)
                        {
                            iCount = 1;
                            // A high Y reading is Y- and a low one is Y+, the reverse of X.
                            sDirection_Button = "Y-";
                            //Cal_RightNow_Pos_Y
                            //Point by Point
                            if (Base == "MoveLineByToolAxis" || (Base == "MoveLineByCoordinates" && Move_Mode == 1))
                            {
                                Pos_Send[2 + Move_Mode * 3] = Jog_Distance_Cal(Move_Mode, false);
                            }
                            else
                            {
                                Pos_Send[1] = Pos[0].ToString();
                                Pos_Send[2] = (Pos[1] + float.Parse(Jog_Distance_Cal(Move_Mode, false))).ToString();
                                Pos_Send[3] = Pos[2].ToString();
                                Pos_Send[4] = Pos[3].ToString();
                                Pos_Send[5] = Pos[4].ToString();
                                Pos_Send[6] = Pos[5].ToString();
                            }
                        }
                        else if (JoyParameter.jsx.dwXpos > 60000)
                        {
                            iCount = 1;
                            sDirection_Button = "X+"; 
                            //Cal_RightNow_Pos_X
                            //Point by Point
                            if (Base == "MoveLineByToolAxis" || (Base == "MoveLineByCoordinates" && Move_Mode == 1))
                            {
                                Pos_Send[1 + Move_Mode*3] = Jog_Distance_Cal(Move_Mode, true);
                            }
                            else
                            {
                                Pos_Send[1] = (Pos[0] + float.Parse(Jog_Distance_Cal(Move_Mode, true))).ToString();
                                Pos_Send[2] = Pos[1].ToString();
                                Pos_Send[3] = Pos[2].ToString();
                                Pos_Send[4] = Pos[3].ToString();
                                Pos_Send[5] = Pos[4].ToString();
                                Pos_Send[6] = Pos[5].ToString();
                            }

                        }
                        else if (JoyParameter.jsx.dwYpos < 10000)
                        {
                            iCount = 1; 
                            sDirection_Button = "Y+";
                            //Cal_RightNow_Pos_Y
                            //Point by Point
                            if (Base == "MoveLineByToolAxis" || (Base == "MoveLineByCoordinates" && Move_Mode == 1))
                            {
                                Pos_Send[2 + Move_Mode * 3] = Jog_Distance_Cal(Move_Mode, true);
                            }
                            else
                            {
                                Pos_Send[1] = Pos[0].ToString();
                                Pos_Send[2] = (Pos[1] + float.Parse(Jog_Distance_Cal(Move_Mode, true))).ToString();
                                Pos_Send[3] = Pos[2].ToString();
                                Pos_Send[4] = Pos[3].ToString();
                                Pos_Send[5] = Pos[4].ToString();
                                Pos_Send[6] = Pos[5].ToString();
                            }
                        }
                        // Nothing is sent when no direction passed its threshold.
                        if (iCount == 1)
                        {
                            Thread.Sleep(10);
                            Move = new Thread(Move_Thread);
                            if (Base == "MoveLineByCoordinates" && Move_Mode == 0)
                            {
                                Command = 1537;
                            }
                            else //1538 is Tool and XYZ or Base and RXRYRZ
                            {
                                Command = 1538;
                            }
                            //Point by Point or JOG Continue                       
                            if (Jog_Continue == true && Move_Mode == 0)
                            {
                                Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                Move.Start();
                                Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                Move.Join();
                            }
                            else if (Jog_Continue == true && Move_Mode == 1)
                            {
                                Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                Move.Start();
                                Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                Thread.Sleep(200);
                                while (Moving_Status == true)
                                {
                                    // The same target is sent again when RX or RY has moved more
                                    // than 170 from the values recorded at the last send.
                                    if ((Math.Abs(Convert.ToSingle(sTemp_X) - Communicate.fRobot_Position[3]) > 170) || (Math.Abs(Convert.ToSingle(sTemp_Y) - Communicate.fRobot_Position[4]) > 170))
                                    {
                                        sTemp_X = (Communicate.fRobot_Position[3]).ToString();
                                        sTemp_Y = (Communicate.fRobot_Position[4]).ToString();
                                        Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                    }
                                }
                                Move.Join();
                            }
                            else
                            {
                                Communicate.TM_Robot_CMD_Write(1540, "");
                                Console.WriteLine("StartBeacon");
                                Communicate.TM_Robot_CMD_Write(Command, Communicate.Trans_To_Json(Pos_Send));
                                Console.WriteLine(Communicate.Trans_To_Json(Pos_Send));
                                Thread.Sleep(100);
                                Communicate.TM_Robot_CMD_Write(1541, "");
                                Console.WriteLine("StopBeacon");
                            }
                        }
                    }
                    // This break leaves the foreach after the first axis event, whether or not
                    // that event moved the robot.
                    break;
                }
            }
        }
        /// <summary>
        /// Move_Thread sets this and the MyBackgroundTask polling loops read it. It is true from
        /// Move_Thread's first start beacon until that thread stops.
        /// </summary>
        private static bool Moving_Status = false;
        /// <summary>
        /// Runs while a jog button or stick direction is held. Every 40 ms it sends 1540 (start
        /// beacon) and reads 2054. Once the input goes back past its threshold it sends 1541 (stop
        /// beacon) and returns. It also returns quietly if the joystick read fails, clearing
        /// Moving_Status, and in that case no stop is sent.
        /// </summary>
        public static void Move_Thread()
        {
            sw.Start();

            // Latches true once the watched input is released and is never cleared. The next pass
            // with Moving_Status true then ends the thread.
            bool Monitor_Moving = false;
            
            while (true)
            {
                // Reads into the shared jsx, so later MyBackgroundTask rounds also see this
                // reading.
                int iRet = JoyParameter.joyGetPosEx(JoyParameter.joyId, ref JoyParameter.jsx);
                if (iRet != JoyParameter.JOYERR_NOERROR)
                {
                    Moving_Status = false;
                    return;
                }
                binary = Convert.ToString(JoyParameter.jsx.dwButtons & 0xFF, 2).PadLeft(8, '0').ToArray();

                // Release thresholds match the jog thresholds. X+ ends when X falls below 60000,
                // X- when it rises above 10000, Y+ above 10000, and Y- below 60000. Z+ and Z- end
                // when binary[3] (button 5) or binary[1] (button 7) is no longer 1.
                if ((sDirection_Button == "X+" && JoyParameter.jsx.dwXpos < 60000) || (sDirection_Button == "X-" && JoyParameter.jsx.dwXpos > 10000) ||
                     (sDirection_Button == "Y+" && JoyParameter.jsx.dwYpos > 10000) || (sDirection_Button == "Y-" && JoyParameter.jsx.dwYpos < 60000) ||
                     (sDirection_Button == "Z+" && int.Parse(binary[3].ToString()) != 1) || (sDirection_Button == "Z-" && int.Parse(binary[1].ToString()) != 1))
                {
                    Monitor_Moving = true;
                }

                // Stopping requires Moving_Status to be true, so an input released before the
                // first pass still gets one start beacon. Example: released at once gives 1540, a
                // 40 ms wait and read 2054, then 1541 on the next pass.
                if (Monitor_Moving == true && Moving_Status == true)
                {
                    Moving_Status = false;
                    Communicate.TM_Robot_CMD_Write(1541, "");
                    Console.WriteLine("StopBeacon");
                    Thread.Sleep(10);
                    return;
                }
                // While the input is held, start beacons repeat about every 40 ms, plus the time
                // taken by the write and the read.
                Moving_Status = true;
                Communicate.TM_Robot_CMD_Write(1540, "");
                Console.WriteLine("StartBeacon");
                Thread.Sleep(40);
                Communicate.TM_Robot_CMD_Read(2054, "");
            }
        }
        /// <summary>
        /// Returns the offset as a string for Pos_Send. In continuous mode it is a fixed large
        /// value, ±9999 for X, Y, Z or ±179 for rotation, and Move_Thread sends the stop on
        /// release. In point-by-point mode it is ±Speed_Jog. Example: Jog_Continue false,
        /// Add_Or_Sub false and Speed_Jog 0.5 give "-0.5".
        /// </summary>
        private static string Jog_Distance_Cal(int Move_rot, bool Add_Or_Sub)
        {
            string CMD_Move1 = "0";
            if (Jog_Continue == true && Add_Or_Sub == true) //Speed 1 to Add(Join),X
            {
                if (Move_rot == 0)
                {
                    CMD_Move1 = "9999";
                }
                else CMD_Move1 = "179";
            }
            else if (Jog_Continue == true && Add_Or_Sub == false) //Speed 1 to Sub(Join),X
            {
                if (Move_rot == 0)
                {
                    CMD_Move1 = "-9999";
                }
                else CMD_Move1 = "-179";
            }
            else if (Jog_Continue == false && Add_Or_Sub == true) //Point by Point
            {
                // The value starts from "0", so the point-by-point result is just Speed_Jog. In
                // base frame the callers add it to the current position themselves.
                CMD_Move1 = (float.Parse(CMD_Move1) + Speed_Jog).ToString();
            }
            else
            {
                CMD_Move1 = (float.Parse(CMD_Move1) - Speed_Jog).ToString();
            }
            return CMD_Move1;
        }

        /// <summary>
        /// Makes a 200 ms pulse on 2065 after each setting toggle. Because it blocks, every toggle
        /// holds up event handling for that long.
        /// </summary>
        private static void Open_Light()
        {
            Communicate.TM_Robot_CMD_Write(2065, "1");
            Thread.Sleep(200);
            Communicate.TM_Robot_CMD_Write(2065, "0");
        }
    }
}
