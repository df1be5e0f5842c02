/*
 * Moves a point along the straight segment from StartPoint to EndPoint in 3D. SetS stores the
 * Euclidean length as the S-curve distance. Each query scales the scalar profile value by the unit
 * direction (EndPoint - StartPoint) / length, giving per-axis positions, offsets, velocities and
 * accelerations. Overloads taking T, V, A and J plan on first use, while the t-only overloads read
 * the last plan and return a zero vector before one exists.
 */
using System;

namespace PathPlanning
{
    public class Translation : SCurve
    {
        /// <summary>
        /// Translation is a parameter given by send/move-line instruction.
        /// </summary>
        private double[] StartPoint, EndPoint;

        /// <summary>
        /// Both points start at the origin, and SetS is not called, so the distance stays at the 0
        /// set by the base constructor.
        /// </summary>
        public Translation()
        {
            StartPoint = new double[3];
            EndPoint = new double[3];
        }

        public Translation(double[] newSPoint, double[] newEPoint)
        {
            StartPoint = new double[3];
            EndPoint = new double[3];
            for (int i = 0; i < 3; i++)
            {
                StartPoint[i] = newSPoint[i];
                EndPoint[i] = newEPoint[i];
            }
            // The length is set here, and again by setStartPoint and setEndPoint.
            SetS();
        }

        ~Translation()
        {

        }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public double[] getStartPoint()
        {
            return StartPoint;
        }

        public double[] getEndPoint()
        {
            return EndPoint;
        }

        /// <summary>
        /// Copies the first three entries, then recomputes the length; the plan is cleared only if
        /// the length changes.
        /// </summary>
        public void setStartPoint(double[] newSpoint)
        {
            for (int i = 0; i < 3; i++)
            {
                StartPoint[i] = newSpoint[i];
            }
            SetS();
        }

        public void setEndPoint(double[] newEpoint)
        {
            for (int i = 0; i < 3; i++)
            {
                EndPoint[i] = newEpoint[i];
            }
            SetS();
        }

        /// <summary>
        /// The fraction of the distance covered at time t.
        /// </summary>
        /// <param name="t" />
        /// <param name="T" />
        /// <param name="V" />
        /// <param name="A" />
        /// <param name="J" />
        /// <returns />
        public double CalFractionAt(double t, double T, double V, double A, double J)
        {
            // Ranges from 0 at the start to 1 once t reaches the planned end time, since CalX then
            // returns the full distance.
            double pos = CalX(t, T, V, A, J);
            return pos / getDist();
        }

        public double[] CalPosAt(double t, double T, double V, double A, double J)
        {
            double pos = CalX(t, T, V, A, J);

            // For t <= 0, CalX gives 0, and this returns the stored StartPoint array itself rather
            // than a new one.
            if (pos == 0) /// avoid dividing 0, since length is required to be 1 in ZYZ
            {
                return StartPoint;
            }

            double[] ftPos = new double[3];
            for (int i = 0; i < 3; i++)
            {

                // Example: from (0, 0, 0) to (3, 4, 0) the length is 5; with CalX = 2.5 the point
                // is (1.5, 2, 0).
                ftPos[i] = StartPoint[i] + pos / getDist() * (EndPoint[i] - StartPoint[i]);
            }
            return ftPos;
        }

        public double[] CalPosAt(double t)
        {
            double[] ftPos = new double[3];

            if (!getIsPlanned())
            {
                return ftPos;
            }

            double pos = CalX(t);
            for (int i = 0; i < 3; i++)
            {
                ftPos[i] = StartPoint[i] + pos / getDist() * (EndPoint[i] - StartPoint[i]);
            }
            return ftPos;
        }

        public double[] CalDeltaXAt(double t, double T, double V, double A, double J)
        {
            // Same scaling as CalPosAt but without adding StartPoint, so the result is the offset
            // travelled from the start.
            double pos = CalX(t, T, V, A, J);
            double[] deltaPos = new double[3];
            for (int i = 0; i < 3; i++)
            {
                deltaPos[i] = (pos / getDist() * (EndPoint[i] - StartPoint[i]));
            }
            return deltaPos;
        }

        public double[] CalDeltaXAt(double t)
        {
            double[] deltaPos = new double[3];

            if (!getIsPlanned())
            {
                return deltaPos;
            }

            double pos = CalX(t);
            for (int i = 0; i < 3; i++)
            {
                deltaPos[i] = (pos / getDist() * (EndPoint[i] - StartPoint[i]));
            }
            return deltaPos;
        }

        public double[] CalVelAt(double t, double T, double V, double A, double J)
        {
            double vel = CalV(t, T, V, A, J);
            double[] actVel = new double[3];
            for (int i = 0; i < 3; i++)
            {
                // Projects the scalar path speed onto each axis; on the (3, 4, 0) segment a speed
                // of 10 gives (6, 8, 0).
                actVel[i] = (vel / getDist() * (EndPoint[i] - StartPoint[i]));
            }
            return actVel;
        }

        public double[] CalVelAt(double t)
        {
            double[] actVel = new double[3];

            if (!getIsPlanned())
            {
                return actVel;
            }

            double vel = CalV(t);
            for (int i = 0; i < 3; i++)
            {
                actVel[i] = (vel / getDist() * (EndPoint[i] - StartPoint[i]));
            }
            return actVel;
        }

        public double[] CalAccAt(double t, double T, double V, double A, double J)
        {
            double acc = CalA(t, T, V, A, J);
            double[] actAcc = new double[3];
            for (int i = 0; i < 3; i++)
            {
                // Acceleration is projected the same way, so each axis keeps the sign of its own
                // displacement.
                actAcc[i] = (acc / getDist() * (EndPoint[i] - StartPoint[i]));
            }
            return actAcc;
        }

        public double[] CalAccAt(double t)
        {
            double[] actAcc = new double[3];

            if (!getIsPlanned())
            {
                return actAcc;
            }

            double acc = CalA(t);
            for (int i = 0; i < 3; i++)
            {
                actAcc[i] = (acc / getDist() * (EndPoint[i] - StartPoint[i]));
            }
            return actAcc;
        }

        private void SetS()
        {
            double temp = 0.0;
            for (int i = 0; i < 3; i++)
            {
                temp += Math.Pow((StartPoint[i] - EndPoint[i]), 2);
            }
            // setDist leaves the plan intact when the new length equals the old one.
            setDist(Math.Sqrt(temp));
        }
    }
}
