namespace PathPlanning
{
    /// <summary>
    /// A straight tool move that combines translation and rotation, planned to a single common
    /// duration.
    /// </summary>
    public class Line
    {
        private Translation _Tr;
        private Orientation _Or;

        /// <summary>
        /// The moving time both for translation and orientation
        /// </summary>
        private double _T;
        /// <summary>
        /// The flag shows whether translation and orienation have been planned by calling Plan()?
        /// - false: the Plan() has NOT been called;
        /// - true: the Plan() has been called.
        /// </summary>
        private bool _MoveAllPlanned;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public Line()
        {
            /// By default it calls the default constructor of Translation and Orientation
            _Tr = new Translation();
            _Or = new Orientation();
            _T = 0;
            _MoveAllPlanned = false;
        }

        public Line(double[] p1, double[] p2, double[] o1, double[] o2)
        {
            /// p1 p2: start point and end point of line motion, [X, Y, Z].
            /// o1 o2: Euler Angles: RZ, RZ', RZ''.

            _Tr = new Translation(p1, p2);
            _Or = new Orientation(o1, o2);
            _T = 0;
            _MoveAllPlanned = false;
        }

        /// <summary>
        /// Get the calculated time for both translation and orientation.
        /// </summary>
        /// <returns></returns>
        public double getTm()
        {
            return _T;
        }

        public double[] CalPosAt(double t, double T, double[] V, double[] A, double[] J)
        {
            // Both parts are planned with T, and then both are replanned to the larger Tm so that
            // they finish together.
            if (!_MoveAllPlanned)
            {
                // Index 0 holds the translation limits and index 1 the orientation limits.
                _Tr.Plan(T, V[0], A[0], J[0]);
                _Or.Plan(T, V[1], A[1], J[1]);
                double TMovedT = _Tr.getTm();
                double TMovedO = _Or.getTm();

                /// total moving time
                _T = TMovedT >= TMovedO ? TMovedT : TMovedO;

                /// re-plan based on the larger one _T
                _Tr.Plan(_T, V[0], A[0], J[0]);
                _Or.Plan(_T, V[1], A[1], J[1]);
                _MoveAllPlanned = true;
            }

            // Elements 0 to 2 are the position; elements 3 to 5 are the Euler angles.
            double[] pos = new double[3 + 3]; // three axis and Euler angles(RZ, RZ' and RZ'')
            double[] posT = _Tr.CalPosAt(t, _T, V[0], A[0], J[0]);
            double[] posO = _Or.CalOrientAt(t, _T, V[1], A[1], J[1]);

            for (int i = 0; i < 3; i++)
            {
                pos[i] = posT[i];
                pos[i + 3] = posO[i];
            }
            return pos;
        } 
    }
}
