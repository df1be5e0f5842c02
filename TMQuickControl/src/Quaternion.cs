#define DEBUG

using System;
using System.Linq;
using System.Diagnostics;

namespace TMQuickControl
{
	/// <summary>
	/// Holds a rotation as w, x, y, z with w as the scalar part. Most conversions to other forms
	/// require a unit quaternion; arithmetic operators do not normalise their results.
	/// </summary>
	public class Quaternion
	{
		// Four parameters of Quaternion
		private double w;
		private double x;
		private double y;
		private double z;


        /**Constructors&Destructor********************************************************************************/
		#region Constructors&Destructor

		/// <summary>
		/// Construct a Quaternion which equal as identity.
		/// </summary>
		public Quaternion() 
		{
			// The default is the identity rotation, not a zero quaternion.
			w = 1.0; x = 0.0; y = 0.0; z = 0.0;
		}
		/// <summary>
		/// Deep copy of a Quaternion.
		/// </summary>
		/// <param name="Q">the Quaternion which are to be copied</param>
		public Quaternion(Quaternion Q) 
		{
			w = Q.w; x = Q.x; y = Q.y; z = Q.z;
		}
		/// <summary>
		/// Construct a Quaternion from (w, x, y, z) or (Ang, ux, uy, uz), depending on if you set isAngAxis is true.
		/// </summary>
		/// <param name="w">the 1st element of condition Quaternion and quaternion of AngleAxis</param>
		/// <param name="x">the 2nd element of condition Quaternion</param>
		/// <param name="y">the 3rd element of condition Quaternion</param>
		/// <param name="z">the 4th element of condition Quaternion</param>
		/// <param name="isAngAxis">if true: ToQuaternionFromAngleAxis</param>
		public Quaternion(double w, double x, double y, double z, bool isAngAxis = false) 
		{
			// With isAngAxis the four values are read as an angle in degrees followed by an axis,
			// not as w, x, y, z.
			if(!isAngAxis)
			{
				setFromWXYZ(w, x, y, z);
			}
			else
			{
				setFromAngleAxis(w, x, y, z);
			}
		}
		/// <summary>
		/// Construct a Quaternion from data array, the array length should be 4, or should be 3 + 1(if isAngAxis is true).
		/// </summary>
		/// <param name="data">array of 4 doubles</param>
		/// <param name="isAngAxis">if true: ToQuaternionFromAngleAxis</param>
		public Quaternion(double[] data, bool isAngAxis = false) 
		{
			if(!isAngAxis)
			{
				// The array is read without a length check, so fewer than 4 elements throws
				// IndexOutOfRangeException rather than MatrixCsException.
				w = data[0]; x = data[1]; y = data[2]; z = data[3];
			}
			else
			{
				setFromAngleAxis(data);
			}
		}
		/// <summary>
		/// Construct a Quaternion from w and x, y, z(or ux, uy, uz if isAngAxis is true).
		/// </summary>
		/// <param name="w">the 1st element of condition Quaternion and quaternion of AngleAxis</param>
		/// <param name="v">ux, uy, and uz, if isAngAxis is false,
		/// these three elements are the 2nd, 3rd and 4th element of condition Quaternion,
		/// else they are unit vector of quaternion of AngleAxis.</param>
		/// <param name="isAngAxis">if true: ToQuaternionFromAngleAxis</param>
		public Quaternion(double w, MatrixCS v, bool isAngAxis = false)
		{
			if (!isAngAxis)
			{
				setFromWXYZ(w, v);
			}
			else
			{
				setFromAngleAxis(w, v);
			}
		}
		/// <summary>
		/// Construct a Quaternion from three angles(in degree), A, B, and C, which in z, y, x rotating sequence,
		/// these three angles are also known as euler yaw, pitch and roll angles.
		/// </summary>
		/// <param name="Adeg">A, in z, y, x rotating sequence, known as euler yaw angle.</param>
		/// <param name="Bdeg">B, in z, y, x rotating sequence, known as euler pitch angle.</param>
		/// <param name="Cdeg">C, in z, y, x rotating sequence, known as euler roll angle.</param>
		public Quaternion(double Adeg, double Bdeg, double Cdeg)
		{
			setFromEuler(Adeg, Bdeg, Cdeg);
		}
		/// <summary>
		/// Construct a Quaternion from a rotation 2D double array(rotation matrix),
		/// var R is in the form of:
		/// R[0, 0] ~ R[0, 2]
		/// R[1, 0] ~ R[1, 2]
		/// R[2, 0] ~ R[2, 2]
		/// </summary>
		/// <param name="R">rotation matrix in the form of a double 2D array.</param>
		public Quaternion(double[,] R) 
		{
			setFromRotMatrix(R);
		}
		/// <summary>
		/// Construct a Quaternion from a rotation MatrixCS.
		/// </summary>
		/// <param name="R">rotation matrix in the form of MatrixCS</param>
		public Quaternion(MatrixCS R)
		{
			setFromRotMatrix(R);
		}
		/// <summary>
		/// Construct a quaternion from w, x, y, z in string format, elements must be seperated with comma ','.
		/// </summary>
		/// <param name="quaternion_string">elements separated with comma ','.</param>
		/// <param name="isAngAxis">if true: ToQuaternionFromAngleAxis</param>
		public Quaternion(String quaternion_string, bool isAngAxis = false) {
			// Spaces are removed before splitting, so "1, 0, 0, 0" parses. Any fields after the
			// fourth are ignored. Double.Parse uses the current culture, so a decimal comma in the
			// culture would clash with the separator.
			String n = quaternion_string.Replace(" ", "");
			String[] ns = n.Split(',');
			// Fewer than four fields is an error. Four or more are accepted.
			if(ns.GetLength(0) >= 4){
				double m00 = Double.Parse(ns[0]);
				double m01 = Double.Parse(ns[1]);
				double m02 = Double.Parse(ns[2]);
				double m03 = Double.Parse(ns[3]);
				if (!isAngAxis)
				{
					setFromWXYZ(m00, m01, m02, m03);
				}
				else
				{
					setFromAngleAxis(m00, m01, m02, m03);
				}
			}
			else{
				throw new MatrixCsException("The string format error!");
			}
		}

		#endregion

		/**Initializes with INIT_ZERO or INIT_IDENTITY*************************************************************/
		#region Initializes with INIT_ZERO or INIT_IDENTITY

		/// <summary>
		/// Set variables of Quaternion to identity.
		/// </summary>
		public void setIdentity() 
		{
			w = 1.0; x = 0.0; y = 0.0; z = 0.0;
		}

