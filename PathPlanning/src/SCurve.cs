using System;

namespace PathPlanning
{
    /// <summary>
    /// Jerk-limited S-curve over a distance _Dist. There are seven time slices: jerk up, constant
    /// acceleration, jerk down, cruise, then the mirror of the first three. Example with V=1, A=2,
    /// J=10 and _Dist=5: Ts=0.2, Ta=0.7, Tm=5.7, and the peak velocity is 10*0.2*(0.7-0.2)=1.
    /// </summary>
    public class SCurve
    {
        /// <summary>
        /// _Ts, _Ta, _Tm:
        /// The calculated _Ts, _Ta and _Tm are stored in variables to prevent re-calculation, which will save CPU resources.
        /// </summary>
        private double _Dist, _Ts, _Ta, _Tm, _Vd, _Ad, _Jd;
        /// <summary>
        /// Set by defineVelType() to a value from 1 to 5; it selects which formulas Plan() uses.
        /// </summary>
        private int _VelType;
        /// <summary>
        /// Cleared by setDist() when the distance changes, so the next Cal* call with limits plans
        /// again.
        /// </summary>
        private bool _Planned;

        /// <summary>
        /// The boundaries of the time slices of the profile, set by setTslices().
        /// </summary>
        private double _t1, _t2, _t3, _t4, _t5, _t6;

        /// <summary>
        /// The default constructor will set _Dist = 0, and all other variables to 0. 
        /// </summary>
        public SCurve()
        {
            _Dist = 0.0;
            _Ts = 0.0;
            _Ta = 0.0;
            _Tm = 0.0;
            _Vd = 0.0;
            _Ad = 0.0;
            _Jd = 0.0;
            _VelType = 0;
            _Planned = false;
            _t1 = 0.0;
            _t2 = 0.0;
            _t3 = 0.0;
            _t4 = 0.0;
            _t5 = 0.0;
            _t6 = 0.0;
        }

        /// <summary>
        /// Sets the distance and all other variables to 0.
        /// </summary>
        /// <param name="newDist"></param>
        public SCurve(double newDist)
        {
            _Dist = newDist;
            _Ts = 0.0;
            _Ta = 0.0;
            _Tm = 0.0;
            _Vd = 0.0;
            _Ad = 0.0;
            _Jd = 0.0;
            _VelType = 0;
            _Planned = false;
            _t1 = 0.0;
            _t2 = 0.0;
            _t3 = 0.0;
            _t4 = 0.0;
            _t5 = 0.0;
            _t6 = 0.0;
        }

        ~SCurve()
        {

        }

        public double getTs()
        {
            return _Ts;
        }

        public double getTa()
        {
            return _Ta;
        }

        public double getTm()
        {
            return _Tm;
        }

        public double getDist()
        {
            return _Dist;
        }

        public double getVd()
        {
            return _Vd;
        }

        public double getAd()
        {
            return _Ad;
        }

        public double getJd()
        {
            return _Jd;
        }

        public int getVelType()
        {
            return _VelType;
        }

        public bool getIsPlanned()
        {
            return _Planned;
        }

