using System;
using System.Linq;

namespace PathPlanning
{
    /// <summary>
    /// Rotates from the start to the end Euler orientation about a single fixed axis. The rotation
    /// angle, in degrees, is used as the S-curve distance.
    /// </summary>
    public class Orientation : SCurve
    {
        /// <summary>
        /// Here they are ZYZ Euler Angles.
        /// </summary>
        private double[] _OrientStart, _OrientEnd;
        private double[,] _R1, _R2, _R, _RKT;
        private double[] _Kaxis;

        /// <summary>
        /// (Angle-axis) Theta <=> S-Curve Dist
        /// The angle should be feed into the S-CURVE Dist.
        /// </summary>
        private double _Theta;

        public Orientation()
        {
            _OrientStart = new double[3];
            _OrientEnd = new double[3];
            _R1 = new double[3, 3];
            _R2 = new double[3, 3];
            _R = new double[3, 3];
            _RKT = new double[3, 3];
            _Kaxis = new double[3];
            _Theta = 0.0;
        }

        public Orientation(double[] newOrientStart, double[] newOrientEnd)
        {
            _OrientStart = new double[3];
            _OrientEnd = new double[3];
            for (int i = 0; i < 3; i++)
            {
                _OrientStart[i] = newOrientStart[i];
                _OrientEnd[i] = newOrientEnd[i];
            }
            _R1 = new double[3, 3];
            _R2 = new double[3, 3];
            _R = new double[3, 3];
            _RKT = new double[3, 3];
            _Kaxis = new double[3];
            _Theta = 0.0;
            // _Theta and _Kaxis are computed once here and become the S-curve distance.
            CalAngleAxis();
        }

        ~Orientation()
        {

        }

        public double[] getOrientStart()
        {
            return _OrientStart;
        }

        public double[] getOrientEnd()
        {
            return _OrientEnd;
        }

        public double[] getKaxis()
        {
            return _Kaxis;
        }

        public double getTheta()
        {
            return _Theta;
        }

        public double[,] getR1()
        {
            return _R1;
        }

        public double getR1(int i, int j)
        {
            return _R1[i, j];
        }

        public double[,] getR2()
        {
            return _R2;
        }

        public double getR2(int i, int j)
        {
            return _R2[i, j];
        }

        public double getR(int i, int j)
        {
            return _R[i, j];
        }

        public double[,] getR()
        {
            return _R;
        }

        public double getRKT(int i, int j)
        {
            return _RKT[i, j];
        }

        public double[,] getRKT()
        {
            return _RKT;
        }

        public void setOrientStart(double[] newOrientStart)
        {
            for (int i = 0; i < 3; i++)
            {
                _OrientStart[i] = newOrientStart[i];
            }
        }

        public void setOrientStart(int i, double newOrientValue)
        {
            _OrientStart[i] = newOrientValue;
        }

        public void setOrientEnd(double[] newOrientEnd)
        {
            for (int i = 0; i < 3; i++)
            {
                _OrientEnd[i] = newOrientEnd[i];
            }
        }

        public void setOrientEnd(int i, double newOrientValue)
        {
            _OrientEnd[i] = newOrientValue;
        }

        /// <summary>
        /// Calculate the orientation at the given fraction of the rotation angle.
        /// If the rotation angle is 0, the start orientation is returned.
        /// </summary>
        /// <param name="fraction"></param>
        /// <returns></returns>
        public double[] CalOrientByFraction(double fraction)
        {
            // With no rotation, _Kaxis may not be set, so the start orientation array is returned
            // as is.
            if(_Theta == 0)
            {
                return _OrientStart;
            }

            CalRotMatrixByAxis(_Theta * fraction);

            return RtrvEulerAng(_R);
        }

        /// <summary>
        /// _Theta here is absolute value since _Theta is calculated from acos.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="T"></param>
        /// <param name="V"></param>
        /// <param name="A"></param>
        /// <param name="J"></param>
        /// <returns></returns>
        public double[] CalOrientAt(double t, double T, double V, double A, double J)
        {
            if (!getIsPlanned())
            {
                CalAngleAxis();
            }
            // CalX returns an angle in degrees here, because the distance is _Theta.
            CalRotMatrixByAxis(CalX(t, T, V, A, J));
            return RtrvEulerAng(_R);
        }

