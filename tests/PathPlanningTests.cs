using PathPlanning;
using Xunit;

namespace Tests
{
    public class PathPlanningTests
    {
        [Fact]
        public void SCurveStartsAtZeroAndEndsAtItsDistance()
        {
            SCurve s = new SCurve(5);
            // A duration of 0 asks for the shortest plan. Here Tm = 5.7: the ramp to V takes V/A +
            // A/J = 0.5 + 0.2 = 0.7 s and covers V·0.7/2 = 0.35. Both ramps cover 0.7, which
            // leaves 4.3 at speed 1 for 4.3 s, so 2·0.7 + 4.3 = 5.7.
            s.Plan(0, 1, 2, 10);
            Assert.Equal(1, s.getVelType());
            Assert.Equal(5.7, s.getTm(), 6);
            Assert.Equal(0, s.CalX(0), 9);
            Assert.Equal(5, s.CalX(s.getTm()), 6);
            // Halfway through, the curve is cruising at V.
            Assert.Equal(1, s.CalV(s.getTm() / 2), 6);
            Assert.Equal(0, s.CalV(s.getTm()), 6);
        }

        [Fact]
        public void OneJogMovesFromStartAngleToEndAngleInEitherDirection()
        {
            OneJog jog = new OneJog(10, -20);
            // The long form plans the move and gives the position. The one-argument calls that
            // follow reuse that plan. The jog runs 30 units in the negative direction.
            Assert.Equal(10, jog.CalPosAt(0, 0, 60, 300, 3000), 6);
            double T = jog.getTm();
            Assert.Equal(-20, jog.CalPosAt(T), 6);
            Assert.True(jog.CalVelAt(T / 2) < 0);
        }

        [Fact]
        public void MultiJogEndsAllJogsTogether()
        {
            // Every jog takes the common duration getTMoveAll, so all joints arrive together. V, A
            // and J hold one limit per jog.
            MultiJog jogs = new MultiJog(new OneJog(0, 90));
            jogs.AddJogPath(new OneJog(10, -20));
            double[] V = { 60, 60 }, A = { 300, 300 }, J = { 3000, 3000 };
            Assert.Equal(new double[] { 0, 10 }, jogs.CalPosAt(0, 0, V, A, J));
            double T = jogs.getTMoveAll();
            double[] end = jogs.CalPosAt(T, 0, V, A, J);
            Assert.Equal(90, end[0], 6);
            Assert.Equal(-20, end[1], 6);
            double[] before = jogs.CalVelAt(T * 0.99, 0, V, A, J);
            Assert.True(before[0] > 0 && before[1] < 0);
        }

        [Fact]
        public void TranslationFollowsTheStraightLine()
        {
            // A 3-4-5 triangle gives a distance of 5. The S-curve is symmetric, so half the time
            // lands on half the line, (1.5, 2).
            Translation tr = new Translation(new double[] { 0, 0, 0 }, new double[] { 3, 4, 0 });
            Assert.Equal(new double[] { 0, 0, 0 }, tr.CalPosAt(0, 0, 1, 2, 10));
            Assert.Equal(5, tr.getDist(), 9);
            double[] mid = tr.CalPosAt(tr.getTm() / 2);
            Assert.Equal(1.5, mid[0], 6);
            Assert.Equal(2.0, mid[1], 6);
            double[] end = tr.CalPosAt(tr.getTm());
            Assert.Equal(3, end[0], 6);
            Assert.Equal(4, end[1], 6);
            // Built empty and given its points through the setters.
            Translation set = new Translation();
            set.setStartPoint(new double[] { 0, 0, 0 });
            set.setEndPoint(new double[] { 3, 4, 0 });
            Assert.Equal(new double[] { 0, 0, 0 }, set.CalPosAt(0, 0, 1, 2, 10));
            Assert.Equal(end, set.CalPosAt(set.getTm()));
        }

        [Fact]
        public void OrientationTurnsFromStartToEndEulerAngles()
        {
            Orientation or = new Orientation(new double[] { 0, 0, 0 }, new double[] { 0, 30, 0 });
            double[] start = or.CalOrientAt(0, 0, 30, 100, 1000);
            Assert.Equal(0, start[1], 6);
            Assert.Equal(30, or.getTheta(), 6);
            double[] end = or.CalOrientAt(or.getTm(), 0, 30, 100, 1000);
            Assert.Equal(30, end[1], 6);
            // A half turn: the end matrix is reached about the right axis.
            Orientation half = new Orientation(new double[] { 0, 0, 0 }, new double[] { -180, 0, -90 });
            Assert.Equal(180, half.getTheta(), 6);
            half.CalOrientAt(0, 0, 30, 100, 1000);
            half.CalOrientAt(half.getTm(), 0, 30, 100, 1000);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Assert.Equal(half.getR2(i, j), half.getR(i, j), 6);
            // Equal orientations whose relative rotation's trace rounds to just above 3.
            double[] same = { -170, 8, -27 };
            // Rounding can push (trace − 1)/2 above 1, where Math.Acos returns NaN. The angle must
            // still come out as exactly 0.
            Orientation none = new Orientation(same, same);
            Assert.Equal(0, none.getTheta());
            // With no rotation, any fraction gives back the start angles unchanged.
            Assert.Equal(same, none.CalOrientByFraction(0.5));
        }