		#endregion

		/**Initializes with Quaternion, MatrixCS, Rotation Matrix, double[4],double[4, 1],Angle Axis, etc. *********/
		#region Initializes with Quaternion, MatrixCS, Rotation Matrix, double[4],double[4, 1],Angle Axis etc.

		/// <summary>
		/// Set variables of quaternion equal to Q's.
		/// </summary>
		/// <param name="Q">a Quaternion</param>
		public void setFromQuaternion(Quaternion Q) {
			w = Q.w; x = Q.x; y = Q.y; z = Q.z;
		}
		/// <summary>
		/// Set variables of Quaternion from w, x, y, z.
		/// </summary>
		/// <param name="w">the 1st element of condition Quaternion</param>
		/// <param name="x">the 2nd element of condition Quaternion</param>
		/// <param name="y">the 3rd element of condition Quaternion</param>
		/// <param name="z">the 4th element of condition Quaternion</param>
		public void setFromWXYZ(double w, double x, double y, double z) 
		{
			this.w = w; this.x = x; this.y = y; this.z = z;
		}
		/// <summary>
		/// Set variables of Quaternion from a double array, 
		/// the 1st element of array is w, the 2nd, 3rd and 4th elements are x, y and z.
		/// </summary>
		/// <param name="data">double array which length should exceed 3</param>
		public void setFromWXYZ(double[] data)
		{
			int n = data.GetLength(0);
			if(n > 3)
			{
				w = data[0]; x = data[1]; y = data[2]; z = data[3];
			}
			else
			{
				throw new MatrixCsException("The size of 'data' should be large than 3![setFromWXYZ()]");
			}
		}
		/// <summary>
		/// Set variables of Quaternion from a double array, 
		/// the 1st element of array is w, the 2nd, 3rd and 4th elements are x, y and z.
		/// </summary>
		/// <param name="data">double array which length should exceed 3</param>
		public void setFromWXYZ(double[,] data)
		{
			// Only column 0 is read. The check applies to the row count, so a 4*1 or larger column
			// is expected.
			int n = data.GetLength(0);
			if(n > 3)
			{
				w = data[0, 0]; x = data[1, 0]; y = data[2, 0]; z = data[3, 0];
			}
			else
			{
				throw new MatrixCsException("The size of 'data' should be large than 3![setFromWXYZ()]");
			}
		}
		/// <summary>
		/// Set variables of Quaternion from w, x, y, z.
		/// </summary>
		/// <param name="w">the 1st element of condition Quaternion</param>
		/// <param name="v">x, y, and z, these three elements are the 2nd, 3rd and 4th element of condition Quaternion</param>
		public void setFromWXYZ(double w, MatrixCS v) 
		{
			// v must have at least 3 rows, and only its first column is used by setVec.
			if(v.RowDim >= 3)
			{
				this.w = w; setVec(v);
			}
			else
			{
				throw new MatrixCsException("'v' is with wrong dimension![setFromWXYZ()]");
			}
		}
		/// <summary>
		/// Set variables ofQuaternion from w, x, y, z,
		/// w, x, y, z are seperated with comma ',' in string q_string.
		/// </summary>
		/// <param name="q_string">w, x, y, z are seperated with comma ',' in string q_string.</param>
		public void setFromWXYZ(String q_string) {
			String n = q_string.Replace(" ", "");
			String[] ns = n.Split(',');
			if(ns.GetLength(0) >= 4){
				double m00 = Double.Parse(ns[0]);
				double m01 = Double.Parse(ns[1]);
				double m02 = Double.Parse(ns[2]);
				double m03 = Double.Parse(ns[3]);
				setFromWXYZ(m00, m01, m02, m03);
			}
			else{
				throw new MatrixCsException("The size of 'elements' should exceed 4![setFromWXYZ()]");
			}
		}

		/// <summary>
		/// Set quaternion from an angle axis representation.
		/// </summary>
		/// <param name="Ang">rotate angle rotate in degree</param>
		/// <param name="ux">x element of axis</param>
		/// <param name="uy">y element of axis</param>
		/// <param name="uz">z element of axis</param>
		public void setFromAngleAxis(double Ang, double ux, double uy, double uz) 
		{
			// Worked example: Ang = 90 with axis (0, 0, 2). Then l = 2 and a = 0.7854 rad, and
			// sin(a)/l = 0.3536. This gives w = 0.7071, z = 0.7071 and x = y = 0. The axis length
			// is divided out, so any nonzero axis length gives a unit result.
			double Ang_rad = MatrixCS.ToRadians(Ang);

			double l = Math.Sqrt(ux*ux + uy*uy + uz*uz);
			// The half angle is used because a quaternion rotates a vector through twice its own
			// angle when applied as q*v*q^-1.
			double a = 0.5 * Ang_rad;
			double l_inv = Math.Sin(a)/l;

			w = Math.Cos(a);
			x = ux*l_inv;
			y = uy*l_inv;
			z = uz*l_inv;
		}
		/// <summary>
		/// Set quaternion from an angle axis representation.
		/// </summary>
		/// <param name="data">rotate angle rotate in degree, and rotate axis, 4 elements in total.</param>
		public void setFromAngleAxis(double[] data)
		{
			int n = data.GetLength(0);
			if(n > 3)
			{
				setFromAngleAxis(data[0], data[1], data[2], data[3]);
			}
			else
			{
				throw new MatrixCsException("The size of 'data' should exceed 3![setFromAngleAxis()]");
			}
		}
		/// <summary>
		/// Set quaternion from an angle axis representation.
		/// </summary>
		/// <param name="data">rotate angle rotate in degree, and rotate axis, 4 elements in total.</param>
		public void setFromAngleAxis(double[,] data)
		{
			int n = data.GetLength(0);
			if(n > 3)
			{
				setFromAngleAxis(data[0, 0], data[1, 0], data[2, 0], data[3, 0]);
			}
			else
			{
				throw new MatrixCsException("The size of 'data' should exceed 3![setFromAngleAxis()]");
			}
		}
		/// <summary>
		/// Set quaternion from an angle axis representationdouble with a matrix variable represents a axis vector.
		/// </summary>
		/// <param name="Ang">rotate angle rotate in degree</param>
		/// <param name="AxisVec">axis vector, which should be a 3*1 double matrix(column vector)</param>
		public void setFromAngleAxis(double Ang, MatrixCS AxisVec) 
		{
			if(AxisVec.RowDim >= 3)
			{
				setFromAngleAxis(Ang, AxisVec.getElement(0, 0), AxisVec.getElement(1, 0), AxisVec.getElement(2, 0));
			}
			else
			{
				throw new MatrixCsException("The row size of 'AxisVec' should exceed 3![setFromAngleAxis()]");
			}

		}
		/// <summary>
		/// Set quaternion from an angle axis representationdouble with a matrix variable represents a axis vector.
		/// </summary>
		/// <param name="q_string">rotate angle rotate in degree, and AxisVec, elements are seperated with comma ','</param>
		public void setFromAngleAxis(String q_string)
		{
			String n = q_string.Replace(" ", "");
			String[] ns = n.Split(',');
			if(ns.GetLength(0) >= 4){
				double m00 = Double.Parse(ns[0]);
				double m01 = Double.Parse(ns[1]);
				double m02 = Double.Parse(ns[2]);
				double m03 = Double.Parse(ns[3]);
				setFromAngleAxis(m00, m01, m02, m03);
			}
			else{
				throw new MatrixCsException("The size of 'elements' should exceed 4![setFromAngleAxis()]");
			}
		}