        /// <summary>
        /// Called by CalAngleAxis() to calculate _R1 corresponding to the start U[0] U[1] U[2] (Euler angle).
        /// _R1 is used by CalAngleAxis() to calculate _R.
        /// </summary>
        private void CalR1()
        {
            // Angles are in degrees. Index 0, 1 and 2 feed cy/sy, cp/sp and cr/sr respectively.
            double cr = Math.Cos(_OrientStart[2] * Math.PI / 180.0);
            double sr = Math.Sin(_OrientStart[2] * Math.PI / 180.0);
            double cp = Math.Cos(_OrientStart[1] * Math.PI / 180.0);
            double sp = Math.Sin(_OrientStart[1] * Math.PI / 180.0);
            double cy = Math.Cos(_OrientStart[0] * Math.PI / 180.0);
            double sy = Math.Sin(_OrientStart[0] * Math.PI / 180.0);

            _R1[0, 0] = cr * cp;
            _R1[0, 1] = cr * sp * sy - cy * sr;
            _R1[0, 2] = sr * sy + cr * cy * sp;
            _R1[1, 0] = cp * sr;
            _R1[1, 1] = cr * cy + sr * sp * sy;
            _R1[1, 2] = cy * sr * sp - cr * sy;
            _R1[2, 0] = -sp;
            _R1[2, 1] = cp * sy;
            _R1[2, 2] = cp * cy;
        }

        /// <summary>
        /// Called by CalAngleAxis() to calculate _R2 corresponding to the end U[0] U[1] U[2] (Euler angle).
        /// _R2 is used by CalAngleAxis() to calculate _R.
        /// </summary>
        private void CalR2()
        {
            double cr = Math.Cos(_OrientEnd[2] * Math.PI / 180.0);
            double sr = Math.Sin(_OrientEnd[2] * Math.PI / 180.0);
            double cp = Math.Cos(_OrientEnd[1] * Math.PI / 180.0);
            double sp = Math.Sin(_OrientEnd[1] * Math.PI / 180.0);
            double cy = Math.Cos(_OrientEnd[0] * Math.PI / 180.0);
            double sy = Math.Sin(_OrientEnd[0] * Math.PI / 180.0);

            _R2[0, 0] = cr * cp;
            _R2[0, 1] = cr * sp * sy - cy * sr;
            _R2[0, 2] = sr * sy + cr * cy * sp;
            _R2[1, 0] = cp * sr;
            _R2[1, 1] = cr * cy + sr * sp * sy;
            _R2[1, 2] = cy * sr * sp - cr * sy;
            _R2[2, 0] = -sp;
            _R2[2, 1] = cp * sy;
            _R2[2, 2] = cp * cy;
        }

        /// <summary>
        /// Called by CalOrientAt(), to calculate angle-axis parameters _Theta and _Kaxis[3].
        /// </summary>
        private void CalAngleAxis()
        {
            CalR1();
            CalR2();

            /// R=R1'*R2;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Transposing _R1 gives its inverse, so _R is the relative rotation from the
                    // start frame to the end frame.
                    _R[i, j] = _R1[0, i] * _R2[0, j] + _R1[1, i] * _R2[1, j] + _R1[2, i] * _R2[2, j];
                }
            }

