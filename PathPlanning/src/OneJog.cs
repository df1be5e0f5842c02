/*
 * Moves one scalar angle from a start value to an end value along the S-curve profile of the base
 * class. The profile works on the unsigned distance |end - start|. Each position is the start plus
 * the profile's covered fraction times the signed span. Velocity and acceleration are negated when
 * the end lies below the start. Overloads taking T, V, A and J plan on first use, while the t-only
 * overloads read the last plan and return 0 when none exists.
 */
namespace PathPlanning
{
    public class OneJog : SCurve
    {
        private double _angStart;
        private double _angEnd;

        /// <summary>
        /// Both angles and the base-class distance stay 0, so the planning position overload
        /// returns _angEnd.
        /// </summary>
        public OneJog()
        {
            _angStart = 0.0;
            _angEnd = 0.0;
        }

        /// <summary>
        /// the constructor which is called when calling the "move" instructions.
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        public OneJog(double p0, double p1)
        {
            _angStart = p0;
            _angEnd = p1;
            // The distance must be set before any Cal* call plans the profile; setAngStart and
            // setAngEnd update it too.
            setS();
        }

        ~OneJog()
        {

        }

        public double getAngStart()
        {
            return _angStart;
        }

        public double getAngEnd()
        {
            return _angEnd;
        }

        public void setAngStart(double input)
        {
            _angStart = input;
            setS();
        }

        public void setAngEnd(double input)
        {
            _angEnd = input;
            setS();
        }

        /// <summary>
        /// Example: start 30 and end 10 give a distance of 20; if CalX returns 5, the result is 30
        /// + 5 / 20 * (-20) = 25.
        /// </summary>
        public double CalPosAt(double t, double T, double V, double A, double J)
        {
            if (!getIsPlanned())
            {
                Plan(T, V, A, J);
            }
            if (getDist() == 0) /// avoid dividing 0, and output EndPoint instead of NaN and infinite
            {
                return _angEnd;
            }
            return _angStart + CalX(t, T, V, A, J) / getDist() * (_angEnd - _angStart);
        }

        public double CalPosAt(double t)
        {
            if (!getIsPlanned())
            {
                return 0;
            }
            if (getDist() == 0)
            {
                return _angEnd;
            }
            return _angStart + CalX(t) / getDist() * (_angEnd - _angStart);
        }

        public double CalVelAt(double t, double T, double V, double A, double J)
        {
            if (!getIsPlanned())
            {
                Plan(T, V, A, J);
            }
            if (_angEnd >= _angStart)
            {
                return CalV(t, T, V, A, J);
            }
            else
            {
                return -CalV(t, T, V, A, J);
            }
        }

        public double CalVelAt(double t)
        {
            if (!getIsPlanned())
            {
                return 0;
            }
            if (_angEnd >= _angStart)
            {
                return CalV(t);
            }
            else
            {
                return -CalV(t);
            }
        }

        /// <summary>
        /// Acceleration follows the same sign rule as velocity, so a downward move begins with
        /// negative acceleration.
        /// </summary>
        public double CalAccAt(double t, double T, double V, double A, double J)
        {
            if (!getIsPlanned())
            {
                Plan(T, V, A, J);
            }
            if (_angEnd >= _angStart)
            {
                return CalA(t, T, V, A, J);
            }
            else
            {
                return -CalA(t, T, V, A, J);
            }
        }

        public double CalAccAt(double t)
        {
            if (!getIsPlanned())
            {
                return 0;
            }
            if (_angEnd >= _angStart)
            {
                return CalA(t);
            }
            else
            {
                return -CalA(t);
            }
        }

        /// <summary>
        /// Calculate the distance (absolute value) to pass over when calling the constructor.
        /// </summary>
        private void setS()
        {
            // setDist clears the plan only when the distance changes. Shifting both ends by the
            // same amount therefore keeps the existing plan, which depends only on distance.
            if (_angStart <= _angEnd)
            {
                setDist(_angEnd - _angStart);
            }
            else
            {
                setDist(_angStart - _angEnd);
            }
        }
    }
}