		/// <summary>
		/// Set quaternion from three angles(in degree), A, B, and C, which in z, y, x rotating sequence,
		/// these three angles are also known as euler yaw, pitch and roll angles.
		/// </summary>
		/// <param name="A">A, in z, y, x rotating sequence, known as euler yaw angle.</param>
		/// <param name="B">B, in z, y, x rotating sequence, known as euler pitch angle.</param>
		/// <param name="C">C, in z, y, x rotating sequence, known as euler roll angle.</param>
		public void setFromEuler(double A, double B, double C) 
		{
			MatrixCS AngleABC = new MatrixCS(3, 1);
			AngleABC.setElement(0, 0, A);
			AngleABC.setElement(1, 0, B);
			AngleABC.setElement(2, 0, C);
			setFromEuler(AngleABC);
		}
		/// <summary>
		/// Set quaternion from three angles(in degree), A, B, and C, which in z, y, x rotating sequence,
		/// these three angles are also known as euler yaw, pitch and roll angles.
		/// </summary>
		/// <param name="EulerDeg">A 3*1 double MatrixCS, which consists 3 euler angles in degree.</param>
		public void setFromEuler(MatrixCS EulerDeg)
		{
			if(EulerDeg.RowDim >= 3)
			{
				// The angles go through a rotation matrix built by MatrixCS rather than a direct
				// formula, so the result inherits its rotation check.
				setFromRotMatrix(MatrixCS.composeR_fXYZAng(EulerDeg));
			}
			else
			{
				throw new MatrixCsException("The row size of 'EulerDeg' should exceed 3![setFromEuler()]");
			}
		}
		/// <summary>
		/// Set quaternion from three angles(in degree) in euler z, y, x sequence, these
		/// three angles are also known as euler yaw, pitch and roll angles.
		/// </summary>
		/// <param name="q_string">yaw, pitch and roll angles are seperated with comma ',' in q_string, 3 elements in total.</param>
		public void setFromEuler(String q_string) {
			String n = q_string.Replace(" ", "");
			String[] ns = n.Split(',');
			// Three fields are required here, unlike the four needed by the WXYZ and angle-axis
			// parsers.
			if(ns.GetLength(0) >= 3){
				double m00 = Double.Parse(ns[0]);
				double m01 = Double.Parse(ns[1]);
				double m02 = Double.Parse(ns[2]);
				setFromEuler(m00, m01, m02);
				}
			else{
				throw new MatrixCsException("The size of 'elements' should exceed 3![setFromEuler()]");
			}
		}

		/// <summary>
		/// Set quaternion from a rotation matrix.
		/// </summary>
		/// <param name="R">rotation matrix in form of a 2D double array, which represented as following:
		/// R[0, 0] ~ R[0, 2]
		/// R[1, 0] ~ R[1, 2]
		/// R[2, 0] ~ R[2, 2]
		/// </param>
		public void setFromRotMatrix(double[,] R) 
		{
			// Only the top-left 3*3 block is used when the array is larger.
			if(R.GetLength(0) >= 3 && R.GetLength(1) >= 3)
			{
				MatrixCS m = new MatrixCS(R);
				// Conversion only proceeds when MatrixCS reports the array as a rotation, so
				// scaled or reflecting matrices are refused with an exception.
				m.CheckRotational();
				if(m.IsRT)
				{
					// Each t is 4 times the square of one component, taken from the trace and
					// diagonal. For the identity, t1 = 4 and t2 = t3 = t4 = 0, which gives w = 1
					// and x = y = z = 0.
					double t1 = R[0, 0] + R[1, 1] + R[2, 2] + 1.0;
					double t2 = R[0, 0] - R[1, 1] - R[2, 2] + 1.0;
					double t3 = -R[0, 0] + R[1, 1] - R[2, 2] + 1.0;
					double t4 = -R[0, 0] - R[1, 1] + R[2, 2] + 1.0;
					
					// Rounding on a near-rotation matrix can push a sum slightly below zero, so
					// negatives are clamped to zero rather than passed to Sqrt.
					if(t1 < 0.0)t1=0.0;else t1 = 0.5*Math.Sqrt(t1);
					if(t2 < 0.0)t2=0.0;else t2 = 0.5*Math.Sqrt(t2);
					if(t3 < 0.0)t3=0.0;else t3 = 0.5*Math.Sqrt(t3);
					if(t4 < 0.0)t4=0.0;else t4 = 0.5*Math.Sqrt(t4);

					// The largest magnitude is taken as positive, so it stays as is. The other
					// three take their signs from off-diagonal sums or differences relative to it.
					// This avoids deriving signs from a component near zero, where they are
					// unreliable.
					if(t1 >= t2 && t1 >= t3 && t1 >= t4)
					{
						w = t1;
						// Math.Sign returns 0 when the difference is exactly 0. The component then
						// becomes 0, which is consistent because its magnitude is 0 in that case.
						x = t2 * Math.Sign(R[2, 1] - R[1, 2]);
						y = t3 * Math.Sign(R[0, 2] - R[2, 0]);
						z = t4 * Math.Sign(R[1, 0] - R[0, 1]);
					}
					else if(t2 >= t1 && t2 >= t3 && t2 >= t4)
					{
						// With x positive, w takes the sign of R[2,1] - R[1,2]. q and -q describe
						// the same rotation, so this may flip the overall sign compared with the w
						// branch.
						w = t1 * Math.Sign(R[2, 1] - R[1, 2]);
                        x = t2;
						y = t3 * Math.Sign(R[1, 0] + R[0, 1]);
						z = t4 * Math.Sign(R[0, 2] + R[2, 0]);
					}
					else if(t3 >= t1 && t3 >= t2 && t3 >= t4)
					{
						w = t1 * Math.Sign(R[0, 2] - R[2, 0]);
						x = t2 * Math.Sign(R[1, 0] + R[0, 1]);
						y = t3;
						z = t4 * Math.Sign(R[2, 1] + R[1, 2]);
					}
					else if(t4 >= t1 && t4 >= t2 && t4 >= t3)
					{
						w = t1 * Math.Sign(R[1, 0] - R[0, 1]);
						x = t2 * Math.Sign(R[0, 2] + R[2, 0]);
						y = t3 * Math.Sign(R[2, 1] + R[1, 2]);
						z = t4;
					}
				}
				else
				{
					throw new MatrixCsException("'rr' is not a rotation matrix![setFromRotMatrix()]");
				}
			}
			else
			{
				throw new MatrixCsException("'R' is with wrong dimension![setFromRotMatrix()]");
			}
		}
		/// <summary>
		/// Set quaternion from a rotation matrix.
		/// </summary>
		/// <param name="R">rotation matrix in form of a MatrixCS</param>
		public void setFromRotMatrix(MatrixCS R)
		{
			if(R.RowDim >= 3 && R.ColumnDim >= 3)
			{
				// The rotation check is repeated inside the array overload, so a MatrixCS input is
				// checked twice.
				R.CheckRotational();
				if(R.IsRT)
				{
					setFromRotMatrix(R.getContent());
				}
				else
				{
					throw new MatrixCsException("'R' is not a rotation matrix![setFromRotMatrix()]");
				}
			}
			else
			{
				throw new MatrixCsException("'R' is with wrong dimension![setFromRotMatrix()]");
			}
		}