            // From the trace of a rotation matrix, cos(theta) = (trace-1)/2, giving theta in the
            // range 0 to pi.
            _Theta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, (_R[0, 0] + _R[1, 1] + _R[2, 2] - 1) / 2)));

            // At theta 0 the axis cannot be taken from the skew part, and _Kaxis keeps its
            // previous values.
            if (Math.Sin(_Theta) != 0)
            {
                double coff = 1 / (2 * Math.Sin(_Theta));
                _Kaxis[0] = coff * (_R[2, 1] - _R[1, 2]);
                _Kaxis[1] = coff * (_R[0, 2] - _R[2, 0]);
                _Kaxis[2] = coff * (_R[1, 0] - _R[0, 1]);
            }
            // Towards pi the skew part vanishes, so past pi/2 the axis is taken from the symmetric
            // part, (R + R')/2 = cos(theta) I + (1 - cos(theta)) k k', at its largest diagonal
            // entry m, with the sign the skew part gives.
            if (_Theta > Math.PI / 2)
            {
                double c = Math.Cos(_Theta);
                int m = 0;
                for (int i = 1; i < 3; i++)
                    if (_R[i, i] > _R[m, m]) m = i;
                double km = Math.Sqrt((_R[m, m] - c) / (1 - c)) * (_Kaxis[m] < 0 ? -1 : 1);
                for (int i = 0; i < 3; i++)
                    _Kaxis[i] = (i == m) ? km : (_R[m, i] + _R[i, m]) / (2 * (1 - c) * km);
            }

            // Converted to degrees, so the S-curve profile runs in degrees.
            _Theta = _Theta * 180 / Math.PI;

            setDist(_Theta);
        }

        /// <summary>
        /// Calculate _RKT for the given angle about _Kaxis, and _R = _R1 * _RKT.
        /// </summary>
        /// <param name="angDeg"></param>
        private void CalRotMatrixByAxis(double angDeg)
        {
            // Rodrigues rotation about the unit axis _Kaxis. The result _R = _R1 * _RKT rotates
            // from the start orientation.
            double angRad = angDeg * Math.PI / 180.0;
            double versTheta = 1.0 - Math.Cos(angRad);
            double cTheta = Math.Cos(angRad);
            double sTheta = Math.Sin(angRad);

            _RKT[0, 0] = _Kaxis[0] * _Kaxis[0] * versTheta + cTheta;
            _RKT[0, 1] = _Kaxis[0] * _Kaxis[1] * versTheta - _Kaxis[2] * sTheta;
            _RKT[0, 2] = _Kaxis[0] * _Kaxis[2] * versTheta + _Kaxis[1] * sTheta;
            _RKT[1, 0] = _Kaxis[0] * _Kaxis[1] * versTheta + _Kaxis[2] * sTheta;
            _RKT[1, 1] = _Kaxis[1] * _Kaxis[1] * versTheta + cTheta;
            _RKT[1, 2] = _Kaxis[1] * _Kaxis[2] * versTheta - _Kaxis[0] * sTheta;
            _RKT[2, 0] = _Kaxis[0] * _Kaxis[2] * versTheta - _Kaxis[1] * sTheta;
            _RKT[2, 1] = _Kaxis[1] * _Kaxis[2] * versTheta + _Kaxis[0] * sTheta;
            _RKT[2, 2] = _Kaxis[2] * _Kaxis[2] * versTheta + cTheta;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    _R[i, j] = _R1[i, 0] * _RKT[0, j] + _R1[i, 1] * _RKT[1, j] + _R1[i, 2] * _RKT[2, j];
                }
            }
        }

        /// <summary>
        /// Retrieve the Euler angles (in degrees) from the rotation matrix R.
        /// </summary>
        /// <param name="R"></param>
        /// <returns></returns>
        private double[] RtrvEulerAng(double[,] R)
        {
            double[] ftEuler = new double[3];

            double sinTheta, cosTheta_U0, U0, U1, Theta;

            sinTheta = -R[2, 0];
            cosTheta_U0 = Math.Sqrt(R[0, 0] * R[0, 0] + R[1, 0] * R[1, 0]);

            U0 = 0.0; /// initiate here in case compiler throw 'undefined' error
            U1 = 0.0;
            Theta = Math.Atan2(sinTheta, cosTheta_U0); /// now we have the value for (Theta) cth(5)

            // Near cos = 0 the first and last angles are coupled; U0 is left at 0 and only U1 is
            // solved.
            if (Math.Abs(Math.Cos(Theta)) < 0.0001)
            {
                if (Theta > 0.0)
                {
                    U1 = Math.Atan2(R[0, 1], R[1, 1]);
                }
                else
                {
                    U1 = -Math.Atan2(R[0, 1], R[1, 1]);
                }
            }
            else
            {
                U0 = Math.Atan2(
                    R[1, 0] / Math.Cos(Theta),
                    R[0, 0] / Math.Cos(Theta));
                U1 = Math.Atan2(
                    R[2, 1] / Math.Cos(Theta),
                    R[2, 2] / Math.Cos(Theta));
            }

            // The output order is reversed: U0 goes to index 2 and U1 to index 0, matching the
            // index order used by CalR1.
            ftEuler[2] = U0 * 180.0 / Math.PI;
            ftEuler[1] = Theta * 180.0 / Math.PI;
            ftEuler[0] = U1 * 180.0 / Math.PI;

            return ftEuler;
        }
    }
}
