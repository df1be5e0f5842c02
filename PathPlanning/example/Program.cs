/*
 * Builds two motion paths and samples each one: a CalPosAt call at time zero comes first, then the
 * total time is read, then the same limit arrays are passed again at five evenly spaced times, and
 * Join turns each returned array into printed text.
 */
using System;
using PathPlanning;

namespace PathPlanningExample
{
    /// <summary>
    /// Plans one Line move and one MultiJog and prints position, velocity and acceleration at a
    /// few times between the start and the end of each move.
    /// </summary>
    class Program
    {
        static void Main()
        {
            double[] V = { 100, 30 }, A = { 500, 100 }, J = { 5000, 1000 };
            Line line = new Line(new double[] { 0, 0, 0 }, new double[] { 100, 50, 20 },
                                 new double[] { 0, 0, 0 }, new double[] { 0, 30, 0 });
            line.CalPosAt(0, 0, V, A, J);
            double T = line.getTm();
            Console.WriteLine("Line, T = " + T.ToString("F4") + " s");
            for (int i = 0; i <= 4; i++)
            {
                // i from 0 to 4 gives five samples; for T = 2 s they fall at 0, 0.5, 1, 1.5 and 2
                // s, so both ends of the move are included.
                double t = T * i / 4;
                Console.WriteLine("  t=" + t.ToString("F4") + " pose=" + Join(line.CalPosAt(t, 0, V, A, J)));
            }

            MultiJog jogs = new MultiJog(new OneJog(0, 90));
            jogs.AddJogPath(new OneJog(10, -20));
            double[] JV = { 60, 60 }, JA = { 300, 300 }, JJ = { 3000, 3000 };
            jogs.CalPosAt(0, 0, JV, JA, JJ);
            double TJ = jogs.getTMoveAll();
            Console.WriteLine("MultiJog, T = " + TJ.ToString("F4") + " s");
            for (int i = 0; i <= 4; i++)
            {
                double t = TJ * i / 4;
                Console.WriteLine("  t=" + t.ToString("F4") + " pos=" + Join(jogs.CalPosAt(t, 0, JV, JA, JJ)) +
                                  " vel=" + Join(jogs.CalVelAt(t, 0, JV, JA, JJ)) + " acc=" + Join(jogs.CalAccAt(t, 0, JV, JA, JJ)));
            }
        }

        static string Join(double[] values)
        {
            // Each value gets three decimals in the current culture, so {1.5, 2} prints as [1.500,
            // 2.000].
            return "[" + string.Join(", ", Array.ConvertAll(values, v => v.ToString("F3"))) + "]";
        }
    }
}
