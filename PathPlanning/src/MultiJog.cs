/*
 * Moves several single-axis jogs so they start and finish together. The first Cal* call, or the
 * first after AddJogPath, runs CalTMoveAll. It plans each jog with the requested T, takes the
 * longest resulting time as the shared duration and replans every jog over that time. Later calls
 * reuse those plans and ignore T. V, A and J are indexed per jog and need at least as many entries
 * as there are jogs.
 */
using System.Collections.Generic;

namespace PathPlanning
{
    public class MultiJog
    {
        /// <summary>
        /// A list containing multiple "OneJog".
        /// </summary>
        private List<OneJog> _jogPath;
        /// <summary>
        /// The final total moving time among multiple jog paths according to the longest one if T < TMoveAll.
        /// </summary>
        private double _TMoveAll;
        /// <summary>
        /// The flag to indicate if all jog paths are planned.
        /// False: not planned.
        /// True: planned.
        /// </summary>
        private bool _MoveAllPlanned;

        public MultiJog()
        {
            _jogPath = new List<OneJog>(1);
            _TMoveAll = 0.0;
            _MoveAllPlanned = false;
        }

        public MultiJog(OneJog newJog)
        {
            _jogPath = new List<OneJog>(1);
            _jogPath.Add(newJog);
            _MoveAllPlanned = false;
        }

        ~MultiJog()
        {

        }

        public double getTMoveAll()
        {
            return _TMoveAll;
        }

        /// <summary>
        /// Clearing the flag makes the next Cal* call recompute the shared time over all jogs,
        /// including the new one.
        /// </summary>
        public void AddJogPath(OneJog newJog)
        {
            _jogPath.Add(newJog);
            _MoveAllPlanned = false;
        }

        public double[] CalPosAt(double t, double T, double[] V, double[] A, double[] J)
        {
            // One value per jog, in the order the jogs were added; with no jogs this is an empty
            // array.
            double[] pos = new double[_jogPath.Count];

            if (!_MoveAllPlanned)
            {
                CalTMoveAll(T, V, A, J);
            }
            for (int i = 0; i < _jogPath.Count; i++)
            {
                pos[i] = _jogPath[i].CalPosAt(t, _TMoveAll, V[i], A[i], J[i]);
            }
            return pos;
        }

        public double[] CalVelAt(double t, double T, double[] V, double[] A, double[] J)
        {
            double[] vel = new double[_jogPath.Count];

            if (!_MoveAllPlanned)
            {
                CalTMoveAll(T, V, A, J);
            }
            for (int i = 0; i < _jogPath.Count; i++)
            {
                vel[i] = _jogPath[i].CalVelAt(t, _TMoveAll, V[i], A[i], J[i]);
            }
            return vel;
        }

        public double[] CalAccAt(double t, double T, double[] V, double[] A, double[] J)
        {
            double[] acc = new double[_jogPath.Count];

            if (!_MoveAllPlanned)
            {
                CalTMoveAll(T, V, A, J);
            }
            for (int i = 0; i < _jogPath.Count; i++)
            {
                acc[i] = _jogPath[i].CalAccAt(t, _TMoveAll, V[i], A[i], J[i]);
            }
            return acc;
        }

        /// <summary>
        /// Plan keeps a jog's own time when it is at least the requested one, so each getTm() here
        /// is the larger of T and that jog's minimum time. Example: minimum times of 2 s and 3 s
        /// with T = 1 give _TMoveAll = 3, and the second loop stretches the first jog to 3 s.
        /// </summary>
        private void CalTMoveAll(double T, double[] V, double[] A, double[] J)
        {
            for (int i = 0; i < _jogPath.Count; i++)
            {
                // Called only to plan the jog if it is not yet planned; the returned position is
                // discarded.
                _jogPath[i].CalPosAt(0, T, V[i], A[i], J[i]);
                _TMoveAll = (_TMoveAll > _jogPath[i].getTm()) ? _TMoveAll : _jogPath[i].getTm();
            }

            for (int i = 0; i < _jogPath.Count; i++)
            {
                _jogPath[i].Plan(_TMoveAll, V[i], A[i], J[i]);
            }

            _MoveAllPlanned = true;
        }
    }
}
