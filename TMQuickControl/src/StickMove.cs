/*
 * Runs a polling loop that turns stick and FreeBot button inputs into jog moves, axis locks and
 * light signals, all sent through Communicate. StickMoveJob repeats Wait_CMD while
 * MainClass.sControlMode stays "StickMove". Each pass reads static input flags and checks them
 * against counters of how many cycles in a row each input has been held or idle. It then calls
 * MoveLineByTool, MoveLineByBase, FreeBot_Lock or LightFlash. Those move and lock helpers reset a
 * shared counter that Wait_CMD uses to close an open step session after a few cycles with no
 * activity. Robot_To_Tool and Tool_to_Robot rotate a 3-vector with MatrixCS using the angles of a
 * pose.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace TMQuickControl
{
	public class StickMove
	{
		/// <summary>
		/// Jog step sizes: the slow pair applies until a stick has been held for more than
		/// step_count cycles, then the fast pair; MoveLineByBase also uses fStep_Trans for the
		/// first eight cycles of a long hold.
		/// </summary>
		public static float fStep_Trans = 0.1f, fStep_Trans_fast = 1.0f ;
        public static float fStep_Rot = 0.1f, fStep_Rot_fast = 1.0f ;
        /// <summary>
        /// Distance of the out-and-back jog that Wait_CMD makes when the stop input has been held
        /// for two cycles.
        /// </summary>
        public static float fStep_Trans_display = 1.0f, fStep_Rot_display = 1.0f ;
		
		/// <summary>
		/// When false, LightFlash sends nothing and returns at once.
		/// </summary>
		public static bool bLight_Enable = true;
		/// <summary>
		/// True sends every jog through MoveLineByTool as a relative offset; false sends
		/// translations through MoveLineByBase as absolute targets built from the current position,
		/// while rotations still go through MoveLineByTool.
		/// </summary>
		public static bool bReference_Coordinate = true;
		/// <summary>
		/// These flags and bFreeBot_Current_Pressed are read each cycle by Wait_CMD but never
		/// written in this class, so they must be set from outside for anything to happen.
		/// </summary>
		public static bool bStickStop = false, bStickPlus = false, bStickMinus = false;
		
		public static bool bFreeBot_Current_Pressed = false;
		
		/// <summary>
		/// Counters used only while the FreeBot button is held; a stick held for two cycles in that
		/// state picks a smart lock mode.
		/// </summary>
		private static int iCNT_Stick_Plus = 0, iCNT_Stick_Minus = 0, iCNT_StickSTOP = 0, iCNT_FreeBotTriggered = 0;
		
		/// <summary>
		/// bFreeBot_Tran_Mode chooses translation (X, Y, Z) or rotation axes for smart locks, step
		/// cycling and the axis chosen when the button is released.
		/// </summary>
		private static bool bFreeBot_Tran_Mode = true, bFreeBot_SmartLock_Mode = false;
		/// <summary>
		/// iStep_Status cycles through 1, 2 and 3 to pick the step axis. The iCNT_ counters hold
		/// how many cycles in a row each input has been held. They are updated at the end of
		/// Wait_CMD, so the branches in a cycle see the previous cycle's counts.
		/// </summary>
		private static int iStep_Status = 1, iCNT_Stop = 0, iCNT_Plus = 0, iCNT_Minus = 0;
		/// <summary>
		/// Cycles since each input was last held; a jog in one direction needs the other stick and
		/// the stop input idle for more than two cycles.
		/// </summary>
		private static int iCNT_P_Idle = 0, iCNT_M_Idle = 0, iCNT_S_Idle = 0;
		/// <summary>
		/// Cleared when both sticks are held together or a smart lock is chosen, and set again only
		/// once all three stick inputs are released; no jog happens while it is false.
		/// </summary>
		private static bool bButton_Clear = true ;
		private static int iStep_dirX = 1, iStep_dirY = 1, iStep_dirZ = 1 ;
		/// <summary>
		/// bFreeBot_Last_Pressed holds the previous cycle's button state for edge detection;
		/// bFreeBot_Step_Mode is set by the move helpers and cleared when Wait_CMD closes the
		/// session.
		/// </summary>
		private static bool bFreeBot_Last_Pressed = false, bFreeBot_Step_Mode = false;
		private static float[] preF_XYZ = new float[3], postF_XYZ = new float[3];
		private static double[,] preF_XYZ_T = new double[3,1], postF_XYZ_T = new double[3,1];
		
		public static int iLockAxis_Status = 1;
		// 1 : X, 2 : Y, 3 : Z, 4 : Rx, 5 : Ry, 6 : Rz
		
		private static int iCNT_Socket = 0;
		
		private static float[,] fDataArray = new float[5,3];
		private static float[,] fDataArray_Delta = new float[5,3];
		
		//Job Step/Continuous
		private static float fStep_Trans_Reg = 0.1f, fStep_Rot_Reg = 0.1f ;
		/// <summary>
		/// step_count is the held-cycle count above which jogs switch to fast steps; step_bool
		/// above zero turns on step and jog handling while the button is released; lock_bool
		/// decides whether a button press re-applies the smart lock or frees everything.
		/// </summary>
		public static int step_count = 8 , rot_step_count = 10 , step_bool = 1 ;
		public static bool lock_bool = true ;
        private static Stopwatch sw = new Stopwatch();

        public static UInt16 Count = 0;

        /// <summary>
        /// Blocks the calling thread, running one Wait_CMD cycle after another; the mode string is
        /// checked only between cycles.
        /// </summary>
        public static void StickMoveJob()
		{
			while(MainClass.sControlMode == "StickMove")
			{
				Wait_CMD();
			}
		}
		
		
		/// <summary>
		/// One control cycle of at least 50 ms, plus command and flash time: first the held or
		/// released button branch, then edge and counter updates for the next cycle. Because
		/// counters are updated last, a new stick press first produces a jog on the following
		/// cycle.
		/// </summary>
		public static void Wait_CMD()
		{
			Communicate.TM_Robot_CMD_Read(2064,"");
			// Counts cycles since the last MoveLineByTool, MoveLineByBase or FreeBot_Lock call,
			// each of which resets it to 0.
			iCNT_Socket ++;
			// With no move or lock write for four cycles in a row the counter reaches 4, and the
			// open step session is closed with command 1541; when lock_bool is false all axes are
			// also freed.
			if(iCNT_Socket > 3 && bFreeBot_Step_Mode == true)
			{
				Communicate.TM_Robot_CMD_Write(1541, " ");
				Console.WriteLine("StopBeacon");
				bFreeBot_Step_Mode = false;
				if(lock_bool == false)
				{
					FreeBot_Lock(0);
				}
				Thread.Sleep(50);
			}
			//FreeBot Mode - Begins
			if(bFreeBot_Current_Pressed == true)// Holding Button on Freebot
			{	
				// Rising edge of the button is only logged here; re-applying the lock happens
				// after the release branch.
				if( bFreeBot_Last_Pressed == false )
					Console.WriteLine("FB Triggered"); 
				
				//Stick+ -> Lock X, Y, Z
				if(bStickPlus == true)
					iCNT_Stick_Plus ++;
				else if(bStickPlus == false)
					iCNT_Stick_Plus = 0;
				
				// Needs the stick on two consecutive cycles while the button is held, so a
				// one-cycle blip is ignored; the counter restarts after firing, so keeping the
				// stick held repeats this every second cycle.
				if(iCNT_Stick_Plus > 1)
				{
					iCNT_Stick_Plus = 0;
					bFreeBot_Tran_Mode = true;
					bFreeBot_SmartLock_Mode = true;
					
					LightFlash("Short1");
					FreeBot_Lock(7); // Locked X, Y, Z
					Console.WriteLine("SmartLock - Translation");
					// Blocks stick jogging until all stick inputs are released, and restarts step
					// cycling from axis 1.
					bButton_Clear = false;
					iStep_Status = 1;
				}
				
				//Stick- -> Rotation SmartLock
				if(bStickMinus == true)
					iCNT_Stick_Minus ++;
				else if(bStickMinus == false)
					iCNT_Stick_Minus = 0;
				
				if(iCNT_Stick_Minus > 1)
				{
					iCNT_Stick_Minus = 0;
					bFreeBot_Tran_Mode = false;
					bFreeBot_SmartLock_Mode = true;
					
					Console.WriteLine("SmartLock - Rotation");
					LightFlash("Short2");
					// Same two-cycle rule as Stick+, but lock type 8 selects the rotation axes.
					FreeBot_Lock(8);
					
					bButton_Clear = false;
					iStep_Status = 1;
				}

				//StickStop -> Free all
				if(bStickStop == true)
					iCNT_StickSTOP ++;
				else if(bStickStop == false)
					iCNT_StickSTOP = 0;
				
				// Stop held for two cycles leaves smart lock mode, gives a long flash and frees
				// all axes.
				if(iCNT_StickSTOP > 1)
				{
					iCNT_StickSTOP = 0;
					bFreeBot_SmartLock_Mode = false;
					LightFlash("Long1");
					FreeBot_Lock(0);
					iCNT_Stop = 0;
				}
				
			}else{ // Release Button on Freebot
				
				// Lock 1 DOF
				if(bFreeBot_Last_Pressed == true)
				{
					// Falling edge of the button: default to X (1) in translation mode or RY (5)
					// in rotation mode, and report it to the UI as "11:" plus the axis when the UI
					// link is up.
					if(bFreeBot_Tran_Mode == true)
					{iLockAxis_Status = 1;}else{iLockAxis_Status = 5;}
					if(Communicate.bUI_Alive == true)
						Communicate.CommShadowStaticWrite("11:"+iLockAxis_Status.ToString());
					
					Console.WriteLine("X: "+iStep_dirX.ToString()+" Y: "+iStep_dirY.ToString()+" Z: "+iStep_dirZ.ToString());
				}
				
				//Step Function
				if(step_bool > 0)
				{
					// iCNT_Stop is the number of cycles stop has been held. At 1 the step axis
					// advances; at 2 the robot jogs along that axis and back; longer holds do
					// nothing more.
					if(iCNT_Stop > 0)
					{
						if(iCNT_Stop == 1)
						{
							// Order is 1 → 2 → 3 → 1. Translation maps to lock axes 1, 2, 3 (X, Y,
							// Z) and rotation to 5, 4, 6 (RY, RX, RZ), the same order as the
							// out-and-back jog below.
							if(iStep_Status == 3)
							{
								iStep_Status = 1;
								LightFlash("Short1");
								if(bFreeBot_Tran_Mode == true)
								{iLockAxis_Status = 1;}else{iLockAxis_Status = 5;}
							}else if(iStep_Status == 1){
								iStep_Status = 2;
								LightFlash("Short2");
								if(bFreeBot_Tran_Mode == true)
								{iLockAxis_Status = 2;}else{iLockAxis_Status = 4;}
							}else if(iStep_Status == 2)
							{
								iStep_Status = 3;
								LightFlash("Long1");
								if(bFreeBot_Tran_Mode == true)
								{iLockAxis_Status = 3;}else{iLockAxis_Status = 6;}
							}
							if(Communicate.bUI_Alive == true)
								Communicate.CommShadowStaticWrite("11:"+iLockAxis_Status.ToString());
							
							Console.WriteLine("Step Axis:"+iStep_Status.ToString());
						}
						
						if(iCNT_Stop == 2)
						{
							//Transition
							if(bReference_Coordinate == true)
							{
								switch(iStep_Status)
								{
									case 1:
										if(bFreeBot_Tran_Mode == true)
										{
											MoveLineByTool("X", fStep_Trans_display);
											Thread.Sleep(100);
											MoveLineByTool("X", -fStep_Trans_display);
										}else{
											MoveLineByTool("RY", fStep_Rot_display);
											Thread.Sleep(100);
											MoveLineByTool("RY", -fStep_Rot_display);
										}
										break;
									case 2:
										if(bFreeBot_Tran_Mode == true)
										{
											MoveLineByTool("Y", fStep_Trans_display);
											Thread.Sleep(100);
											MoveLineByTool("Y", -fStep_Trans_display);
										}else{
											MoveLineByTool("RX", fStep_Rot_display);
											Thread.Sleep(100);
											MoveLineByTool("RX", -fStep_Rot_display);
										}
										break;
									case 3:
										if(bFreeBot_Tran_Mode == true)
										{
											MoveLineByTool("Z", fStep_Trans_display);
											Thread.Sleep(100);
											MoveLineByTool("Z", -fStep_Trans_display);
										}else{
											MoveLineByTool("RZ", fStep_Rot_display);
											Thread.Sleep(100);
											MoveLineByTool("RZ", -fStep_Rot_display);
										}
										break;
								}
							}else{
								switch(iStep_Status)
								{
									case 1:
										if(bFreeBot_Tran_Mode == true)
										{
											MoveLineByBase("X", fStep_Trans_display, 1);
											MoveLineByBase("X", -fStep_Trans_display, 1);
										}else{
											MoveLineByTool("RY", fStep_Rot_display);
											Thread.Sleep(100);
											MoveLineByTool("RY", -fStep_Rot_display);
										}
										break;
									case 2:
										if(bFreeBot_Tran_Mode == true)
										{
											MoveLineByBase("Y", fStep_Trans_display, 1);
											MoveLineByBase("Y", -fStep_Trans_display, 1);
										}else{
											MoveLineByTool("RX", fStep_Rot_display);
											Thread.Sleep(100);
											MoveLineByTool("RX", -fStep_Rot_display);
										}
										break;
									case 3:
										if(bFreeBot_Tran_Mode == true)
										{
											MoveLineByBase("Z", fStep_Trans_display, 1);
											MoveLineByBase("Z", -fStep_Trans_display, 1);
										}else{
											MoveLineByTool("RZ", fStep_Rot_display);
											Thread.Sleep(100);
											MoveLineByTool("RZ", -fStep_Rot_display);
										}
										break;
								}
							}
						}
						
					}else if(iCNT_Plus > 0 && iCNT_Minus > 0){
						// Both sticks held: no jog, and jogging stays blocked until all stick
						// inputs are released.
						bButton_Clear = false;

                    }else if(iCNT_Plus > 0 && iCNT_M_Idle > 2 && iCNT_S_Idle > 2 && bButton_Clear == true)
					{
						// With step_count 8, iCNT_Plus 1 to 8 uses fStep_Trans and fStep_Rot (0.1
						// by default) and 9 or more uses the fast pair (1.0). Each cycle lasts at
						// least 50 ms, so fast steps start no sooner than about 450 ms into a
						// hold.
						if(iCNT_Plus > step_count){
							fStep_Trans_Reg = fStep_Trans_fast ;
							fStep_Rot_Reg = fStep_Rot_fast ;
						}else{
							fStep_Trans_Reg = fStep_Trans ;
							fStep_Rot_Reg = fStep_Rot ;
						}
						if(bReference_Coordinate == true)
						{	
							// iLockAxis_Status 1–6 selects X, Y, Z, RX, RY or RZ; any other value
							// sends no move.
							switch(iLockAxis_Status)
							{
								case 1:
                                    MoveLineByTool("X", fStep_Trans_Reg);
									break;
								case 2:
                                    MoveLineByTool("Y", fStep_Trans_Reg);
									break;
								case 3:
                                    MoveLineByTool("Z", fStep_Trans_Reg);
									break;
								case 4:
                                    MoveLineByTool("RX", fStep_Rot_Reg);
									break;
								case 5:
                                    MoveLineByTool("RY", fStep_Rot_Reg);
									break;
								case 6:
                                    MoveLineByTool("RZ", fStep_Rot_Reg);
									break;
							}
						}else{
							// iCNT_Plus is passed as button_times, so the base-frame target offset
							// grows with how long the stick is held; rotations stay relative in
							// the tool frame.
							switch(iLockAxis_Status)
							{
								case 1:
									MoveLineByBase("X", fStep_Trans_Reg, iCNT_Plus); 
									break;
								case 2:
									MoveLineByBase("Y", fStep_Trans_Reg, iCNT_Plus); 
									break;
								case 3:
									MoveLineByBase("Z", fStep_Trans_Reg, iCNT_Plus); 
									break;
								case 4:
                                    MoveLineByTool("RX", fStep_Rot_Reg);
									break;
								case 5:
                                    MoveLineByTool("RY", fStep_Rot_Reg);
                                    break;
								case 6:
                                    MoveLineByTool("RZ", fStep_Rot_Reg);
                                    break;
							}
						}
					}else if(iCNT_Minus > 0 && iCNT_P_Idle > 2 && iCNT_S_Idle > 2 && bButton_Clear == true)
					{
						// Mirrors the Stick+ branch with the same speed rule, then both steps are
						// negated, so 0.1 becomes -0.1.
						if(iCNT_Minus > step_count){
							fStep_Trans_Reg = fStep_Trans_fast ;
							fStep_Rot_Reg = fStep_Rot_fast ;
						}else{
							fStep_Trans_Reg = fStep_Trans ;
							fStep_Rot_Reg = fStep_Rot ;
						}
						fStep_Trans_Reg *= -1.0f;
						fStep_Rot_Reg *= -1.0f;
						if(bReference_Coordinate == true)
						{
							switch(iLockAxis_Status)
							{
								case 1:
                                    MoveLineByTool("X", fStep_Trans_Reg);
									break;
								case 2:
                                    MoveLineByTool("Y", fStep_Trans_Reg);
									break;
								case 3:
                                    MoveLineByTool("Z", fStep_Trans_Reg);
									break;
								case 4:
                                    MoveLineByTool("RX", fStep_Rot_Reg);
									break;
								case 5:
                                    MoveLineByTool("RY", fStep_Rot_Reg);
									break;
								case 6:
                                    MoveLineByTool("RZ", fStep_Rot_Reg);
									break;
							}
						}else{
							switch(iLockAxis_Status)
							{
								case 1:
									MoveLineByBase("X", fStep_Trans_Reg, iCNT_Minus); 
									break;
								case 2:
									MoveLineByBase("Y", fStep_Trans_Reg, iCNT_Minus); 
									break;
								case 3:
									MoveLineByBase("Z", fStep_Trans_Reg, iCNT_Minus); 
									break;
								case 4:
                                    MoveLineByTool("RX", fStep_Rot_Reg);
									break;
								case 5:
                                    MoveLineByTool("RY", fStep_Rot_Reg);
                                    break;
								case 6:
                                    MoveLineByTool("RZ", fStep_Rot_Reg);
                                    break;
							}	
						}
					}
				}
			}
			
			// Re-apply Smart Lock when the FreeBot button is pressed again
			if(bFreeBot_SmartLock_Mode == true)
			{
				// Acts only on a rising edge while smart lock mode is on; if lock_bool is false,
				// the press frees all axes instead of locking.
				if( bFreeBot_Last_Pressed == false && bFreeBot_Current_Pressed == true)
				{
					if(lock_bool == true)
					{
						if(bFreeBot_Tran_Mode == true)
						{
							FreeBot_Lock(7);
						}else{
							FreeBot_Lock(8);
						}
					}else{
						FreeBot_Lock(0);
					}
					iCNT_FreeBotTriggered ++;
				}
			}
		
			// Store last button state
			bFreeBot_Last_Pressed = bFreeBot_Current_Pressed;
			
			// Reset StickADD to 0
			if(bStickPlus == true){
				// Held counters rise by one per cycle and reset on release, while idle counters do
				// the opposite; the next cycle's branches test these values.
				iCNT_Plus ++;
				iCNT_P_Idle = 0;
			}
			else if(bStickPlus == false){
				iCNT_Plus = 0;
				iCNT_P_Idle ++;
			}
			// Reset StickADD to 0
			if(bStickMinus == true){
				iCNT_Minus ++;
				iCNT_M_Idle = 0;
			}
			else if(bStickMinus == false){
				iCNT_Minus = 0;
				iCNT_M_Idle ++;
			}
			
			// Reset StickSTOP to 0
			if(bStickStop == true){
				iCNT_Stop ++;
				iCNT_S_Idle = 0;
			}
			else if(bStickStop == false){
				iCNT_Stop = 0;
				iCNT_S_Idle ++;
			}

            // With every stick input released, issue read 2054 and allow jogging again.
            if(bStickPlus == false && bStickMinus == false && bStickStop == false )
            {
                Communicate.TM_Robot_CMD_Read(2054,"");
                bButton_Clear = true;
			}
			
			
			// Cycle time 50 ms
			Thread.Sleep(50);
		} // Wait_CMD Ends
	
		//MatrixCS operation for TM_QuickTest
		//Tool' coordinate to Robot's
		public static double[,] Robot_To_Tool(float[] fPosition)
		{
			//Get Rotation Matrix from TFS
			double[] Position = new double[6];
			// Only the angles are copied and elements 0–2 stay zero, so the homogeneous matrix has
			// no translation and only its 3x3 rotation block is used; fPosition needs at least six
			// elements.
			Position[3] = fPosition[3];
			Position[4] = fPosition[4];
			Position[5] = fPosition[5];
			// X Y Z Rx Ry Rz
			
			MatrixCS HMatrix = MatrixCS.ConvertTSFtoH(Position);
			MatrixCS TMatrix = new MatrixCS(3,3);
			MatrixCS.extractSUBMatrix(0, 0, TMatrix, HMatrix);
			
			//Define fRobot Coordinates [3 x 1]
			double [,] arr2d = new double [3,1];
			double [,] arrConvert = new double [3,1];
			arr2d[0,0] = Convert.ToDouble(fPosition[0]); //x
			arr2d[1,0] = Convert.ToDouble(fPosition[1]); //y
			arr2d[2,0] = Convert.ToDouble(fPosition[2]); //z
			
			MatrixCS fRobotMatrix = new MatrixCS(arr2d);
			
			//Tool Professional Coordinates
			//FS = Transpose(TMatrix) * fRobotCoordinates
			MatrixCS FSMatrix = (~TMatrix) * fRobotMatrix;
			arrConvert = FSMatrix.getContent();
			
			return arrConvert ;
		}//Robot_To_Tool - Ends
		
		/// <summary>
		/// Multiplies the 3x3 block from Rx, Ry and Rz by (FX, FY, FZ) without transposing. For a
		/// pure rotation, this undoes Robot_To_Tool with the same angles. Returns a 3x1 array.
		/// </summary>
		public static double[,] Tool_to_Robot(float FX, float FY, float FZ, float Rx, float Ry, float Rz)
		{
			//Rotation Matrix
			double[] Direction = new double[6];
			Direction[3] = Rx;
			Direction[4] = Ry;
			Direction[5] = Rz;
			MatrixCS PreMatrix = MatrixCS.ConvertTSFtoH(Direction);
			MatrixCS PreTMatrix = new MatrixCS(3,3);
			MatrixCS.extractSUBMatrix(0, 0, PreTMatrix, PreMatrix);
			
			//Define fRobot Coordinates [3 x 1]
			double [,] arr2d = new double [3,1];
			double [,] arrConvert = new double [3,1];
			arr2d[0,0] = Convert.ToDouble(FX); 
			arr2d[1,0] = Convert.ToDouble(FY);
			arr2d[2,0] = Convert.ToDouble(FZ);
			
			MatrixCS fRobotMatrix = new MatrixCS(arr2d);
			
			//Get Robot's Coordinate
			MatrixCS TMatrix = PreTMatrix * fRobotMatrix;
			arrConvert = TMatrix.getContent();
			
			return arrConvert ;
		}//Tool_to_Robot - Ends
		
		/// <summary>
		/// Sends a relative move along one tool axis as seven strings: 0.15 in slot 0, then X, Y,
		/// Z, RX, RY and RZ offsets, all "0" except the chosen one. An unknown axis name sends all
		/// zeros.
		/// </summary>
		private static void MoveLineByTool(string Axis, float step)
		{
			string strX = "0", strY="0", strZ="0", strRx="0", strRy="0", strRz="0" ; 
			string strAccX = String.Empty ;
			string[] SendStr = new string[7];
			double D = 1.0;
			strAccX = "0.15";
				
			switch(Axis)
			{
				case "X": 
					D *= step;
					// N1 rounds to one decimal using the current culture's separators: 0.1 gives
					// "0.1" and -1.0 gives "-1.0", while 0.04 would be sent as "0.0".
					strX = D.ToString("N1");
					Console.WriteLine("X Step Move");
					break;
				case "Y":
					D *= step;
					strY = D.ToString("N1");
					Console.WriteLine("Y Step Move");
					break;
				case "Z":
					D *= step;
					strZ = D.ToString("N1");
					Console.WriteLine("Z Step Move");
					break;
				case "RX":
					D *= step;
					strRx = D.ToString("N1");
					Console.WriteLine("RX Step Move");
					break;
				case "RY":
					D *= step;
					strRy = D.ToString("N1");
					Console.WriteLine("RY Step Move");
					break;
				case "RZ":
					D *= step;
					strRz = D.ToString("N1");
					Console.WriteLine("RZ Step Move");
					break;
			}
			
			SendStr[0] = strAccX;
			SendStr[1] = strX;
			SendStr[2] = strY;
			SendStr[3] = strZ;
			SendStr[4] = strRx;
			SendStr[5] = strRy;
			SendStr[6] = strRz;
			// Resetting the counter keeps the four-cycle check in Wait_CMD from closing the
			// session while jogs continue.
			iCNT_Socket = 0;
			
			if(bFreeBot_Step_Mode == false)
				Console.WriteLine("StartBeacon");
			
			// Sends 1540, marks the session open, sends 1538 with the JSON payload, waits 150 ms
			// and then sends 1541, so each move blocks the cycle for at least 150 ms.
			Communicate.TM_Robot_CMD_Write(1540, " ");
			bFreeBot_Step_Mode = true;
			Communicate.TM_Robot_CMD_Write(1538, Communicate.Trans_To_Json(SendStr));
			
			Thread.Sleep(150);
			Communicate.TM_Robot_CMD_Write(1541, " ");
			Console.WriteLine("StopBeacon");
			
			Console.WriteLine(Communicate.Trans_To_Json(SendStr));
		} //MoveLineByTool - Ends
		
		/// <summary>
		/// Sends an absolute target equal to the current position plus an offset; for translations
		/// the offset scales with button_times.
		/// </summary>
		private static void MoveLineByBase(string Axis, float step, int button_times)
		{
			float PreStep = 0.0f;
			
			// Read 2054 is issued only on the first held cycle, and for the out-and-back jog,
			// before the position array is read.
			if(button_times == 1){
				Communicate.TM_Robot_CMD_Read(2054,"");
			}
			
			// Past eight cycles, the first eight count at fStep_Trans and the rest at step, and
			// PreStep takes the sign of step. For step 1.0 and button_times 10: PreStep is 0.8 and
			// the remaining 2 add 2.0, giving an offset of 2.8. For step 0.1 and button_times 3
			// the offset is 0.3.
			if(button_times > 8)
			{
				if(step < 0)
				{PreStep = (-fStep_Trans)*8.0f;}else{PreStep = (fStep_Trans)*8.0f;}
				button_times -= 8;
			}
			string strX = "0", strY="0", strZ="0", strRx="0", strRy="0", strRz="0" ; 
			string strAccX = String.Empty ;
			float[] postF_Position = new float[6] ;
			// Every slot starts from the current pose, so axes that are not moved are sent at
			// their present values.
			postF_Position = Communicate.fRobot_Position;
			string[] SendStr = new string[7] ;
			
			strX = postF_Position[0].ToString() ;
			strY = postF_Position[1].ToString() ;
			strZ = postF_Position[2].ToString() ;
			strRx = postF_Position[3].ToString() ;
			strRy = postF_Position[4].ToString() ;
			strRz = postF_Position[5].ToString() ;
			strAccX = "0.15";
			
			switch(Axis)
			{
				case "X":
					// button_times 0 falls back to one step; the callers in this class always pass
					// 1 or more.
					if(button_times == 0)
						strX =(step+postF_Position[0]).ToString() ;
					else
						strX =(PreStep+ (step*button_times)+postF_Position[0]).ToString() ;
					Console.WriteLine("X Step Move");
					break;
				case "Y":
					if(button_times == 0)
						strY =(step+postF_Position[1]).ToString() ;
					else	
						strY =(PreStep+(step*button_times)+postF_Position[1]).ToString() ;
					Console.WriteLine("Y Step Move");
					break;
				case "Z":
					if(button_times == 0)
						strZ =(step+postF_Position[2]).ToString() ;
					else
						strZ =(PreStep+(step*button_times)+postF_Position[2]).ToString() ;
					Console.WriteLine("Z Step Move");
					break;
				case "RX":
					// Rotations ignore button_times and add one step to the current angle.
					strRx =(step+postF_Position[3]).ToString() ;
					Console.WriteLine("RX Step Move");
					break;
				case "RY":
					strRy =(step+postF_Position[4]).ToString() ;
					Console.WriteLine("RY Step Move");
					break;
				case "RZ":
					strRz =(step+postF_Position[5]).ToString() ;
					Console.WriteLine("RZ Step Move");
					break;
			}

			SendStr[0] = strAccX;
			SendStr[1] = strX;
			SendStr[2] = strY;
			SendStr[3] = strZ;
			SendStr[4] = strRx;
			SendStr[5] = strRy;
			SendStr[6] = strRz;
			iCNT_Socket = 0;

			// Same bracketing as MoveLineByTool but with command 1537 and a 50 ms wait after 1540;
			// StartBeacon is not logged here.
			Communicate.TM_Robot_CMD_Write(1540, " ");
			bFreeBot_Step_Mode = true;
			Thread.Sleep(50);
			Communicate.TM_Robot_CMD_Write(1537, Communicate.Trans_To_Json(SendStr));
			
			Thread.Sleep(100);
			Communicate.TM_Robot_CMD_Write(1541, " ");
			Console.WriteLine("StopBeacon");
			
			Console.WriteLine(Communicate.Trans_To_Json(SendStr));
		}//MoveLineByBase - Ends
		
		/// <summary>
		/// Sends an axis mask with command 1536: slot 0 is always "false" and slots 1–6 are X, Y,
		/// Z, RX, RY and RZ. Type 0 sets all six true; types 1–6 set one axis, update
		/// iLockAxis_Status and give a short flash. Type 7 sets X–Z, 8 sets RX–RZ and 9 sets none;
		/// any other type sends the type 0 mask without logging.
		/// </summary>
		public static void FreeBot_Lock(int Type)
		{
			string[] SendStr = new string[7] {"false", "true", "true", "true", "true", "true", "true"};
			switch(Type)
			{
				case 0 :
					SendStr = new string[7] {"false", "true", "true", "true", "true", "true", "true"};
					Console.WriteLine("Free All");
					break;
				case 1 :
					SendStr = new string[7] {"false", "true", "false", "false", "false", "false", "false"};
					iLockAxis_Status = 1;
					LightFlash("Short1");
					Console.WriteLine("X Only");
					break;
				case 2 :
					SendStr = new string[7] {"false", "false", "true", "false", "false", "false", "false"};
					iLockAxis_Status = 2;
					LightFlash("Short1");
					Console.WriteLine("Y Only");
					break;
				case 3 :
					SendStr = new string[7] {"false", "false", "false", "true", "false", "false", "false"};
					iLockAxis_Status = 3;
					LightFlash("Short1");
					Console.WriteLine("Z Only");
					break;
				case 4 :
					SendStr = new string[7] {"false", "false", "false", "false", "true", "false", "false"};
					iLockAxis_Status = 4;
					LightFlash("Short1");
					Console.WriteLine("RX Only");
					break;
				case 5 :
					SendStr = new string[7] {"false", "false", "false", "false", "false", "true", "false"};
					iLockAxis_Status = 5;
					LightFlash("Short1");
					Console.WriteLine("RY Only");
					break;
				case 6 :
					SendStr = new string[7] {"false", "false", "false", "false", "false", "false", "true"};
					iLockAxis_Status = 6;
					LightFlash("Short1");
					Console.WriteLine("RZ Only");
					break;
				case 7 :
					SendStr = new string[7] {"false", "true", "true", "true", "false", "false", "false"};
					break;
				case 8 :
					SendStr = new string[7] {"false", "false", "false", "false", "true", "true", "true"};
					break;
				case 9 :
					SendStr = new string[7] {"false", "false", "false", "false", "false", "false", "false"};
					break;
			}
			
			// Counts as activity for the idle-cycle check in Wait_CMD.
			iCNT_Socket = 0;
			Communicate.TM_Robot_CMD_Write(1536, Communicate.Trans_To_Json(SendStr));
		}//FreeBot_Lock - Ends
		
		/// <summary>
		/// Writes "1" then "0" to 2065: Short1 is one 100 ms pulse, Short2 is two pulses 100 ms
		/// apart, and Long1 is one 500 ms pulse; other names do nothing. The sleeps run on the
		/// caller's thread, so Short2 adds 300 ms to a Wait_CMD cycle.
		/// </summary>
		public static void LightFlash(string strType)
		{
			if(bLight_Enable==true)
			{
				switch (strType)
				{
					case "Short1":
						Communicate.TM_Robot_CMD_Write(2065,"1");
						Thread.Sleep(100);
						Communicate.TM_Robot_CMD_Write(2065,"0");
						break;
					case "Short2":
						Communicate.TM_Robot_CMD_Write(2065,"1");
						Thread.Sleep(100);
						Communicate.TM_Robot_CMD_Write(2065,"0");
						Thread.Sleep(100);
						Communicate.TM_Robot_CMD_Write(2065,"1");
						Thread.Sleep(100);
						Communicate.TM_Robot_CMD_Write(2065,"0");
						break;
					case "Long1":
						Communicate.TM_Robot_CMD_Write(2065,"1");
						Thread.Sleep(500);
						Communicate.TM_Robot_CMD_Write(2065,"0");
						break;
					default:
						break;
				}
			}
		}//LightFlash - Ends
	} //Class - Ends
}