        [Fact]
        public void LineEndsTranslationAndOrientationTogether()
        {
            // Index 0 limits the translation and index 1 the orientation.
            double[] V = { 100, 30 }, A = { 500, 100 }, J = { 5000, 1000 };
            Line line = new Line(new double[] { 0, 0, 0 }, new double[] { 100, 50, 20 },
                                 new double[] { 0, 0, 0 }, new double[] { 0, 30, 0 });
            // The result is x, y, z followed by the three Euler angles.
            Assert.Equal(new double[] { 0, 0, 0, 0, 0, 0 }, line.CalPosAt(0, 0, V, A, J));
            double[] end = line.CalPosAt(line.getTm(), 0, V, A, J);
            double[] expected = { 100, 50, 20, 0, 30, 0 };
            for (int i = 0; i < 6; i++) Assert.Equal(expected[i], end[i], 6);
        }

        [Fact]
        public void CTrajectoryBlendsItsLegsFromFirstToLastPoint()
        {
            CTrajectory path = new CTrajectory();
            path.addPoint(new double[] { 0, 0, 0 });
            path.addPoint(new double[] { 10, 0, 0 });
            path.addPoint(new double[] { 10, 10, 0 });
            path.addPoint(new double[] { 10, 10, 10 });
            Assert.Equal(new double[] { 0, 0, 0 }, path.posBlendingAt(0, 10, 50, 500));
            // Four points give three legs. The total time is exactly the sum of the leg times.
            Assert.Equal(path.GETTm(0) + path.GETTm(1) + path.GETTm(2), path.getTtotal(), 9);
            double[] end = path.posBlendingAt(path.getTtotal(), 10, 50, 500);
            Assert.Equal(10, end[0], 6);
            Assert.Equal(10, end[1], 6);
            Assert.Equal(10, end[2], 6);
            // Velocity and acceleration are the derivatives of the blended position.
            const double h = 1e-4;
            for (double t = 0.3; t < path.getTtotal(); t += 0.7)
            {
                double[] before = path.posBlendingAt(t - h, 10, 50, 500), after = path.posBlendingAt(t + h, 10, 50, 500);
                double[] vBefore = path.velBlendingAt(t - h, 10, 50, 500), vAfter = path.velBlendingAt(t + h, 10, 50, 500);
                double[] vel = path.velBlendingAt(t, 10, 50, 500), acc = path.accBlendingAt(t, 10, 50, 500);
                for (int r = 0; r < 3; r++)
                {
                    Assert.Equal((after[r] - before[r]) / (2 * h), vel[r], 3);
                    Assert.Equal((vAfter[r] - vBefore[r]) / (2 * h), acc[r], 1);
                }
            }
        }

        [Fact]
        public void CTrajectoryPlansAgainAfterAPointIsInsertedOrDeleted()
        {
            double[] a = { 0, 0, 0 }, b = { 10, 0, 0 }, c = { 10, 10, 0 }, d = { 10, 10, 10 }, e = { 0, 10, 10 };
            CTrajectory path = Path(a, c, d, e);
            // Evaluating once first makes the path build its plan. After the insert it must then
            // match a path built fresh, not the old plan.
            path.posBlendingAt(0, 10, 50, 500);
            path.insertPoint(1, b);
            Assert.Equal(Path(a, b, c, d, e).posBlendingAt(2, 10, 50, 500), path.posBlendingAt(2, 10, 50, 500));
            path.deletePoint(2);
            Assert.Equal(Path(a, b, d, e).posBlendingAt(2, 10, 50, 500), path.posBlendingAt(2, 10, 50, 500));
        }

        static CTrajectory Path(params double[][] points)
        {
            CTrajectory path = new CTrajectory();
            foreach (double[] point in points) path.addPoint(point);
            return path;
        }

        [Theory]
        [InlineData(5, 1, 2, 10, 1)]      // both limits reached
        [InlineData(0.5, 1, 2, 10, 2)]    // acceleration reached, velocity not
        [InlineData(0.05, 1, 2, 10, 3)]   // neither reached
        [InlineData(5, 1, 10, 10, 4)]     // velocity reached before acceleration
        [InlineData(0.5, 1, 10, 10, 5)]   // velocity limit too high for the jerk
        public void PlanPicksTheVelocityTypeAndStillEndsAtTheDistance(double dist, double V, double A, double J, int type)
        {
            SCurve s = new SCurve(dist);
            s.Plan(0, V, A, J);
            Assert.Equal(type, s.getVelType());
            Assert.Equal(dist, s.CalX(s.getTm()), 6);
        }

        [Fact]
        public void PlanStretchesToALongerRequestedDuration()
        {
            SCurve s = new SCurve(5);
            // 8 s is longer than the 5.7 s minimum, so the plan takes 8 s and still covers 5.
            s.Plan(8, 1, 2, 10);
            Assert.Equal(8, s.getTm(), 6);
            Assert.Equal(5, s.CalX(8), 6);
            Assert.True(s.getAd() < 2);
        }

        [Fact]
        public void ZeroDistanceStaysAtTheStart()
        {
            // Zero distance must stay at the start at any time, with no division by the zero
            // length.
            OneJog jog = new OneJog(45, 45);
            Assert.Equal(45, jog.CalPosAt(0, 0, 60, 300, 3000), 9);
            Assert.Equal(45, jog.CalPosAt(1, 0, 60, 300, 3000), 9);
            Assert.Equal(45, jog.CalPosAt(1), 9);
            Translation tr = new Translation(new double[] { 1, 2, 3 }, new double[] { 1, 2, 3 });
            Assert.Equal(new double[] { 1, 2, 3 }, tr.CalPosAt(1, 0, 1, 2, 10));
        }
    }
}