		#endregion

		/**Quaternion transformate into AngleAxis, Euler, RotationMatrix etc  *************************************/
		#region transformate into AngleAxis, Euler, RotationMatrix etc

		/// <summary>
		/// Convert the quaternion to an angle and a unit axis.
		/// </summary>
		/// <param name="Ang">the angle(in degree) which quaternion rotates around the axis</param>
		/// <param name="ux">x element of axis</param>
		/// <param name="uy">y element of axis</param>
		/// <param name="uz">z element of axis</param>
		public void toAngleAxis(ref double Ang, ref double ux, ref double uy, ref double uz)
		{
			// Only quaternions whose norm is within MatrixCS.ZERO_LIMIT of 1 are accepted.
			// NormalizeThis then removes the remaining drift, which changes this instance in
			// place.
			if(Math.Abs(Norm() - 1.0) > MatrixCS.ZERO_LIMIT)
				throw new MatrixCsException("The quaternion is not unit![toAngleAxis()]");
			NormalizeThis();

			MatrixCS axis = new MatrixCS(3, 1);	// normlized column vector of axis
			axis.setElement(0, 0, x); axis.setElement(1, 0, y); axis.setElement(2, 0, z);

			// l is measured before the axis is normalised because the angle needs the unnormalised
			// vector length.
			double l = MatrixCS.Norm(axis, 2);
			axis = MatrixCS.normlize_vector(axis);
			ux = axis.getElement(0, 0);
			uy = axis.getElement(1, 0);
			uz = axis.getElement(2, 0);

			// Atan2 of the vector length and w gives the angle in the range 0 to 360 degrees. It
			// stays exact near 0 and 180 degrees, where acos(w) would lose precision.
			Ang = 2.0 * Math.Atan2(l, w);
			Ang = MatrixCS.ToDegrees(Ang);
		}
		/// <summary>
		/// Convert the quaternion to a double array of angle and axis.
		/// </summary>
		/// <returns>double[4], 1st element is the angle in degree, 
		/// 2nd, 3rd and 4th are x, y, z axis.</returns>
		public double[] toAngleAxisArray()
		{
			double[] data = new double[4];
			toAngleAxis(ref data[0], ref data[1], ref data[2], ref data[3]);
			return data;
		}
		/// <summary>
		/// Convert the quaternion to a double 2D array of angle and axis.
		/// </summary>
		/// <returns>double[4, 1]. 1st element is the angle, 
		/// 2nd, 3rd and 4th are x, y, z axis.</returns>
		public double[,] toAngleAxis2DArray()
		{
			double[,] data = new double[4, 1];
			toAngleAxis(ref data[0, 0], ref data[1, 0], ref data[2, 0], ref data[3, 0]);
			return data;
		}
		/// <summary>
		/// Convert the quaternion to a 3*1 axis-angle double MatrixCS,
		/// the angle is not showed, which conforms to our cognition of angle axis.
		/// </summary>
		/// <returns>3*1 axis-angle double MatrixCS</returns>
		public MatrixCS toAngleAxisVec() 
		{
			double Ang = 0.0;
			return toAngleAxisVec(ref Ang);
		}
		/// <summary>
		/// Convert the quaternion to a 3*1 axis-angle double MatrixCS,
		/// the angle is stored in Ang.
		/// </summary>
		/// <param name="Ang">The angle which has been convert from quaternion.</param>
		/// <returns>3*1 axis-angle double MatrixCS, angle is not included</returns>
		public MatrixCS toAngleAxisVec(ref double Ang) 
		{
			double[,] V = new double[3, 1];
			double An = 0.0;
			// The angle is collected in a local and copied to Ang after the call.
			toAngleAxis(ref An, ref V[0, 0], ref V[1, 0], ref V[2, 0]);
			Ang = An;
			MatrixCS A = new MatrixCS(V);
			return A;
		}

		/// <summary>
		/// Convert the quaternion into euler deg of A, B, and C.
		/// </summary>
		/// <param name="A">A, in z, y, x rotating sequence, known as euler yaw angle.</param>
		/// <param name="B">B, in z, y, x rotating sequence, known as euler pitch angle.</param>
		/// <param name="C">C, in z, y, x rotating sequence, known as euler roll angle.</param>
		public void toEuler(ref double A, ref double B, ref double C) 
		{
			MatrixCS Euler = toEulerVec();
			A = Euler.getElement(0, 0);
			B = Euler.getElement(1, 0);
			C = Euler.getElement(2, 0);
		}
		/// <summary>
		/// Convert the quaternion into a 3*1 euler deg double MatrixCS,
		/// with euler deg A, B, C, in z, y, x rotating sequence,
		/// A, B, and C are also known as euler yaw, pitch and roll angles.
		/// </summary>
		/// <returns>3*1 euler degrees double MatrixCS</returns>
		public MatrixCS toEulerVec() 
		{
			MatrixCS R = toRotMatrixCS();
			// The result order is A, B, C, as expected by toEuler.
			return MatrixCS.getXYZAng_fR(R);
		}