        /// <summary>
        /// If new _Dist is the same as old one (the one that has been used to Plan()), 
        /// then do not call Plan() and the result of Plan() will be used.
        /// If new _Dist is difference with the old one, then set the new _Dist and _Planned = false
        /// so that next call of CalX, CalV, CalA, will call Plan().
        /// </summary>
        /// <param name="dist"></param>
        public void setDist(double dist)
        {
            // Exact comparison: only a change in value forces a replan, and repeating the same
            // distance keeps the current plan.
            if (_Dist != dist)
            {
                _Dist = dist;
                _Planned = false;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// When called implicitly, calculate the X which is the x-coordinate on s-profile graph.
        /// </summary>
        /// <param name="t">Current time.</param>
        /// <param name="T">Trajectroy duration.</param>
        /// <param name="V">Maximum velocity.</param>
        /// <param name="A">Maximum acceleration.</param>
        /// <param name="J">Maximum jerk.</param>
        /// <returns></returns>
        public double CalX(double t, double T, double V, double A, double J)
        {
            // Once planned, T, V, A and J are ignored until setDist() changes the distance or
            // Plan() is called directly.
            if (!_Planned)
            {
                Plan(T, V, A, J);
            }
            return CalX(t);
        }

        /// <summary>
        /// When called explicitly, using the variables (_Planned, _Dist, _VelType, _Vd, _Ad, _Jd, _Ts, _Ta, _Tm) result of last call.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public double CalX(double t)
        {
            // Before any Plan() the position is 0, not the distance.
            if (!_Planned)
            {
                return 0;
            }

            if (t < 0)
            {
                return 0;
            }

            /// acceleration part
            if (t >= 0 && t < _t1)
            {
                /// t1 - 0
                double t_1 = t - 0;
                // Jerk phase: x = J*t^3/6. At t = Ts = 0.2 with J = 10 this gives about 0.0133.
                return _Jd * Math.Pow(t_1, 3) / 6;
            }
            if (t >= _t1 && t < _t2)
            {
                /// t2 - t1
                double t_1 = t - _t1;
                // Constant acceleration J*Ts, continuing from the position and velocity reached at
                // _t1.
                return _Jd * _Ts * _Ts * _Ts / 6 + _Jd * _Ts * t_1 * (_Ts + t_1) / 2;
            }
            if (t >= _t2 && t < _t3)
            {
                /// t3 - t2
                double t_1 = t - _t2;

                return _Jd * (
                    
                      3.0 * _Ta * _Ta * _Ts
                    - 9.0 * _Ta * _Ts * _Ts
                    + 6.0 * _Ta * _Ts * t_1
                    + 7.0 * _Ts * _Ts * _Ts
                    - 9.0 * _Ts * _Ts * t_1
                    + 3.0 * _Ts * t_1 * t_1
                    - 1.0 * t_1 * t_1 * t_1)
                    
                    / 6;
            }

            /// constant velocity part
            if (t >= _t3 && t < _t4)
            {
                double t_1 = t - _t3;
                // Cruise at Vd = Jd*Ts*(Ta-Ts). At _t3 the position is Vd*Ta/2, because the
                // acceleration phase is symmetric.
                return _Jd * _Ts * (_Ta - _Ts) * (_Ta + 2.0 * t_1) / 2.0;
            }

            /// deceleration part
            if (t >= _t4 && t < _t5)
            {
                /// t5 - t4
                double t_1 = t - _t4;
                
                return -_Jd * (

                          9.0 * _Ta * _Ta * _Ts
                        - 9.0 * _Ta * _Ts * _Ts
                        - 6.0 * _Ta * _Ts * t_1
                        - 6.0 * _Tm * _Ta * _Ts
                        + 6.0 * _Ts * _Ts * t_1
                        + 6.0 * _Tm * _Ts * _Ts
                        + t_1 * t_1 * t_1)
                        
                        / 6;
            }
            if (t >= _t5 && t < _t6)
            {
                /// t6 - t5
                double t_1 = t - _t5;

                return -_Jd * _Ts * (

                      9 * _Ta * _Ta
                    - 15 * _Ta * _Ts
                    - 6 * _Ta * t_1
                    - 6 * _Tm * _Ta
                    + 7 * _Ts * _Ts
                    + 9 * _Ts * t_1
                    + 6 * _Tm * _Ts
                    + 3 * t_1 * t_1)
                    
                    / 6;
            }
            // Final jerk-up slice; velocity falls to 0 at _Tm.
            if (t >= _t6 && t < _Tm)
            {
                /// tm - t6
                double t_1 = t - _t6;

                return _Jd * (
                    
                      -6 * _Ta * _Ta * _Ts
                    + 6 * _Ta * _Ts * _Ts
                    + 6 * _Tm * _Ta * _Ts
                    - _Ts * _Ts * _Ts
                    + 3 * _Ts * _Ts * t_1
                    - 6 * _Tm * _Ts * _Ts
                    - 3 * _Ts * t_1 * t_1
                    + t_1 * t_1 * t_1)
                    
                    / 6;
            }
            // At or after _Tm the position is held at _Dist.
            return _Dist;
        }

        /// <summary>
        /// When called implicitly, calculate the Y which is the y-coordinate on v-profile graph.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="T"></param>
        /// <param name="V"></param>
        /// <param name="A"></param>
        /// <param name="J"></param>
        /// <returns></returns>
        public double CalV(double t, double T, double V, double A, double J)
        {
            if (!_Planned)
            {
                Plan(T, V, A, J);
            }
            return CalV(t);
        }

        /// <summary>
        /// When called explicitly, using the variables (_Planned, _Dist, _VelType, _Vd, _Ad, _Jd, _Ts, _Ta, _Tm) result of last call.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public double CalV(double t)
        {
            if (!_Planned)
            {
                return 0;
            }
            if (t < 0)
            {
                return 0;
            }

            /// acceleration part
            if (t >= 0 && t < _t1)
            {
                /// t1 - 0
                double t_1 = t - 0;
                return _Jd * t_1 * t_1 / 2;
            }
            if (t >= _t1 && t < _t2)
            {
                /// t2 - t1
                double t_1 = t - _t1;
                return _Jd * (_Ts * _Ts) / 2 + _Jd * t_1 * _Ts;
            }
            if (t >= _t2 && t < _t3)
            {
                /// t3 - t2
                double t_1 = t - _t2;

                return _Jd * (
                      -3.0 * _Ts * _Ts 
                    + 2.0 * _Ts * t_1 
                    + 2.0 * _Ta * _Ts 
                    - 1.0 * (t_1 * t_1))
                    
                    / 2;
            }

            /// constant velocity part
            if (t >= _t3 && t < _t4)
            {
                /// t4 - t3
                double t_1 = t - _t3;

                return _Jd * _Ts * (_Ta - _Ts);
            }

            /// deceleration part
            if (t >= _t4 && t < _t5)
            {
                /// t5 - t4
                double t_1 = t - _t4;

                return _Jd * (-_Ts * _Ts  + _Ta * _Ts - t_1 * t_1 / 2);
            }
            // The bounds here are inclusive (<=), unlike CalX, so a time exactly on _t6 is taken
            // by this slice.
            if (t >= _t5 && t <= _t6)
            {
                /// t6 - t5
                double t_1 = t - _t5;

                return -_Jd * _Ts * (
                    
                      3 * _Ts 
                    - 2 * _Ta 
                    + 2 * t_1)

                    / 2;
            }
            if (t >= _t6 && t <= _Tm)
            {
                /// the last time slice
                /// tm - t6
                double t_1 = t - _t6;

                return _Jd * (_Ts - t_1) * (_Ts - t_1) / 2;
            } 
            // After _Tm the velocity is 0, matching the held position in CalX.
            return 0;
        }

        /// <summary>
        /// When called implicitly, calculate the Z which is the z-coordinate on a-profile graph.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="T"></param>
        /// <param name="V"></param>
        /// <param name="A"></param>
        /// <param name="J"></param>
        /// <returns></returns>
        public double CalA(double t, double T, double V, double A, double J)
        {
            if (!_Planned)
            {
                Plan(T, V, A, J);
            }
            return CalA(t);
        }

        /// <summary>
        /// When called explicitly, using the variables (_Planned, _Dist, _VelType, _Vd, _Ad, _Jd, _Ts, _Ta, _Tm) result of last call.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public double CalA(double t)
        {
            if (!_Planned)
            {
                return 0;
            }

            /// acceleration part
            if (t >= 0 && t < _t1)
            {
                /// t1 - 0
                double t_1 = t - 0;
                return _Jd * t_1;
            }

            if (t >= _t1 && t < _t2)
            {
                /// t2 - t1
                double t_1 = t - _t2;

                // Constant acceleration Jd*Ts, which is _Ad after Plan().
                return _Jd * _Ts;
            }
            if (t >= _t2 && t < _t3)
            {
                /// t3 - t2
                double t_1 = t - _t2;

                return (_Jd * _Ts - _Jd * t_1);
            }

            /// constant velocity part
            if (t >= _t3 && t < _t4)
            {
                /// t4 - t3
                double t_1 = t - _t3;

                return 0;
            }

            /// deceleration part
            if (t >= _t4 && t < _t5)
            {
                /// t5 - t4
                double t_1 = t - _t4;

                return -_Jd * t_1;
            }
            if (t >= _t5 && t <= _t6)
            {
                /// t6 - t5
                double t_1 = t - _t6;

                return -_Jd * _Ts;
            }
            if (t >= _t6 && t <= _Tm)
            {
                /// the last time slice
                /// tm - t6
                double t_1 = t - _t6;
                // Ramps from -Jd*Ts at _t6 back to 0 at _Tm.
                return _Jd * t_1 - _Jd * _Ts;
            }
            return 0;
        }

        /// <summary>
        /// The S Curve planner
        /// </summary>
        /// <param name="Td">Trajectroy duration.</param>
        /// <param name="newVmax">Maximum velocity.</param>
        /// <param name="newAmax">Maximum acceleration.</param>
        /// <param name="newJmax">Maximum jerk.</param>
        public void Plan(double Td, double newVmax, double newAmax, double newJmax)
        {
            // Jd may be recomputed below when the profile is stretched to a longer duration Td.
            _Jd = newJmax;

            /// Check the velocity profile type for newVmax, newAmax and newJmax
            defineVelType(newVmax, newAmax, newJmax);

            /// Based on the velocity type to calcuate _Ts, _Ta, _Tm and modify(recalcuate) the Jd, V, and A
            switch (_VelType)
            {
                // Type 1: both Amax and Vmax are reached, so there are constant-acceleration and
                // cruise phases. If the minimum time is shorter than Td, the profile is stretched
                // to exactly Td, and Vd and Jd are lowered to fit.
                case 1:
                    _Ts = newAmax / newJmax;
                    _Ta = newVmax / newAmax + _Ts;
                    _Tm = _Dist / newVmax + _Ta;
                    if (_Tm < Td)
                    {
                        _Tm = Td;
                        _Vd = newVmax;
                        _Ta = Td - _Dist / newVmax;
                        // Ta is capped at half of Tm, where the cruise disappears; Vd is then set
                        // from distance over Ta.
                        if (_Ta > _Tm / 2)
                        {
                            _Ta = _Tm / 2;
                            _Vd = _Dist / _Ta;
                        }
                        _Ts = _Ta - _Vd / newAmax;
                        // Ts is capped at half of Ta; at that cap the constant-acceleration phase
                        // has zero length.
                        if (_Ts > (_Ta / 2.0))
                        {
                            _Ts = _Ta / 2.0;
                        }
                        _Jd = _Vd / (_Ts * (_Ta - _Ts));
                    }
                    break;
                // Type 2: Amax is reached but Vmax is not. Ta solves the quadratic for covering
                // _Dist with no cruise, so Tm = 2*Ta.
                case 2:
                    _Ts = newAmax / newJmax;
                    _Ta = (-newAmax * newAmax + Math.Sqrt(newAmax * newAmax * newAmax * newAmax + 4 * newAmax * newJmax * newJmax * _Dist)) / (2 * newJmax * newAmax) + _Ts;
                    _Tm = 2 * _Ta;
                    if (_Tm < Td)
                    {
                        _Tm = Td;
                        _Ta = _Tm / 2;
                        _Ts = _Ta - (-newAmax * newAmax + Math.Sqrt(newAmax * newAmax * newAmax * newAmax + 4 * newAmax * newJmax * newJmax * _Dist)) / (2 * newJmax * newAmax);
                        if (_Ts > (_Ta / 2.0))
                        {
                            _Ts = _Ta / 2.0;
                        }
                        _Vd = _Dist / _Ta;
                        _Jd = _Vd / (_Ts * (_Ta - _Ts));
                    }
                    break;
                // Type 3: neither limit is reached. Pure jerk phases give Dist = 2*J*Ts^3, so Ts =
                // cbrt(Dist/(2J)) and Ta = 2*Ts.
                case 3:
                    _Ts = Math.Pow(_Dist / (2 * newJmax), 1.0 / 3);
                    _Ta = 2 * _Ts;
                    _Tm = 2 * _Ta;
                    if (_Tm < Td)
                    {
                        _Tm = Td;
                        _Ta = _Tm / 2;
                        _Vd = _Dist / _Ta;
                        _Ts = _Ta / 2;
                        _Jd = _Vd / (_Ts * (_Ta - _Ts));
                    }
                    break;
                // Type 4: Vmax is reached before Amax, so Ts = sqrt(V/J), there is no
                // constant-acceleration phase, and there is a cruise.
                case 4:
                    _Ts = Math.Sqrt(newVmax / newJmax);
                    _Ta = 2 * _Ts;
                    _Tm = _Dist / newVmax + _Ta;
                    if (_Tm < Td)
                    {
                        _Tm = Td;
                        _Ta = _Tm - _Dist / newVmax;
                        if (_Ta > _Tm / 2.0)
                        {
                            _Ta = _Tm / 2;
                        }
                        _Vd = _Dist / (_Tm - _Ta);
                        _Ts = _Ta / 2;
                        _Jd = _Vd / (_Ts * (_Ta - _Ts));
                    }
                    break;
                // Type 5 uses the same formulas as type 3.
                case 5:
                    _Ts = Math.Pow(_Dist / (2 * newJmax), 1.0 / 3);
                    _Ta = 2 * _Ts;
                    _Tm = 2 * _Ta;
                    if (_Tm < Td)
                    {
                        _Tm = Td;
                        _Ta = _Tm / 2;
                        _Vd = _Dist / _Ta;
                        _Ts = _Ta / 2;
                        _Jd = _Vd / (_Ts * (_Ta - _Ts));
                    }
                    break;
                default:
                    /// do nothing
                    break;
            }

            /// Change Vd and Ad base on the modified Jd, Ta and Ts
            _Vd = _Jd * _Ts * (_Ta - _Ts);
            _Ad = _Jd * _Ts;

            _Planned = true;

            /// Set the values of _t1, _t2, ..., _t6
            setTslices();
        }


        /// <summary>
        /// Determine the velocity type base on Vmax, Amax and Jmax
        /// </summary>
        /// <param name="Vmax"></param>
        /// <param name="Amax"></param>
        /// <param name="Jmax"></param>
        private void defineVelType(double Vmax, double Amax, double Jmax)
        {
            // True when Amax can be reached before Vmax, that is, when the jerk ramp to Amax and
            // back stays within Vmax.
            if (Vmax >= Amax * Amax / Jmax)
            {
                // comp is the minimum distance needed to reach Vmax with Amax. With V=1, A=2, J=10
                // it is 0.5+0.2=0.7.
                double comp = Vmax * Vmax / Amax + Vmax * Amax / Jmax;
                // comp2 is the minimum distance needed to just reach Amax with no
                // constant-acceleration phase.
                double comp2 = 2.0 * Amax * Amax * Amax / (Jmax * Jmax);
                if (_Dist >= comp)
                {
                    _VelType = 1;
                }
                else if (_Dist < comp && _Dist >= comp2)
                {
                    _VelType = 2;
                }
                else
                {
                    _VelType = 3;
                }
            }
            else
            {
                // 2*sqrt(V^3/J) is the distance needed to just reach Vmax with pure jerk phases.
                if (_Dist >= 2 * Math.Sqrt(Vmax * Vmax * Vmax / Jmax))
                {
                    _VelType = 4;
                }
                else
                {
                    _VelType = 5;
                }
            }
        }

        /// <summary>
        /// Set the values of _t1, _t2, ..., _t6, and is called by Plan().
        /// </summary>
        private void setTslices()
        { 
            // The slices are symmetric: _t4.._Tm mirrors 0.._t3 in time.
            _t1 = _Ts;
            _t2 = _Ta - _Ts;
            _t3 = _Ta;
            _t4 = _Tm - _Ta;
            _t5 = _Tm - _Ta + _Ts;
            _t6 = _Tm - _Ts;
        }
    }
}