		/// <summary>
		/// Convert the quaternion into 3*3 rotation matrix, and store it into a 2D double array.
		/// R is in the form of:
		/// R[0, 0] ~ R[0, 2]
		/// R[1, 0] ~ R[1, 2]
		/// R[2, 0] ~ R[2, 2]
		/// </summary>
		/// <returns>R, in the form of a 2D double array</returns>
		public double[,] toRotMatrixArray()
		{
			double[,] R = new double[3, 3];

			// The threshold 1e-6 applies to the squared norm, not the norm. The formulas below
			// give an orthonormal matrix only for a unit quaternion.
			if(isUnit(1.0e-6))
			{
				double pw, px, py, pz; 
				// Copies are taken so that px, py and pz can be reused as w*x, w*y and w*z below
				// without touching the fields.
				pw = w; px = x; py = y; pz = z;
				double xx, yy, yz, xy, xz, zz;
				xx = px * px; yy = py * py; zz = pz * pz;
				xy = px * py; yz = py * pz; xz = pz * px;
				px = pw * px; py = pw * py; pz = pw * pz;

				// These are the standard unit-quaternion rotation matrix entries. Example: w =
				// 0.7071 and z = 0.7071 (90 degrees about z) gives R[0,1] = -1 and R[1,0] = 1.
				R[0, 0] = 1.0 - 2.0 * (yy + zz);
				R[0, 1] = 2.0 * (xy - pz);
				R[0, 2] = 2.0 * (xz + py);
	            
				R[1, 0] = 2*(xy + pz);
				R[1, 1] = 1.0 - 2.0 * (zz + xx);
				R[1, 2] = 2.0 * (yz - px);

				R[2, 0] = 2.0 * (xz - py);
				R[2, 1] = 2.0 * (yz + px);
				R[2, 2] = 1.0 - 2.0 * (xx + yy);
			}
			else
			{
				throw new MatrixCsException("The quaternion is not unit, it can't be transformed to rotation matrix![toRotMatrixArray()]");
			}

			return R;
		}
		/// <summary>
		/// Convert the quaternion into 3*3 rotation matrix, and store it into a 3*3 MatrixCS.
		/// </summary>
		/// <returns>R, in the form of a 3*3 MatirixCS</returns>
		public MatrixCS toRotMatrixCS() 
		{
			// This check duplicates the one in toRotMatrixArray, so the exception text names this
			// method for the caller.
			if(isUnit(1.0e-6))
			{
				return new MatrixCS(toRotMatrixArray(), 0);
			}
			else
			{
				throw new MatrixCsException("The quaternion is not unit, it can't be transformed to rotation matrix![toRotMatrixCS()]");
			}
		}

		#endregion

		/**other functions*****************************************************************************************/
		#region other functions

		/// <summary>
		/// Check if the quaternion is unit.
		/// </summary>
		/// <param name="prec">if |squared norm - 1.0| < prec then quaternion is unit else quaternion is not unit.</param>
		/// <returns>If norm is close to 1.0 enough, returns true, else returns false.</returns>
		public bool isUnit(double prec = 1.0e-6)
		{
			// The comparison uses the squared norm. A norm of 1 + e has a squared norm of about 1
			// + 2e, so the tolerance on the norm itself is roughly prec/2.
			if (Math.Abs(SquaredNorm() - 1.0) < prec) return true; else return false;
		}
		/// <summary>
		/// Check if the quaternion is unit.
		/// </summary>
		/// <param name="SqNorm">square norm of quaternion.</param>
		/// <param name="prec">if |squared norm - 1.0| < prec then quaternion is unit else quaternion is not unit.</param>
		/// <returns>If norm is close to 1.0 enough, returns true, else returns false.</returns>
		public bool isUnit(ref double SqNorm, double prec = 1.0e-6)
		{
			SqNorm = SquaredNorm();
			if (Math.Abs(SqNorm - 1.0) < prec) return true; else return false;
		}
		/// <summary>
		/// Check if the quaternion is unit.
		/// </summary>
		/// <param name="SqNorm">square norm of quaternion.</param>
		/// <param name="Norm">norm of quaternion.</param>
		/// <param name="prec">if |squared norm - 1.0| < prec then quaternion is unit else quaternion is not unit.</param>
		/// <returns>if norm is close to 1.0 enough, returns true, else returns false.</returns>
		public bool isUnit(ref double SqNorm, ref double Norm, double prec = 1.0e-6)
		{
			SqNorm = SquaredNorm();
			Norm = Math.Sqrt(SqNorm);
			if (Math.Abs(SqNorm - 1.0) < prec) return true; else return false;
		}
		/// <summary>
		/// Check if one quaternion is approximate equal to another.
		/// </summary>
		/// <param name="Q">compared quaternion</param>
		/// <param name="prec">precision of comparison, default as 1e-4</param>
		/// <returns>true if all elements are approximately equal, false others.</returns>
		public bool isApprox(Quaternion Q, double prec = 1.0e-4)
		{
			double dq0 = w - Q.w;
			double dq1 = x - Q.x;
			double dq2 = y - Q.y;
			double dq3 = z - Q.z;

			// The squared Euclidean distance of the four components is compared with prec, so 1e-4
			// allows each component to differ by about 0.01. q and -q are the same rotation but do
			// not compare as approximately equal here.
			double d = dq0*dq0 + dq1*dq1 + dq2*dq2 + dq3*dq3;

			if(d < prec)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Calculate the norm of quaterion, which is the square root of the sum of squared 4 variables.
		/// </summary>
		/// <returns>Norm of quaternion</returns>
		public double Norm() 
		{
			return Math.Sqrt(SquaredNorm());
		}
		/// <summary>
		/// Calculate the squared norm of a quaternion.
		/// </summary>
		/// <returns>Squared norm of the quaternion</returns>
		public double SquaredNorm() 
		{
			return ( (w * w) + (x * x) + (y * y) + (z * z) );
		}
		/// <summary>
		/// Turn the quaterion into unit, which would result an inconsistency with a condition quaternion.
		/// </summary>
		public void NormalizeThis()
		{
			// A zero quaternion has norm 0, so all components would become NaN.
			double l = Norm();
			w /= l; x /= l; y /= l; z /= l;
		}
		/// <summary>
		/// Normalize the quaternion.
		/// </summary>
		/// <returns>A new unit quaternion.</returns>
		public Quaternion NormalizeNew() 
		{
			// The copy is normalised, so this instance keeps its original scale.
			Quaternion quat_tem = new Quaternion(this);
			quat_tem.NormalizeThis();
			return quat_tem;
		}

		/// <summary>
		/// Set value of x, y, z as vector elements.
		/// </summary>
		/// <param name="V">a 3*1 MatrixCS</param>
		public void setVec(MatrixCS V) 
		{
			x = V.getElement(0, 0); 
			y = V.getElement(1, 0); 
			z = V.getElement(2, 0);
		}
		/// <summary>
		/// Get vector elements into a 3*1 MatrixCS.
		/// </summary>
		/// <returns>a 3*1 MatrixCS of vector elements.</returns>
		public MatrixCS Vec()
		{
			MatrixCS V = new MatrixCS(3, 1);
			V.setElement(0, 0, x);
			V.setElement(1, 0, y);
			V.setElement(2, 0, z);
			return V;
		}

		/// <summary>
		/// Get the conjugate of quaternion, which is equal to inversion of quaternion if it is a unit quaternion.
		/// </summary>
		/// <returns>conjugated quaternion.</returns>
		public Quaternion Conjugate() 
		{
			// Only the vector part is negated. For a unit quaternion this is the opposite
			// rotation.
			return new Quaternion(w, -x, -y, -z);
		}
		/// <summary>
		/// Get the inversion of quaternion.
		/// </summary>
		/// <returns>inverse of quaternion.</returns>
		public Quaternion Inverse() 
		{
			// Conjugate divided by the squared norm gives the inverse for any nonzero quaternion.
			// For a unit quaternion it reduces to the conjugate.
			return (this.Conjugate()/this.SquaredNorm());
		}

		#endregion

		/**delta equation and rotate********************************************************************************/
		#region delta equation and rotate

		/// <summary>
		/// Quaternion convert into quaternion differential equation.
		/// </summary>
		/// <param name="O">angular speed MatrixCS O, 3*1 double.</param>
		/// <returns>differential form of quaternion.</returns>
		public Quaternion delta(MatrixCS O) 
		{
			Quaternion Q = new Quaternion();

			// P is w on the diagonal plus a skew matrix of x, y and z. Multiplying P by O gives
			// the vector part of the derivative.
			MatrixCS P = new MatrixCS(3, 3);
			for(int i = 0; i < 3; ++i)
			{
				P.setElement(i, i, w);
			}
			P.setElement(0, 1,  z); P.setElement(0, 2, -y);
			P.setElement(1, 0, -z); P.setElement(1 ,2,  x);
			P.setElement(2, 0,  y); P.setElement(2, 1, -x);

			// As used here, ^ between two 3*1 vectors yields a scalar (the dot product). The
			// scalar rate is therefore -0.5 times the dot product of the vector part with O.
			Q.qw = -0.5*(Vec() ^ O);
			Q.setVec(0.5*P*O);
			
			return Q;
		}

		/// <summary>
		/// Rotate vector V.
		/// </summary>
		/// <param name="V">vector to be rotated which has 3 rows.</param>
		/// <returns>vector after rotation.</returns>
		public MatrixCS rot(MatrixCS V) 
		{
			MatrixCS Vr = new MatrixCS(V.RowDim, V.ColumnDim);
			if(V.RowDim == 3)
			{
				Quaternion q_tmp = new Quaternion();
				double Norm = 0.0;
				// Every column of V is rotated independently, so a 3*n matrix rotates n vectors at
				// once.
				for(int i = 0; i < V.ColumnDim; ++i)
				{
					// Each vector is embedded as a pure quaternion (w = 0), and the vector part of
					// q*v*q^-1 is read back out.
					q_tmp.setFromWXYZ(0.0, V.getColumn(i));
					// Norm receives the squared norm. For a non-unit quaternion the conjugate
					// divided by it is the true inverse. For a unit quaternion the conjugate is
					// used directly to skip the division.
					if(!this.isUnit(ref Norm, 1.0e-6))
					{
						Vr.setColumn(i, ((this*(q_tmp*(this.Conjugate()/Norm)))).Vec());
					}
					else
					{
						Vr.setColumn(i, ((this*(q_tmp*(this.Conjugate())))).Vec());
					}
				}
			}
			else
			{
				throw new MatrixCsException("The row size of 'V' is not equal to 3![rot()]");
			}
			return Vr;
		}

		/// <summary>
		/// Spherical Linear intERPolation of quaternion.
		/// </summary>
		/// <param name="Qd">destination quaternion for Slerp</param>
		/// <param name="t">time parameter for Slerp, 0 to 1</param>
		/// <param name="prec">arguments about if its close enough</param>
		/// <returns>quaternion after interpolation</returns>
		public Quaternion slerp(ref Quaternion Qd, double t, double prec)
		{
			double a, b;
			// val is the 4D dot product, which is the cosine of the angle between the two
			// orientations. Its Acos is that angle.
			double val = w * Qd.w + x * Qd.x + y * Qd.y + z * Qd.z;
			val = Math.Acos(Math.Max(-1.0, Math.Min(1.0, val)));
			// t near 0 or 1 returns an endpoint itself rather than a new instance, so callers may
			// receive this or Qd by reference.
			if(t < prec)
			{
				return (this);
			}
			else if(t > 1.0-prec)
			{
				return (Qd);
			}
			else
			{
				// For nearly identical orientations Sin(val) approaches zero. The start
				// orientation is returned instead of dividing by it.
				if(Math.Abs(val) < prec)
				{
					return (this);
				}
				else
				{
                    // The weights are sin((1-t)θ)/sinθ and sin(tθ)/sinθ. Example: θ = 90 degrees
                    // and t = 0.5 gives a = b = 0.7071.
                    a = Math.Sin((1.0-t)*val)/Math.Sin(val);
					b = Math.Sin(t*val)/Math.Sin(val);
					Quaternion Qr = new Quaternion(a*w + b*Qd.w, a*x + b*Qd.x,
						a*y + b*Qd.y, a*z + b*Qd.z);
					return (Qr);
				}
			}
		}
		#endregion

		/**Operator Operator Operator Operator Operator Operator Operator Operator Operator Operator Operator Operato**/
		#region static functions

		/// <summary>
		/// Static function, turn angle axis to quaternion.
		/// </summary>
		/// <param name="Ang">angle fo the rotation</param>
		/// <param name="AxisVec">rotation axis, should be a 3*1 MatrixCS</param>
		/// <returns>quaternion converted from angle and axis</returns>
		public static Quaternion ToQuaternionFromAngleAxis(double Ang, MatrixCS AxisVec) 
		{
			Quaternion Q = new Quaternion();
			if(AxisVec.RowDim >= 3)
			{
				Q.setFromAngleAxis(Ang, AxisVec);
			}
			else
			{
				throw new MatrixCsException("the dimension of input Axis Vector is wrong @ToQuaternionFromAngleAxis(double AngRad, MatrixCS AxisVec)");
			}
			return Q;
		}
		/// <summary>
		/// Static funtion, get angle and axis from quaternion.
		/// </summary>
		/// <param name="Q">the quaternion</param>
		/// <param name="Ang">angle of the rotation</param>
		/// <returns>Rotation axis</returns>
		public static MatrixCS ToAngleAxisFromQuaternion(Quaternion Q, ref double Ang) 
		{
			MatrixCS AxisVec = Q.toAngleAxisVec(ref Ang);
			return AxisVec;
		}

		/// <summary>
		/// Convert Rotation Matrix to Quaternion.
		/// </summary>
		/// <param name="R">rotation matrix should be a 3*3 MatrixCS.</param>
		/// <returns>quaternion converted from a rotation matrix</returns>
		public static Quaternion ToQuaternionFromRotMatrix(MatrixCS R)
		{
			Quaternion Q = new Quaternion();
			if(R.RowDim >= 3 && R.ColumnDim >= 3)
			{
				Q.setFromRotMatrix(R);
			}
			else
			{
				throw new MatrixCsException("the dimension of input MatrixCS is wrong @ToQuaternionFromRotMatrix(MatrixCS R)");
			}
			return Q;
		}
		/// <summary>
		/// Static function. Convert rotation matrix from specific quaternion.
		/// </summary>
		/// <param name="Q">quaternion which will be converted from</param>
		/// <returns>rotation matrix which transformed from a quaternion        </returns>
		public static MatrixCS ToRotMatrixFromQuaternion(Quaternion Q) 
		{
			return Q.toRotMatrixCS();
		}

		/// <summary>
		/// Spherical Linear intERPolation of quaternion, static function.
		/// </summary>
		/// <param name="Q1">source quaternion for Slerp</param>
		/// <param name="Q2">destination quaternion for Slerp</param>
		/// <param name="t">time parameter for Slerp, 0 to 1</param>
		/// <param name="prec">arguments about if its close enough</param>
		/// <returns>quaternion after interpolation</returns>
		public static Quaternion SlerpInterp(ref Quaternion Q1, ref Quaternion Q2, double t, double prec)
		{
			// Copies are passed so that slerp cannot return a reference to the caller's own Q1 or
			// Q2. Qr is overwritten by the result.
			Quaternion Q0 = new Quaternion(Q1);
			Quaternion Qd = new Quaternion(Q2);
			Quaternion Qr = new Quaternion(Q1);
			Qr = Q0.slerp(ref Qd, t, prec);
			return (Qr);
		}

		/// <summary>
		/// Unitary operator '!'. Conjugate of quaternion.
		/// </summary>
		/// <param name="Q">the Quaternion which will be conjugated.</param>
		/// <returns>The conjugated quaternion.</returns>
		public static Quaternion operator !(Quaternion Q)
		{
			return Q.Conjugate();
		}

		/// <summary>
		/// Unitary operator '~'. Inversion of quaternion.
		/// </summary>
		/// <param name="Q">the Quaternion which will be inversed.</param>
		/// <returns>the inversion of the quaternion.</returns>
		public static Quaternion operator ~(Quaternion Q)
		{
			return Q.Inverse();
		}

		/// <summary>
		/// Operator '+'. Add of quaternion.
		/// </summary>
		/// <param name="Q1">Quaternion 1.</param>
		/// <param name="Q2">Quaternion 2.</param>
		/// <returns>the element wise summery of two quaternions.</returns>
		public static Quaternion operator +(Quaternion Q1, Quaternion Q2)
		{
			// Component-wise sums are not rotations in general. They serve as building blocks such
			// as integration steps with delta.
			return new Quaternion(Q1.w+Q2.w, Q1.x+Q2.x, Q1.y+Q2.y, Q1.z+Q2.z);
		}
		/// <summary>
		/// Operator '-'. Minus of quaternion.
		/// </summary>
		/// <param name="Q1">Quaternion 1.</param>
		/// <param name="Q2">Quaternion 2.</param>
		/// <returns>the element wise two quaternions minus.</returns>
		public static Quaternion operator -(Quaternion Q1, Quaternion Q2)
		{
			return new Quaternion(Q1.w-Q2.w, Q1.x-Q2.x, Q1.y-Q2.y, Q1.z-Q2.z);
		}
		/// <summary>
		/// Operator '*'. Multiply a scalar with a quaternion.
		/// </summary>
		/// <param name="s">scalar 1.</param>
		/// <param name="Q">Quaternion.</param>
		/// <returns>quaternion multiplied by a scalar.</returns>
		public static Quaternion operator *(double s, Quaternion Q)
		{
			// Scaling changes the norm, so the result generally needs NormalizeThis before any
			// rotation conversion.
			return new Quaternion(s*Q.w, s*Q.x, s*Q.y, s*Q.z);
		}
		/// <summary>
		/// Operator '*'. Multiply quaternion by quaternion, left multiply.
		/// </summary>
		/// <param name="Q1">quaternion 1.</param>
		/// <param name="Q2">quaternion 2.</param>
		/// <returns>result of quaternion multiplied by quaternion.</returns>
		public static Quaternion operator *(Quaternion Q1, Quaternion Q2)
		{
			MatrixCS V1 = Q1.Vec();
			MatrixCS V2 = Q2.Vec();
			// This is the Hamilton product: the scalar is w1*w2 minus the dot product (^), and the
			// vector is w1*v2 + w2*v1 plus the cross product. As used here, * between two 3*1
			// MatrixCS values is the cross product. The operation is not commutative, so Q1*Q2
			// differs from Q2*Q1.
			return new Quaternion((Q1.w*Q2.w - (V1^V2)), (Q1.w*V2 + Q2.w*V1 + (V1*V2)));
		}
		/// <summary>
		/// Operator '*'. Multiply quaternion by a 3*1 vector, same as function rot.
		/// </summary>
		/// <param name="Q">quaternion.</param>
		/// <param name="V">3*1 MatrixCS 
		/// which represents a 3 elements column vector.</param>
		/// <returns>vector after rotation</returns>
		public static MatrixCS operator *(Quaternion Q, MatrixCS V)
		{
			return Q.rot(V);
		}
		/// <summary>
		/// Operator '/'. quaternion divide by a scalar.
		/// </summary>
		/// <param name="Q">quaternion.</param>
		/// <param name="s">scalar value.</param>
		/// <returns>result of quaternion divide by a scalar.</returns>
		public static Quaternion operator /(Quaternion Q, double s)
		{
			return new Quaternion(Q.w/s, Q.x/s, Q.y/s, Q.z/s);
		}
		/// <summary>
		/// Operator '/'. quaternion divide by a quaternion.
		/// </summary>
		/// <param name="Q1">the numerator quaternion.</param>
		/// <param name="Q2">the denominator quaternion.</param>
		/// <returns>result of Q1 divided by Q2.</returns>
		public static Quaternion operator /(Quaternion Q1, Quaternion Q2)
		{
			double Norm = 0.0;
			// Dividing by Q2 multiplies by its inverse, which is the conjugate over the squared
			// norm. The squared norm is skipped when Q2 is unit within 1e-6.
			if(!Q2.isUnit(ref Norm, 1.0e-6))
			{
				return (Q1*(Q2.Conjugate()/Norm));
			}
			else
			{
				return (Q1*Q2.Conjugate());
			}
		}
		#endregion

		/**Get Property (qw, qx, qy, qz***********************************************************************/
		#region Get Property (qw, qx, qy, qz)

		/// <summary>
		/// Get or set the 1st element of Quaternion.
		/// </summary>
		public double qw { get { return w; } set { w = value; } }
		/// <summary>
		/// Get or set the 2nd element of Quaternion.
		/// </summary>
		public double qx { get { return x; } set { x = value; } }
		/// <summary>
		/// Get or set the 3rd element of Quaternion.
		/// </summary>
		public double qy { get { return y; } set { y = value; } }
		/// <summary>
		/// Get or set the 4th element of Quaternion.
		/// </summary>
		public double qz { get { return z; } set { z = value; } }

		#endregion

		/**output elements******************************************************************************/
		#region output elements

		/// <summary>
		/// Output MatrixCS to console.
		/// </summary>
		/// <param name="R">MatrixCS to be output.</param>
		public static void WriteOut(MatrixCS R)
		{
			int l1 = R.RowDim; 
			int l2 = R.ColumnDim;
			for(int i = 0; i < l1; ++i)
			{
				for(int j = 0; j < l2; ++j)
				{
					// This overload writes to the console while the named overload writes its
					// header to Debug output, so the matrix body and its header can go to
					// different streams.
					Console.Write(" " + R.getElement(i, j).ToString());
				}
				Console.Write("\n");
			}
		}
		/// <summary>
		/// Output MatrixCS and add a name to it.
		/// </summary>
		/// <param name="R">MatrixCS to be output.</param>
		/// <param name="name">name of MatrixCS to be output.</param>
		public static void WriteOut(MatrixCS R, String name = "")
		{
			// The name and blank lines go to Debug output, which appears only when DEBUG is
			// defined. DEBUG is defined at the top of this file.
			Debug.WriteLine("");
			Debug.WriteLine(name + ": ");
			WriteOut(R);
			Debug.WriteLine("");
		}

		/// <summary>
		/// Output Quaternion to debug output.
		/// </summary>
		/// <param name="Q">Quaternion to be output.</param>
		public static void WriteOut(Quaternion Q) 
		{
			Debug.WriteLine(" " + Q.qw.ToString() + " <" + Q.qx.ToString() + ", " 
			                + Q.qy.ToString() + ", " + Q.qz.ToString() + ">");
		}
		/// <summary>
		/// Output Quaternion to debug output and add a name to it.
		/// </summary>
		/// <param name="Q">Quaternion to be output.</param>
		/// <param name="name">Name of Quaternion to be output.</param>
		public static void WriteOut(Quaternion Q, String name = "") 
		{
			Debug.WriteLine("");
			Debug.WriteLine(name + ": ");
			Debug.WriteLine(" " + Q.qw.ToString() + " <" + Q.qx.ToString() + ", " 
			                + Q.qy.ToString() + ", " + Q.qz.ToString() + ">");
			Debug.WriteLine("");

		}

		/// <summary>
		/// Get the quaternion in String type, four elements wxyz in quaternion are seperated with commas.
		/// </summary>
		/// <returns>a String with quaternion elements wxyz, which are seperated with comma ','.</returns>
		public String getWXYZs()
		{
			String quaternionWXYZ = "";
			// The output is culture-formatted ToString, which the string constructor and
			// setFromWXYZ can parse back in the same culture.
			quaternionWXYZ = w.ToString() + "," + x.ToString() + "," 
							+ y.ToString() + "," + z.ToString();
			return quaternionWXYZ;

		}
		/// <summary>
		/// Get the quaternion in String type(angle in degree), four elements (angle, xyz) 
		/// in angle axis are seperated with commas.
		/// </summary>
		/// <returns>a String with axis angle elements (angle, xyz) seperated with comma ','.</returns>
		public string getAngleAxiss()
		{
			double Ang = 0.0, ux = 0.0, uy = 0.0, uz = 0.0;
			// This throws when the quaternion is not unit, because toAngleAxis checks the norm.
			toAngleAxis(ref Ang, ref ux, ref uy, ref uz);
			String AngleAxis = Ang.ToString() + "," + ux.ToString() + "," 
								+ uy.ToString() + "," + uz.ToString();
			return AngleAxis;
		}
		/// <summary>
		/// Get the quaternion in String type, three elements yaw, pitch, roll are seperated with commas.
		/// </summary>
		/// <returns>a String with euler angles elements ABC,which are seperated with comma.</returns>
		public string getEulers()
		{
			double A = 0.0, B = 0.0, C = 0.0;
			toEuler(ref A, ref B, ref C);
			String EulerYPR = A.ToString() + "," + B.ToString() + ","
								+ C.ToString();
			return EulerYPR;
		}
		/// <summary>
		/// Get the quaternion in String type, nine elements are seperated with commas.
		/// </summary>
		/// <returns>a String with rotation matrix elements, which are seperated with comma ','.</returns>
		public string getRotationMatrixs()
		{
			MatrixCS R = new MatrixCS(3, 3);
			// toRotMatrixCS throws for a non-unit quaternion, so this string form also requires
			// unit length.
			R = this.toRotMatrixCS();
			string RotationMatrix = R.getContents();
			return RotationMatrix;
		}

        #endregion
        #region deprecate region

        ~Quaternion() { }

        #endregion
    }
}
